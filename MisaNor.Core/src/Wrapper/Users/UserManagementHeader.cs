/*
 * Header row that groups UserManagementUser rows in the user management list. Those rows report
 * themselves visible only while the header is both visible and open, so toggling IsOpen collapses
 * or expands them. Title and IsOpen raise change notifications, but IsVisible and ShowPrineroRed
 * do not. Both constructors call InitWrappers last, after the header's own fields are set.
 */
using System.Linq.Expressions;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Services.Customers;
using MisaNor.Core.Services.Users;
using Prinonor.Common;
using Prinonor.Common.MvvmCross;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Newtonsoft.Json;

namespace MisaNor.Core.Wrapper.Users
{
    public class UserManagementHeader : UserManagementWrapper, ICloseable, IVisibility
    {
        private bool _isOpen;
        private string _title;

        public bool IsOpen
        {
            get { return _isOpen; }
            set
            {
                _isOpen = value;
                RaisePropertyChanged(() => IsOpen);
            }
        }

        public bool ShowPrineroRed { get; set; }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        public int HeaderNumber { get; set; }

        /// <summary>
        /// The numbered-only header starts open with an empty title and does not assign ActYear.
        /// </summary>
        public UserManagementHeader(int number)
        {
            Title = string.Empty;
            IsOpen = true;
            IsVisible = true;
            HeaderNumber = number;
            ShowPrineroRed = true;

            InitWrappers();
        }

        /// <summary>
        /// A titled header starts collapsed.
        /// </summary>
        public UserManagementHeader(string title, int number, int actYear)
        {
            Title = title;
            IsOpen = false;
            IsVisible = true;
            HeaderNumber = number;
            ShowPrineroRed = true;
            ActYear = actYear;

            InitWrappers();
        }

        public bool IsVisible { get; set; }
    }
}
