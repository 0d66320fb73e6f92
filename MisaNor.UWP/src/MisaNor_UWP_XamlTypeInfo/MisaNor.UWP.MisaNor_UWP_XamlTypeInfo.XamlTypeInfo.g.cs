#pragma warning disable 1591

namespace MisaNor.UWP.MisaNor_UWP_XamlTypeInfo
{
    internal partial class XamlTypeInfoProvider
    {
        // Property Setter Functions
        private void set_357_TimesList_Times(object instance, object Value)
        {
            global::MisaNor.UWP.TimePicker.Controls.TimesList that = (global::MisaNor.UWP.TimePicker.Controls.TimesList)instance;

            that.Times = (global::System.Collections.Generic.List<global::MisaNor.Core.TimePicker.Models.Time.TimePickerValueItem>)Value;
        }


        // Property Getter Functions
        private object get_358_TimePickerValueItem_Value(object instance)
        {
            global::MisaNor.Core.TimePicker.Models.Time.TimePickerValueItem that = (global::MisaNor.Core.TimePicker.Models.Time.TimePickerValueItem)instance;

            return that.Value;
        }


        // Property Setter Functions
        private void set_358_TimePickerValueItem_Value(object instance, object Value)
        {
            global::MisaNor.Core.TimePicker.Models.Time.TimePickerValueItem that = (global::MisaNor.Core.TimePicker.Models.Time.TimePickerValueItem)instance;

            that.Value = (int)Value;
        }


        // Property Getter Functions
        private object get_359_TimePickerValueItem_Colors(object instance)
        {
            global::MisaNor.Core.TimePicker.Models.Time.TimePickerValueItem that = (global::MisaNor.Core.TimePicker.Models.Time.TimePickerValueItem)instance;

            return that.Colors;
        }


        // Property Setter Functions
        private void set_359_TimePickerValueItem_Colors(object instance, object Value)
        {
            global::MisaNor.Core.TimePicker.Models.Time.TimePickerValueItem that = (global::MisaNor.Core.TimePicker.Models.Time.TimePickerValueItem)instance;

            that.Colors = (global::MisaNor.Core.TimePicker.Models.TimePickerColors)Value;
        }


        // Property Getter Functions
        private object get_360_TimePickerValueItem_EditingActive(object instance)
        {
            global::MisaNor.Core.TimePicker.Models.Time.TimePickerValueItem that = (global::MisaNor.Core.TimePicker.Models.Time.TimePickerValueItem)instance;

            return that.EditingActive;
        }


        // Property Setter Functions
        private void set_360_TimePickerValueItem_EditingActive(object instance, object Value)
        {
            global::MisaNor.Core.TimePicker.Models.Time.TimePickerValueItem that = (global::MisaNor.Core.TimePicker.Models.Time.TimePickerValueItem)instance;

            that.EditingActive = (bool)Value;
        }


        // Property Getter Functions
        private object get_361_TimePickerValueItem_ValueText(object instance)
        {
            global::MisaNor.Core.TimePicker.Models.Time.TimePickerValueItem that = (global::MisaNor.Core.TimePicker.Models.Time.TimePickerValueItem)instance;

            return that.ValueText;
        }


        // Property Setter Functions
        private void set_361_TimePickerValueItem_ValueText(object instance, object Value)
        {
            global::MisaNor.Core.TimePicker.Models.Time.TimePickerValueItem that = (global::MisaNor.Core.TimePicker.Models.Time.TimePickerValueItem)instance;

            that.ValueText = (string)Value;
        }


        // Property Getter Functions
        private object get_362_TimesList_SelectedTime(object instance)
        {
            global::MisaNor.UWP.TimePicker.Controls.TimesList that = (global::MisaNor.UWP.TimePicker.Controls.TimesList)instance;

            return that.SelectedTime;
        }


        // Property Setter Functions
        private void set_362_TimesList_SelectedTime(object instance, object Value)
        {
            global::MisaNor.UWP.TimePicker.Controls.TimesList that = (global::MisaNor.UWP.TimePicker.Controls.TimesList)instance;

            that.SelectedTime = (global::MisaNor.Core.TimePicker.Models.Time.TimePickerValueItem)Value;
        }


        // Property Getter Functions
        private object get_363_TimesList_ListVisibility(object instance)
        {
            global::MisaNor.UWP.TimePicker.Controls.TimesList that = (global::MisaNor.UWP.TimePicker.Controls.TimesList)instance;

