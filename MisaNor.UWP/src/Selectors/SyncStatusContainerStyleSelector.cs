/*
 * Styles list containers by synchronization state. Items that implement ISynchronizable are styled
 * from their SyncStatus, so items marked for deletion look different from the rest. Every other
 * item, including null, gets the standard article style. The chosen key is resolved from the
 * application resources, and the result is null if the key is not found or the resource is not a
 * Style.
 */
using System;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Models.Users;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;

namespace MisaNor.UWP.Selectors
{
    public class SyncStatusContainerStyleSelector : StyleSelector
    {
        protected override Style SelectStyleCore(object item, DependencyObject container)
        {
            var synchronizable = item as Core.Models.Synchronization.ISynchronizable;
            var styleName = string.Empty;
            object stylePointer = null;

            if (synchronizable != null)
            {
                // Both delete states get the deleted style; every other known status, including
                // Pending, gets the standard article style.
                switch (synchronizable.SyncStatus)
                {
                    case Core.Models.Synchronization.SynchronizationStatus.Ok:
                        styleName = "ShoppingCartContainerStyleArticle";
                        break;
                    case Core.Models.Synchronization.SynchronizationStatus.Updated:
                        styleName = "ShoppingCartContainerStyleArticle";
                        break;
                    case Core.Models.Synchronization.SynchronizationStatus.Inserted:
                        styleName = "ShoppingCartContainerStyleArticle";
                        break;
                    case Core.Models.Synchronization.SynchronizationStatus.DeleteAfterOk:
                    case Core.Models.Synchronization.SynchronizationStatus.DeleteAfterUpdate:
                        styleName = "SyncDeletedListViewItemStyle";
                        break;
                    case Core.Models.Synchronization.SynchronizationStatus.Pending:
                        styleName = "ShoppingCartContainerStyleArticle";
                        break;
                    default:
                        // A SyncStatus value with no case, for example an integer cast to the
                        // enum, throws from the selector instead of falling back to a style.
                        throw new ArgumentOutOfRangeException();
                }
            }
            else
            {
                // Items without synchronization state share the style used for the Ok, Updated,
                // Inserted and Pending statuses.
                styleName = "ShoppingCartContainerStyleArticle";
            }

            Windows.UI.Xaml.Application.Current.Resources.TryGetValue(styleName, out stylePointer);

            return stylePointer as Style;
        }
    }
}
