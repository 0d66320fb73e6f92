/*
 * Builds the summary state for an existing seminar order and checks it before saving. Init reads
 * the order held in _order and merges its seminar items and consultant-use items into one Seminars
 * list. It fills unset bed dates from the seminar dates, counts participants into
 * _amountParticipants and marks which consultant-use articles are already booked. It then sets
 * OrderId, TotalPrice and the customer through the base Init, and raises FireAfterInit.
 * CheckIfSeminarCanBeSaved later reads Seminars and _amountParticipants, so it gives meaningful
 * results only after Init has run.
 */
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Services.Articles;
using MisaNor.Core.Services.Customers;
using MisaNor.Core.Services.Orders;
using MisaNor.Core.Services.Synchronization;
using MisaNor.Core.Services.Users;
using MisaNor.Core.ViewModels.Navigation;
using MisaNor.Core.Wrapper.Seminars;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross.Navigation;
using NodaMoney;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MisaNor.Core.ViewModels.Seminars
{
    public class BaseRecordUpdateSeminarSummaryViewModel : BaseOrderCustomerNavigationViewModel
    {
        protected readonly ISynchronizationService SynchronizationService;
        protected readonly ISeminarService SeminarService;
        /// <summary>
        /// OrderId is a plain field, so the view learns of a new Title only through the explicit
        /// RaisePropertyChanged call in Init.
        /// </summary>
        public string Title => $"Auftrag: {OrderId}";

        private List<BaseShoppingCartItemSeminar> _seminars;
        public List<BaseShoppingCartItemSeminar> Seminars
        {
            get => _seminars;
            set
            {
                _seminars = value;
                RaisePropertyChanged(() => Seminars);
            }
        }

        private Money _totalPrice;
        public Money TotalPrice
        {
            get => _totalPrice;
            set
            {
                _totalPrice = value;
                RaisePropertyChanged(() => TotalPrice);
            }
        }

        public string OrderId = "";
        /// <summary>
        /// Holds the number of participant rows counted in Init. It is the minimum number of fully
        /// named participants that CheckIfSeminarCanBeSaved requires. Init adds to it and never
        /// resets it.
        /// </summary>
        protected int _amountParticipants = 0;

        /// <summary>
        /// This field is only read in this class, so it must be assigned before Init is called;
        /// while it is null, Init returns at once and changes nothing.
        /// </summary>
        protected OrderSeminar _order;

        /// <summary>
        /// Raised as the last step of Init, after Seminars, Title, TotalPrice and the base Init are
        /// done. Init is async void and cannot be awaited, so this event is how callers learn that
        /// it has finished.
        /// </summary>
        public EventHandler FireAfterInit;

        public BaseRecordUpdateSeminarSummaryViewModel(ICustomerService customerService, IOrderService orderService,
            IPopupCreator popupCreator, IUserService userService, ISynchronizationService synchronizationService, ISeminarService seminarService, ISeminarOrderService seminarOrderService, IMvxNavigationService navigationService) : base(customerService, orderService, popupCreator, userService, seminarOrderService, navigationService)
        {
            SynchronizationService = synchronizationService;
            SeminarService = seminarService;
        }

        public async override void Init(string orderId, int reportId, int singleReportId)
        {
            if (_order == null) return;
            // Seminar items come first and consultant-use items are appended after them. For
            // example, 2 seminars and 1 consultant use give a list of 3 with the seminars at
            // indices 0 and 1. The Cast builds a list of the base type, so the consultant-use
            // items can be added to it.
            var tmpSeminars = _order.ShoppingCartItemSeminar.Cast<BaseShoppingCartItemSeminar>().ToList();
            tmpSeminars.AddRange(_order.ShoppingCartItemConsultantUse);

            Seminars = tmpSeminars;

            foreach (var seminar in Seminars)
            {
                var seminarItem = seminar as ShoppingCartItemSeminar;
                var consultantUseItem = seminar as ShoppingCartItemConsultantUse;

                if (seminarItem != null)
                {
                    _amountParticipants += seminarItem.SeminarParticipants.Count;

                    // Only the year is checked. Any date in year 1 or year 9999 counts as unset
                    // and is replaced with the seminar's own start date. For example, a BedsFrom
                    // of DateTime.MinValue becomes Seminar.From.
                    if (seminarItem.BedsFrom.Year == DateTime.MaxValue.Year || seminarItem.BedsFrom.Year == DateTime.MinValue.Year)
                    {
                        seminarItem.BedsFrom = seminar.Seminar.From;
                    }
                    if (seminarItem.BedsUntil.Year == DateTime.MaxValue.Year || seminarItem.BedsUntil.Year == DateTime.MinValue.Year)
                    {
                        seminarItem.BedsUntil = seminar.Seminar.Until;
                    }
                }

                if (consultantUseItem != null)
                {
                    foreach (var singleConsultantUseItem in consultantUseItem.SingleConsultantUseItems)
                    {
                        // The articles are loaded again for every single item, using the SeminarId
                        // of the parent consultant-use item. Each single item therefore gets its
                        // own new wrapper list, and Booked flags are not shared between items.
                        var seminars = await SeminarService.GetSingleConsultantUseArticlesForSeminar(consultantUseItem.SeminarId);
                        var articleWrapper = seminars.Select(article => new ConsultantUseArticleWrapper(article)).ToList();
                        singleConsultantUseItem.ArticleWrappers = articleWrapper;

                        if (singleConsultantUseItem.Articles.Any() && singleConsultantUseItem.ArticleWrappers.Any())
                        {
                            foreach (var wrapper in singleConsultantUseItem.ArticleWrappers)
                            {
                                // A wrapper is marked booked when its Seminar.Id equals the Id of
                                // any article already in the item's Articles; wrappers that match
                                // nothing are left unchanged.
                                var index = singleConsultantUseItem.Articles.FindIndex(sem => sem.Id == wrapper.Seminar.Id);

                                if (index < 0) continue;

                                wrapper.Booked = true;
                            }
                        }
                    }
                }
            }

            OrderId = orderId;
            RaisePropertyChanged(() => Title);
            TotalPrice = _order.TotalPrice;
            // The customer id passed to the base Init comes from the order, not from the orderId
            // argument.
            base.Init(_order.CustomerId, reportId, singleReportId);

            FireAfterInit?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Checks the rules in order and stops at the first one that fails, showing a popup and
        /// returning false. The rules are: a customer must be chosen, enough participants must be
        /// fully named, and nights must come with rooms. The filters compare exact runtime types,
        /// so subclasses of the two item types are not counted.
        /// </summary>
        protected bool CheckIfSeminarCanBeSaved(List<BaseShoppingCartItemSeminar> seminars)
        {
            if (!CustomerChoosen)
            {
                PopupCreator.ShowSimplePopup(new PopupOptions("Fehler", "Es ist kein Kunde ausgewählt. Auftrag wird nicht gespeichert."), false);
                return false;
            }

            var amountParticipants = 0;

            var seminarList = Seminars.Where(singleSeminar => singleSeminar.GetType() == typeof(ShoppingCartItemSeminar)).Cast<ShoppingCartItemSeminar>();
            var consultantUseList = Seminars.Where(singleSeminar => singleSeminar.GetType() == typeof(ShoppingCartItemConsultantUse)).Cast<ShoppingCartItemConsultantUse>();
            var seminarListValue = seminarList as IList<ShoppingCartItemSeminar> ?? seminarList.ToList();

            // A participant counts only when Name1, Name2 and Salutation are all non-empty. For
            // example, if _amountParticipants is 3 and one participant lacks a salutation, the sum
            // is 2, which is less than 3, and the save is blocked.
            amountParticipants += seminarListValue.Sum(seminar => seminar.SeminarParticipants.Count(participant =>
                !string.IsNullOrEmpty(participant.Name1) &&
                !string.IsNullOrEmpty(participant.Name2) &&
                !string.IsNullOrEmpty(participant.Salutation)));

            if (amountParticipants < _amountParticipants)
            {
                PopupCreator.ShowSimplePopup(new PopupOptions("Achtung", $"Bitte geben Sie für alle {_amountParticipants} Seminar-Teilnehmer eine Anrede und einen Vor- und Nachnamen ein."), false);
                return false;
            }

            // An item with nights booked but no rooms blocks the save. For example, AmountNights 2
            // with 0 single beds and 0 double beds fails this check.
            var faultyNightRecords = seminarListValue.Any(tmpSeminar => tmpSeminar.AmountNights > 0 && tmpSeminar.AmountSingleBeds == 0 && tmpSeminar.AmountDoubleBed == 0);
            if (faultyNightRecords)
            {
                PopupCreator.ShowSimplePopup(new PopupOptions("Achtung", $"Bitte geben Sie die gewünschte Anzahl von Zimmern ein."), false);
                return false;
            }

            var consultantUseListTmp = consultantUseList as IList<ShoppingCartItemConsultantUse> ?? consultantUseList.ToList();

            return true;
        }
    }
}
