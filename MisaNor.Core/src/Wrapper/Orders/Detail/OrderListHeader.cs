/*
 * Top-level collapsible group header in the order list that raises change notifications when it is
 * opened or shown. Section headers and article rows read its IsOpen and IsVisible to decide their
 * own visibility, so toggling it collapses everything beneath it. It starts open, visible and with
 * ShowPrineroRed set.
 */
namespace MisaNor.Core.Wrapper.Orders.Detail
{
    public class OrderListHeader : OrderListTemplate,
        ICloseable, IVisibility
    {
        private bool _isOpen;
        private bool _isVisible;

        public string Title { get; set; }

        public bool IsOpen
        {
            get
            {
                return _isOpen;
            }
            set
            {
                _isOpen = value;
                RaisePropertyChanged(() => IsOpen);
            }
        }
        public bool ShowPrineroRed { get; set; }

        public bool IsVisible
        {
            get { return _isVisible;  }
            set
            {
                _isVisible = value;
                RaisePropertyChanged(() => IsVisible);
            }
        }

        public OrderListHeader(string title)
        {
            Title = title;
            _isOpen = true;
            _isVisible = true;
            ShowPrineroRed = true;
        }
    }
}
