/*
 * Collects options for the PDF viewer through chaining setters and, on Execute, navigates to
 * PdfViewModel with the file path taken from the command parameter. Each setter stores one option
 * on the instance and returns it, so options stay set for later executions of the same instance.
 */
using MisaNor.Core.Models.Common;
using MisaNor.Core.ViewModels.Pdf;
using Prinonor.Common.MvvmCross;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.Views;
using System;

namespace MisaNor.Core.Commands.Pdf
{
    public class ShowPdfViewCommamnd : ViewDispatchingCommand
    {
        private bool _showSaveButton;
        private bool _showSignButton;
        private bool _showCloseButton;
        /// <summary>
        /// Title and back button are shown unless turned off; the save, sign and close buttons and
        /// the signing requirement stay off, and title text, customer id and view type keep their
        /// defaults until set.
        /// </summary>
        private bool _showTitle = true;
        private bool _showBackButton = true;
        private bool _hasToSign;
        private string _customerId;
        private PdfViewType _type;
        private string _title;

        public ShowPdfViewCommamnd(IMvxViewDispatcher viewDispatcher) : base(viewDispatcher)
        {
        }

        public ShowPdfViewCommamnd WithSignButton(bool value = true)
        {
            _showSignButton = value;
            return this;
        }

        public ShowPdfViewCommamnd WithSaveButton(bool value = true)
        {
            _showSaveButton = value;
            return this;
        }

        public ShowPdfViewCommamnd WithCloseButton(bool value = true)
        {
            _showCloseButton = value;
            return this;
        }

        public ShowPdfViewCommamnd HasToSign(bool value = true)
        {
            _hasToSign = value;
            return this;
        }

        public ShowPdfViewCommamnd WithTitle(string title)
        {
            _title = title;
            return this;
        }

        public ShowPdfViewCommamnd WithCustomerId(string customerId)
        {
            _customerId = customerId;
            return this;
        }

        public ShowPdfViewCommamnd WithPdfViewType(PdfViewType type)
        {
            _type = type;
            return this;
        }

        /// <summary>
        /// Unlike the other toggles this one has no default argument, so callers must pass the
        /// value.
        /// </summary>
        public ShowPdfViewCommamnd WithBackButton(bool value)
        {
            _showBackButton = value;
            return this;
        }

        public override void Execute(object parameter)
        {
            // A parameter that is not a string gives a null Path.
            var path = parameter as string;

            // Resolves the navigation service from the container directly instead of going through
            // the base class's NavigateTo.
            var navigationService = Mvx.IoCProvider.Resolve<IMvxNavigationService>();

            navigationService.Navigate<PdfViewModel, PdfViewModel.Parameter>(new PdfViewModel.Parameter()
            {
                Path = path,
                Signable = _showSignButton,
                SaveAble = _showSaveButton,
                HasToSign = _hasToSign,
                ShowTitle = _showTitle,
                Title = _title,
                Closeable = _showCloseButton,
                Type = _type,
                CustomerId = _customerId,
                ShowBackButton = _showBackButton
            });
        }

        public ShowPdfViewCommamnd ShowTitle(bool value = true)
        {
            _showTitle = value;
            return this;
        }
    }
}
