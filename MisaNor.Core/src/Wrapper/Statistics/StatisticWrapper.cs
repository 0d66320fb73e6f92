using MisaNor.Core.Extensions;
using MisaNor.Core.Extensions.Models.Statistics;
using MisaNor.Core.Models.Articles;
using Prinonor.Common.Debugging;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace MisaNor.Core.Wrapper.Statistics
{
	/// <summary>
	/// Abstract Class that Wrapps the entry
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public abstract class StatisticWrapper<T> : MvxNotifyPropertyChanged,IVisibility where T : class
	{
        /// <summary>
        /// identifier
        /// </summary>
        public string Id { get; protected set; }
		/// <summary>
		/// Visibility depending on the header
		/// </summary>
		public bool IsVisible { get => Header == null || Header.IsVisible && Header.IsOpen; set { } }
		/// <summary>
		/// Level of this item (0,1,2)
		/// </summary>
        public int Depth => this.GetDepth();
		/// <summary>
		/// set to true when this entry is selected
		/// </summary>
        public bool IsSelected
        {
            // A child counts as selected only while its header is open, so closing a header hides
            // its selection without clearing the stored flag.
            get => Header == null ? _isSelected : Header.IsOpen && _isSelected;
            set
            {
                _isSelected = value;
                // Selecting an item opens its header, which in turn opens the headers above it.
                if (Header!=null && value)
                    Header.IsOpen = true;
				RaisePropertyChanged(() => IsSelected);
            }
        }
		/// <summary>
		/// The Item
		/// </summary>
        public T Item { get; protected set; }
		/// <summary>
		/// The Title
		/// </summary>
        public string Title { get; set; }		/// <summary>
		/// The embedding Header
		/// </summary>
		public StatisticHeader<T> Header { get; protected set; }
        private bool _isSelected;
		/// <summary>
		/// List of children
		/// </summary>
        public List<StatisticWrapper<T>> Children { get; set; }
		/// <summary>
		/// Parsed Identifier
		/// </summary>
        public int ParsedId
        {
            get
            {
                int num = 0;
                // Ids that are not integers sort last by mapping to int.MaxValue.
                return int.TryParse(Id, out num) ? num : int.MaxValue;
            }
        }
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="id"></param>
		/// <param name="title"></param>
		/// <param name="item"></param>
		/// <param name="header"></param>
        protected StatisticWrapper(string id, string title, T item, StatisticHeader<T> header)
        {
            Id = id;
            Title = title;
            Item = item;
            Header = header;
        }
		/// <summary>
		/// Closing the header and all its children
		/// </summary>
        public void Closing(bool changeSelectState = true)
        {
            // Only nested nodes are deselected; the node on which Closing(false) is called keeps
            // its selection.
            if(changeSelectState)
                IsSelected = false;
            if (Children == null)
                return;
            foreach (var obj in Children)
            {
                obj.Closing();
            }
        }
		/// <summary>
		/// Get the Ids of all assigned Items
		/// </summary>
		/// <returns></returns>
        public List<string> GetIds()
        {
            // Returns this Id followed by all descendant Ids in depth-first order; a leaf yields
            // only its own Id.
            if (Children == null)
                return (new List<string> { Id });
            var lst = new List<string> { Id };
            foreach (var child in Children)
            {
                lst.AddRange(child.GetIds());
            }
            return lst;
        }
    }
}
