/*
 * Sets the free type of the bound order article from the clicked menu item's name. It then tells
 * the article the type has changed. The click handler turns the name into a FreeType and stores it
 * on the article's cart item.
 */
using System;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Wrapper.Orders.Detail;

namespace MisaNor.UWP.Controls.Orders
{
    public sealed partial class FreeTypeComboBoxControl : UserControl
    {
        public FreeTypeComboBoxControl()
        {
            this.InitializeComponent();
        }

        private void MenuFlyoutItem_OnClick(object sender, RoutedEventArgs e)
        {
            // Returns without change when the control is not bound to an OrderListArticle or the
            // click came from something other than a MenuFlyoutItem.
            if (!(DataContext is OrderListArticle article)) return;
            if (!(sender is MenuFlyoutItem item)) return;

            article.ShoppingCartItem.FreeType =
                StringToFreeType(item.Name);
                
            // Runs only after the new type is stored, so the article sees the updated value.
            article.FreeTypeChanged();
        }

        /// <summary>
        /// The item's x:Name picks the type, ignoring case, so "KO" gives Contingent. Any other name
        /// throws.
        /// </summary>
        private FreeType StringToFreeType(string value)
        {
            var returnValue = value.ToLower() switch
            {
                "nr" => FreeType.FreeGood,
                "mu" => FreeType.Sample,
                "mi" => FreeType.SampleIntern,
                "ko" => FreeType.Contingent,
                "er" => FreeType.Replacement,
                _ => throw new ArgumentOutOfRangeException($"FreeTypeComboBoxControl->StringToFreeType::Unknown Type {value}")
            };
            return returnValue;
        }
    }
}
