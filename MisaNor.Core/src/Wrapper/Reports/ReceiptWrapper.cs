using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Reports;
using MisaNor.Core.ViewModels.Reports;
using MvvmCross.ViewModels;
using NodaMoney;
using System;

namespace MisaNor.Core.Wrapper.Reports
{
    #region using directives
    #endregion

    /// <summary>
    /// The receipt wrapper that stores the additional information
    /// of the <see cref="Receipt"/> model.
    /// </summary>
    public class ReceiptWrapper : MvxNotifyPropertyChanged
    {
        // the reference to the parent view model
        private readonly TravelReportDetailViewModel _viewModel;

        // the actual receipt value
        private Receipt _receipt;

        // the max receipt amount object
        private object _maxAmountReceipt;

        // the backing-field if the receipt is editable
        private bool _isEditable;

        // the backing-field if the gasolin text box is visible or not
        private bool _showGasolineTextBox;

        // the backing-field if the gasoline block is visible or not
        private bool _showGasolineTextBlock;

        // the backing-field for the receipt index from the overall list
        private int _receiptIndex;

        // the backing-value if the receipt-type is gasoline or not.
        private bool _isReceiptTypeGasoline;

        /// <summary>
        /// Gets or sets the actual receipt value.
        /// </summary>
        public Receipt Receipt
        {
            get => _receipt;
            set
            {
                // ReceiptMinDate depends on the receipt date, so it is raised together with
                // Receipt.
                _receipt = value;

                // raise the property changed event
                RaisePropertyChanged(() => Receipt);
                RaisePropertyChanged(() => ReceiptMinDate);
            }
        }

        /// <summary>
        /// Gets or sets the max receipt amount object.
        /// </summary>
        public object MaxAmountReceipt
        {
            get => _maxAmountReceipt;
            set
            {
                _maxAmountReceipt = value;
                RaisePropertyChanged(() => MaxAmountReceipt);
            }
        }

        /// <summary>
        /// Gets or sets the property for the receipt is editable or not.
        /// </summary>
        public bool IsEditable
        {
            get => _isEditable;
            set
            {
                // ReceiptMinDate also depends on the editable flag, hence the second notification.
                _isEditable = value;

                // raise the property changed event
                RaisePropertyChanged(() => IsEditable);
                RaisePropertyChanged(() => ReceiptMinDate);
            }
        }

        /// <summary>
        /// Gets or sets whether the gasoline editable text box is visible or not
        /// </summary>
        public bool ShowGasolineTextBox
        {
            // The value is derived from the editable and gasoline flags; the stored backing field
            // is never read back.
            get => IsEditable && IsReceiptTypeGasoline;
            set
            {
                _showGasolineTextBox = value;

                // raise the property changed event
                RaisePropertyChanged(() => ShowGasolineTextBox);
            }
        }

        /// <summary>
        /// Gets or sets whether the gasoline text block is visible or not
        /// </summary>
        public bool ShowGasolineTextBlock
        {
            // Shown only for gasoline receipts that are not editable, so it is always the opposite
            // of the text box for gasoline receipts and false otherwise.
            get => IsReceiptTypeGasoline ? !IsEditable : false;
            set
            {
                _showGasolineTextBlock = value;

                // raise the property changed event
                RaisePropertyChanged(() => ShowGasolineTextBlock);
            }
        }

        /// <summary>
        /// Gets or sets the property <see cref="Money"/> to convert the euro-value from the <see cref="Receipt"/> to the euro-sign and vice versa.
        /// </summary>
        public Money Money
        {
            // With no receipt this yields zero euro instead of failing, so bindings can read it
            // before a receipt is assigned.
            get => Receipt != null ? Receipt.MoneyValue : Money.Euro(0);
            set
            {
                if (Receipt != null)
                    Receipt.MoneyValueAmount = value.Amount;

                // Catering costs are recomputed on every amount change so the parent totals stay
                // current; this is skipped when the wrapper has no parent view model.
                if (_viewModel != null)
                    _viewModel.CalcAndSetCateringCosts();

                // raise the property changed event
                RaisePropertyChanged(() => Money);
            }
        }

        /// <summary>
        /// Gets or sets the receipt index from the overall list.
        /// </summary>
        public int ReceiptIndex
        {
            // The gasoline flag is set before the index and the visibility notifications, so bound
            // views read the new type.
            get => _receiptIndex;
            set
            {
                // set the property and raise the property changed event
                IsReceiptTypeGasoline = value == _viewModel.GasolineReceiptIndex;
                _receiptIndex = value;
                RaisePropertyChanged(() => ReceiptIndex);

                // raise the property changed events for the spinner textboxes and blocks.
                RaisePropertyChanged(() => ShowGasolineTextBlock);
                RaisePropertyChanged(() => ShowGasolineTextBox);
            }
        }

        /// <summary>
        /// Gets or sets whether the receipt is a gasoline-type or not.
        /// </summary>
        public bool IsReceiptTypeGasoline
        {
            get => _isReceiptTypeGasoline;
            set
            {
                _isReceiptTypeGasoline = value;

                // raise the property changed event
                RaisePropertyChanged(() => IsReceiptTypeGasoline);
            }
        }

        /// <summary>
        /// Gets the earliest possible received receipt date.
        /// <para/>
        /// A receipt can only be submitted up to <see cref="GlobalConstants.MaxReceiptMonths"/> months back.
        /// </summary>
        public DateTime ReceiptMinDate {
            // The limit goes back from the first day of the receipt's month. For a receipt dated
            // 17.05 with a limit of 3 months, the result is 01.02. Receipts that are not editable
            // get no lower bound.
            get => Receipt!= null && IsEditable ? new DateTime(Receipt.Date.Year, Receipt.Date.Month, 1).AddMonths(-GlobalConstants.MaxReceiptMonths) : DateTime.MinValue;
                }

        /// <summary>
        /// Initializes the new instance of the <see cref="ReceiptWrapper"/>-class.
        /// </summary>
        /// <param name="viewModel">The parent-<see cref="TravelReportDetailViewModel"/>.</param>
        /// <param name="receipt">The <see cref="Receipt"/> value.</param>
        public ReceiptWrapper(TravelReportDetailViewModel viewModel, Receipt receipt)
        {
            // The view model is stored before Receipt is set, because setting the amount later
            // calls back into it.
            _viewModel = viewModel;
            Receipt = receipt;

            // raise the property changed event for the spinner textboxes and blocks
            RaisePropertyChanged(() => ShowGasolineTextBlock);
            RaisePropertyChanged(() => ShowGasolineTextBox);
        }
    }
}
