/*
 * Generic tree node for condition lists that wraps an item with an id and title, may sit under a
 * ConditionHeader<T> and may own Children. The header gates both visibility and selection, so a
 * closed header hides and deselects its nodes without touching their stored flags. Closing and
 * GetIds recurse through Children and cover the whole subtree.
 */
using MisaNor.Core.Extensions.Models.Conditions;
using MisaNor.Core.ViewModels.CustomerConditions;
using MvvmCross.ViewModels;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace MisaNor.Core.Wrapper.Conditions
{
    public abstract class ConditionWrapper<T> : MvxNotifyPropertyChanged, IVisibility where T : class
    {
        private bool _isSelected;
        public bool IsVisible {
            get => Header is null || Header.IsVisible && Header.IsOpen;
            set { }
        }
        public BaseConditionsViewModel ViewModel { get; set; }
        public string Id { get; protected set; }
        public int Depth => this.GetDepth();
        public bool IsSelected {
            // The stored flag is masked by the header, so a node selected under a closed header
            // reads false until the header opens again.
            get => Header is null ? _isSelected : Header.IsOpen && _isSelected;
            set
            {
                _isSelected = value;
                // Selecting opens the header so the selection becomes visible; deselecting leaves
                // the header open.
                if (Header is not null && value) Header.IsOpen = true;
                RaisePropertyChanged(() => IsSelected);
            }
        }
        public T Item { get; protected set; }
        public string Title { get; set; }
        public ConditionHeader<T> Header { get; protected set; }
        public List<ConditionWrapper<T>> Children { get; set; }
        /// <summary>
        /// Non-numeric ids map to int.MaxValue, so they rank after every numeric id.
        /// </summary>
        public int ParsedId => int.TryParse(Id, out int result) ? result : int.MaxValue;
        protected ConditionWrapper(string id, string title, T item, ConditionHeader<T> header)
        {
            Id = id;
            Title = title;
            Item = item;
            Header = header;
        }
        public void Closing(bool changeSelectState = true)
        {
            if (changeSelectState) IsSelected = false;
            if (Children is null) return;
            foreach (var child in Children) { child.Closing(); }
        }
        public List<string> GetIds()
        {
            if (Children is null) return new List<string> { Id };
            List<string> result = new() { Id };
            foreach (var child in Children)
            {
                result.AddRange(child.GetIds());
            }
            return result;
        }
    }
}
