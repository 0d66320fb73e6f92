/*
 * Group node of the conditions tree that owns a child list and an open state. Opening a header
 * walks up the parent chain, because each parent's IsOpen setter opens its own parent in turn.
 * Closing calls Closing(false) and leaves the parents as they are.
 */
using System.Collections.Generic;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Products;
using MvvmCross.ViewModels;

namespace MisaNor.Core.Wrapper.Conditions
{
    public class ConditionHeader<T> : ConditionWrapper<T>, ICloseable where T : class
    {
        #region Properties

        bool _isOpen;
        public bool IsOpen
        {
            get { return _isOpen; }
            set
            {
                _isOpen = value;
                if (Header != null && value)
                    Header.IsOpen = true;
                if (!value)
                    Closing(false);
            }
        }

        //Damit der Wrapper Rot anzeigt
        public bool ShowPrineroRed { get; set; }

        public bool IsProductSection => Item is ProductSection;
        public bool IsCustomerGroup => Item is CustomerGroup;

        #endregion

        #region Ctor

        public ConditionHeader(string title, string id, T item, ConditionHeader<T> header = null) : base(id, title, item, header)
        {
            // Assigning false here runs the setter, so Closing(false) already runs during
            // construction, after the base constructor has set Header.
            this.IsOpen = false;
            ShowPrineroRed = true;
            this.Children = new List<ConditionWrapper<T>>();
        }

        #endregion

    }
}
