/*
 * Code-behind for a user control that only loads its XAML layout and adds no logic.
 */
using MisaNor.Core.Wrapper.Conditions;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;

namespace MisaNor.UWP.Controls.Conditions
{
	public sealed partial class ChoosenDiscountWrapper : UserControl
	{
		public ChoosenDiscountWrapper()
		{
			InitializeComponent();
		}
	}
}
