/*
 * Summary row for the user management list that carries a title and a year. It raises change
 * notifications for Title and IsOpen and calls InitWrappers after ActYear is set. Unlike the
 * header, it has no number and is not ICloseable.
 */
using Prinonor.Common;
using MvvmCross.ViewModels;

namespace MisaNor.Core.Wrapper.Users
{
    public class UserManagementSummary : UserManagementWrapper, IVisibility
    {
        private string _title;
        private bool _isOpen;

        public bool ShowPrineroRed { get; set; }

        public bool IsVisible { get; set; }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        public bool IsOpen
        {
            get { return _isOpen; }
            set
            {
                _isOpen = value;
                RaisePropertyChanged(() => IsOpen);
            }
        }

        public UserManagementSummary(string title, int actYear)
        {
            Title = title;
            ShowPrineroRed = true;
            ActYear = actYear;
            // Starts visible but collapsed; IsVisible raises no change notification when it is
            // changed later.
            IsVisible = true;
            IsOpen = false;

            InitWrappers();
        }
    }
}
