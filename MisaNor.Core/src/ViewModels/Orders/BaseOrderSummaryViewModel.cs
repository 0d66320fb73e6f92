/*
 * Turns a shopping basket into per-section order summaries plus one final totals row, and exposes
 * them for binding. Init loads the delivery figure through the order service,
 * InitializeMaterialGroups asks the product service for the basket's sections and sums each
 * section's articles, and CalculateSummary then appends an aggregate row whose delivery costs
 * depend on that figure. Delivery costs only appear if the figure has arrived before
 * InitializeMaterialGroups runs, because the summary is built once and is not recalculated when
 * DeliveryFigure changes later. A lazily built command opens the delivery info view for the
 * current OrderId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Services.Customers;
using MisaNor.Core.Services.Orders;
using MisaNor.Core.Services.Products;
using MisaNor.Core.Services.Users;
using MisaNor.Core.ViewModels.Navigation;
using MisaNor.Core.Wrapper.Orders.Detail;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using NodaMoney;

namespace MisaNor.Core.ViewModels.Orders
{
    public class BaseOrderSummaryViewModel : BaseOrderCustomerNavigationViewModel
    {
        private readonly IProductService _productService;
        private List<OrderSectionSummaryWrapper> _orderSectionSummaries;
        private Money _grossPrice;
        private Money _totalPrice;
        private DeliveryFigure _deliveryFigure;

        /// <summary>
        /// Computed on every read from OrderId; because OrderId is a plain field, assigning it
        /// raises no change notification for Title.
        /// </summary>
        public string Title => $"Auftrag: {OrderId}";

        public List<OrderSectionSummaryWrapper> OrderSectionSummaries
        {
            get => _orderSectionSummaries;
            set
            {
                _orderSectionSummaries = value;
                RaisePropertyChanged(() => OrderSectionSummaries);
            }
        }

        public Money GrossPrice
        {
            get => _grossPrice;
            set
            {
                _grossPrice = value;
                RaisePropertyChanged(() => GrossPrice);
            }
        }

        public Money TotalPrice
        {
            get => _totalPrice;
            set
            {
                _totalPrice = value;
                RaisePropertyChanged(() => TotalPrice);
            }
        }

        public DeliveryFigure DeliveryFigure
        {
            get => _deliveryFigure;
            set
            {
                _deliveryFigure = value;
                RaisePropertyChanged(() => DeliveryFigure);
            }
        }

        public string OrderId = "";

        public BaseOrderSummaryViewModel(ICustomerService customerService,
            IOrderService orderService,
            IPopupCreator popupCreator, IUserService userService,
            ISeminarOrderService seminarOrderService,
            IProductService productService, IMvxNavigationService navigationService) : base(customerService,
            orderService, popupCreator, userService, seminarOrderService, navigationService)
        {
            _productService = productService;
        }

        public async Task InitializeMaterialGroups<T>(IEnumerable<T> currentBasket)
        {
            var orderSectionSummaries = new List<OrderSectionSummaryWrapper>();
            // The basket is walked once per section header, so a single materialized list avoids
            // enumerating a lazy sequence many times.
            var basket = currentBasket as IList<T> ?? currentBasket.ToList();
            var headers = await _productService.GetProductSectionsByBasket(basket);
            foreach (var materialGroup in headers)
            {
                decimal totalPrice = 0;
                decimal totalGrossPrice = 0;
                decimal totalNetPrice = 0;
                decimal freeGoodMoney = 0;
                decimal sampleMoney = 0;
                decimal replacementMoney = 0;
                // Every basket item is checked against every section, and items that are not
                // OrderListArticle are ignored.
                foreach (var item in basket)
                {
                    if (!(item is OrderListArticle article) ||
                        article.ProductSectionId != materialGroup.SectionId)
                    {
                        continue;
                    }

                    var grossPriceForArticle = article.ShoppingCartItem.GrossPriceValue;
                    // For example, a gross unit price of 2.50 with AmountFeeBased 4 gives 10.00,
                    // which goes into both the gross sales sum and the section total.
                    var grossPriceTotal = grossPriceForArticle * article.AmountFeeBased;

                    totalGrossPrice += grossPriceTotal;
                    // Net sales come from the article's own Total rather than from the gross unit
                    // price.
                    totalNetPrice += article.Total.Amount;

                    totalPrice += grossPriceTotal;

                    // Free units add only to the section total and the free-type buckets, never to
                    // gross sales.
                    if (article.ShoppingCartItem.AmountFree <= 0)
                    {
                        continue;
                    }

                    // With 2 free units at 2.50 this adds 5.00, so the section total becomes 15.00
                    // while gross sales stay 10.00.
                    var freeAmount = grossPriceForArticle * article.ShoppingCartItem.AmountFree;
                    totalPrice += freeAmount;

                    // Contingent, None and SampleIntern are still counted in the total but go into
                    // no bucket. An unknown value throws, which aborts the whole method before
                    // OrderSectionSummaries is assigned.
                    switch (article.ShoppingCartItem.FreeType)
                    {
                        case FreeType.FreeGood:
                            freeGoodMoney += freeAmount;
                            break;
                        case FreeType.Sample:
                            sampleMoney += freeAmount;
                            break;
                        case FreeType.Replacement:
                            replacementMoney += freeAmount;
                            break;
                        case FreeType.Contingent:
                            break;
                        case FreeType.None:
                            break;
                        case FreeType.SampleIntern:
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }

                var ossw = new OrderSectionSummaryWrapper
                {
                    SectionId = materialGroup.SectionId,
                    SectionName = materialGroup.Name,
                    TotalMoney = totalPrice,
                    FreeTypeGoodDiscountMoney = freeGoodMoney,
                    FreeTypeSampleMoney = sampleMoney,
                    FreeTypeReplacementMoney = replacementMoney,
                    GrossSalesMoney = totalGrossPrice,
                    NetSalesMoney = totalNetPrice
                };
                orderSectionSummaries.Add(ossw);
            }
            // This must run before the assignment below, because it appends the totals row to this
            // same list, so bindings receive the section rows with the summary as the last entry.
            CalculateSummary(orderSectionSummaries);
            OrderSectionSummaries = orderSectionSummaries;
        }

        private void CalculateSummary(IEnumerable<OrderSectionSummaryWrapper> ossw)
        {
            // Each section row adds into these running sums. An empty section list leaves them at
            // zero and still yields a summary row.
            Money totalMoney = new Money(0);
            Money grossSalesMoney = new Money(0);
            Money netSalesMoney = new Money(0);
            Money cashDiscountMoney = new Money(0);
            Money freeTypeDiscountMoney = new Money(0);
            Money freeTypeSampleMoney = new Money(0);
            Money freeTypeReplacementMoney = new Money(0);

            foreach (var orderSectionSummaryWrapper in ossw)
            {
                totalMoney = Money.Add(totalMoney, orderSectionSummaryWrapper.TotalMoney);
                grossSalesMoney = Money.Add(grossSalesMoney, orderSectionSummaryWrapper.GrossSalesMoney);
                netSalesMoney = Money.Add(netSalesMoney, orderSectionSummaryWrapper.NetSalesMoney);
                cashDiscountMoney = Money.Add(cashDiscountMoney, orderSectionSummaryWrapper.CashDiscountMoney);
                freeTypeDiscountMoney = Money.Add(freeTypeDiscountMoney,
                    orderSectionSummaryWrapper.FreeTypeGoodDiscountMoney);
                freeTypeSampleMoney = Money.Add(freeTypeSampleMoney, orderSectionSummaryWrapper.FreeTypeSampleMoney);
                freeTypeReplacementMoney = Money.Add(freeTypeReplacementMoney,
                    orderSectionSummaryWrapper.FreeTypeReplacementMoney);
            }

            // Delivery costs are charged only below the threshold, and the compared total includes
            // the value of free units. With a threshold of 100, a total of 80 adds the configured
            // costs, while 100 or more adds 0. A missing delivery figure also gives 0.
            var deliveryCosts = _deliveryFigure != null && !(totalMoney >= _deliveryFigure.DeliveryCostsThreshold)
                ? _deliveryFigure.DeliveryCosts
                : (Money)0;

            var summary = new OrderSectionSummaryWrapper
            {
                SectionName = "Zusammenfassung",
                TotalMoney = totalMoney,
                DeliveryCosts = deliveryCosts,
                FreeTypeGoodDiscountMoney = freeTypeDiscountMoney,
                FreeTypeSampleMoney = freeTypeSampleMoney,
                FreeTypeReplacementMoney = freeTypeReplacementMoney,
                GrossSalesMoney = grossSalesMoney,
                NetSalesMoney = netSalesMoney
            };

            // The row is added only when the argument is a List, which holds for the one caller,
            // InitializeMaterialGroups.
            if (ossw is List<OrderSectionSummaryWrapper> list) list.Add(summary);
        }

        /// <summary>
        /// Because this is async void, callers cannot await it, so a summary built before the
        /// request finishes uses no delivery figure.
        /// </summary>
        public async void Init()
        {
            try
            {
                DeliveryFigure = await OrderService.GetDeliveryFigures();
            }
            catch (Exception ex)
            {
                // DeliveryFigure stays unset, so the summary shows zero delivery costs.
                System.Diagnostics.Debug.WriteLine(ex);
            }
        }

        private MvxCommand _onRecordOrderDeliveryInfoViewClickCommand;

        public ICommand OnRecordOrderDeliveryInfoViewClickCommand
        {
            get
            {
                // The command is created on first access and reused afterwards, so bindings always
                // get the same instance.
                _onRecordOrderDeliveryInfoViewClickCommand = _onRecordOrderDeliveryInfoViewClickCommand ??
                                                             new MvxCommand(ShowRecordOrderDeliveryInfoView);
                return _onRecordOrderDeliveryInfoViewClickCommand;
            }
        }

        private void ShowRecordOrderDeliveryInfoView()
        {
            // OrderId is read when the command executes, so the value at click time is passed to
            // the delivery info view.
            NavigateTo<RecordOrderDeliveryInfoViewModel, RecordOrderDeliveryInfoViewModel.Parameter>(
                new RecordOrderDeliveryInfoViewModel.Parameter
                {
                    OrderId = OrderId
                });
        }
    }
}
