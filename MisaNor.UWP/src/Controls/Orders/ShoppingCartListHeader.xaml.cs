/*
 * Templated cart list header, styled by the default style keyed to its type.
 */
using Windows.UI.Xaml.Controls;

namespace MisaNor.UWP.Controls.Orders
{
    public sealed class ShoppingCartListHeader : Control
    {
        public ShoppingCartListHeader()
        {
            DefaultStyleKey = typeof(ShoppingCartListHeader);
        }
    }
}