            return that.ListVisibility;
        }


        // Property Setter Functions
        private void set_363_TimesList_ListVisibility(object instance, object Value)
        {
            global::MisaNor.UWP.TimePicker.Controls.TimesList that = (global::MisaNor.UWP.TimePicker.Controls.TimesList)instance;

            that.ListVisibility = (global::Windows.UI.Xaml.Visibility)Value;
        }


        // Property Getter Functions
        private object get_364_TimePickerElement_BaseTime(object instance)
        {
            global::MisaNor.UWP.TimePicker.Controls.TimePickerElement that = (global::MisaNor.UWP.TimePicker.Controls.TimePickerElement)instance;

            return that.BaseTime;
        }


        // Property Setter Functions
        private void set_364_TimePickerElement_BaseTime(object instance, object Value)
        {
            global::MisaNor.UWP.TimePicker.Controls.TimePickerElement that = (global::MisaNor.UWP.TimePicker.Controls.TimePickerElement)instance;

            that.BaseTime = (global::MisaNor.Core.TimePicker.Models.Time.BaseTime)Value;
        }


        // Property Getter Functions
        private object get_365_TimePickerElement_ParentControl(object instance)
        {
            global::MisaNor.UWP.TimePicker.Controls.TimePickerElement that = (global::MisaNor.UWP.TimePicker.Controls.TimePickerElement)instance;

            return that.ParentControl;
        }


        // Property Setter Functions
        private void set_365_TimePickerElement_ParentControl(object instance, object Value)
        {
            global::MisaNor.UWP.TimePicker.Controls.TimePickerElement that = (global::MisaNor.UWP.TimePicker.Controls.TimePickerElement)instance;

            that.ParentControl = (global::MisaNor.UWP.TimePicker.Controls.TimePickerControl)Value;
        }


        // Property Getter Functions
        private object get_366_LoopItemsPanel_Scrollable(object instance)
        {
            global::MisaNor.UWP.TimePicker.Controls.LoopItemsPanel that = (global::MisaNor.UWP.TimePicker.Controls.LoopItemsPanel)instance;

            return that.Scrollable;
        }


        // Property Setter Functions
        private void set_366_LoopItemsPanel_Scrollable(object instance, object Value)
        {
            global::MisaNor.UWP.TimePicker.Controls.LoopItemsPanel that = (global::MisaNor.UWP.TimePicker.Controls.LoopItemsPanel)instance;

            that.Scrollable = (bool)Value;
        }


        // Property Getter Functions
        private object get_367_LoopItemsPanel_ValueManualySetted(object instance)
        {
            global::MisaNor.UWP.TimePicker.Controls.LoopItemsPanel that = (global::MisaNor.UWP.TimePicker.Controls.LoopItemsPanel)instance;

            return that.ValueManualySetted;
        }


        // Property Setter Functions
        private void set_367_LoopItemsPanel_ValueManualySetted(object instance, object Value)
        {
            global::MisaNor.UWP.TimePicker.Controls.LoopItemsPanel that = (global::MisaNor.UWP.TimePicker.Controls.LoopItemsPanel)instance;

            that.ValueManualySetted = (bool)Value;
        }


        // Property Getter Functions
        private object get_368_BasePage_BaseViewModel(object instance)
        {
            global::MisaNor.UWP.Common.BasePages.BasePage that = (global::MisaNor.UWP.Common.BasePages.BasePage)instance;

            return that.BaseViewModel;
        }


        // Property Setter Functions
        private void set_368_BasePage_BaseViewModel(object instance, object Value)
        {
            global::MisaNor.UWP.Common.BasePages.BasePage that = (global::MisaNor.UWP.Common.BasePages.BasePage)instance;

            that.BaseViewModel = (global::MisaNor.Core.ViewModels.Navigation.BaseNavigationViewModel)Value;
        }


        // Property Getter Functions
        private object get_369_BasePage_ShowsSimpleLoadingDialog(object instance)
        {
            global::MisaNor.UWP.Common.BasePages.BasePage that = (global::MisaNor.UWP.Common.BasePages.BasePage)instance;

            return that.ShowsSimpleLoadingDialog;
        }


