/*
 * Lets a click clear the VisitTimeWrapper that serves as the control's data context.
 */
using MisaNor.Core.Wrapper.Customers;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace MisaNor.UWP.Controls.Customers {
    public sealed partial class VisitTimeControl : UserControl {
        public VisitTimeControl() {
            InitializeComponent();
        }

        private void ClearClicked(object sender, RoutedEventArgs e) {
            // Any other data context, including null, is ignored.
            if (!(DataContext is VisitTimeWrapper visitTimeWrapper)) {
                return;
            }
            visitTimeWrapper.Clear();
        }
    }
}
