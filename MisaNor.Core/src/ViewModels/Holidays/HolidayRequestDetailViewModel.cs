using System;
using System.Linq;
using System.Threading.Tasks;
using MisaNor.Core.Commands.Pdf;
using MisaNor.Core.Extensions.Models.Holidays;
using MisaNor.Core.Models.Common;
using MisaNor.Core.Models.Holidays;
using MisaNor.Core.Services.Holidays;
using MisaNor.Core.Services.Users;
using MisaNor.Core.Wrapper.Holidays;
using Prinonor.Common;
using Prinonor.Common.Debugging;
using Prinonor.Common.MvvmCross;
using Prinonor.MvvmCross.Plugins.Popup;
using Prinonor.MvvmCross.Plugins.NetworkConnection;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace MisaNor.Core.ViewModels.Holidays
{
    /// <summary>
    /// Detail screen for one leave request; the navigation parameter carries the request id as a
    /// string, and every permission flag stays false until the request is loaded.
    /// </summary>
    public class HolidayRequestDetailViewModel : BaseHolidayRequestViewModel, IMvxViewModel<HolidayRequestDetailViewModel.Parameter>
    {
        private readonly INetworkConnection _networkConnection;

        public HolidayRequestDetailViewModel.Parameter NavigationParameter { get; private set; } = new HolidayRequestDetailViewModel.Parameter();

        public bool RequestLoaded => RequestWrapper?.Request != null;

        /// <summary>
        /// Deciding needs an undecided request with no cancellation, a viewer other than the
        /// requester whose district appears in the requester's decider list, read access to that
        /// user, and a sales manager or admin role.
        /// </summary>
        public bool CanDecide => RequestLoaded
                && RequestWrapper.Request.Cancellation == null
                && !SameUser
                && CheckHolidayDecider(CurrentUser.DistrictId, RequestWrapper.Request.User.HolidayDecider)
                && RequestWrapper.Request.RequestState == HolidayRequestState.Undecided
                && UserService.UserCanReadUserData(RequestWrapper.Request.UserId)
                && (UserService.CurrentUser.IsSalesManager || UserService.CurrentUserIsAdmin);

        /// <summary>
        /// The decider value is a comma-separated list of district ids matched exactly; spaces
        /// around commas are not trimmed, so "A, B" does not match "B". A null on either side
        /// denies.
        /// </summary>
        private bool CheckHolidayDecider(string districtId, string holidayDecider)
        {
            if (districtId == null || holidayDecider == null)
                return false;

            var decidingDistrictIds = holidayDecider.Split(',');
            return decidingDistrictIds.Any(s => s == districtId);
        }

        /// <summary>
        /// The request's user id is compared against the current user's district id, so ownership
        /// depends on those two ids sharing one format.
        /// </summary>
        public bool SameUser => RequestLoaded && RequestWrapper.Request.UserId == CurrentUser.DistrictId;

        public bool CanCancel => RequestLoaded
                && SameUser && RequestWrapper.Request.CanCancel()
                && RequestWrapper.Request.Cancellation == null;

        public bool IsCanceled => RequestLoaded && RequestWrapper.Request.Cancellation != null;

        /// <summary>
        /// A cancellation can be decided only by someone other than the requester with a manager or
        /// admin role, and only while the cancellation itself is still undecided.
        /// </summary>
        public bool CanAcceptCancellation
        {
            get
            {
                if (IsCanceled
                    && RequestWrapper.Request.CanCancel()
                    && !SameUser
                    && UserService.UserCanReadUserData(RequestWrapper.Request.UserId)
                    && (CurrentUser.IsSalesManager || UserService.CurrentUserIsAdmin))
                {
                    return RequestWrapper?.Request?.Cancellation?.Status == HolidayRequestState.Undecided;
                }
                return false;
            }
        }

        /// <summary>
        /// True only for an accepted request that also has a cancellation attached; an accepted
        /// request without one reports false.
        /// </summary>
        public bool IsAccepted => RequestLoaded
                && RequestWrapper.Request.Cancellation != null
                && RequestWrapper.Request.RequestState == HolidayRequestState.Accepted;

        public bool ShowAppBarSeparator => CanCancel && CanDecide;

        /// <summary>
        /// Once a cancellation exists, the decider's notice is shown after it is accepted or
        /// rejected and the requester's notice before that; the request's own decider note is used
        /// only when no cancellation exists.
        /// </summary>
        public string Reason
        {
            get
            {
                string reason = string.Empty;
                if (!RequestLoaded)
                    return reason;

                if (RequestWrapper.Request.Cancellation != null)
                {
                    reason = RequestWrapper.Request.Cancellation.Status == HolidayRequestState.Rejected
                             || RequestWrapper.Request.Cancellation.Status == HolidayRequestState.Accepted
                        ? RequestWrapper.Request.Cancellation.DeciderNotice ?? reason
                        : RequestWrapper.Request.Cancellation.Notice ?? reason;
                }
                else if (!string.IsNullOrWhiteSpace(RequestWrapper.Request.DeciderNote))
                {
                    return RequestWrapper.Request.DeciderNote ?? reason;
                }

                return reason;
            }
        }

        /// <summary>
        /// The cancellation's decider takes precedence over the request's decider; "---" means
        /// nobody is known yet.
        /// </summary>
        public string Decider
        {
            get
            {
                if (!RequestLoaded)
                    return "---";

                if (RequestWrapper?.Request?.Cancellation?.Decider != null)
                {
                    return RequestWrapper.Request.Cancellation.Decider.DistrictId + ": " +
                           RequestWrapper.Request.Cancellation.Decider.Name;
                }

                if (RequestWrapper?.Request?.Decider != null)
                {
                    return RequestWrapper.Request.Decider.DistrictId + ": " + RequestWrapper.Request.Decider.Name;
                }

                return "---";
            }
        }

        private IMvxCommand _acceptRequestCommand;
        public IMvxCommand AcceptRequestCommand
        {
            get
            {
                return _acceptRequestCommand ?? (_acceptRequestCommand = new MvxCommand(AcceptRequest));
            }
        }

        /// <summary>
        /// The role is checked again here because the command can run even when CanDecide is false.
        /// Acceptance is followed by opening the PDF with signing required.
        /// </summary>
        private void AcceptRequest()
        {
            if (CurrentUser == null || !(CurrentUser.IsSalesManager || UserService.CurrentUserIsAdmin))
            {
                PopupCreator.ShowSimplePopup(
                    new PopupOptions("Fehler", "Sie sind nicht berechtigt den Urlaubsantrag anzunehmen."));
                Logger.Log("Nicht berechtigt.", Severity.Error);
                return;
            }

            HolidayService.AcceptRequest(RequestWrapper.Request);

            ShowPdf(true, true);
        }

        private IMvxCommand _showPdfCommand;
        public IMvxCommand ShowPdfCommand
        {
            get
            {
                return _showPdfCommand ?? (_showPdfCommand = new MvxCommand(DoShowPdfCommand));
            }
        }

        private void DoShowPdfCommand()
        {
            ShowPdf(false, false);
        }

        public HolidayRequestDetailViewModel(IPopupCreator popupCreator, IUserService userService, IHolidayService holidayService,
            INetworkConnection networkConnection, IMvxNavigationService navigationService)
            : base(popupCreator, userService, holidayService, navigationService)
        {
            _networkConnection = networkConnection;
        }

        public void Prepare(HolidayRequestDetailViewModel.Parameter parameter)
        {
            NavigationParameter = parameter;
        }

        /// <summary>
        /// The pending draft is cleared before loading, so a later new-request screen starts empty.
        /// int.Parse throws if the id is not numeric.
        /// </summary>
        public override async Task Initialize()
        {
            await base.Initialize();
            if (NavigationParameter.Id == null)
            {
                PopupCreator.ShowSimplePopup(new PopupOptions("Fehler", "Der Urlaubsantrag konnte nicht geladen werden"));
                Logger.Log("Id == null", Severity.Error);
                return;
            }

            HolidayService.PendingRequest = null;
            var parsedId = int.Parse(NavigationParameter.Id);
            IsLoading = true;
            IsUserAdmin = UserService.CurrentUserIsAdmin || UserService.CurrentUser.IsSalesManager;
            var request = await HolidayService.GetHolidayRequest(parsedId);
            // Title and kind wrappers read from the wrapper, so it must be built before they are
            // set.
            RequestWrapper = await HolidayService.GetRequestWrapper(request);
            Title = "Urlaubsantrag " + RequestWrapper.Start.ToString("dd.MM.yyyy") + " - " +
                    RequestWrapper.End.ToString("dd.MM.yyyy");
            KindWrappers = HolidayService.GetHolidayKindWrappers(request, this);
            RaiseAllPropertiesChanged();
            // The subtitle is shown only when the user has an address, even though it displays the
            // person id and name.
            SubTitle = request.User?.Address != null ? request.User.PersonId + ": " + request.User.Name : string.Empty;
            IsLoading = false;
        }

        /// <summary>
        /// async void: exceptions from the service are not observed by the caller, and the screen
        /// closes only on success.
        /// </summary>
        public async void CancelRequest(string reason)
        {
            if (await HolidayService.DeleteRequest(RequestWrapper.Request, reason))
            {
                Close(this);
            }
            else
            {
                Logger.Log("Kann Urlaubsantrag nicht abbrechen", Severity.Error);
                PopupCreator.ShowSimplePopup(new PopupOptions("Fehler", "Die Änderungen konnten nicht gespeichert werden"));
            }
        }

        /// <summary>
        /// Declining first changes the request locally and then pushes the pending request; both
        /// steps must succeed before the screen closes.
        /// </summary>
        public async void DeclineRequest(string reason)
        {
            var success = HolidayService.DeclineRequest(RequestWrapper.Request, reason);
            if (success)
                success = await HolidayService.UpdatePendingRequest() != null;

            if (success)
            {
                Close(this);
            }
            else
            {
                Logger.Log("Kann Urlaubsantrag nicht ablehnen", Severity.Error);
                PopupCreator.ShowSimplePopup(new PopupOptions("Fehler", "Die Änderungen konnten nicht gespeichert werden"));
            }
        }

        /// <summary>
        /// A local PDF is preferred; a download is tried only when no local file exists and the
        /// network is up, followed by a second path lookup.
        /// </summary>
        private async void ShowPdf(bool hasToSign, bool showButtons = true)
        {
            IsMandatoryLoading = true;
            var path = await HolidayService.GetHolidayPdfPath(RequestWrapper.Request);

            if (path == null && _networkConnection.IsConnectedToNetwork())
            {
                await HolidayService.GetPdf(RequestWrapper.Request);
                path = await HolidayService.GetHolidayPdfPath(RequestWrapper.Request);
            }
            IsMandatoryLoading = false;

            if (path == null)
            {
                ShowErrorMessage("Fehler", "Das PDF konnte nicht gefunden werden. Bitte versuchen Sie es später erneut.");
                return;
            }

            Mvx.IoCProvider.IoCConstruct<ShowPdfViewCommamnd>()
                .WithSaveButton(showButtons)
                .WithSignButton(showButtons)
                .HasToSign(hasToSign)
                .WithTitle(Title)
                .WithPdfViewType(PdfViewType.Vacation)
                .WithBackButton(true)
                .Execute(path);
        }

        /// <summary>
        /// The permission is checked again because the method is public and can be called without
        /// going through a bound command.
        /// </summary>
        public async Task DecideCancellation(HolidayRequestState state, string reason)
        {
            if (!CanAcceptCancellation)
            {
                Logger.Log("CanAcceptCancellation == false", Severity.Error);
                PopupCreator.ShowSimplePopup(new PopupOptions("Fehler", "Sie dürfen diese Aktion nicht ausführen."));
                return;
            }

            if (await HolidayService.DecideCancellation(RequestWrapper.Request, state, reason))
            {
                Close(this);
            }
            else
            {
                Logger.Log("Entscheidung konnte nicht gespeichert werden", Severity.Warning);
                PopupCreator.ShowSimplePopup(new PopupOptions("Fehler", "Beim Speichern ist eín Fehler aufgetreten. Bitte versuchen Sie es später erneut."));
            }
        }

        /// <summary>
        /// Used before offering cancellation; shows a hint when the request's state forbids it.
        /// </summary>
        public bool CheckCancellation()
        {
            if (!RequestLoaded)
            {
                Logger.Log("Request wurde noch nicht geladen", Severity.Error);
                return false;
            }

            if (RequestWrapper.Request.CanCancel())
            {
                return true;
            }

            ShowErrorMessage("Hinweis", "Es kann nur ein genehmigter Urlaubsantrag storniert werden.");
            return false;
        }

        public class Parameter
        {
            public string Id { get; internal set; }
        }
    }
}