        // Property Setter Functions
        private void set_369_BasePage_ShowsSimpleLoadingDialog(object instance, object Value)
        {
            global::MisaNor.UWP.Common.BasePages.BasePage that = (global::MisaNor.UWP.Common.BasePages.BasePage)instance;

            that.ShowsSimpleLoadingDialog = (bool)Value;
        }


        // Property Getter Functions
        private object get_370_BasePage_ShowsSimpleSavingDialog(object instance)
        {
            global::MisaNor.UWP.Common.BasePages.BasePage that = (global::MisaNor.UWP.Common.BasePages.BasePage)instance;

            return that.ShowsSimpleSavingDialog;
        }


        // Property Setter Functions
        private void set_370_BasePage_ShowsSimpleSavingDialog(object instance, object Value)
        {
            global::MisaNor.UWP.Common.BasePages.BasePage that = (global::MisaNor.UWP.Common.BasePages.BasePage)instance;

            that.ShowsSimpleSavingDialog = (bool)Value;
        }


        // Property Getter Functions
        private object get_371_MvxWindowsPage_WrappedFrame(object instance)
        {
            global::MvvmCross.Platforms.Uap.Views.MvxWindowsPage that = (global::MvvmCross.Platforms.Uap.Views.MvxWindowsPage)instance;

            return that.WrappedFrame;
        }


        // Property Getter Functions
        private object get_372_MvxWindowsPage_ViewModel(object instance)
        {
            global::MvvmCross.Platforms.Uap.Views.MvxWindowsPage that = (global::MvvmCross.Platforms.Uap.Views.MvxWindowsPage)instance;

            return that.ViewModel;
        }


        // Property Setter Functions
        private void set_372_MvxWindowsPage_ViewModel(object instance, object Value)
        {
            global::MvvmCross.Platforms.Uap.Views.MvxWindowsPage that = (global::MvvmCross.Platforms.Uap.Views.MvxWindowsPage)instance;

            that.ViewModel = (global::MvvmCross.ViewModels.IMvxViewModel)Value;
        }


        // Attached Property Getter Functions
        private object get_373_WebViewExtensions_Html(object instance)
        {
            return global::MisaNor.UWP.Extensions.WebViewExtensions.GetHtml((global::Windows.UI.Xaml.DependencyObject)instance);
        }


        // Attached Property Setter Functions
        private void set_373_WebViewExtensions_Html(object instance, object Value)
        {
            global::MisaNor.UWP.Extensions.WebViewExtensions.SetHtml((global::Windows.UI.Xaml.DependencyObject)instance, (string)Value);
        }


        // Property Getter Functions
        private object get_374_ArticleDetailView_ViewModel(object instance)
        {
            global::MisaNor.UWP.Views.Articles.ArticleDetailView that = (global::MisaNor.UWP.Views.Articles.ArticleDetailView)instance;

            return that.ViewModel;
        }


        // Property Setter Functions
        private void set_374_ArticleDetailView_ViewModel(object instance, object Value)
        {
            global::MisaNor.UWP.Views.Articles.ArticleDetailView that = (global::MisaNor.UWP.Views.Articles.ArticleDetailView)instance;

            that.ViewModel = (global::MisaNor.Core.ViewModels.Articles.ArticleDetailViewModel)Value;
        }


        // Property Getter Functions
        private object get_375_ArticleHistoryView_ViewModel(object instance)
        {
            global::MisaNor.UWP.Views.Articles.ArticleHistoryView that = (global::MisaNor.UWP.Views.Articles.ArticleHistoryView)instance;

            return that.ViewModel;
        }


        // Property Setter Functions
        private void set_375_ArticleHistoryView_ViewModel(object instance, object Value)
        {
            global::MisaNor.UWP.Views.Articles.ArticleHistoryView that = (global::MisaNor.UWP.Views.Articles.ArticleHistoryView)instance;

            that.ViewModel = (global::MisaNor.Core.ViewModels.Articles.ArticleHistoryViewModel)Value;
        }


        // Property Getter Functions
        private object get_376_ArticleManagementView_ViewModel(object instance)
        {
            global::MisaNor.UWP.Views.Articles.ArticleManagementView that = (global::MisaNor.UWP.Views.Articles.ArticleManagementView)instance;

            return that.ViewModel;
        }


