/*
 * Backs a row of preset option buttons. The constructor turns a list of option strings into items
 * with a separator item between neighbours. The view drives ItemClickCommand and
 * SizeChangedCommand, and Select marks one option as selected. Clicks are only forwarded to the
 * OptionSelected event, so selection changes only through Select. On resize, each option gets an
 * equal share of the width while separators get a fixed width.
 */
using pdftron.PDF.Tools.Controls.ViewModels.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using Windows.UI.Input;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace pdftron.PDF.Tools.Controls.ViewModels
{
    public class PresetButtonViewModel : ViewModelBase
    {
        /// <summary>
        /// Width assigned to every separator item in SizeChangedCommandImpl.
        /// </summary>
        private const double SeparatorWidth = 1.0;

        public ObservableCollection<PresetButtonItem> Items { get; private set; }

        public RelayCommand ItemClickCommand { get; private set; }
        public RelayCommand SizeChangedCommand { get; private set; }
        public ColumnDefinitionCollection ColumnDefs { get; private set; }

        /// <summary>
        /// Starts with an empty handler, so the Invoke in ItemClickCommandImpl has a delegate to
        /// call even when nobody has subscribed.
        /// </summary>
        public event OptionSelectedDelegate OptionSelected = new OptionSelectedDelegate((string b) => { } );

        public delegate void OptionSelectedDelegate(string option);

        /// <summary>
        /// The item last marked selected by Select, or null; Select reads it to clear the previous
        /// choice before marking a new one.
        /// </summary>
        PresetButtonItem _SelectedButton = null;

        /// <summary>
        /// Constructor for PresetButtonViewModel
        /// </summary>
        /// <param name="options">A IList of options</param>
        public PresetButtonViewModel(IList<string> options)
        {
            this.ItemClickCommand = new RelayCommand(this.ItemClickCommandImpl);
            this.SizeChangedCommand = new RelayCommand(this.SizeChangedCommandImpl);
            this.Items = new ObservableCollection<PresetButtonItem>();

            foreach (string item in options)
            {
                // A separator goes before every option except the first, so ["A","B","C"] yields
                // A, separator, B, separator, C, which is five items. A null or empty option
                // string also becomes a separator item.
                if (this.Items.Count > 0) 
                {
                    this.Items.Add(new PresetButtonItem(null));
                }
                this.Items.Add(new PresetButtonItem(item));
            }
        }

        public void Select(string val)
        {
            // val is dereferenced here and below, so it must not be null. Selecting the already
            // selected option leaves its state untouched.
            if (_SelectedButton != null && !val.Equals(_SelectedButton.Option))
            {
                _SelectedButton.SelectedStatus = PresetButtonItem.SelectionState.notselected;
                _SelectedButton = null;
            }

            // The loop does not stop at the first match, so with duplicate option strings every
            // match is marked selected and the last one is kept in _SelectedButton.
            foreach (PresetButtonItem item in this.Items)
            {
                if (item.IsOption)
                {
                    string title = item.Option;
                    if (val.Equals(title))
                    {
                        _SelectedButton = item;
                        _SelectedButton.SelectedStatus = PresetButtonItem.SelectionState.selected;
                    }
                }
            }
        }

        /// <summary>
        /// The PresetButton option is presented as individual button(s). The width of which is divided up
        /// so that equal area of the space is given to all the PresetButton option(s).
        /// see PresetButtonItem.ItemWidth
        /// </summary>
        public class PresetButtonItem:ViewModelBase
        {
            public enum SelectionState { selected, notselected }
            SelectionState _SelectedStatus = SelectionState.notselected;
            public SelectionState SelectedStatus
            {
                get { return _SelectedStatus; }
                set
                {
                    if (value != _SelectedStatus)
                    {
                        _SelectedStatus = value;
                        RaisePropertyChanged("SelectedStatus");
                    }
                }
            }

            public bool IsOption { get { return _IsOption; } }
            public bool IsSeparator { get { return !_IsOption; } }
            private bool _IsOption = true;

            public string Option { get; set; }

            private double _ItemWidth = 0;
            public double ItemWidth
            {
                get { return _ItemWidth; }
                set
                {
                    // Zero or negative widths are ignored and the previous width is kept, e.g.
                    // when the new size is smaller than the number of options.
                    if (this._ItemWidth != value && value > 0)
                    {
                        this._ItemWidth = value;
                        this.RaisePropertyChanged("ItemWidth");
                    }
                }
            }


            public PresetButtonItem(string content)
            {
                // Null or empty content makes a separator whose Option stays null.
                if (!String.IsNullOrEmpty(content))
                {
                    _IsOption = true;
                    this.Option = content;
                }
                else
                {
                    _IsOption = false;
                }
            }
        }

        private void ItemClickCommandImpl(object content)
        {
            string str = content as string;
            // Non-string or whitespace-only parameters raise no event.
            if (!String.IsNullOrWhiteSpace(str))
            {
                // invoke callback
                this.OptionSelected.Invoke(str);
            }
        }

        private void SizeChangedCommandImpl(object sizeArgs)
        {
            SizeChangedEventArgs args = sizeArgs as SizeChangedEventArgs;

            // Recovers the option count from the alternating option/separator layout: 5 items give
            // (5+1)/2 = 3.
            var elemsCount = (this.Items.Count + 1) / 2;
            // One unit per option is subtracted before dividing. For example, a width of 303 with
            // 3 options gives (303-3)/3 = 100 per option.
            var width = (args.NewSize.Width - elemsCount) / elemsCount;

            foreach (PresetButtonItem c in this.Items)
            {
                if (c.IsOption)
                {
                    c.ItemWidth = width;
                }
                else
                {
                    c.ItemWidth = SeparatorWidth;
                }
            }
        }

    }
}
