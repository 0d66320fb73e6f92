using MvvmCross.ViewModels;

namespace MisaNor.Core.Wrapper.Orders.Management
{
    /// <summary>
    /// The base template for bills at the bill management.
    /// </summary>
    public abstract class BillTemplate : MvxNotifyPropertyChanged, IVisibility
    {
        /// <inheritdoc />
        public abstract bool IsVisible { get; set; }
    }
}