        // Property Setter Functions
        private void set_376_ArticleManagementView_ViewModel(object instance, object Value)
        {
            global::MisaNor.UWP.Views.Articles.ArticleManagementView that = (global::MisaNor.UWP.Views.Articles.ArticleManagementView)instance;

            that.ViewModel = (global::MisaNor.Core.ViewModels.Articles.ArticleManagementViewModel)Value;
        }


        // Property Getter Functions
        private object get_377_ArticleMediaFlipView_ViewModel(object instance)
        {
            global::MisaNor.UWP.Views.Articles.ArticleMediaFlipView that = (global::MisaNor.UWP.Views.Articles.ArticleMediaFlipView)instance;

            return that.ViewModel;
        }


        // Property Setter Functions
        private void set_377_ArticleMediaFlipView_ViewModel(object instance, object Value)
        {
            global::MisaNor.UWP.Views.Articles.ArticleMediaFlipView that = (global::MisaNor.UWP.Views.Articles.ArticleMediaFlipView)instance;

            that.ViewModel = (global::MisaNor.Core.ViewModels.Articles.ArticleMediaFlipViewModel)Value;
        }


        // Property Getter Functions
        private object get_378_BonusAgreementView_ViewModel(object instance)
        {
            global::MisaNor.UWP.Views.BonusAgreement.BonusAgreementView that = (global::MisaNor.UWP.Views.BonusAgreement.BonusAgreementView)instance;

            return that.ViewModel;
        }


        // Property Setter Functions
        private void set_378_BonusAgreementView_ViewModel(object instance, object Value)
        {
            global::MisaNor.UWP.Views.BonusAgreement.BonusAgreementView that = (global::MisaNor.UWP.Views.BonusAgreement.BonusAgreementView)instance;

            that.ViewModel = (global::MisaNor.Core.ViewModels.BonusAgreement.BonusAgreementViewModel)Value;
        }


        // Property Getter Functions
        private object get_379_BaseConditionsView_ViewModel(object instance)
        {
            global::MisaNor.UWP.Views.CustomerConditions.BaseConditionsView that = (global::MisaNor.UWP.Views.CustomerConditions.BaseConditionsView)instance;

            return that.ViewModel;
        }


        // Property Setter Functions
        private void set_379_BaseConditionsView_ViewModel(object instance, object Value)
        {
            global::MisaNor.UWP.Views.CustomerConditions.BaseConditionsView that = (global::MisaNor.UWP.Views.CustomerConditions.BaseConditionsView)instance;

            that.ViewModel = (global::MisaNor.Core.ViewModels.CustomerConditions.BaseConditionsViewModel)Value;
        }


        // Property Getter Functions
        private object get_380_CustomerConditionsView_ViewModel(object instance)
        {
            global::MisaNor.UWP.Views.CustomerConditions.CustomerConditionsView that = (global::MisaNor.UWP.Views.CustomerConditions.CustomerConditionsView)instance;

            return that.ViewModel;
        }


        // Property Setter Functions
        private void set_380_CustomerConditionsView_ViewModel(object instance, object Value)
        {
            global::MisaNor.UWP.Views.CustomerConditions.CustomerConditionsView that = (global::MisaNor.UWP.Views.CustomerConditions.CustomerConditionsView)instance;

            that.ViewModel = (global::MisaNor.Core.ViewModels.CustomerConditions.CustomerConditionsViewModel)Value;
        }


        // Property Getter Functions
        private object get_381_CustomerGroupConditionsView_ViewModel(object instance)
        {
            global::MisaNor.UWP.Views.CustomerConditions.CustomerGroupConditionsView that = (global::MisaNor.UWP.Views.CustomerConditions.CustomerGroupConditionsView)instance;

            return that.ViewModel;
        }


        // Property Setter Functions
        private void set_381_CustomerGroupConditionsView_ViewModel(object instance, object Value)
        {
            global::MisaNor.UWP.Views.CustomerConditions.CustomerGroupConditionsView that = (global::MisaNor.UWP.Views.CustomerConditions.CustomerGroupConditionsView)instance;

            that.ViewModel = (global::MisaNor.Core.ViewModels.CustomerConditions.CustomerGroupConditionsViewModel)Value;
        }


        // Property Getter Functions
        private object get_382_ContactPersonDetailView_ViewModel(object instance)
        {
            global::MisaNor.UWP.Views.Customers.ContactPersonDetailView that = (global::MisaNor.UWP.Views.Customers.ContactPersonDetailView)instance;

