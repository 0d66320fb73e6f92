/*
 * Hides a money field when the value equals new Money(0); every other value is Visible.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;
using NodaMoney;
using Windows.UI.Xaml;

namespace MisaNor.UWP.Converters
{
    public class MoneyToVisibilityConverter : MvxValueConverter<Money, Visibility>
    {
        protected override Visibility Convert(Money value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value.Equals(new Money(0)))
            {
                return Visibility.Collapsed;
            }

            return Visibility.Visible;
        }
    }
}
