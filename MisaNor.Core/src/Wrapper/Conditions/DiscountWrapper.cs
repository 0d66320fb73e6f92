/*
 * Edits one IDiscount: either a PercentalDiscount, whose keys are amounts and values are
 * percentages, or a NetPriceDiscount, whose keys are whole counts and values are prices. The
 * constructor turns the discount's tiers into TierWrapper rows. The user then edits either those
 * rows (IsScaled) or a single SingleValue, and UpdateTiers rebuilds the discount's tier list from
 * whichever mode is active. Dates come from the discount unless ManuallyFrom or ManuallyUntil
 * override them, and SegmentedParts gathers further wrappers with distinct date ranges.
 */
using MisaNor.Core.Filter;
using MisaNor.Core.Models.Articles;
using MisaNor.Core.Models.CustomerConditions;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Services.Synchronization;
using Prinonor.Common.Debugging;
using MvvmCross;
using MvvmCross.ViewModels;
using NodaMoney;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;

namespace MisaNor.Core.Wrapper.Conditions
{
    public class DiscountWrapper : MvxNotifyPropertyChanged
    {
        #region Variables

        private string _breadCrump;
        private DateTime? _manuallyFrom;
        private DateTime? _manuallyUntil;
        private bool _isScaled;
        private string _singleValue;
        private bool _hasError;
        private bool _isEditable;

        #endregion

