/*
 * Describes one navigation entry: a display name, an icon path, optional parameter values and, in
 * NavigationItem, the view-model type to open. The generic NavigationItem<TViewModel> fills that
 * type from its type argument, and its constraint makes the compiler check that the argument is a
 * class implementing IMvxViewModel.
 */
using System;
using MvvmCross.ViewModels;

namespace Prinonor.Common.MvvmCross.Navigation
{
    public class BaseNavigationItem
    {
        public string Name { get; set; }

        public string IconPath { get; set; }
        
        public object ParameterValues { get; set; }

        public BaseNavigationItem(string name, string iconPath, object parameterValues = null)
        {
            Name = name;
            IconPath = iconPath;
            ParameterValues = parameterValues;
        }
    }

    public class NavigationItem<TViewModel> : NavigationItem
        where TViewModel : class, IMvxViewModel
    {
        public NavigationItem(string name, string iconPath, object parameterValues = null) : base(name, iconPath, typeof(TViewModel), parameterValues)
        {
        }
    }

    public class NavigationItem : BaseNavigationItem
    {
        public Type ViewModel { get; set; }

        public NavigationItem(string name, string iconPath, Type viewModel, object parameterValues=null) : base(name, iconPath, parameterValues)
        {
            ViewModel = viewModel;
        }
    }
}
