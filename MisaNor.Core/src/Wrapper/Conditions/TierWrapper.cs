/*
 * One editable tier row of a DiscountWrapper. Key and value are stored as raw text and read back
 * normalized, and every write to either one recomputes HasError. The row also exposes its owner's
 * MaxPossibleValue as text.
 */
using System;
using System.Linq.Expressions;
using MvvmCross.ViewModels;

namespace MisaNor.Core.Wrapper.Conditions
{
    public class TierWrapper : MvxNotifyPropertyChanged
    {
        #region Variables

        private string _key;
        private string _value;

        private bool _hasError;
        private bool _isDeletable;

        #endregion

        #region Properties

        public DiscountWrapper DiscountWrapper { get; set; }

        public string Key
        {
            get
            {
                bool parsed = decimal.TryParse(_key, out decimal key);
                // Parses with the current culture, rounds to two places with midpoints away from
                // zero, and drops the sign. For example, with "." as decimal separator "-3.456"
                // reads as "3.46"; text that doesn't parse reads as empty.
                return parsed ? Math.Abs(Math.Round(key, 2, MidpointRounding.AwayFromZero)).ToString() : string.Empty;
            }

            set
            {
                _key = value;
                // Checks the normalized getters, so unparseable text counts as missing just like
                // blank text.
                HasError = string.IsNullOrWhiteSpace(Key) || string.IsNullOrWhiteSpace(Value);
                RaisePropertyChanged(() => Key);
            }
        }

        public string Value
        {
            get
            {
                bool parsed = decimal.TryParse(_value, out decimal value);
                return parsed ? Math.Abs(Math.Round(value, 2, MidpointRounding.AwayFromZero)).ToString() : string.Empty;
            }

            set
            {
                _value = value;
                HasError = string.IsNullOrWhiteSpace(Key) || string.IsNullOrWhiteSpace(Value);
                RaisePropertyChanged(() => Value);
            }
        }

        /// <summary>
        /// Parses the normalized Value, so the result is never negative and falls back to zero for
        /// empty text.
        /// </summary>
        public decimal ParsedValue => decimal.TryParse(Value, out decimal value) ? value : decimal.Zero;

        public bool HasError
        {
            get => _hasError;
            set
            {
                _hasError = value;
                RaisePropertyChanged(() => HasError);
            }
        }

        public bool IsDeletable {
            get => _isDeletable;
            set
            {
                _isDeletable = value;
                RaisePropertyChanged(() => IsDeletable);
            }
        }

        public int? Id { get; set; }

        public string MaxPossibleValue => DiscountWrapper is not null ? DiscountWrapper.MaxPossibleValue.ToString() : new decimal(-1, -1, -1, false, 0).ToString();

        #endregion
        #region Contructor

        public TierWrapper(string key, string value, DiscountWrapper wrapper)
        {
            IsDeletable = true;
            DiscountWrapper = wrapper;

            // Key is set while the value is still null, so HasError is true in between; assigning
            // Value then recomputes it from both.
            Key = key;
            Value = value;
            Id = null;
        }
        #endregion
    }
}
