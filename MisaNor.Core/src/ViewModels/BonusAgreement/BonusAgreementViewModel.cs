/*
 * Loads a customer's bonus agreements as one flat list of header and entry templates, then builds
 * from it the list that is shown, where entries appear only under headers that are open. Prepare
 * stores the navigation parameter and Initialize passes its CustomerId to Init. Init fetches the
 * templates, gives each one a reference back to this view model and then calls FilterData. ShowPdf
 * checks that the file exists before it builds a path and opens the PDF command. SendMail hands
 * the customer id and file name to the email service.
 */
using MisaNor.Core.Commands.Pdf;
using MisaNor.Core.Models.BonusAgreements;
using MisaNor.Core.Services.Bonusvereinbarung;
using MisaNor.Core.Services.Email;
using MisaNor.Core.Services.Users;
using MisaNor.Core.ViewModels.Navigation;
using MisaNor.Core.Wrapper.BonusAgreement;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MisaNor.Core.ViewModels.BonusAgreement
{
    public class BonusAgreementViewModel : BaseNavigationViewModel, IMvxViewModel<BonusAgreementViewModel.Parameter>
    {
        #region fields
        /// <summary>
        /// Init and ShowPdf use the agreement service, and SendMail uses the email service.
        /// </summary>
        protected readonly IBonusAgreementService BonusAgreementService;
        protected readonly IEmailService EmailService;

        /// <summary>
        /// Holds the full list of headers and entries in service order; the shown subset lives in
        /// the next field.
        /// </summary>
        private List<BonusAgreementTemplate> _bonusAgreements;
        private List<BonusAgreementTemplate> _bonusAgreementsTemplate;
        private string _searchString;
        private bool _isAscending;
        private bool _isFiltering;
        #endregion

        #region Properties
        public List<BonusAgreementTemplate> BonusAgreements
        {
            get => _bonusAgreements;
            set
            {
                _bonusAgreements = value;
                RaisePropertyChanged(() => BonusAgreements);
                // The empty-list note is derived from BonusAgreements, so it is raised here as
                // well to keep the note in step with the list.
                RaisePropertyChanged(() => ShowEmptyBonusAgreementsNote);
            }
        }
        public List<BonusAgreementTemplate> BonusAgreementsTemplate
        {
            get => _bonusAgreementsTemplate;
            set
            {
                _bonusAgreementsTemplate = value;
                RaisePropertyChanged(() => BonusAgreementsTemplate);
            }
        }
        /// <summary>
        /// True only after loading, when the list is null or empty. For example, a finished load
        /// with zero items gives true, while any load still in progress gives false.
        /// </summary>
        public bool ShowEmptyBonusAgreementsNote => !IsLoading && (BonusAgreements == null || BonusAgreements.Count == 0);

        public string SearchString
        {
            get => _searchString;
            set { _searchString = value; RaisePropertyChanged(() => SearchString); }
        }
        public bool IsAscending
        {
            get => _isAscending;
            set { _isAscending = value; RaisePropertyChanged(() => IsAscending); }
        }
        public bool IsFiltering
        {
            get => _isFiltering;
            set { _isFiltering = value; RaisePropertyChanged(() => IsFiltering); }
        }
        #endregion
        #region Navigation

        public class Parameter
        {
            /// <summary>
            /// The setter is internal, so only code in this assembly can set the customer.
            /// </summary>
            public string CustomerId { get; internal set; }
        }

        public Parameter NavigationParameter { get; private set; }

        #endregion

        #region Constructor
        public BonusAgreementViewModel(
            IPopupCreator popupCreator, 
            IUserService userService,
            IBonusAgreementService bonusAgreementService,
            IEmailService emailService,
            IMvxNavigationService navigationService)
            : base(popupCreator, userService, navigationService)
        {
            Title = "Bonusvereinbarungen";
            BonusAgreementService = bonusAgreementService;
            EmailService = emailService;
        }

        /// <summary>
        /// MvvmCross calls Prepare before Initialize, so the parameter is already stored when
        /// Initialize reads it.
        /// </summary>
        public void Prepare(Parameter parameter)
        {
            NavigationParameter = parameter;
        }

        /// <summary>
        /// The customer comes with the navigation parameter, so the list is loaded from here.
        /// </summary>
        public override async Task Initialize()
        {
            await base.Initialize();
            // Init is started without being awaited, so Initialize completes before the list
            // arrives. A null parameter passes a null customer id to the service.
            Init(NavigationParameter?.CustomerId);
        }

        private async void Init(string customerId = null)
        {
            BonusAgreements = await BonusAgreementService.GetBonusAgreementAsTemplate(customerId);
            foreach (var bonus in BonusAgreements)
            {
                // Gives each template a reference back to this view model.
                bonus.ViewModel = this;
            }
            FilterData();
        }

        /// <summary>
        /// Walks the flat list in order and remembers whether the most recent header is open.
        /// Headers are always kept. An entry is kept only while the last header seen is open, and
        /// entries before the first header are dropped because the flag starts false. For example,
        /// [H1 open, E1, H2 closed, E2] becomes [H1, E1, H2].
        /// </summary>
        public void FilterData()
        {
            var filter = new List<BonusAgreementTemplate>();

            var open = false;

            foreach (var item in BonusAgreements)
            {
                if (item is BonusAgreementHeader)
                {
                    open = ((BonusAgreementHeader)item).IsOpen;
                    filter.Add(item);
                }
                else if (item is BonusAgreementEntry && open)
                {
                    filter.Add(item);
                }
            }

            // Assigns a new list instead of changing the old one, so the property setter raises
            // its change notification.
            BonusAgreementsTemplate = filter;
        }

        public async void ShowPdf(BonusAgreementRequest data)
        {
            var checkIfFileExist = await BonusAgreementService.CheckIfFileExit(data);

            // When no file exists, a popup is shown and no path is built.
            if (!checkIfFileExist)
            {
                PopupCreator.ShowSimplePopup(new PopupOptions("Achtung", "Zu dieser Bonusvereinbarung liegt kein PDF vor."));
                return;
            }

            var localPath = BonusAgreementService.GetPdfFolderName();
            // Joins the folder and the file name with a backslash.
            var path = localPath + @"\" + data.Filename;
            // Resolves the command from the IoC container and enables its close button before
            // passing it the path.
            Mvx.IoCProvider.IoCConstruct<ShowPdfViewCommamnd>().WithCloseButton(true).Execute(path);
        }

        public void SendMail(BonusAgreementRequest data)
        {
            // Only the customer id and file name are passed to the mail service.
            EmailService.SendBonusAgreementMail(data.CustomerId, data.Filename);
        }
        #endregion
    }
}
