/*
 * Backs a PDF viewer screen whose display options come either from a Parameter passed through
 * Prepare and read in Initialize, or directly through Init. Both paths copy the options into
 * bindable properties and, when a title is wanted, fall back to the file name after the last
 * backslash. CanSavePdf blocks saving an unsigned document that must be signed and updates pending
 * vacation requests for signed vacation PDFs. PdfSaved mails signed bonus agreements to the
 * customer and then closes the view.
 */
using System.Threading.Tasks;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Common;
using MisaNor.Core.Services.Email;
using MisaNor.Core.Services.Holidays;
using MisaNor.Core.Services.Users;
using MisaNor.Core.ViewModels.Navigation;
using Prinonor.Common.Debugging;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace MisaNor.Core.ViewModels.Pdf
{
    public class PdfViewModel : BaseNavigationViewModel, IMvxViewModel<PdfViewModel.Parameter>
    {
        private readonly IHolidayService _holidayService;
        private readonly IEmailService _emailService;
        public string Filepath { get; set; }

        private bool _signable;
        public bool Signable {
            get { return _signable; }
            set { _signable = value; RaisePropertyChanged(() => Signable); } }

        private bool _saveAble;
        public bool SaveAble {
            get { return _saveAble; }
            set { _saveAble = value; RaisePropertyChanged(() => SaveAble); } }

        private bool _closeable;
        public bool Closeable {
            get { return _closeable; }
            set { _closeable = value; RaisePropertyChanged(() => Closeable); } }

        private bool _showBackButton;
        public bool ShowBackButton {
            get { return _showBackButton; }
            set { _showBackButton = value; RaisePropertyChanged(() => ShowBackButton); } }

        private bool _showSignText;
        public bool ShowSignText {
            get { return _showSignText; }
            set { _showSignText = value; RaisePropertyChanged(() => ShowSignText); } }

        private bool _hasToSign;
        public bool HasToSign {
            get { return _hasToSign;}
            set { _hasToSign = value; RaisePropertyChanged(() => HasToSign); } }

        private string _customerId;

        public string CustomerId {
            get { return _customerId; }
            set
            {
                _customerId = value;
                RaisePropertyChanged(() => CustomerId);
            }
        }

        private PdfViewType _pdfViewType;

        public PdfViewType PdfViewType {
            get { return _pdfViewType; }
            set
            {
                _pdfViewType = value;
                RaisePropertyChanged(() => PdfViewType);
            }
        }

        /// <summary>
        /// Read by CanSavePdf; Initialize and Init reset it to false only inside their title
        /// branch.
        /// </summary>
        public bool Signed { get; set; }

        public bool SinglePage { get; set; }

        /// <summary>
        /// MvvmCross calls this before Initialize, which then reads the stored parameter.
        /// </summary>
        public void Prepare(Parameter parameter)
        {
            NavigationParameter = parameter;
        }

        public override async Task Initialize()
        {
            await base.Initialize();
            
            // With no path, nothing is copied, every option keeps its default and the title is not
            // logged.
            if (NavigationParameter.Path == null)
            {
                Logger.Log("path == null", Severity.Warning);
                return;
            }

                var path = NavigationParameter.Path;

                SinglePage = NavigationParameter.SinglePage;
                Filepath = path;
                Signable = NavigationParameter.Signable;
                SaveAble = NavigationParameter.SaveAble;
                Closeable = NavigationParameter.Closeable;
                HasToSign = NavigationParameter.HasToSign;
                PdfViewType = NavigationParameter.Type;
                CustomerId = NavigationParameter.CustomerId;
                ShowBackButton = NavigationParameter.ShowBackButton;

                if (NavigationParameter.ShowTitle)
                {
                    // For "dir\\sub\\file.pdf" the last segment "file.pdf" becomes the fallback
                    // title.
                    var splitted = path.Split('\\');

                    Signed = false;

                    Title = NavigationParameter.Title ?? splitted[splitted.Length - 1];
                }

            Logger.Log (Title);
        }

        /// <summary>
        /// Same setup as Initialize, but it takes the values as arguments and leaves
        /// NavigationParameter untouched.
        /// </summary>
        public void Init (string path, bool signable, bool saveAble, bool hasToSign, bool showTitle, string title,
                          bool closeable, bool singlePage, PdfViewType type, string customerId, bool showBackButton)
        {
            if (path == null)
            {
                Logger.Log("path == null", Severity.Warning);
                return;
            }

            SinglePage = singlePage;
            Filepath = path;
            Signable = signable;
            SaveAble = saveAble;
            Closeable = closeable;
            HasToSign = hasToSign;
            PdfViewType = type;
            CustomerId = customerId;
            ShowBackButton = showBackButton;

            if (showTitle)
            {
                var splitted = path.Split('\\');

                Signed = false;

                Title = title ?? splitted[splitted.Length - 1];
            }

            Logger.Log(Title);
        }

        /// <summary>
        /// Defaults to an empty Parameter, so Initialize without Prepare logs the missing-path
        /// warning instead of failing on null.
        /// </summary>
        public Parameter NavigationParameter { get; private set; } = new Parameter();
        public PdfViewModel(IPopupCreator popupCreator, IUserService userService, IHolidayService holidayService, IEmailService emailService, IMvxNavigationService mvxNavigationService) : base(popupCreator, userService,
            mvxNavigationService)
        {
            _holidayService = holidayService;
            _emailService = emailService;
        }
        
        /// <summary>
        /// Returns true when no signature is required or when the PDF is signed. It returns false
        /// and shows a popup only when a signature is required but missing. Signed vacation PDFs
        /// update the pending request before returning true.
        /// </summary>
        public async Task<bool> CanSavePdf()
        {
            if (HasToSign)
            {
                if (Signed && PdfViewType == PdfViewType.Vacation)
                {
                    await _holidayService.UpdatePendingRequest();
                }
                else if (!Signed)
                {
                    PopupCreator.ShowSimplePopup (new PopupOptions("Achtung", "Das PDF muss vor dem Speichern unterschrieben werden."), false);
                    return false;
                }
            }
            return true;
        }

        public async void PdfSaved()
        {
            if (PdfViewType == PdfViewType.BonusAgreement)
            {
                // With no backslash, LastIndexOf returns -1 and the +1 makes the whole path the
                // file name.
                var filename = Filepath.Substring(Filepath.LastIndexOf("\\", System.StringComparison.Ordinal) + 1);
                await _emailService.SendBonusAgreementMail(CustomerId, filename);
            }
            // Runs after the mail send completes, so the view closes only once the bonus agreement
            // has been sent.
            Close(this);
        }

        /// <summary>
        /// The setters are internal, so only this assembly can fill in the options before
        /// navigating.
        /// </summary>
        public class Parameter
        {
            public string Path { get; internal set; }

            public string Title { get; internal set; }

            public bool ShowTitle { get; internal set; }

            public bool SinglePage { get; internal set; }

            public bool Signable { get; internal set; }

            public bool SaveAble { get; internal set; }

            public bool Closeable { get; internal set; }

            public bool HasToSign { get; internal set; }

            public PdfViewType Type { get; internal set; }

            public string CustomerId { get; internal set; }

            public bool ShowBackButton { get; internal set; }
        }
    }
}
