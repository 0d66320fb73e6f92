using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using MisaNor.Core.Commands.Pdf;
using MisaNor.Core.Models.Common;
using MisaNor.Core.Models.Holidays;
using MisaNor.Core.Services.Holidays;
using MisaNor.Core.Services.Users;
using MisaNor.Core.Wrapper.Holidays;
using Prinonor.Common;
using Prinonor.Common.Debugging;
using Prinonor.Common.MvvmCross;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace MisaNor.Core.ViewModels.Holidays
{
    /// <summary>
    /// Screen for creating a request made of one or more leave sections of various kinds.
    /// </summary>
    public class NewHolidayRequestViewModel : BaseHolidayRequestViewModel
    {
        public event EventHandler ShowRangeReason;

        public NewHolidayRequestViewModel(IPopupCreator popupCreator, IUserService userService, IHolidayService holidayService, IMvxNavigationService navigationService) :
            base(popupCreator, userService, holidayService, navigationService)
        {
            RequestWrapper = new HolidayRequestWrapper(HolidayRequest.CreateNewRequest(CurrentUser));
            // Keeps the sections in line with the overall date range; RemoveListener must be
            // called to detach this handler.
            RequestWrapper.PropertyChanged += RequestWrapperOnPropertyChanged;
            Title = "Neuer Urlaubsantrag";
            SubTitle = CurrentUser != null
                ? string.Format("{0}: {1}", CurrentUser.PersonId, CurrentUser.Name)
                : null;
        }

        private void RequestWrapperOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Every section is clamped to the new range, and only the first section's start
            // follows a change of the overall start.
            if (args.PropertyName.Equals("Start") || args.PropertyName.Equals("End"))
            {
                for (var i = 0; i < KindWrappers.Count; i++)
                {
                    var wrapper = KindWrappers[i];
                    wrapper.MainStartAndEndChanged(RequestWrapper.MinDate, RequestWrapper.MaxDate);
                    if (i == 0 && args.PropertyName.Equals("Start"))
                    {
                        var requestWrapper = sender as HolidayRequestWrapper;
                        wrapper.SetStartToMinDate(wrapper.Type, requestWrapper.MinDate);
                    }
                }
            }
        }

        public void RemoveListener()
        {
            RequestWrapper.PropertyChanged -= RequestWrapperOnPropertyChanged;
        }

        private IMvxCommand _saveRequestCommand;
        public IMvxCommand SaveRequestCommand
        {
            get
            {
                return _saveRequestCommand ?? (_saveRequestCommand = new MvxCommand(DoSaveRequestCommand));
            }
        }

        /// <summary>
        /// Sections are copied into the request before validation so that the validator sees them.
        /// Range problems raise ShowRangeReason, letting the view ask for a reason instead of
        /// showing an error.
        /// </summary>
        private async void DoSaveRequestCommand()
        {
            if (KindWrappers != null)
            {
                var selected = KindWrappers.Select(item => item.Element).ToList();
                RequestWrapper.Request.KindElements = selected;
            }
            var errorMessages = await HolidayService.ValidateRequest(RequestWrapper);

            if (errorMessages == null || !errorMessages.Any())
            {
                if (await HolidayService.ValidateRangeOfRequest(RequestWrapper))
                {
                    await ShowPdf();
                    return;
                }
                else
                {
                    ShowRangeReason?.Invoke(this, EventArgs.Empty);
                    return;
                }
            }

            var message = "In diesem Urlaubsantrag liegen folgende Fehler vor:\n\n";
            foreach (var msg in errorMessages)
            {
                message += string.Format("- {0}\n", msg);
            }

            PopupCreator.ShowSimplePopup(new PopupOptions("Fehler", message));
        }

        /// <summary>
        /// With a pending draft, its sections are restored and only the last one stays editable;
        /// otherwise one Normal section is created.
        /// </summary>
        public async void Init()
        {
            base.Init();
            if (HolidayService.PendingRequest == null)
            {
                var elem = new HolidayKindWrapper(this, HolidayTypes.Normal);
                KindWrappers = new ObservableCollection<HolidayKindWrapper>{elem};
                elem.GetValidStartAndEndDate();
            }
            else
            {
                var request = HolidayService.PendingRequest;
                RemoveListener();
                RequestWrapper = await HolidayService.GetRequestWrapper(request);
                RequestWrapper.PropertyChanged += RequestWrapperOnPropertyChanged;

                KindWrappers = HolidayService.GetHolidayKindWrappers(request, this);
                DisableWrapperEditingButNotForLastItem();
            }
        }

        private IMvxCommand _addSectionCommand;
        public IMvxCommand AddSectionCommand
        {
            get
            {
                return _addSectionCommand ?? (_addSectionCommand = new MvxCommand(AddSection));
            }
        }

        /// <summary>
        /// Earlier sections are locked, and the new section starts at the latest end date already
        /// used.
        /// </summary>
        private void AddSection()
        {
            DisableWrapperEditing();
            var newWrapper = new HolidayKindWrapper(this, HolidayTypes.Normal, true);
            KindWrappers.Add(newWrapper);
            newWrapper.GetValidStartAndEndDate();
            newWrapper.SetStartToLatestUsedEndDate(newWrapper.Type);
        }

        public void RemoveSection(HolidayKindWrapper ctx)
        {
            KindWrappers.Remove(ctx);
            MakeWrapperEditableIfOnlyOneInList();
            RaiseAddButtonChanged();
        }

        /// <summary>
        /// A compensation date outside the allowed window only warns; the user can still go on and
        /// create the PDF.
        /// </summary>
        private async Task ShowPdf()
        {
            if (IsOvertimeRequestIsTooFarFromReferenceDate(KindWrappers))
            {
                PopupCreator.ShowSimplePopup(new PopupOptions("Achtung",
                    "Ausgleichstage müssen innerhalb von maximal 3 Monaten nach der Mehrarbeit genommen werden",
                    "Trotzdem fortfahren", "Abbrechen", async () => await CreatePdf()));
            }
            else
            {
                await CreatePdf();
            }
        }

        /// <summary>
        /// The request is created before the PDF is rendered from the same wrapper. The PDF must be
        /// signed.
        /// </summary>
        private async Task CreatePdf()
        {
            HolidayService.CreateHolidayRequest(RequestWrapper);
            var path = await HolidayService.CreateHolidayPdf(RequestWrapper);

            Mvx.IoCProvider.IoCConstruct<ShowPdfViewCommamnd>()
                .WithSaveButton(true)
                .WithSignButton(true)
                .HasToSign(true)
                .WithTitle(Title)
                .WithPdfViewType(PdfViewType.Vacation)
                .WithBackButton(true)
                .Execute(path);
        }

        /// <summary>
        /// Overtime sections need a reference day, and .Value throws if it is missing. The start
        /// must fall after that day and no later than three months after it; for example, with a
        /// reference day of 15 Jan, 15 Jan is too early, 15 Apr is allowed and 16 Apr is too late.
        /// </summary>
        private bool IsOvertimeRequestIsTooFarFromReferenceDate(ObservableCollection<HolidayKindWrapper> kindWrappers)
        {
            for (var i = 0; i < kindWrappers.Count; i++)
            {
                var kindWrapper = kindWrappers[i];
                if (kindWrapper.Type != HolidayTypes.Overtime) continue;

                var overtimeDate = kindWrapper.ReferenceDay;
                var start = kindWrapper.Start;

                var referenceDatePlusMonth = overtimeDate.Value.AddMonths(3);

                if (start > referenceDatePlusMonth || start <= overtimeDate)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