        #region Properties
        public IDiscount Discount { get; set; }
        public string BreadCrump {
            get => _breadCrump;
            set {
                _breadCrump = value;
                RaisePropertyChanged(() => BreadCrump);
            }
        }
        public bool EffectiveDiscount { get; set; }
        /// <summary>
        /// A manual date, when set, wins over the discount's own date; with neither set, the range
        /// is open from DateTime.MinValue to DateTime.MaxValue.
        /// </summary>
        public DateTime From => ManuallyFrom ?? DiscountFrom;
        public DateTime Until => ManuallyUntil ?? DiscountUntil;
        public DateTime DiscountFrom {
            get => Discount?.ValidFrom ?? DateTime.MinValue;
            set
            {
                // Writes through to the wrapped discount when there is one; From is raised too
                // because it falls back to this value.
                if (Discount is not null) Discount.ValidFrom = value;
                RaisePropertyChanged(() => DiscountFrom);
                RaisePropertyChanged(() => From);
            }
        }
        public DateTime DiscountUntil {
            get => Discount?.ValidUntil ?? DateTime.MaxValue;
            set
            {
                if (Discount is not null) Discount.ValidUntil = value;
                RaisePropertyChanged(() => DiscountUntil);
                RaisePropertyChanged(() => Until);
            }
        }
        public DateTime? ManuallyFrom {
            get => _manuallyFrom;
            set
            {
                _manuallyFrom = value;
                RaisePropertyChanged(() => ManuallyFrom);
                RaisePropertyChanged(() => From);
            }
        }
        public DateTime? ManuallyUntil {
            get => _manuallyUntil;
            set
            {
                _manuallyUntil = value;
                RaisePropertyChanged(() => ManuallyUntil);
                RaisePropertyChanged(() => Until);
            }
        }
        public List<DiscountWrapper> SegmentedParts { get; set; }
        public bool ShowCustomerId { get; set; }
        public bool IsScaled {
            get => _isScaled;
            set
            {
                _isScaled = value;
                HandleFirstDefaultTier();
                RaisePropertyChanged(() => IsScaled);
            }
        }
        /// <summary>
        /// These texts all switch on IsPercental: percentage discounts pair a € key with a % value,
        /// and net prices pair a unitless key with a € value.
        /// </summary>
        public string Type => IsPercental ? "Barrabatt" : "Nettopreis";
        public string KeyLabel => IsPercental ? "Auftragswert" : "Stückzahl";
        public string ValueLabel => IsPercental ? "Rabatt" : "Preis";
        public string KeyCurrency => IsPercental ? "€" : string.Empty;
        public string ValueCurrency => IsPercental ? "%" : "€";
        public string IndividualsId => Discount?.IndividualsId ?? string.Empty;
        /// <summary>
        /// Percentage discounts are identified by their product locator value and net price
        /// discounts by their article id; any other discount type gives an empty string.
        /// </summary>
        public string ProductArticleIdentifier => Discount is PercentalDiscount p ? p.ProductLocatorValue : Discount is NetPriceDiscount np ? np.ArticleId : string.Empty;
        public string ProductName { get; set; }
        public string IndividualsName { get; set; }
        public string ProductId { get; set; }
        public ObservableCollection<TierWrapper> Tiers { get; set; }
        public bool IsPercental { get; private set; }
        public string SingleValue {
            get
            {
                var parsed = decimal.TryParse(_singleValue, out decimal value);
                // Parses with the current culture, rounds to two places with midpoints away from
                // zero, and drops the sign. For example, with "." as decimal separator "-7.125"
                // reads as "7.13"; text that doesn't parse reads as empty.
                return parsed ? Math.Abs(Math.Round(value, 2, MidpointRounding.AwayFromZero)).ToString() : string.Empty;
            }

            set
            {
                _singleValue = value;
                RaisePropertyChanged(() => SingleValue);
            }
        }
        public bool HasError {
            get => _hasError;
            set
            {
                _hasError = value;
                RaisePropertyChanged(() => HasError);
            }
        }
        /// <summary>
        /// Upper input bound: 100 for percentages; for net prices, the decimal with all 96 integer
        /// bits set and scale 0, which is decimal.MaxValue.
        /// </summary>
        public decimal MaxPossibleValue => IsPercental ? new decimal(100) : new decimal(-1, -1, -1, false, 0);
        public bool IsEditable {
            // Editable only when the flag is set, the discount is percentual and its individuals
            // kind is Customer; && stops before the cast when IsPercental is false.
            get => _isEditable && IsPercental && ((PercentalDiscount)Discount).IndividualsKind is CustomerTreeMemberKind.Customer;
            set
            {
                _isEditable = value;
                RaisePropertyChanged(() => IsEditable);
            }
        }
        public bool IsDeleted {
            get
            {
                var success = Mvx.IoCProvider.TryResolve(out ISynchronizationService syncService);
                // When a synchronization service is registered, a discount counts as deleted only
                // if both the service and the discount's own Deleted flag say so; without one, the
                // flag alone decides.
                return success ? syncService.CheckIfDeleted(Discount) && Discount.Deleted : Discount.Deleted;
            }
        }
        public string MinKey {
            get
            {
                if (Tiers is not null) Tiers.OrderBy(item => item.Key);
                return IsScaled ? Tiers.FirstOrDefault().Key : string.Empty;
            }
        }
        public string MaxKey {
            get
            {
                if (Tiers is not null) Tiers.OrderBy(item => item.Key);
                return IsScaled ? Tiers.LastOrDefault().Key : string.Empty;
            }
        }
        public decimal Value {
            get
            {
                if (Tiers is not null) Tiers.OrderBy(item => item.ParsedValue);
                // When not scaled, the already normalized SingleValue is parsed back, so the
                // result is non-negative with at most two decimals, or zero for empty text.
                return IsScaled ? Tiers.FirstOrDefault().ParsedValue
                    : decimal.TryParse(SingleValue, out decimal singleValue)
                ? singleValue : decimal.Zero;
            }
        }
        public string ArticleId => Article is not null ? Article.Id : string.Empty;
        public string Unit => Article is not null ? Article.Unit : string.Empty;
        public Article Article { get; set; }
        public DateTime MinDate => DateTime.Now.Date;
        #endregion

        #region Constructor

