#pragma warning disable 108 // new keyword hiding
#pragma warning disable 114 // new keyword hiding
namespace MisaNor.UWP.MisaNor_UWP_XamlTypeInfo
{
    partial class XamlTypeInfoProvider
    {
        private object get_171_Tour_ExternalId(object instance)
        {
            global::MisaNor.Core.Models.Tours.Tour that = (global::MisaNor.Core.Models.Tours.Tour)instance;
            return that . ExternalId;
        }
        private void set_171_Tour_ExternalId(object instance, object Value)
        {
            global::MisaNor.Core.Models.Tours.Tour that = (global::MisaNor.Core.Models.Tours.Tour)instance;
            that . ExternalId = (global::System.Int32) Value;
        }
        private object get_172_Tour_Description(object instance)
        {
            global::MisaNor.Core.Models.Tours.Tour that = (global::MisaNor.Core.Models.Tours.Tour)instance;
            return that . Description;
        }
        private void set_172_Tour_Description(object instance, object Value)
        {
            global::MisaNor.Core.Models.Tours.Tour that = (global::MisaNor.Core.Models.Tours.Tour)instance;
            that . Description = (global::System.String) Value;
        }
        private object get_173_Tour_TourIdentifier(object instance)
        {
            global::MisaNor.Core.Models.Tours.Tour that = (global::MisaNor.Core.Models.Tours.Tour)instance;
            return that . TourIdentifier;
        }
        private void set_173_Tour_TourIdentifier(object instance, object Value)
        {
            global::MisaNor.Core.Models.Tours.Tour that = (global::MisaNor.Core.Models.Tours.Tour)instance;
            that . TourIdentifier = (global::System.String) Value;
        }
        private object get_174_Tour_DistrictId(object instance)
        {
            global::MisaNor.Core.Models.Tours.Tour that = (global::MisaNor.Core.Models.Tours.Tour)instance;
            return that . DistrictId;
        }
        private void set_174_Tour_DistrictId(object instance, object Value)
        {
            global::MisaNor.Core.Models.Tours.Tour that = (global::MisaNor.Core.Models.Tours.Tour)instance;
            that . DistrictId = (global::System.String) Value;
        }
        private object get_175_Tour_District(object instance)
        {
            global::MisaNor.Core.Models.Tours.Tour that = (global::MisaNor.Core.Models.Tours.Tour)instance;
            return that . District;
        }
        private void set_175_Tour_District(object instance, object Value)
        {
            global::MisaNor.Core.Models.Tours.Tour that = (global::MisaNor.Core.Models.Tours.Tour)instance;
            that . District = (global::MisaNor.Core.Models.Users.District) Value;
        }
        private object get_176_Tour_Allocations(object instance)
        {
            global::MisaNor.Core.Models.Tours.Tour that = (global::MisaNor.Core.Models.Tours.Tour)instance;
            return that . Allocations;
        }
        private void set_176_Tour_Allocations(object instance, object Value)
        {
            global::MisaNor.Core.Models.Tours.Tour that = (global::MisaNor.Core.Models.Tours.Tour)instance;
            that . Allocations = (global::System.Collections.Generic.List<global::MisaNor.Core.Models.Tours.TourAllocation>) Value;
        }
        private object get_177_TourAllocation_Id(object instance)
        {
            global::MisaNor.Core.Models.Tours.TourAllocation that = (global::MisaNor.Core.Models.Tours.TourAllocation)instance;
            return that . Id;
        }
        private void set_177_TourAllocation_Id(object instance, object Value)
        {
            global::MisaNor.Core.Models.Tours.TourAllocation that = (global::MisaNor.Core.Models.Tours.TourAllocation)instance;
            that . Id = (global::System.Nullable<global::System.Int32>) Value;
        }
        private object get_178_TourAllocation_CustomerId(object instance)
        {
            global::MisaNor.Core.Models.Tours.TourAllocation that = (global::MisaNor.Core.Models.Tours.TourAllocation)instance;
            return that . CustomerId;
        }
        private void set_178_TourAllocation_CustomerId(object instance, object Value)
        {
            global::MisaNor.Core.Models.Tours.TourAllocation that = (global::MisaNor.Core.Models.Tours.TourAllocation)instance;
            that . CustomerId = (global::System.String) Value;
        }
        private object get_179_TourAllocation_Customer(object instance)
        {
            global::MisaNor.Core.Models.Tours.TourAllocation that = (global::MisaNor.Core.Models.Tours.TourAllocation)instance;
            return that . Customer;
        }
        private void set_179_TourAllocation_Customer(object instance, object Value)
        {
            global::MisaNor.Core.Models.Tours.TourAllocation that = (global::MisaNor.Core.Models.Tours.TourAllocation)instance;
            that . Customer = (global::MisaNor.Core.Models.Customers.Customer) Value;
        }
        private object get_180_TourAllocation_TourId(object instance)
        {
            global::MisaNor.Core.Models.Tours.TourAllocation that = (global::MisaNor.Core.Models.Tours.TourAllocation)instance;
            return that . TourId;
        }
        private void set_180_TourAllocation_TourId(object instance, object Value)
        {
            global::MisaNor.Core.Models.Tours.TourAllocation that = (global::MisaNor.Core.Models.Tours.TourAllocation)instance;
            that . TourId = (global::System.Nullable<global::System.Int32>) Value;
        }
        private object get_181_TourAllocation_Tour(object instance)
        {
            global::MisaNor.Core.Models.Tours.TourAllocation that = (global::MisaNor.Core.Models.Tours.TourAllocation)instance;
            return that . Tour;
        }
        private void set_181_TourAllocation_Tour(object instance, object Value)
        {
            global::MisaNor.Core.Models.Tours.TourAllocation that = (global::MisaNor.Core.Models.Tours.TourAllocation)instance;
            that . Tour = (global::MisaNor.Core.Models.Tours.Tour) Value;
        }
        private object get_182_TourAllocation_UserId(object instance)
        {
            global::MisaNor.Core.Models.Tours.TourAllocation that = (global::MisaNor.Core.Models.Tours.TourAllocation)instance;
            return that . UserId;
        }
        private void set_182_TourAllocation_UserId(object instance, object Value)
        {
            global::MisaNor.Core.Models.Tours.TourAllocation that = (global::MisaNor.Core.Models.Tours.TourAllocation)instance;
            that . UserId = (global::System.String) Value;
        }
        private object get_183_TourAllocation_User(object instance)
        {
            global::MisaNor.Core.Models.Tours.TourAllocation that = (global::MisaNor.Core.Models.Tours.TourAllocation)instance;
            return that . User;
        }
        private void set_183_TourAllocation_User(object instance, object Value)
        {
            global::MisaNor.Core.Models.Tours.TourAllocation that = (global::MisaNor.Core.Models.Tours.TourAllocation)instance;
            that . User = (global::MisaNor.Core.Models.Users.User) Value;
        }
        private object get_184_TourAllocation_Order(object instance)
        {
            global::MisaNor.Core.Models.Tours.TourAllocation that = (global::MisaNor.Core.Models.Tours.TourAllocation)instance;
            return that . Order;
        }
        private void set_184_TourAllocation_Order(object instance, object Value)
        {
            global::MisaNor.Core.Models.Tours.TourAllocation that = (global::MisaNor.Core.Models.Tours.TourAllocation)instance;
            that . Order = (global::System.Int32) Value;
        }
        private object get_185_TourAllocation_DocNum(object instance)
        {
            global::MisaNor.Core.Models.Tours.TourAllocation that = (global::MisaNor.Core.Models.Tours.TourAllocation)instance;
            return that . DocNum;
        }
        private void set_185_TourAllocation_DocNum(object instance, object Value)
        {
            global::MisaNor.Core.Models.Tours.TourAllocation that = (global::MisaNor.Core.Models.Tours.TourAllocation)instance;
            that . DocNum = (global::System.String) Value;
        }
        private object get_186_TourAllocation_Cursor(object instance)
        {
            global::MisaNor.Core.Models.Tours.TourAllocation that = (global::MisaNor.Core.Models.Tours.TourAllocation)instance;
            return that . Cursor;
        }
        private void set_186_TourAllocation_Cursor(object instance, object Value)
        {
            global::MisaNor.Core.Models.Tours.TourAllocation that = (global::MisaNor.Core.Models.Tours.TourAllocation)instance;
            that . Cursor = (global::System.String) Value;
        }
        private object get_187_TourAllocation_SyncStatus(object instance)
        {
            global::MisaNor.Core.Models.Tours.TourAllocation that = (global::MisaNor.Core.Models.Tours.TourAllocation)instance;
            return that . SyncStatus;
        }
        private void set_187_TourAllocation_SyncStatus(object instance, object Value)
        {
            global::MisaNor.Core.Models.Tours.TourAllocation that = (global::MisaNor.Core.Models.Tours.TourAllocation)instance;
            that . SyncStatus = (global::MisaNor.Core.Models.Synchronization.SynchronizationStatus) Value;
        }
        private object get_188_TourAllocation_SyncError(object instance)
        {
            global::MisaNor.Core.Models.Tours.TourAllocation that = (global::MisaNor.Core.Models.Tours.TourAllocation)instance;
            return that . SyncError;
        }
        private void set_188_TourAllocation_SyncError(object instance, object Value)
        {
            global::MisaNor.Core.Models.Tours.TourAllocation that = (global::MisaNor.Core.Models.Tours.TourAllocation)instance;
            that . SyncError = (global::System.String) Value;
        }
        private object get_189_Tour_DocNum(object instance)
        {
            global::MisaNor.Core.Models.Tours.Tour that = (global::MisaNor.Core.Models.Tours.Tour)instance;
            return that . DocNum;
        }
        private void set_189_Tour_DocNum(object instance, object Value)
        {
            global::MisaNor.Core.Models.Tours.Tour that = (global::MisaNor.Core.Models.Tours.Tour)instance;
            that . DocNum = (global::System.String) Value;
        }
        private object get_190_Tour_Cursor(object instance)
        {
            global::MisaNor.Core.Models.Tours.Tour that = (global::MisaNor.Core.Models.Tours.Tour)instance;
            return that . Cursor;
        }
        private void set_190_Tour_Cursor(object instance, object Value)
        {
            global::MisaNor.Core.Models.Tours.Tour that = (global::MisaNor.Core.Models.Tours.Tour)instance;
            that . Cursor = (global::System.String) Value;
        }
        private object get_191_Tour_SyncStatus(object instance)
        {
            global::MisaNor.Core.Models.Tours.Tour that = (global::MisaNor.Core.Models.Tours.Tour)instance;
            return that . SyncStatus;
        }
        private void set_191_Tour_SyncStatus(object instance, object Value)
        {
            global::MisaNor.Core.Models.Tours.Tour that = (global::MisaNor.Core.Models.Tours.Tour)instance;
            that . SyncStatus = (global::MisaNor.Core.Models.Synchronization.SynchronizationStatus) Value;
        }
        private object get_192_Tour_SyncError(object instance)
        {
            global::MisaNor.Core.Models.Tours.Tour that = (global::MisaNor.Core.Models.Tours.Tour)instance;
            return that . SyncError;
        }
        private void set_192_Tour_SyncError(object instance, object Value)
        {
            global::MisaNor.Core.Models.Tours.Tour that = (global::MisaNor.Core.Models.Tours.Tour)instance;
            that . SyncError = (global::System.String) Value;
        }
        private object get_193_CurrentTourDialog_CancelCommand(object instance)
        {
            global::MisaNor.UWP.Controls.Dialog.CurrentTourDialog that = (global::MisaNor.UWP.Controls.Dialog.CurrentTourDialog)instance;
            return that . CancelCommand;
        }
        private void set_193_CurrentTourDialog_CancelCommand(object instance, object Value)
        {
            global::MisaNor.UWP.Controls.Dialog.CurrentTourDialog that = (global::MisaNor.UWP.Controls.Dialog.CurrentTourDialog)instance;
            that . CancelCommand = (global::System.Windows.Input.ICommand) Value;
        }
        private object get_194_CurrentTourDialog_Header(object instance)
        {
            global::MisaNor.UWP.Controls.Dialog.CurrentTourDialog that = (global::MisaNor.UWP.Controls.Dialog.CurrentTourDialog)instance;
            return that . Header;
        }
        private void set_194_CurrentTourDialog_Header(object instance, object Value)
        {
            global::MisaNor.UWP.Controls.Dialog.CurrentTourDialog that = (global::MisaNor.UWP.Controls.Dialog.CurrentTourDialog)instance;
            that . Header = (global::System.String) Value;
        }
        private object get_195_DatePickerDialog_HeaderLabel(object instance)
        {
            global::MisaNor.UWP.Controls.Dialog.DatePickerDialog that = (global::MisaNor.UWP.Controls.Dialog.DatePickerDialog)instance;
            return that . HeaderLabel;
        }
        private void set_195_DatePickerDialog_HeaderLabel(object instance, object Value)
        {
            global::MisaNor.UWP.Controls.Dialog.DatePickerDialog that = (global::MisaNor.UWP.Controls.Dialog.DatePickerDialog)instance;
            that . HeaderLabel = (global::System.String) Value;
        }
        private object get_196_DatePickerDialog_Format(object instance)
        {
            global::MisaNor.UWP.Controls.Dialog.DatePickerDialog that = (global::MisaNor.UWP.Controls.Dialog.DatePickerDialog)instance;
            return that . Format;
        }
        private void set_196_DatePickerDialog_Format(object instance, object Value)
        {
            global::MisaNor.UWP.Controls.Dialog.DatePickerDialog that = (global::MisaNor.UWP.Controls.Dialog.DatePickerDialog)instance;
            that . Format = (global::System.String) Value;
        }
        private object get_197_DatePickerDialog_DateLabel(object instance)
        {
            global::MisaNor.UWP.Controls.Dialog.DatePickerDialog that = (global::MisaNor.UWP.Controls.Dialog.DatePickerDialog)instance;
            return that . DateLabel;
        }
        private void set_197_DatePickerDialog_DateLabel(object instance, object Value)
        {
            global::MisaNor.UWP.Controls.Dialog.DatePickerDialog that = (global::MisaNor.UWP.Controls.Dialog.DatePickerDialog)instance;
            that . DateLabel = (global::System.String) Value;
        }
        private object get_198_DatePickerDialog_ErrorMessage(object instance)
        {
            global::MisaNor.UWP.Controls.Dialog.DatePickerDialog that = (global::MisaNor.UWP.Controls.Dialog.DatePickerDialog)instance;
            return that . ErrorMessage;
        }
        private void set_198_DatePickerDialog_ErrorMessage(object instance, object Value)
        {
            global::MisaNor.UWP.Controls.Dialog.DatePickerDialog that = (global::MisaNor.UWP.Controls.Dialog.DatePickerDialog)instance;
            that . ErrorMessage = (global::System.String) Value;
        }
        private object get_199_DatePickerDialog_IncludeHolidays(object instance)
        {
            global::MisaNor.UWP.Controls.Dialog.DatePickerDialog that = (global::MisaNor.UWP.Controls.Dialog.DatePickerDialog)instance;
            return that . IncludeHolidays;
        }
        private void set_199_DatePickerDialog_IncludeHolidays(object instance, object Value)
        {
            global::MisaNor.UWP.Controls.Dialog.DatePickerDialog that = (global::MisaNor.UWP.Controls.Dialog.DatePickerDialog)instance;
            that . IncludeHolidays = (global::System.Boolean) Value;
        }
        private object get_200_DatePickerDialog_IncludeWeekends(object instance)
        {
            global::MisaNor.UWP.Controls.Dialog.DatePickerDialog that = (global::MisaNor.UWP.Controls.Dialog.DatePickerDialog)instance;
            return that . IncludeWeekends;
        }
        private void set_200_DatePickerDialog_IncludeWeekends(object instance, object Value)
        {
            global::MisaNor.UWP.Controls.Dialog.DatePickerDialog that = (global::MisaNor.UWP.Controls.Dialog.DatePickerDialog)instance;
            that . IncludeWeekends = (global::System.Boolean) Value;
        }
        private object get_201_DatePickerDialog_Date(object instance)
        {
            global::MisaNor.UWP.Controls.Dialog.DatePickerDialog that = (global::MisaNor.UWP.Controls.Dialog.DatePickerDialog)instance;
            return that . Date;
        }
        private void set_202_EnterAmountDialog_MaxValue(object instance, object Value)
        {
            global::MisaNor.UWP.Controls.Dialog.EnterAmountDialog that = (global::MisaNor.UWP.Controls.Dialog.EnterAmountDialog)instance;
            that . MaxValue = (global::System.String) Value;
        }
        private void set_203_EnterAmountDialog_MaxValueWarning(object instance, object Value)
        {
            global::MisaNor.UWP.Controls.Dialog.EnterAmountDialog that = (global::MisaNor.UWP.Controls.Dialog.EnterAmountDialog)instance;
            that . MaxValueWarning = (global::System.String) Value;
        }
        private void set_204_EnterAmountDialog_MinValue(object instance, object Value)
        {
            global::MisaNor.UWP.Controls.Dialog.EnterAmountDialog that = (global::MisaNor.UWP.Controls.Dialog.EnterAmountDialog)instance;
            that . MinValue = (global::System.String) Value;
        }
        private object get_205_InputMessageDialog_FirstBoxIsMandatory(object instance)
        {
            global::MisaNor.UWP.Controls.Dialog.InputMessageDialog that = (global::MisaNor.UWP.Controls.Dialog.InputMessageDialog)instance;
            return that . FirstBoxIsMandatory;
        }
        private void set_205_InputMessageDialog_FirstBoxIsMandatory(object instance, object Value)
        {
            global::MisaNor.UWP.Controls.Dialog.InputMessageDialog that = (global::MisaNor.UWP.Controls.Dialog.InputMessageDialog)instance;
            that . FirstBoxIsMandatory = (global::System.Boolean) Value;
        }
        private object get_206_InputMessageDialog_SecondBoxIsMandatory(object instance)
        {
            global::MisaNor.UWP.Controls.Dialog.InputMessageDialog that = (global::MisaNor.UWP.Controls.Dialog.InputMessageDialog)instance;
            return that . SecondBoxIsMandatory;
        }
        private void set_206_InputMessageDialog_SecondBoxIsMandatory(object instance, object Value)
        {
            global::MisaNor.UWP.Controls.Dialog.InputMessageDialog that = (global::MisaNor.UWP.Controls.Dialog.InputMessageDialog)instance;
            that . SecondBoxIsMandatory = (global::System.Boolean) Value;
        }
        private object get_207_InputMessageDialog_FirstContent(object instance)
        {
            global::MisaNor.UWP.Controls.Dialog.InputMessageDialog that = (global::MisaNor.UWP.Controls.Dialog.InputMessageDialog)instance;
            return that . FirstContent;
        }
        private object get_208_InputMessageDialog_SecondContent(object instance)
        {
            global::MisaNor.UWP.Controls.Dialog.InputMessageDialog that = (global::MisaNor.UWP.Controls.Dialog.InputMessageDialog)instance;
            return that . SecondContent;
        }
        private object get_209_InputMessageDialog_MaxLengthFirstContent(object instance)
        {
            global::MisaNor.UWP.Controls.Dialog.InputMessageDialog that = (global::MisaNor.UWP.Controls.Dialog.InputMessageDialog)instance;
            return that . MaxLengthFirstContent;
        }
        private void set_209_InputMessageDialog_MaxLengthFirstContent(object instance, object Value)
        {
            global::MisaNor.UWP.Controls.Dialog.InputMessageDialog that = (global::MisaNor.UWP.Controls.Dialog.InputMessageDialog)instance;
            that . MaxLengthFirstContent = (global::System.Int32) Value;
        }
        private object get_210_InputMessageDialog_MaxLengthSecondContent(object instance)
        {
            global::MisaNor.UWP.Controls.Dialog.InputMessageDialog that = (global::MisaNor.UWP.Controls.Dialog.InputMessageDialog)instance;
            return that . MaxLengthSecondContent;
        }
        private void set_210_InputMessageDialog_MaxLengthSecondContent(object instance, object Value)
        {
            global::MisaNor.UWP.Controls.Dialog.InputMessageDialog that = (global::MisaNor.UWP.Controls.Dialog.InputMessageDialog)instance;
            that . MaxLengthSecondContent = (global::System.Int32) Value;
        }
        private object get_211_LoadingDialog_LoadingMessage(object instance)
        {
            global::MisaNor.UWP.Controls.Dialog.LoadingDialog that = (global::MisaNor.UWP.Controls.Dialog.LoadingDialog)instance;
            return that . LoadingMessage;
        }
        private void set_211_LoadingDialog_LoadingMessage(object instance, object Value)
        {
            global::MisaNor.UWP.Controls.Dialog.LoadingDialog that = (global::MisaNor.UWP.Controls.Dialog.LoadingDialog)instance;
            that . LoadingMessage = (global::System.String) Value;
        }
        private object get_212_LoadingDialog_SubLoadingMessage(object instance)
        {
            global::MisaNor.UWP.Controls.Dialog.LoadingDialog that = (global::MisaNor.UWP.Controls.Dialog.LoadingDialog)instance;
            return that . SubLoadingMessage;
        }
        private void set_212_LoadingDialog_SubLoadingMessage(object instance, object Value)
        {
            global::MisaNor.UWP.Controls.Dialog.LoadingDialog that = (global::MisaNor.UWP.Controls.Dialog.LoadingDialog)instance;
            that . SubLoadingMessage = (global::System.String) Value;
        }
        private object get_213_LoadingDialog_CancelCommand(object instance)
        {
            global::MisaNor.UWP.Controls.Dialog.LoadingDialog that = (global::MisaNor.UWP.Controls.Dialog.LoadingDialog)instance;
            return that . CancelCommand;
        }
        private void set_213_LoadingDialog_CancelCommand(object instance, object Value)
        {
            global::MisaNor.UWP.Controls.Dialog.LoadingDialog that = (global::MisaNor.UWP.Controls.Dialog.LoadingDialog)instance;
            that . CancelCommand = (global::System.Windows.Input.ICommand) Value;
        }
        private object get_214_LoadingDialog_Progress(object instance)
        {
            global::MisaNor.UWP.Controls.Dialog.LoadingDialog that = (global::MisaNor.UWP.Controls.Dialog.LoadingDialog)instance;
            return that . Progress;
        }
        private void set_214_LoadingDialog_Progress(object instance, object Value)
        {
            global::MisaNor.UWP.Controls.Dialog.LoadingDialog that = (global::MisaNor.UWP.Controls.Dialog.LoadingDialog)instance;
            that . Progress = (global::System.Double) Value;
        }
        private object get_215_LoadingDialog_ShowProgressBar(object instance)
        {
            global::MisaNor.UWP.Controls.Dialog.LoadingDialog that = (global::MisaNor.UWP.Controls.Dialog.LoadingDialog)instance;
            return that . ShowProgressBar;
        }
        private void set_215_LoadingDialog_ShowProgressBar(object instance, object Value)
        {
            global::MisaNor.UWP.Controls.Dialog.LoadingDialog that = (global::MisaNor.UWP.Controls.Dialog.LoadingDialog)instance;
            that . ShowProgressBar = (global::System.Boolean) Value;
        }
        private object get_216_LoadingDialog_IsOpen(object instance)
        {
            global::MisaNor.UWP.Controls.Dialog.LoadingDialog that = (global::MisaNor.UWP.Controls.Dialog.LoadingDialog)instance;
            return that . IsOpen;
        }
        private object get_217_FreeTextComboBox_Items(object instance)
        {
            global::MisaNor.UWP.Controls.FreeTextComboBox that = (global::MisaNor.UWP.Controls.FreeTextComboBox)instance;
            return that . Items;
        }
        private void set_217_FreeTextComboBox_Items(object instance, object Value)
        {
            global::MisaNor.UWP.Controls.FreeTextComboBox that = (global::MisaNor.UWP.Controls.FreeTextComboBox)instance;
            that . Items = (global::System.Collections.Generic.List<global::System.String>) Value;
        }
        private object get_218_FreeTextComboBox_SelectedItem(object instance)
        {
            global::MisaNor.UWP.Controls.FreeTextComboBox that = (global::MisaNor.UWP.Controls.FreeTextComboBox)instance;
            return that . SelectedItem;
        }
        private void set_218_FreeTextComboBox_SelectedItem(object instance, object Value)
        {
            global::MisaNor.UWP.Controls.FreeTextComboBox that = (global::MisaNor.UWP.Controls.FreeTextComboBox)instance;
            that . SelectedItem = (global::System.String) Value;
        }
        private object get_219_FreeTextComboBox_Placeholder(object instance)
        {
            global::MisaNor.UWP.Controls.FreeTextComboBox that = (global::MisaNor.UWP.Controls.FreeTextComboBox)instance;
            return that . Placeholder;
        }
        private void set_219_FreeTextComboBox_Placeholder(object instance, object Value)
        {
            global::MisaNor.UWP.Controls.FreeTextComboBox that = (global::MisaNor.UWP.Controls.FreeTextComboBox)instance;
            that . Placeholder = (global::System.String) Value;
        }
        private object get_220_FreeTextComboBox_UseSalutation(object instance)
        {
            global::MisaNor.UWP.Controls.FreeTextComboBox that = (global::MisaNor.UWP.Controls.FreeTextComboBox)instance;
            return that . UseSalutation;
        }
        private void set_220_FreeTextComboBox_UseSalutation(object instance, object Value)
        {
            global::MisaNor.UWP.Controls.FreeTextComboBox that = (global::MisaNor.UWP.Controls.FreeTextComboBox)instance;
            that . UseSalutation = (global::System.Boolean) Value;
        }
        private object get_221_FreeTextComboBox_UseMails(object instance)
        {
            global::MisaNor.UWP.Controls.FreeTextComboBox that = (global::MisaNor.UWP.Controls.FreeTextComboBox)instance;
            return that . UseMails;
        }
        private void set_221_FreeTextComboBox_UseMails(object instance, object Value)
        {
            global::MisaNor.UWP.Controls.FreeTextComboBox that = (global::MisaNor.UWP.Controls.FreeTextComboBox)instance;
            that . UseMails = (global::System.Boolean) Value;
        }
        private object get_222_FreeTextComboBox_BoxHeight(object instance)
        {
            global::MisaNor.UWP.Controls.FreeTextComboBox that = (global::MisaNor.UWP.Controls.FreeTextComboBox)instance;
            return that . BoxHeight;
        }
        private void set_222_FreeTextComboBox_BoxHeight(object instance, object Value)
        {
            global::MisaNor.UWP.Controls.FreeTextComboBox that = (global::MisaNor.UWP.Controls.FreeTextComboBox)instance;
            that . BoxHeight = (global::System.Double) Value;
        }
        private object get_223_BindableSearchBox_BoxEnabled(object instance)
        {
            global::MisaNor.UWP.Controls.BindableSearchBox that = (global::MisaNor.UWP.Controls.BindableSearchBox)instance;
            return that . BoxEnabled;
        }
        private void set_223_BindableSearchBox_BoxEnabled(object instance, object Value)
        {
            global::MisaNor.UWP.Controls.BindableSearchBox that = (global::MisaNor.UWP.Controls.BindableSearchBox)instance;
            that . BoxEnabled = (global::System.Boolean) Value;
        }
        private object get_224_BindableSearchBox_FilterCommand(object instance)
        {
            global::MisaNor.UWP.Controls.BindableSearchBox that = (global::MisaNor.UWP.Controls.BindableSearchBox)instance;
            return that . FilterCommand;
        }
        private void set_224_BindableSearchBox_FilterCommand(object instance, object Value)
        {
            global::MisaNor.UWP.Controls.BindableSearchBox that = (global::MisaNor.UWP.Controls.BindableSearchBox)instance;
            that . FilterCommand = (global::System.Windows.Input.ICommand) Value;
        }
        private object get_225_BindableSearchBox_SearchString(object instance)
        {
            global::MisaNor.UWP.Controls.BindableSearchBox that = (global::MisaNor.UWP.Controls.BindableSearchBox)instance;
            return that . SearchString;
        }
        private void set_225_BindableSearchBox_SearchString(object instance, object Value)
        {
            global::MisaNor.UWP.Controls.BindableSearchBox that = (global::MisaNor.UWP.Controls.BindableSearchBox)instance;
            that . SearchString = (global::System.String) Value;
        }
        private object get_226_BindableSearchBox_Immediate(object instance)
        {
            global::MisaNor.UWP.Controls.BindableSearchBox that = (global::MisaNor.UWP.Controls.BindableSearchBox)instance;
            return that . Immediate;
        }
        private void set_226_BindableSearchBox_Immediate(object instance, object Value)
        {
            global::MisaNor.UWP.Controls.BindableSearchBox that = (global::MisaNor.UWP.Controls.BindableSearchBox)instance;
            that . Immediate = (global::System.Boolean) Value;
        }
        private object get_227_BindableSearchBox_ShowBorder(object instance)
        {
            global::MisaNor.UWP.Controls.BindableSearchBox that = (global::MisaNor.UWP.Controls.BindableSearchBox)instance;
            return that . ShowBorder;
        }
        private void set_227_BindableSearchBox_ShowBorder(object instance, object Value)
        {
            global::MisaNor.UWP.Controls.BindableSearchBox that = (global::MisaNor.UWP.Controls.BindableSearchBox)instance;
            that . ShowBorder = (global::System.Boolean) Value;
        }
        private object get_228_Header_ShowBackButton(object instance)
        {
            global::MisaNor.UWP.Controls.Header that = (global::MisaNor.UWP.Controls.Header)instance;
            return that . ShowBackButton;
        }
        private void set_228_Header_ShowBackButton(object instance, object Value)
        {
            global::MisaNor.UWP.Controls.Header that = (global::MisaNor.UWP.Controls.Header)instance;
            that . ShowBackButton = (global::System.Boolean) Value;
        }
        private object get_229_Header_BackButtonColor(object instance)
        {
            global::MisaNor.UWP.Controls.Header that = (global::MisaNor.UWP.Controls.Header)instance;
            return that . BackButtonColor;
        }
        private void set_229_Header_BackButtonColor(object instance, object Value)
        {
            global::MisaNor.UWP.Controls.Header that = (global::MisaNor.UWP.Controls.Header)instance;
            that . BackButtonColor = (global::Windows.UI.Xaml.Media.SolidColorBrush) Value;
        }
        private object get_230_Header_ShowMaterialSections(object instance)
        {
            global::MisaNor.UWP.Controls.Header that = (global::MisaNor.UWP.Controls.Header)instance;
            return that . ShowMaterialSections;
        }
        private void set_230_Header_ShowMaterialSections(object instance, object Value)
        {
            global::MisaNor.UWP.Controls.Header that = (global::MisaNor.UWP.Controls.Header)instance;
            that . ShowMaterialSections = (global::System.Boolean) Value;
        }
        private object get_231_Header_MaterialSections(object instance)
        {
            global::MisaNor.UWP.Controls.Header that = (global::MisaNor.UWP.Controls.Header)instance;
            return that . MaterialSections;
        }
        private void set_231_Header_MaterialSections(object instance, object Value)
        {
            global::MisaNor.UWP.Controls.Header that = (global::MisaNor.UWP.Controls.Header)instance;
            that . MaterialSections = (global::System.Collections.Generic.List<global::MisaNor.Core.Wrapper.Materials.MaterialSectionWrapper>) Value;
        }
    }
}
