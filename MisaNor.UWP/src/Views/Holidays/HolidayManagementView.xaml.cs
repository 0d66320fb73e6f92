/*
 * Code-behind for a holiday management page that hands user actions to its view model. Tapping a
 * request row opens its details through the view model's detail command. The button click first
 * asks for a month and year in a dialog, then either runs the CSV export command or shows a
 * wrong-date popup. The page's view model is read through a property typed as
 * HolidayManagementViewModel.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;
using MisaNor.Core.ViewModels.Holidays;
using MisaNor.Core.Wrapper.Holidays;
using MisaNor.UWP.Common.BasePages;
using MisaNor.UWP.Controls.Buttons;
using MisaNor.UWP.Controls.Dialog;

namespace MisaNor.UWP.Views.Holidays
{
    public sealed partial class HolidayManagementView : BasePage
    {
        public new HolidayManagementViewModel ViewModel
        {
            // The cast throws if the base page holds a view model of another type; a null view
            // model passes through as null.
            get => (HolidayManagementViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }

        public HolidayManagementView()
        {
            this.InitializeComponent();
        }

        private void HolidayRequest_OnTapped(object sender, TappedRoutedEventArgs e)
        {
            // The sender must be a Grid whose DataContext is a HolidayRequestWrapper, the row's
            // bound item; any other sender or context makes the tap do nothing.
            var senderAsTextblock = sender as Grid;
            if(senderAsTextblock == null){ return;}

            var vacationWrapper = senderAsTextblock.DataContext as HolidayRequestWrapper;

            if(vacationWrapper == null){return;}
            ViewModel.ShowHolidayDetailCommand.Execute(vacationWrapper);
        }

        private void HolidayRequest_OnHolding(object sender, HoldingRoutedEventArgs e)
        {
        }

        private void HolidayRequest_OnRightTap(object sender, RightTappedRoutedEventArgs e)
        {
        }

        private async void CustomButton_Click(object sender, EventArgs e)
        {
            var dialog = new ChooseMonthAndYearDialog();
        var result =  await dialog.ShowAsync();

        // The dialog's Month and Year are read only when ShowAsync returns true; a false result
        // shows the wrong-date popup instead of exporting.
        if (result)
        {
            // The chosen month and year are packed into one model because the export command takes
            // a single parameter.
            var monthAndYear = new Core.ViewModels.Holidays.Models.MonthAndYearForCsvExport
            {
                  Month = dialog.Month,
                  Year = dialog.Year
            };
            ViewModel.ExportHolidaysAsCsvCommand.Execute(monthAndYear);
        }
        else
        {
            ViewModel.ShowWrongDateSelectedPopup();
        }
           

        }
    }

   
}