            return that.ViewModel;
        }


        // Property Setter Functions
        private void set_382_ContactPersonDetailView_ViewModel(object instance, object Value)
        {
            global::MisaNor.UWP.Views.Customers.ContactPersonDetailView that = (global::MisaNor.UWP.Views.Customers.ContactPersonDetailView)instance;

            that.ViewModel = (global::MisaNor.Core.ViewModels.Customers.ContactPersonDetailViewModel)Value;
        }


        // Property Getter Functions
        private object get_383_ContactPersonsView_ViewModel(object instance)
        {
            global::MisaNor.UWP.Views.Customers.ContactPersonsView that = (global::MisaNor.UWP.Views.Customers.ContactPersonsView)instance;

            return that.ViewModel;
        }


        // Property Setter Functions
        private void set_383_ContactPersonsView_ViewModel(object instance, object Value)
        {
            global::MisaNor.UWP.Views.Customers.ContactPersonsView that = (global::MisaNor.UWP.Views.Customers.ContactPersonsView)instance;

            that.ViewModel = (global::MisaNor.Core.ViewModels.Customers.ContactPersonsViewModel)Value;
        }


        // Property Getter Functions
        private object get_384_CreateNewCustomerView_ViewModel(object instance)
        {
            global::MisaNor.UWP.Views.Customers.CreateNewCustomerView that = (global::MisaNor.UWP.Views.Customers.CreateNewCustomerView)instance;

            return that.ViewModel;
        }


        // Property Setter Functions
        private void set_384_CreateNewCustomerView_ViewModel(object instance, object Value)
        {
            global::MisaNor.UWP.Views.Customers.CreateNewCustomerView that = (global::MisaNor.UWP.Views.Customers.CreateNewCustomerView)instance;

            that.ViewModel = (global::MisaNor.Core.ViewModels.Customers.CreateNewCustomerViewModel)Value;
        }


        // Property Getter Functions
        private object get_385_CustomerDetailView_ViewModel(object instance)
        {
            global::MisaNor.UWP.Views.Customers.CustomerDetailView that = (global::MisaNor.UWP.Views.Customers.CustomerDetailView)instance;

            return that.ViewModel;
        }


        // Property Setter Functions
        private void set_385_CustomerDetailView_ViewModel(object instance, object Value)
        {
            global::MisaNor.UWP.Views.Customers.CustomerDetailView that = (global::MisaNor.UWP.Views.Customers.CustomerDetailView)instance;

            that.ViewModel = (global::MisaNor.Core.ViewModels.Customers.CustomerDetailViewModel)Value;
        }


        // Property Getter Functions
        private object get_386_CustomerManagementView_ViewModel(object instance)
        {
            global::MisaNor.UWP.Views.Customers.CustomerManagementView that = (global::MisaNor.UWP.Views.Customers.CustomerManagementView)instance;

            return that.ViewModel;
        }


        // Property Setter Functions
        private void set_386_CustomerManagementView_ViewModel(object instance, object Value)
        {
            global::MisaNor.UWP.Views.Customers.CustomerManagementView that = (global::MisaNor.UWP.Views.Customers.CustomerManagementView)instance;

            that.ViewModel = (global::MisaNor.Core.ViewModels.Customers.CustomerManagementViewModel)Value;
        }


        // Property Getter Functions
        private object get_387_EffectiveConditionsView_ViewModel(object instance)
        {
            global::MisaNor.UWP.Views.Customers.EffectiveConditionsView that = (global::MisaNor.UWP.Views.Customers.EffectiveConditionsView)instance;

            return that.ViewModel;
        }


        // Property Setter Functions
        private void set_387_EffectiveConditionsView_ViewModel(object instance, object Value)
        {
            global::MisaNor.UWP.Views.Customers.EffectiveConditionsView that = (global::MisaNor.UWP.Views.Customers.EffectiveConditionsView)instance;

            that.ViewModel = (global::MisaNor.Core.ViewModels.Customers.EffectiveConditionsViewModel)Value;
        }


        // Property Getter Functions
        private object get_388_InterestedPersonDetailView_ViewModel(object instance)
        {
            global::MisaNor.UWP.Views.Customers.InterestedPersonDetailView that = (global::MisaNor.UWP.Views.Customers.InterestedPersonDetailView)instance;

