/*
 * Code-behind that only loads the control's XAML through InitializeComponent and adds no further
 * behavior.
 */
using MvvmCross.DataBinding;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace MisaNor.UWP.Controls.Conditions
{
    public sealed partial class DiscountWrapperControl
    {
        public DiscountWrapperControl()
        {
            InitializeComponent();
        }
    }
}
