using MisaNor.Core.Annotations;
using MisaNor.Core.Models.Articles;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Products;
using MisaNor.Core.ViewModels.Statistics;
using MvvmCross.ViewModels;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace MisaNor.Core.Wrapper.Statistics
{
    /// <summary>
    /// Header entry
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class StatisticHeader<T> : StatisticWrapper<T>, ICloseable where T : class
    {
        private bool _isOpen;

        /// <summary>
        /// Set to true if this header should be visible
        /// </summary>
        public bool IsOpen
        {
            get => _isOpen;
            set
            {
                _isOpen = value;

                // Opening a header also opens its parent, so the whole chain up to the root
                // becomes visible.
                if (Header != null && value)
                    Header.IsOpen = true;
                // Closing propagates to all descendants, but passes false so this header keeps its
                // own selection state.
                if (!value)
                    Closing(false);
            }
        }
        /// <summary>
        /// When the first header only AC Entries are loaded
        /// </summary>
        public bool ShowPrineroRed { get; set; }
        /// <summary>
        /// used to rebind when changing selected header
        /// </summary>
        public SalesStatisticsViewModel ViewModel { get; set; }
        /// <summary>
        /// if the Item is a ProductSection
        /// </summary>
        public bool IsProductSection => Item is ProductSection;
        /// <summary>
        /// if the Item is a Customer Group
        /// </summary>
        public bool IsCustomerGroup => Item is CustomerGroup;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="title"></param>
        /// <param name="id"></param>
        /// <param name="item"></param>
        /// <param name="header"></param>
        public StatisticHeader(string title, string id, T item, StatisticHeader<T> header = null) : base(id, title, item, header)
        {
            // Headers start closed, so the children stay hidden until the header is opened or a
            // child is selected.
            IsOpen = false;
            ShowPrineroRed = true;

            // Headers own a child list, unlike entries, whose Children stays null.
            Children = new List<StatisticWrapper<T>>();
        }
    }
}
