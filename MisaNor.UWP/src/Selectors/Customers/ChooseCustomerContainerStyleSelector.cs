/*
 * Styles customer list containers by lock state. A Customer whose OrderLockId equals "01" gets
 * ChooseCustomerLockedStyle, any other Customer gets ChooseCustomerUnlockedStyle, and other items
 * keep DefaultListViewContainerStyle.
 */
using System;
using MisaNor.Core.Models.Articles;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Orders;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;

namespace MisaNor.UWP.Selectors.Customers
{
    public class ChooseCustomerContainerStyleSelector : StyleSelector
    {
        protected override Style SelectStyleCore(object item, DependencyObject container)
        {
            var customer = item as Customer;
            var targetStyle = "DefaultListViewContainerStyle";
            object sytlePointer = null;

            if (customer != null)
            {
                // The null check guards the Equals call, so a customer with no lock id is styled
                // as unlocked.
                targetStyle = customer.OrderLockId != null && customer.OrderLockId.Equals("01") 
                    ? "ChooseCustomerLockedStyle"
                    : "ChooseCustomerUnlockedStyle";
            }

            Windows.UI.Xaml.Application.Current.Resources.TryGetValue(targetStyle, out sytlePointer);

            return sytlePointer as Style;
        }
    }
}
