/*
 * Turns downloaded cart positions into local SQLite rows for an order, a bill history or a seminar
 * order. HandleShoppingCartRestWrappers first deletes the previously stored items. For each
 * wrapper it then links the article or keeps its description as an alternative, and runs
 * HandlePayments, HandleConditions and HandleAmounts on the wrapper's Base in that order. It
 * attaches the order or bill, merges positions that share an Id, and saves each kind in one
 * update. HandleShoppingCartSeminarRestWrappers does the same for seminars, but it builds fresh
 * items and uses its own HandleConditions overload, which keeps totals undivided.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using MisaNor.Core.Extensions;
using MisaNor.Core.Extensions.Models.Orders;
using MisaNor.Core.Models.Articles;
using MisaNor.Core.Models.Orders;
using Prinonor.Common.Sqlite.Database;

namespace MisaNor.Core.RestWrapper.Orders
{
    /// <summary>
    /// T is the type of the parent passed as baseItem. It is returned unchanged, and it is cast to
    /// Bill or Order when those are not given explicitly.
    /// </summary>
    public static class BaseShoppingCartWrapper<T> where T : Prinonor.Common.ObjectModel.IIdentifiable<string>
    {
        /// <summary>
        /// These codes are compared with the Qualifier of article and payment segments and with the
        /// ConditionType of condition segments. In every lookup the first entry with a matching
        /// code wins.
        /// </summary>
        public static string ArticleQualifier => "002";
        public static string PaymentGrossQualifier => "004";
        public static string PaymentNetValueQualifier => "003";
        public static string PaymentTotalQualifier => "003";
        private const string RecommendedRetailPriceQualifier = "ZUPE";
        private const string GrossPriceQualifier = "PR00";
        private const string NetPriceQualifier = "ZNET";
        private const string GrossPriceDiscountQualifier = "ZSP1";
        private const string SeminarDiscountQualifier = "R100";
        private const string SamplePartListQualifier = "ZMST";
        private const string NetPricePartListQualifier = "ZSTN";
        private const string RebateInKindPartListQualifier = "ZSTL";

        /// <summary>
        /// Replaces the stored cart rows of baseItem with the given wrappers.
        /// localShoppingCartItems are deleted even when items is null, so a null list clears the
        /// cart, and an empty list also leaves nothing saved.
        /// </summary>
        public static async Task<T> HandleShoppingCartRestWrappers<TItem>(T baseItem, List<ShoppingCartRestWrapper<TItem>> items, SQLiteAsyncConnection connection, Order order = null, Bill bill = null, List<TItem> localShoppingCartItems = null) where TItem : BaseShoppingCartItem 
        {
            // An explicit bill or order argument takes precedence. Otherwise baseItem supplies
            // whichever of the two it is, and the other stays null.
            bill = bill ?? baseItem as Bill;
            order = order ?? baseItem as Order;

            if (localShoppingCartItems != null)
            {
                await connection.DeleteItems(localShoppingCartItems);
            }

            if (items == null)
                return baseItem;

            var shoppingCartItems = new List<ShoppingCartItem>();
            var billCartItems = new List<BillHistoryShoppingCartItem>();

            foreach (var shoppingCartRestWrapper in items)
            {
                // Only the first article segment with ArticleQualifier is used. Without one, Base
                // keeps whatever article fields it already carries.
                var article = shoppingCartRestWrapper.ArticleRestWrappers?.FirstOrDefault(item => item.Qualifier == ArticleQualifier);
                // newItem is the same object as the incoming wrapper, so every following step
                // changes the caller's wrapper and its Base in place.
                var newItem = shoppingCartRestWrapper;

                if (article != null)
                {
                    var localArticle = await connection.GetItem<Article>(item => item.Id == article.Id);

                    // An unknown article is still kept: its remote id and description go into the
                    // alternative fields instead of a link.
                    if (localArticle == null)
                    {
                        newItem.Base.AlternativeArticleDescription = article.Description;
                        newItem.Base.AlternativeArticleId = article.Id;
                    }
                    else
                    {
                        newItem.Base.ArticleId = article.Id;
                        newItem.Base.Article = localArticle;
                    }
                }

                // The order matters. HandleConditions can switch FreeType to Sample or FreeGood
                // from part-list conditions, and HandleAmounts reads FreeType to decide whether
                // Amount counts as free or fee-based.
                newItem = HandlePayments(newItem);
                newItem = HandleConditions(newItem);
                newItem = HandleAmounts(newItem);

                if (order != null)
                {
                    newItem.Base.Order = order;
                    newItem.Base.OrderId = order.Id;
                }

                // A Base that is a BillHistoryShoppingCartItem goes only to the bill list, even if
                // it would also cast to ShoppingCartItem. A Base of neither type is processed but
                // never saved.
                var castedBill = newItem.Base as BillHistoryShoppingCartItem;

                if (bill != null && castedBill != null)
                {
                    castedBill.BillId = bill.Id;
                    castedBill.Bill = bill;
                }

                var castedShoppingCart = newItem.Base as ShoppingCartItem;

                if (castedBill != null)
                {
                    // A position repeated with the same Id in one download is combined with the
                    // entry already collected. That entry is removed and replaced by the result of
                    // Merge, and FreeType is resolved by GetFreeType from both.
                    var localBillCart = billCartItems.FirstOrDefault(item => item.Id == castedBill.Id);

                    if (localBillCart != null)
                    {
                        billCartItems.Remove(localBillCart);
                        castedBill = castedBill.Merge(localBillCart);
                        castedBill.FreeType = castedBill.FreeType.GetFreeType(localBillCart.FreeType);
                    }

                    billCartItems.Add(castedBill);
                }

                else if (castedShoppingCart != null)
                {
                    var localShoppingCart = shoppingCartItems.FirstOrDefault(item => item.Id == castedShoppingCart.Id);

                    if (localShoppingCart != null)
                    {
                        shoppingCartItems.Remove(localShoppingCart);
                        castedShoppingCart = castedShoppingCart.Merge(localShoppingCart);
                        castedShoppingCart.FreeType = castedShoppingCart.FreeType.GetFreeType(localShoppingCart.FreeType);
                    }

                    shoppingCartItems.Add(castedShoppingCart);
                }
            }

            // Each kind is written in a single UpdateItems call, and only when it has entries.
            if (shoppingCartItems.Any())
            {
                await connection.UpdateItems(shoppingCartItems);
            }

            if (billCartItems.Any())
            {
                await connection.UpdateItems(billCartItems);
            }
            return baseItem;
        }

        /// <summary>
        /// Writes Amount into exactly one of two fields, chosen by FreeType. Free kinds truncate to
        /// int, so 2.7 becomes 2 in AmountFree, and a value beyond the int range throws
        /// OverflowException. FreeType.None stores 2.7 as AmountFeeBased. Any other FreeType throws
        /// ArgumentOutOfRangeException. A null wrapper or Base is returned untouched.
        /// </summary>
        public static ShoppingCartRestWrapper<TItem> HandleAmounts<TItem>(ShoppingCartRestWrapper<TItem> newItem) where TItem : BaseShoppingCartItem
        {
            if (newItem?.Base == null)
                return newItem;

            switch (newItem.Base.FreeType)
            {
                case FreeType.FreeGood:
                case FreeType.Sample:
                case FreeType.Contingent:
                case FreeType.Replacement:
                case FreeType.SampleIntern:
                    newItem.Base.AmountFree = (int) newItem.Amount;
                    break;

                case FreeType.None:
                    newItem.Base.AmountFeeBased = (double) newItem.Amount;
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }

            return newItem;
        }

        /// <summary>
        /// Copies price and discount conditions onto Base. IgnoreConditions is set on every item,
        /// even one without conditions.
        /// </summary>
        public static ShoppingCartRestWrapper<TItem> HandleConditions<TItem>(ShoppingCartRestWrapper<TItem> item) where TItem : BaseShoppingCartItem
        {
            item.Base.IgnoreConditions = true;

            if (item.Conditions == null || !item.Conditions.Any())
                return item;

            var grossPriceCondition = item.Conditions.FirstOrDefault(i => i.ConditionType == GrossPriceQualifier);
            var netPriceCondition = item.Conditions.FirstOrDefault(i => i.ConditionType == NetPriceQualifier);
            var grossPriceDiscountCondition = item.Conditions.FirstOrDefault(i => i.ConditionType == GrossPriceDiscountQualifier);

            var samplePartListCondition = item.Conditions.FirstOrDefault(i => i.ConditionType == SamplePartListQualifier);
            var netPricePartListCondition = item.Conditions.FirstOrDefault(i => i.ConditionType == NetPricePartListQualifier);
            var rebateInKindPartListCondition = item.Conditions.FirstOrDefault(i => i.ConditionType == RebateInKindPartListQualifier);

            if (grossPriceCondition != null)
            {
                // Totals are parsed with an English decimal point and
                // NumberStyles.AllowDecimalPoint only, so a sign, a thousands separator or
                // surrounding whitespace makes parsing fail. On failure the text is logged and
                // TryParse leaves 0, which is then stored.
                if (!decimal.TryParse(grossPriceCondition.ConditionTotalPrice, NumberStyles.AllowDecimalPoint, new CultureInfo("en"), out var totalPrice))
                {
                    Prinonor.Common.Debugging.Logger.Log("PR00: " + grossPriceCondition.ConditionTotalPrice + " konnte nicht in decimal gecasted werden.");
                }

                // The condition carries a line total, and dividing by Amount gives the unit price:
                // "10.00" with Amount 4 yields 2.5. A zero Amount stores 0 instead of dividing.
                item.Base.GrossPriceValue = item.Amount != 0 ? totalPrice / item.Amount : 0;
            }

            if (netPriceCondition != null)
            {
                if (!decimal.TryParse(netPriceCondition.ConditionTotalPrice, NumberStyles.AllowDecimalPoint, new CultureInfo("en"), out var totalPrice))
                {
                    Prinonor.Common.Debugging.Logger.Log("ZNET: " + netPriceCondition.ConditionTotalPrice + " konnte nicht in decimal gecasted werden.");
                }

                item.Base.ManualNetPriceValue = item.Amount != 0 ? totalPrice / item.Amount : 0;

                // Bill history items also keep the undivided total as NetTotal.
                if (item.Base is BillHistoryShoppingCartItem castCart)
                {
                    if (!decimal.TryParse(netPriceCondition.ConditionTotalPrice, NumberStyles.AllowDecimalPoint, new CultureInfo("en"), out var totalPrice2))
                    {
                        Prinonor.Common.Debugging.Logger.Log("ZNET: " + netPriceCondition.ConditionTotalPrice + " konnte nicht in decimal gecasted werden.");
                    }

                    castCart.NetTotal = totalPrice2;
                }
            }

            if (grossPriceDiscountCondition != null)
            {
                // The percentage is copied as received, without the sign removal done for
                // seminars. Bill items also store the condition's parsed total as
                // PercentalDiscountAbsolute.
                item.Base.ManualPercentalDiscount = grossPriceDiscountCondition.ConditionPercentage;

                if (item.Base is BillHistoryShoppingCartItem castCart)
                {
                    if (!decimal.TryParse(grossPriceDiscountCondition.ConditionTotalPrice, NumberStyles.AllowDecimalPoint, new CultureInfo("en"), out var discount))
                    {
                        Prinonor.Common.Debugging.Logger.Log("PR00: " + grossPriceDiscountCondition.ConditionTotalPrice + " konnte nicht in decimal gecasted werden.");
                    }

                    castCart.PercentalDiscountAbsolute = discount;
                }
            }

            // This block runs after the NetPriceQualifier block and overwrites ManualNetPriceValue
            // and NetTotal when both conditions are present.
            if (netPricePartListCondition != null)
            {
                if (!decimal.TryParse(netPricePartListCondition.ConditionTotalPrice, NumberStyles.AllowDecimalPoint, new CultureInfo("en"), out var totalPrice))
                {
                    Prinonor.Common.Debugging.Logger.Log("ZSTN: " + netPricePartListCondition.ConditionTotalPrice + " konnte nicht in decimal gecasted werden.");
                }

                item.Base.ManualNetPriceValue = item.Amount != 0 ? totalPrice / item.Amount : 0;

                if (item.Base is BillHistoryShoppingCartItem castCart)
                {
                    if (!decimal.TryParse(netPricePartListCondition.ConditionTotalPrice, NumberStyles.AllowDecimalPoint, new CultureInfo("en"), out var totalPrice2))
                    {
                        Prinonor.Common.Debugging.Logger.Log("ZSTN: " + netPricePartListCondition.ConditionTotalPrice + " konnte nicht in decimal gecasted werden.");
                    }

                    castCart.NetTotal =  totalPrice2;
                }
            }

            // Part-list conditions set the kind. A SamplePartListQualifier condition gives Sample;
            // failing that, a RebateInKindPartListQualifier condition gives FreeGood. Without
            // either, FreeType stays as Base had it.
            if (samplePartListCondition != null || rebateInKindPartListCondition != null)
            {
                item.Base.FreeType = samplePartListCondition == null ? FreeType.FreeGood : FreeType.Sample;
            }

            return item;
        }

        /// <summary>
        /// Only bill history items take payment data: TotalValue comes from the first payment
        /// segment with PaymentTotalQualifier. Other items, and wrappers without payments, pass
        /// through unchanged.
        /// </summary>
        public static ShoppingCartRestWrapper<TItem> HandlePayments<TItem>(ShoppingCartRestWrapper<TItem> item) where TItem : BaseShoppingCartItem
        {
            if (item.ShoppingCartPaymentWrappers == null || !item.ShoppingCartPaymentWrappers.Any())
                return item;

            var totalPayment = item.ShoppingCartPaymentWrappers.FirstOrDefault(i => i.Qualifier == PaymentTotalQualifier);

            if (item.Base is BillHistoryShoppingCartItem castCart)
            {
                if (totalPayment != null)
                {
                    castCart.TotalValue = totalPayment.Value;
                }
            }
            return item;
        }

        /// <summary>
        /// Seminar variant. Unlike the generic path, an empty list also returns early after the
        /// deletion. Each wrapper yields a new ShoppingCartItemSeminar rather than its own Base,
        /// and Amount, payments and merging of duplicate Ids are not used.
        /// </summary>
        public static async Task<OrderSeminar> HandleShoppingCartSeminarRestWrappers(OrderSeminar orderSeminar, List<ShoppingCartRestWrapper<ShoppingCartItem>> items, SQLiteAsyncConnection connection, List<ShoppingCartItemSeminar> localShoppingCartItems = null)
        {
            if (localShoppingCartItems != null)
            {
                await connection.DeleteItems(localShoppingCartItems);
            }

            if (items == null || !items.Any())
                return orderSeminar;

            var shoppingCartItems = new List<ShoppingCartItemSeminar>();

            foreach (var shoppingCartRestWrapper in items)
            {
                var seminar = shoppingCartRestWrapper.ArticleRestWrappers?.FirstOrDefault(item => item.Qualifier == BaseShoppingCartWrapper<T>.ArticleQualifier);

                var newItem = new ShoppingCartItemSeminar();
                if (seminar != null)
                {
                    // Seminars are looked up in the local Seminar table. Unknown ones keep their
                    // remote id and description as alternative article fields.
                    var localSeminar = await connection.GetItem<Seminar>(item => item.Id == seminar.Id);

                    if (localSeminar == null)
                    {
                        newItem.AlternativeArticleDescription = seminar.Description;
                        newItem.AlternativeArticleId = seminar.Id;
                    }
                    else
                    {
                        newItem.SeminarId = seminar.Id;
                        newItem.Seminar = localSeminar;
                    }
                }

                // The order link is set before the conditions are applied, and NoExtendedInfos is
                // set on every item created here.
                newItem.Order = orderSeminar;
                newItem.OrderId = orderSeminar.Id;
                newItem = HandleConditions(shoppingCartRestWrapper, newItem);
                newItem.NoExtendedInfos = true;
                shoppingCartItems.Add(newItem);
            }

            // This line is reached only with a non-empty list, so at least one item is written.
            await connection.UpdateItems(shoppingCartItems);
            return orderSeminar;
        }

        /// <summary>
        /// Stores seminar totals as received, without dividing by Amount: a gross "120.00" becomes
        /// GrossPriceValue 120. Parse failures are logged and store 0.
        /// </summary>
        public static ShoppingCartItemSeminar HandleConditions(ShoppingCartRestWrapper<ShoppingCartItem> wrapper, ShoppingCartItemSeminar item)
        {
            item.IgnoreConditions = true;

            if (wrapper.Conditions == null || !wrapper.Conditions.Any())
                return item;

            var grossPriceCondition = wrapper.Conditions.FirstOrDefault(i => i.ConditionType == GrossPriceQualifier);
            var netPriceCondition = wrapper.Conditions.FirstOrDefault(i => i.ConditionType == NetPriceQualifier);
            var grossPriceDiscountCondition = wrapper.Conditions.FirstOrDefault(i => i.ConditionType == GrossPriceDiscountQualifier);
            var seminarDiscountCondition = wrapper.Conditions.FirstOrDefault(i => i.ConditionType == SeminarDiscountQualifier);

            if (grossPriceCondition != null)
            {
                if (!decimal.TryParse(grossPriceCondition.ConditionTotalPrice, NumberStyles.AllowDecimalPoint, new CultureInfo("en"), out var totalPrice))
                {
                    Prinonor.Common.Debugging.Logger.Log("PR00: " + grossPriceCondition.ConditionTotalPrice + " konnte nicht in decimal gecasted werden.");
                }

                item.GrossPriceValue = totalPrice;
            }

            if (netPriceCondition != null)
            {
                if (!decimal.TryParse(netPriceCondition.ConditionTotalPrice, NumberStyles.AllowDecimalPoint, new CultureInfo("en"), out var totalPrice))
                {
                    Prinonor.Common.Debugging.Logger.Log("ZNET: " + netPriceCondition.ConditionTotalPrice + " konnte nicht in decimal gecasted werden.");
                }

                item.ManualNetPriceValue = totalPrice;
            }

            if (grossPriceDiscountCondition != null)
            {
                // Discounts are stored as magnitudes, so -15 becomes 15, and a missing percentage
                // gives 0. GrossPriceDiscountQualifier wins; SeminarDiscountQualifier is read only
                // when it is absent.
                item.ManualPercentalDiscount = grossPriceDiscountCondition.ConditionPercentage.HasValue ? Math.Abs(grossPriceDiscountCondition.ConditionPercentage.Value) : 0;
            }

            else if (seminarDiscountCondition != null)
            {
                item.ManualPercentalDiscount = seminarDiscountCondition.ConditionPercentage.HasValue ? Math.Abs(seminarDiscountCondition.ConditionPercentage.Value) : 0;
            }

            return item;
        }
    }
}
