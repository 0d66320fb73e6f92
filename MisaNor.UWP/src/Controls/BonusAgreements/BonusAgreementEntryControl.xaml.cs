/*
 * Shows one bonus agreement entry. Its email and PDF buttons take the agreement from the clicked
 * button's data context and pass it to the view model of the control's own entry.
 */
using MisaNor.Core.Wrapper.BonusAgreement;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Data;

namespace MisaNor.UWP.Controls.BonusAgreements
{
    public sealed partial class BonusAgreementEntryControl
    {

        /// <summary>
        /// Null whenever DataContext is not a BonusAgreementEntry.
        /// </summary>
        public BonusAgreementEntry Entry => DataContext as BonusAgreementEntry;
        public BonusAgreementEntryControl()
        {
            this.InitializeComponent();
        }

        private void Email_Button_Click(object sender, Windows.UI.Xaml.RoutedEventArgs e) {
            // The agreement comes from the button's own data context, while the view model comes
            // from the control's Entry.
            var entry = (sender as Button).DataContext as BonusAgreementEntry;
            Entry.ViewModel.SendMail(entry.BonusAgreement);
        }

        private void Pdf_Button_Click(object sender, Windows.UI.Xaml.RoutedEventArgs e) {
            var entry = (sender as Button).DataContext as BonusAgreementEntry;
            Entry.ViewModel.ShowPdf(entry.BonusAgreement);
        }
    }
}
