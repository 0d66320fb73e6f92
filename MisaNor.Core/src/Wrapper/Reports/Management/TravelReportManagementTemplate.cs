using MvvmCross.ViewModels;

namespace MisaNor.Core.Wrapper.Reports.Management
{
    /// <summary>
    /// The travel reporting template to show at a management report view.
    /// </summary>
    public abstract class TravelReportManagementTemplate : MvxNotifyPropertyChanged, IVisibility
    {
        #region properties

        /// <inheritdoc />
        public abstract bool IsVisible { get; set; }

        #endregion
    }
}