        /// <summary>
        /// Copies field by field. Discount, Tiers and SegmentedParts are assigned by reference, so
        /// the copy shares them with the source, and the tier rows still point back to the source
        /// wrapper.
        /// </summary>
        public DiscountWrapper(DiscountWrapper copy)
        {
            SegmentedParts = copy.SegmentedParts;
            Discount = copy.Discount;
            DiscountFrom = copy.DiscountFrom;
            DiscountUntil = copy.DiscountUntil;
            Article = copy.Article;
            IsEditable = copy.IsEditable;
            BreadCrump = copy.BreadCrump;
            EffectiveDiscount = copy.EffectiveDiscount;
            HasError = copy.HasError;
            IndividualsName = copy.IndividualsName;
            IsPercental = copy.IsPercental;
            // IsScaled is set while Tiers is still null, so a scaled copy briefly gets a default
            // tier, which the Tiers assignment below replaces with the source's collection.
            IsScaled = copy.IsScaled;
            ManuallyFrom = copy.ManuallyFrom;
            ManuallyUntil = copy.ManuallyUntil;
            SingleValue = copy.SingleValue;
            Tiers = copy.Tiers;
            ProductId = copy.ProductId;
            ProductName = copy.ProductName;
        }
        public DiscountWrapper(IDiscount discount)
        {
            // A null discount leaves the wrapper bare: no tiers, no segmented parts and
            // IsPercental false.
            if (discount == null)
                return;

            SegmentedParts = new List<DiscountWrapper>();
            Discount = discount;
            IsPercental = discount is PercentalDiscount;
            NetPriceDiscount npDiscount = discount as NetPriceDiscount;
            Tiers = new ObservableCollection<TierWrapper>();
            int count = 0;
            if (discount is PercentalDiscount p && p.Tiers != null)
            {
                foreach (PercentalDiscountTier tier in p.Tiers)
                {
                    Tiers.Add(new TierWrapper(tier.MinSummedPriceValue.ToString(), tier.Discount.ToString(), this) { Id = tier.Id, IsDeletable = count > 0});
                    count++;
                }
            }
            else if (npDiscount != null && npDiscount.Tiers != null)
            {
                foreach (NetPriceDiscountTier tier in npDiscount.Tiers)
                {
                    Tiers.Add(new TierWrapper(tier.MinItemCount.ToString(), tier.PriceValue.ToString(), this) { Id = tier.Id, IsDeletable = count > 0 });
                    count++;
                }
            }

            // Any tier at all, even a single one, makes the wrapper scaled. With none, the
            // IsScaled setter finds no "0" row and sets SingleValue to an empty string.
            IsScaled = Tiers.Any();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Keeps the two modes consistent when IsScaled changes. Switching on with no rows seeds
        /// one non-deletable row with key "0" that carries the current SingleValue, so "5" becomes
        /// the row 0 → 5. Switching off takes SingleValue from the row whose key reads "0", or
        /// empties it if there is none; the other rows stay in Tiers.
        /// </summary>
        private void HandleFirstDefaultTier()
        {
            if (IsScaled)
            {
                if (Tiers == null) Tiers = new ObservableCollection<TierWrapper>();

                if (!Tiers.Any()) Tiers.Add(new TierWrapper("0", SingleValue, this) { IsDeletable = false });
            }
            else if (Tiers != null)
            {
                var tier = Tiers.FirstOrDefault(item => item.Key == "0");
                SingleValue = tier is not null ? tier.Value : "";
            }
        }

        /// <summary>
        /// Builds the text of value plus currency both with and without a space, e.g. "500 €" and
        /// "500€", passes each through FilterFunctions.GetString, and requires one of them to equal
        /// searchString exactly.
        /// </summary>
        private bool Contains(string value, string currency, string searchString)
        {
            var valueCurrency = FilterFunctions<DiscountWrapper>.GetString($"{value} {currency}");
            var valueNoSpace = FilterFunctions<DiscountWrapper>.GetString($"{value}{currency}");

            return valueCurrency == searchString || valueNoSpace == searchString;
        }

        /// <summary>
        /// Replaces the discount's tier list with a new one built from the active mode. In scaled
        /// mode, each row whose key and value both parse becomes a tier, and other rows are logged
        /// and dropped; otherwise SingleValue becomes one tier. If neither mode has data, the
        /// discount is left with an empty tier list.
        /// </summary>
        private void UpdatePercentalTiers()
        {
            if (Discount is not PercentalDiscount discount)
            {
                Logger.Log($"Discount [{Discount.GetType().Name}] ist kein PercentalDiscount!", Severity.Warning);
                return;
            }
            discount.Tiers = new List<PercentalDiscountTier>();
            if (IsScaled && Tiers != null && Tiers.Any())
            {
                foreach (TierWrapper tierWrapper in Tiers)
                {
                    bool parsedKey = decimal.TryParse(tierWrapper.Key, out decimal key);
                    bool parsedvalue = decimal.TryParse(tierWrapper.Value, out decimal value);
                    if (parsedKey && parsedvalue)
                    {
                        discount.Tiers.Add(new PercentalDiscountTier((Money)key, value));
                    }
                    else
                    {
                        Logger.Log($"Parse-Error: tierWrapper.Key={tierWrapper.Key}; tierWrapper.Value={tierWrapper.Value}", Severity.Warning);
                    }
                }
            }
            else if (!IsScaled && !string.IsNullOrWhiteSpace(SingleValue))
            {
                bool parsed = decimal.TryParse(SingleValue, out decimal singleValue);
                if (parsed)
                {
                    discount.Tiers.Add(new PercentalDiscountTier(singleValue));
                }
                else
                {
                    Logger.Log($"Parse-Error: SingleValue={SingleValue}", Severity.Warning);
                }
            }
            else
            {
                Logger.Log($"Tiers nicht zugewiesen!", Severity.Warning);
                Logger.Log($"IsScaled={IsScaled}, SingleValue={SingleValue}, Tiers={Tiers}", Severity.Info);
            }
        }

        /// <summary>
        /// Same rebuild as UpdatePercentalTiers, but keys must parse as int, so a row whose key has
        /// decimals is logged and skipped.
        /// </summary>
        private void UpdateNetPriceTiers()
        {
            if (Discount is not NetPriceDiscount discount)
            {
                Logger.Log($"Discount [{Discount.GetType().Name}] ist kein PercentalDiscount!", Severity.Warning);
                return;
            }
            discount.Tiers = new List<NetPriceDiscountTier>();
            if (IsScaled && Tiers != null && Tiers.Any())
            {
                foreach (TierWrapper tierWrapper in Tiers)
                {
                    bool parsedKey = int.TryParse(tierWrapper.Key, out int key);
                    bool parsedvalue = decimal.TryParse(tierWrapper.Value, out decimal value);
                    if (parsedKey && parsedvalue)
                    {
                        discount.Tiers.Add(new NetPriceDiscountTier(key, value));
                    }
                    else
                    {
                        Logger.Log($"Parse-Error: tierWrapper.Key={tierWrapper.Key}; tierWrapper.Value={tierWrapper.Value}", Severity.Warning);
                    }
                }
            }
            else if (!IsScaled && !string.IsNullOrWhiteSpace(SingleValue))
            {
                bool parsed = decimal.TryParse(SingleValue, out decimal singleValue);
                if (parsed)
                {
                    discount.Tiers.Add(new NetPriceDiscountTier(singleValue));
                }
                else
                {
                    Logger.Log($"Parse-Error: SingleValue={SingleValue}", Severity.Warning);
                }
            }
            else
            {
                Logger.Log($"Tiers nicht zugewiesen!", Severity.Warning);
                Logger.Log($"IsScaled={IsScaled}, SingleValue={SingleValue}, Tiers={Tiers}", Severity.Info);
            }
        }

        /// <summary>
        /// Adds a part unless it is already in the list or another part has exactly the same
        /// effective From and Until, manual dates included; duplicates are only logged.
        /// </summary>
        public void AddSegmentedPart(DiscountWrapper part)
        {
            if (SegmentedParts == null)
                SegmentedParts = new List<DiscountWrapper>();

            if (SegmentedParts.Contains(part) || SegmentedParts.Exists(item =>
            item.From.CompareTo(part.From) == 0 && item.Until.CompareTo(part.Until) == 0))
            {
                Logger.Log("Element schon vorhanden", Severity.Info);
                return;
            }
            SegmentedParts.Add(part);
        }

        /// <summary>
        /// Appends a row with the given texts; the defaults are empty, so the row starts with
        /// HasError set. Tiers is raised as well because the collection may have just been created,
        /// which collection events alone would not announce.
        /// </summary>
        public void AddTier(string key = "", string value = "")
        {
            if (Tiers == null)
                Tiers = new ObservableCollection<TierWrapper>();
            Tiers.Add(new TierWrapper(key, value, this));
            RaisePropertyChanged(() => Tiers);
        }


        public void UpdateTiers()
        {
            if (IsPercental)
            {
                UpdatePercentalTiers();
            }
            else
            {
                UpdateNetPriceTiers();
            }
        }

        /// <summary>
        /// Checks SingleValue against ValueCurrency when there is no tier collection; otherwise
        /// checks each row's key with KeyCurrency and value with ValueCurrency. An existing but
        /// empty collection returns false without looking at SingleValue.
        /// </summary>
        public bool ContainsValue(string value)
        {
            if (Tiers == null)
                return Contains(SingleValue, ValueCurrency, value);

            foreach (TierWrapper item in Tiers)
            {
                if (Contains(item.Key, KeyCurrency, value) || Contains(item.Value, ValueCurrency, value))
                    return true;
            }

            return false;
        }


        #endregion
    }
    /// <summary>
    /// Adds no members; only its runtime type sets it apart from a plain DiscountWrapper.
    /// </summary>
    public class DiscountWrapperSeperator : DiscountWrapper
    {
        public DiscountWrapperSeperator(IDiscount discount) : base(discount)
        {

        }
    }
}
