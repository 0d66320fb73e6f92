/*
 * Base for tour list rows: an abstract visibility flag plus an order value.
 */
using MvvmCross.ViewModels;

namespace MisaNor.Core.Wrapper.Tours
{
    public abstract class CustomerTourTemplate : MvxNotifyPropertyChanged, IVisibility
    {
        public abstract bool IsVisible { get; set; }
        public int Order { get; set; }
    }
}
