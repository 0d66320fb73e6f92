/*
 * Toggles a clicked bonus agreement header open or closed, has the view model filter its data
 * again, then scrolls that header to the top of the list. Clicks on items that are not
 * BonusAgreementHeader are ignored.
 */
using MisaNor.Core.ViewModels.BonusAgreement;
using MisaNor.UWP.Common.BasePages;
using MisaNor.Core.Wrapper.BonusAgreement;
using Mad;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;

namespace MisaNor.UWP.Views.BonusAgreement
{
    public sealed partial class BonusAgreementView : BasePage
    {
        public new BonusAgreementViewModel ViewModel
        {
            // The cast throws InvalidCastException if the base page holds a view model of another
            // type.
            get { return (BonusAgreementViewModel) base.ViewModel; }
            set { base.ViewModel = value; }
        }

        public BonusAgreementView()
        {
            this.InitializeComponent();
        }

		private void BonusListView_ItemClick(object sender, ItemClickEventArgs e)
		{
			ListView listView = sender as ListView;
			if (listView == null)
			{
				return;
			}

			BonusAgreementHeader bonusAgreementHeader = e.ClickedItem as BonusAgreementHeader;
			if (bonusAgreementHeader != null)
			{
				// The header is toggled before FilterData so the filtering sees the new open
				// state. The scroll runs afterwards and is skipped when the list control is null.
				bonusAgreementHeader.IsOpen = !bonusAgreementHeader.IsOpen;
				ViewModel.FilterData();

				BonusAgreementList?.ScrollIntoView(bonusAgreementHeader, ScrollIntoViewAlignment.Leading);
			}
		}
    }
}
