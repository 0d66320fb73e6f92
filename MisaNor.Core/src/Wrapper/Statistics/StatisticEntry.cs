using MisaNor.Core.Models.Customers;
using System.Linq.Expressions;

namespace MisaNor.Core.Wrapper.Statistics
{
	/// <summary>
	/// New vm based entry
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public class StatisticEntry<T> : StatisticWrapper<T> where T : class
	{
		private bool _showCustomerIcon;

		/// <summary>
		/// Set to true if it is a Customer entry
		/// </summary>
		public bool ShowCustomerIcon
		{
			get => _showCustomerIcon;
			set
			{
				_showCustomerIcon = value;
				RaisePropertyChanged(()=> ShowCustomerIcon);
			}
		}
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="title"></param>
		/// <param name="id"></param>
		/// <param name="item"></param>
		/// <param name="header"></param>
        public StatisticEntry(string title, string id, T item, StatisticHeader<T> header) : base(id, title, item, header)
        {
            // The icon flag is true only when the wrapped item is a Customer; any other T leaves
            // it false.
            ShowCustomerIcon = (item as Customer) != null;
            // Entries are leaves of the statistic tree: a null Children list makes Closing and
            // GetIds stop at this node.
            Children = null;
        }
    }
}