            return that.ViewModel;
        }


        // Property Setter Functions
        private void set_388_InterestedPersonDetailView_ViewModel(object instance, object Value)
        {
            global::MisaNor.UWP.Views.Customers.InterestedPersonDetailView that = (global::MisaNor.UWP.Views.Customers.InterestedPersonDetailView)instance;

            that.ViewModel = (global::MisaNor.Core.ViewModels.Customers.InterestedPersonDetailViewModel)Value;
        }


        // Property Getter Functions
        private object get_389_InterestedPersonsManagementView_ViewModel(object instance)
        {
            global::MisaNor.UWP.Views.Customers.InterestedPersonsManagementView that = (global::MisaNor.UWP.Views.Customers.InterestedPersonsManagementView)instance;

            return that.ViewModel;
        }


        // Property Setter Functions
        private void set_389_InterestedPersonsManagementView_ViewModel(object instance, object Value)
        {
            global::MisaNor.UWP.Views.Customers.InterestedPersonsManagementView that = (global::MisaNor.UWP.Views.Customers.InterestedPersonsManagementView)instance;

            that.ViewModel = (global::MisaNor.Core.ViewModels.Customers.InterestedPersonsManagementViewModel)Value;
        }


        // Property Getter Functions
        private object get_390_UpdateContactPersonView_ViewModel(object instance)
        {
            global::MisaNor.UWP.Views.Customers.UpdateContactPersonView that = (global::MisaNor.UWP.Views.Customers.UpdateContactPersonView)instance;

            return that.ViewModel;
        }


        // Property Setter Functions
        private void set_390_UpdateContactPersonView_ViewModel(object instance, object Value)
        {
            global::MisaNor.UWP.Views.Customers.UpdateContactPersonView that = (global::MisaNor.UWP.Views.Customers.UpdateContactPersonView)instance;

            that.ViewModel = (global::MisaNor.Core.ViewModels.Customers.UpdateContactPersonViewModel)Value;
        }


        // Property Getter Functions
        private object get_391_UpdateCustomerView_ViewModel(object instance)
        {
            global::MisaNor.UWP.Views.Customers.UpdateCustomerView that = (global::MisaNor.UWP.Views.Customers.UpdateCustomerView)instance;

            return that.ViewModel;
        }


        // Property Setter Functions
        private void set_391_UpdateCustomerView_ViewModel(object instance, object Value)
        {
            global::MisaNor.UWP.Views.Customers.UpdateCustomerView that = (global::MisaNor.UWP.Views.Customers.UpdateCustomerView)instance;

            that.ViewModel = (global::MisaNor.Core.ViewModels.Customers.UpdateCustomerViewModel)Value;
        }


        // Property Getter Functions
        private object get_392_UpdateInterestedPersonView_ViewModel(object instance)
        {
            global::MisaNor.UWP.Views.Customers.UpdateInterestedPersonView that = (global::MisaNor.UWP.Views.Customers.UpdateInterestedPersonView)instance;

            return that.ViewModel;
        }


        // Property Setter Functions
        private void set_392_UpdateInterestedPersonView_ViewModel(object instance, object Value)
        {
            global::MisaNor.UWP.Views.Customers.UpdateInterestedPersonView that = (global::MisaNor.UWP.Views.Customers.UpdateInterestedPersonView)instance;

            that.ViewModel = (global::MisaNor.Core.ViewModels.Customers.UpdateInterestedPersonViewModel)Value;
        }


        // Property Getter Functions
        private object get_393_DashboardView_ViewModel(object instance)
        {
            global::MisaNor.UWP.Views.Dashboard.DashboardView that = (global::MisaNor.UWP.Views.Dashboard.DashboardView)instance;

            return that.ViewModel;
        }


        // Property Setter Functions
        private void set_393_DashboardView_ViewModel(object instance, object Value)
        {
            global::MisaNor.UWP.Views.Dashboard.DashboardView that = (global::MisaNor.UWP.Views.Dashboard.DashboardView)instance;

            that.ViewModel = (global::MisaNor.Core.ViewModels.Dashboard.DashboardViewModel)Value;
        }


        // Property Getter Functions
        private object get_394_HolidayManagementView_ViewModel(object instance)
        {
            global::MisaNor.UWP.Views.Holidays.HolidayManagementView that = (global::MisaNor.UWP.Views.Holidays.HolidayManagementView)instance;

