using MisaNor.Core.Models.Orders;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using System;

namespace MisaNor.Core.Wrapper.Orders.Management
{
    /// <summary>
    /// The base template for the shopping cart at
    /// the bill management.
    /// </summary>
    public abstract class BillShoppingCartTemplate : MvxNotifyPropertyChanged, IVisibility
    {
        private DateTime _date;

        /// <summary>
        /// Gets or sets the date for this item.
        /// </summary>
        /// <remarks>WITHOUT TIME</remarks>
        public DateTime Date
        {
            // The time part is dropped on both get and set, so entries from the same day compare
            // equal.
            get => _date.Date;
            set
            {
                _date = value.Date;
                RaisePropertyChanged(() => Date);
            }
        }

        /// <summary>
        /// Initializes the new instance of the <see cref="BillShoppingCartTemplate"/>-class.
        /// </summary>
        /// <param name="date">The date of the shopping cart item.</param>
        protected BillShoppingCartTemplate(DateTime date)
        {
            // The constructor writes the field directly without stripping the time, which is why
            // the getter also takes only the date.
            _date = date;
        }

        /// <inheritdoc />
        public abstract bool IsVisible { get; set; }
    }
}
