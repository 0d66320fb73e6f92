/*
 * Base for order-management rows: holds the owning view model and requires each subclass to define
 * visibility.
 */
using MisaNor.Core.ViewModels.Orders;
using MvvmCross.ViewModels;

namespace MisaNor.Core.Wrapper.Orders.Management
{
    public abstract class OrderManagementTemplate : MvxNotifyPropertyChanged, IVisibility
    {
        public OrderManagementViewModel ViewModel { get; set; }

		public abstract bool IsVisible { get; set; }
	}
}
