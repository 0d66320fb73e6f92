/*
 * Holds navigation entries grouped under string keys, plus a command that hands a chosen entry to
 * the subclass. Init fills NavigationItems from CreateNavigationItems and raises a change
 * notification for it, and until Init runs the property is null.
 */
using System.Collections.Generic;
using System.Linq;
using Prinonor.Common.MvvmCross.Navigation;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace Prinonor.Common.MvvmCross
{
    public abstract class GroupingNavigationViewModel : MvxViewModel
    {
        private IEnumerable<IGrouping<string, NavigationItem>> _navigationItems;
        private IMvxCommand _switchToViewCommand;

        protected abstract IEnumerable<IGrouping<string,NavigationItem>> CreateNavigationItems();
        
        public IEnumerable<IGrouping<string, NavigationItem>> NavigationItems
        {
            get => _navigationItems;
            set
            {
                _navigationItems = value;
                RaisePropertyChanged(() => NavigationItems);
            }
        }

        protected abstract void DoSwitchToView(NavigationItem item);

        public void Init()
        {
            NavigationItems = CreateNavigationItems();
        }

        public IMvxCommand SwitchToViewCommand
        {
            get
            {
                // The command is created on first read and then reused, so every binding gets the
                // same instance, and it passes its NavigationItem parameter to DoSwitchToView.
                _switchToViewCommand =
                    _switchToViewCommand ?? new MvxCommand<NavigationItem>(DoSwitchToView);
                return _switchToViewCommand;
            }
        }
    }
}
