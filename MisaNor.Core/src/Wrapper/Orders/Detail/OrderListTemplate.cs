/*
 * Abstract base for order list rows, derived from MvxNotifyPropertyChanged so subclasses can raise
 * binding notifications. RaiseShowDetailView fires ShowDetailView with empty arguments and does
 * nothing when no handler is subscribed.
 */
using MisaNor.Core.ViewModels.Orders;
using MvvmCross.ViewModels;
using System;

namespace MisaNor.Core.Wrapper.Orders.Detail
{
    /// <summary>
    /// The base for all input items.
    /// </summary>
    public abstract class OrderListTemplate : MvxNotifyPropertyChanged
    {
        public event EventHandler ShowDetailView;
        public BaseRecordUpdateViewModel ViewModel { get; set; }
            
        public int Listener { get; set; }
        public void RaiseShowDetailView()
        {
            if (ShowDetailView != null)
                ShowDetailView(this, EventArgs.Empty);
        }
    }
}
