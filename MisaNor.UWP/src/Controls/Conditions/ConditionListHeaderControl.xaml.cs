/*
 * Stores the view model for a condition list header as a dependency property, so it can be set or
 * bound from XAML. Construction only loads the markup.
 */
using Prinonor.Common.Debugging;
using MisaNor.Core.Wrapper.Conditions;
using MisaNor.UWP.Controls.Buttons;
using MisaNor.UWP.Views;
using MvvmCross.Platforms.Uap.Views;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using MisaNor.Core.ViewModels.CustomerConditions;

namespace MisaNor.UWP.Controls.Conditions
{
    public sealed partial class ConditionListHeaderControl
    {
        /// <summary>
        /// Defaults to null and has no change callback, so setting it only stores the value and
        /// updates bindings.
        /// </summary>
        public static readonly DependencyProperty ConditionViewModelProperty =
            DependencyProperty.Register("ConditionViewModel", typeof(BaseConditionsViewModel),
                typeof(ConditionListHeaderControl),
                new PropertyMetadata(null));

        public BaseConditionsViewModel ConditionViewModel
        {
            get => (BaseConditionsViewModel) GetValue(ConditionViewModelProperty);
            set => SetValue(ConditionViewModelProperty, value);
        }

        public ConditionListHeaderControl()
        {
            InitializeComponent();
        }
    }
}