            return that.ViewModel;
        }


        // Property Setter Functions
        private void set_394_HolidayManagementView_ViewModel(object instance, object Value)
        {
            global::MisaNor.UWP.Views.Holidays.HolidayManagementView that = (global::MisaNor.UWP.Views.Holidays.HolidayManagementView)instance;

            that.ViewModel = (global::MisaNor.Core.ViewModels.Holidays.HolidayManagementViewModel)Value;
        }


        // Property Getter Functions
        private object get_395_HolidayRequestDetailView_ViewModel(object instance)
        {
            global::MisaNor.UWP.Views.Holidays.HolidayRequestDetailView that = (global::MisaNor.UWP.Views.Holidays.HolidayRequestDetailView)instance;

            return that.ViewModel;
        }


        // Property Setter Functions
        private void set_395_HolidayRequestDetailView_ViewModel(object instance, object Value)
        {
            global::MisaNor.UWP.Views.Holidays.HolidayRequestDetailView that = (global::MisaNor.UWP.Views.Holidays.HolidayRequestDetailView)instance;

            that.ViewModel = (global::MisaNor.Core.ViewModels.Holidays.HolidayRequestDetailViewModel)Value;
        }


        // Property Getter Functions
        private object get_396_NewHolidayRequestView_ViewModel(object instance)
        {
            global::MisaNor.UWP.Views.Holidays.NewHolidayRequestView that = (global::MisaNor.UWP.Views.Holidays.NewHolidayRequestView)instance;

            return that.ViewModel;
        }


        // Property Setter Functions
        private void set_396_NewHolidayRequestView_ViewModel(object instance, object Value)
        {
            global::MisaNor.UWP.Views.Holidays.NewHolidayRequestView that = (global::MisaNor.UWP.Views.Holidays.NewHolidayRequestView)instance;

            that.ViewModel = (global::MisaNor.Core.ViewModels.Holidays.NewHolidayRequestViewModel)Value;
        }


        // Property Getter Functions
        private object get_397_LoginView_ViewModel(object instance)
        {
            global::MisaNor.UWP.Views.Login.LoginView that = (global::MisaNor.UWP.Views.Login.LoginView)instance;

            return that.ViewModel;
        }


        // Property Setter Functions
        private void set_397_LoginView_ViewModel(object instance, object Value)
        {
            global::MisaNor.UWP.Views.Login.LoginView that = (global::MisaNor.UWP.Views.Login.LoginView)instance;

            that.ViewModel = (global::MisaNor.Core.ViewModels.Login.LoginViewModel)Value;
        }


        // Property Getter Functions
        private object get_398_MediaFlipView_ViewModel(object instance)
        {
            global::MisaNor.UWP.Views.Media.MediaFlipView that = (global::MisaNor.UWP.Views.Media.MediaFlipView)instance;

            return that.ViewModel;
        }


        // Property Setter Functions
        private void set_398_MediaFlipView_ViewModel(object instance, object Value)
        {
            global::MisaNor.UWP.Views.Media.MediaFlipView that = (global::MisaNor.UWP.Views.Media.MediaFlipView)instance;

            that.ViewModel = (global::MisaNor.Core.ViewModels.Media.MediaFlipViewModel)Value;
        }


        // Property Getter Functions
        private object get_399_MediaView_ViewModel(object instance)
        {
            global::MisaNor.UWP.Views.Media.MediaView that = (global::MisaNor.UWP.Views.Media.MediaView)instance;

            return that.ViewModel;
        }


        // Property Setter Functions
        private void set_399_MediaView_ViewModel(object instance, object Value)
        {
            global::MisaNor.UWP.Views.Media.MediaView that = (global::MisaNor.UWP.Views.Media.MediaView)instance;

            that.ViewModel = (global::MisaNor.Core.ViewModels.Media.MediaViewModel)Value;
        }


        // Property Getter Functions
        private object get_400_BillManagementView_ViewModel(object instance)
        {
            global::MisaNor.UWP.Views.Orders.BillManagementView that = (global::MisaNor.UWP.Views.Orders.BillManagementView)instance;

            return that.ViewModel;
        }


