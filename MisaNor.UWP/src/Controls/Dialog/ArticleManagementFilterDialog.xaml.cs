/*
 * Shows a popup filter for the article list and reports when it finishes through the task that
 * ShowAsync returns. The constructor that takes a list sets the favourite checkbox from those
 * filters. ShowAsync then sizes the overlay to the window, opens the popup and returns a new task.
 * Filter builds a new filter list from the checkbox, passes it to the ArticleManagementViewModel
 * in DataContext and closes. Close completes the task with false after both Filter and Cancel, so
 * the awaited value does not tell which button was pressed.
 */
using MisaNor.Core.Filter;
using MisaNor.Core.Filter.ArticleManagement;
using MisaNor.Core.ViewModels.Articles;
using MisaNor.Core.Wrapper.Articles;
using Prinonor.Common.Debugging;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;
using UserControl = Windows.UI.Xaml.Controls.UserControl;

namespace MisaNor.UWP.Controls.Dialog
{
    public sealed partial class ArticleManagementFilterDialog : UserControl
    {
        private TaskCompletionSource<bool> _taskCompletionSource;

        private List<BaseFilter<ArticleTemplate>> _filters;

        public ArticleManagementFilterDialog()
        {
            InitializeComponent();
        }

        public ArticleManagementFilterDialog(List<BaseFilter<ArticleTemplate>> filters)
        {
            _filters = filters;
            InitializeComponent();
            InitFilters();
        }

        private void InitFilters()
        {
            // The box is checked only when the list is non-null and holds at least one
            // FavouriteArticleFilter; other filter kinds have no effect on it.
            ShowFavouriteArticlesCheckBox.IsChecked = _filters != null && _filters.Count > 0 && _filters.FirstOrDefault(item => item is FavouriteArticleFilter) != null;
        }

        public void InitFields()
        {
            Rectangle1.Height = Window.Current.Bounds.Height;
            Rectangle1.Width = Window.Current.Bounds.Width;
            ContentStackPanel.Width = Window.Current.Bounds.Width / 2;
        }

        private void Filter()
        {
            if (!(DataContext is ArticleManagementViewModel viewModel))
            {
                Logger.Log("DataContext is not ArticleManagementViewModel");
                return;
            }

            // A new list is built here, so the list passed to the constructor is left unchanged.
            _filters = new List<BaseFilter<ArticleTemplate>>();

            if (ShowFavouriteArticlesCheckBox.IsChecked.Value)
            {
                _filters.Add(new FavouriteArticleFilter());
            }

            viewModel.ApplyFilter(_filters);
            Close();
        }

        private void Cancel_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Filter_OnClick(object sender, RoutedEventArgs e)
        {
            Filter();
        }

        public void Close()
        {
            // TrySetResult succeeds only once per task, so a second Close before the next
            // ShowAsync does not touch the popup again.
            if (_taskCompletionSource.TrySetResult(false))
            {
                Main.IsOpen = false;
            }
        }

        public Task<bool> ShowAsync()
        {
            InitFields();
            Main.IsOpen = true;
            _taskCompletionSource = new TaskCompletionSource<bool>();
            return _taskCompletionSource.Task;
        }
    }
}