        // Property Setter Functions
        private void set_400_BillManagementView_ViewModel(object instance, object Value)
        {
            global::MisaNor.UWP.Views.Orders.BillManagementView that = (global::MisaNor.UWP.Views.Orders.BillManagementView)instance;

            that.ViewModel = (global::MisaNor.Core.ViewModels.Orders.BillManagementViewModel)Value;
        }


        // Property Getter Functions
        private object get_401_OrderDeliveryInfoView_ViewModel(object instance)
        {
            global::MisaNor.UWP.Views.Orders.OrderDeliveryInfoView that = (global::MisaNor.UWP.Views.Orders.OrderDeliveryInfoView)instance;

            return that.ViewModel;
        }


        // Property Setter Functions
        private void set_401_OrderDeliveryInfoView_ViewModel(object instance, object Value)
        {
            global::MisaNor.UWP.Views.Orders.OrderDeliveryInfoView that = (global::MisaNor.UWP.Views.Orders.OrderDeliveryInfoView)instance;

            that.ViewModel = (global::MisaNor.Core.ViewModels.Orders.OrderDeliveryInfoViewModel)Value;
        }


        // Property Getter Functions
        private object get_402_OrderDetailView_ViewModel(object instance)
        {
            global::MisaNor.UWP.Views.Orders.OrderDetailView that = (global::MisaNor.UWP.Views.Orders.OrderDetailView)instance;

            return that.ViewModel;
        }


        // Property Setter Functions
        private void set_402_OrderDetailView_ViewModel(object instance, object Value)
        {
            global::MisaNor.UWP.Views.Orders.OrderDetailView that = (global::MisaNor.UWP.Views.Orders.OrderDetailView)instance;

            that.ViewModel = (global::MisaNor.Core.ViewModels.Orders.OrderDetailViewModel)Value;
        }


        // Property Getter Functions
        private object get_403_OrderManagementView_ViewModel(object instance)
        {
            global::MisaNor.UWP.Views.Orders.OrderManagementView that = (global::MisaNor.UWP.Views.Orders.OrderManagementView)instance;

            return that.ViewModel;
        }


        // Property Setter Functions
        private void set_403_OrderManagementView_ViewModel(object instance, object Value)
        {
            global::MisaNor.UWP.Views.Orders.OrderManagementView that = (global::MisaNor.UWP.Views.Orders.OrderManagementView)instance;

            that.ViewModel = (global::MisaNor.Core.ViewModels.Orders.OrderManagementViewModel)Value;
        }


        // Property Getter Functions
        private object get_404_BaseOrderWindowsPage_BaseViewModel(object instance)
        {
            global::MisaNor.UWP.Common.BasePages.BaseOrderWindowsPage that = (global::MisaNor.UWP.Common.BasePages.BaseOrderWindowsPage)instance;

            return that.BaseViewModel;
        }


        // Property Setter Functions
        private void set_404_BaseOrderWindowsPage_BaseViewModel(object instance, object Value)
        {
            global::MisaNor.UWP.Common.BasePages.BaseOrderWindowsPage that = (global::MisaNor.UWP.Common.BasePages.BaseOrderWindowsPage)instance;

            that.BaseViewModel = (global::MisaNor.Core.ViewModels.Navigation.BaseOrderCustomerNavigationViewModel)Value;
        }


        // Property Getter Functions
        private object get_405_RecordOrderDeliveryInfoView_ViewModel(object instance)
        {
            global::MisaNor.UWP.Views.Orders.RecordOrderDeliveryInfoView that = (global::MisaNor.UWP.Views.Orders.RecordOrderDeliveryInfoView)instance;

            return that.ViewModel;
        }


        // Property Setter Functions
        private void set_405_RecordOrderDeliveryInfoView_ViewModel(object instance, object Value)
        {
            global::MisaNor.UWP.Views.Orders.RecordOrderDeliveryInfoView that = (global::MisaNor.UWP.Views.Orders.RecordOrderDeliveryInfoView)instance;

            that.ViewModel = (global::MisaNor.Core.ViewModels.Orders.RecordOrderDeliveryInfoViewModel)Value;
        }


        // Property Getter Functions
        private object get_406_BaseRecordUpdateOrderWindowsPage_ViewModel(object instance)
        {
            global::MisaNor.UWP.Common.BasePages.BaseRecordUpdateOrderWindowsPage that = (global::MisaNor.UWP.Common.BasePages.BaseRecordUpdateOrderWindowsPage)instance;

            return that.ViewModel;
        }
    }
}
