/*
 * Shows a PDF in a PDFTron viewer, lets the user place a signature, and saves or closes the
 * document. Loading runs when the page loads. The file comes from the view model's path or, if
 * that path is blank, from a file picker, and is opened read-write. Size changes then switch the
 * page layout by window orientation. Signature events set the view model's Signed, DataHasChanged
 * and ShowSignText flags. Save and close both remove certain views from the back stack and then
 * call the view model's PdfSaved.
 */
using System;
using System.Collections.Generic;
using MisaNor.Core.ViewModels.Pdf;
using MisaNor.UWP.Common.BasePages;
using MisaNor.UWP.Controls;
using MisaNor.UWP.Views.Holidays;
using MisaNor.UWP.Views.Seminars;
using Prinonor.Common.Debugging;
using Prinonor.MvvmCross.Plugins.Popup;
using pdftron.PDF;
using pdftron.PDF.Tools;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;

namespace MisaNor.UWP.Views.Pdf
{
    public sealed partial class PdfView : BasePage
    {
        /// <summary>
        /// Created in code rather than markup and placed inside PDFViewBorder. Every other member
        /// reads the document back from this control through GetDoc.
        /// </summary>
        private readonly PDFViewCtrl _pdfViewCtrl;
        /// <summary>
        /// Kept for the life of the page because the PDFDoc built in SetDocument reads from this
        /// stream.
        /// </summary>
        private IRandomAccessStream _stream;
        /// <summary>
        /// Created lazily on the first sign click and reused afterwards, so later clicks do not
        /// attach a second manager to the viewer.
        /// </summary>
        private ToolManager _toolManager;
        private Tool _tool;
        private Signature _signature;
        private AnnotEdit _annotEdit;
        public new PdfViewModel ViewModel { get => (PdfViewModel)base.ViewModel; set => base.ViewModel = value; }

        public PdfView()
        {
            InitializeComponent();
            _pdfViewCtrl = new PDFViewCtrl();
            // Facing mode is only a starting layout. SetDocument and OnSizeChanged replace it once
            // the page count is known.
            _pdfViewCtrl.SetPagePresentationMode(PDFViewCtrlPagePresentationMode.e_facing);
            PDFViewBorder.Child = _pdfViewCtrl;
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            SetDocument();
        }

        /// <summary>
        /// Async void because it is started from the Loaded event. Exceptions thrown after the try
        /// block, such as from OpenAsync or PDFDoc, are not caught here.
        /// </summary>
        private async void SetDocument()
        {
            StorageFile file = null;
            // A blank or whitespace path means no file was handed in, so the user picks a .pdf
            // instead.
            if (string.IsNullOrWhiteSpace(ViewModel.Filepath))
            {
                var filePicker = new FileOpenPicker
                {
                    ViewMode = PickerViewMode.List
                };
                filePicker.FileTypeFilter.Add(".pdf");
                file = await filePicker.PickSingleFileAsync();
            }
            else
            {
                try
                {
                    file = await StorageFile.GetFileFromPathAsync(ViewModel.Filepath);
                }
                catch (Exception e)
                {
                    // The failure is only logged. file stays null, and the method returns at the
                    // null check below.
                    Logger.Log(e.Message, Severity.Error);
                }
            }

            // Reached when the picker is cancelled or the path cannot be opened. The viewer then
            // stays without a document, and OnSizeChanged returns early.
            if (file == null)
            {
                Logger.Log("_file == null", Severity.Warning);
                return;
            }
            _stream = await file.OpenAsync(FileAccessMode.ReadWrite);
            var doc = new PDFDoc(_stream);
            var pageCount = doc.GetPageCount();
            // A one-page document, or a view model asking for a single page, gets single-page
            // mode. For example, 3 pages with SinglePage false gives facing mode, while 1 page
            // always gives single page.
            var presentationMode = pageCount <= 1 || ViewModel.SinglePage ? PDFViewCtrlPagePresentationMode.e_single_page : PDFViewCtrlPagePresentationMode.e_facing;
            _pdfViewCtrl.SetPagePresentationMode(presentationMode);
            _pdfViewCtrl.SetPageViewMode(PDFViewCtrlPageViewMode.e_fit_width);
            _pdfViewCtrl.SetDoc(doc);
        }

        /// <summary>
        /// Re-chooses the layout whenever the page resizes. Unlike SetDocument, it does not consult
        /// ViewModel.SinglePage.
        /// </summary>
        private void OnSizeChanged(object sender, SizeChangedEventArgs sizeChangedEventArgs)
        {
            var bounds = Window.Current.Bounds;
            var doc = _pdfViewCtrl.GetDoc();
            // No document is set yet, or loading failed, so there is nothing to lay out.
            if(doc == null) return;
            var pageCount = doc.GetPageCount();
            var lPresentationMode = pageCount <= 1 ? PDFViewCtrlPagePresentationMode.e_single_page : PDFViewCtrlPagePresentationMode.e_facing;
            // Landscape check. A 1280x800 window uses facing mode for a multi-page document, while
            // an 800x1280 window always scrolls single pages continuously.
            if (bounds.Width > bounds.Height)
            {
                _pdfViewCtrl.SetPagePresentationMode(lPresentationMode);
            }
            else
            {
                _pdfViewCtrl.SetPagePresentationMode(PDFViewCtrlPagePresentationMode.e_single_continuous);
            }
            _pdfViewCtrl.SetPageViewMode(PDFViewCtrlPageViewMode.e_fit_width);
        }
        private void Header_OnSignButtonClicked(object sender, RoutedEventArgs e)
        {
            ViewModel.ShowSignText = true;
            // Reuses the existing manager if there is one, so repeated sign clicks share one
            // manager.
            _toolManager = _toolManager ?? new ToolManager(_pdfViewCtrl);
            // Removing the handler before adding it keeps exactly one subscription, however many
            // times the button is pressed.
            _toolManager.SignatureChanged -= AnnotOnSignatureChanged;
            _toolManager.SignatureChanged += AnnotOnSignatureChanged;
            _toolManager.IsPopupMenuEnabled = true;
            // The previous signature tool's handlers are detached before it is replaced, so only
            // the new tool updates the view model.
            if (_signature != null)
            {
                _signature.SignatureChanged -= SignatureOnSignatureChanged;
                _signature.SignatureAdded -= SignatureOnSignatureAdded;
            }
            // The as cast yields null if the manager returns a different tool type. In that case
            // no handlers are attached.
            _signature = _toolManager.CreateTool(ToolType.e_signature, null) as Signature;
            if (_signature != null)
            {
                _signature.SignatureChanged += SignatureOnSignatureChanged;
                _signature.SignatureAdded += SignatureOnSignatureAdded;
            }
        }

        /// <summary>
        /// Marks the document as signed and changed, keeps the returned annotation, and closes its
        /// dialog.
        /// </summary>
        private void SignatureOnSignatureAdded(object sender, AnnotEdit annot)
        {
            ViewModel.DataHasChanged = true;
            ViewModel.Signed = true;
            _annotEdit = annot;
            _annotEdit.CloseDlg();
        }

        /// <summary>
        /// Unlike the tool's own handler, this one copies the flag, so a false value clears both
        /// Signed and DataHasChanged.
        /// </summary>
        private void AnnotOnSignatureChanged(object sender, bool addSignature)
        {
            ViewModel.Signed = addSignature;
            ViewModel.DataHasChanged = addSignature;
        }

        /// <summary>
        /// Always sets both flags to true whatever the argument, and hides the sign prompt.
        /// </summary>
        private void SignatureOnSignatureChanged(object sender, bool addSignature)
        {
            ViewModel.DataHasChanged = true;
            ViewModel.Signed = true;
            ViewModel.ShowSignText = false;
        }

        /// <summary>
        /// IsSaving is set before the first await so the busy state covers the whole save. Each
        /// path that does not return early reaches the reset at the end.
        /// </summary>
        private async void Header_OnSaveButtonClicked(object sender, EventArgs args)
        {
            ViewModel.IsSaving = true;
            // When CanSavePdf returns false, nothing is saved and only the busy flag is cleared.
            if (await ViewModel.CanSavePdf())
            {
                try
                {
                    var doc = _pdfViewCtrl.GetDoc();
                    if (doc == null)
                    {
                        Logger.Log("doc == null", Severity.Warning);
                        // This early return skips the final reset, so the busy flag is cleared
                        // here instead.
                        ViewModel.IsSaving = false;
                        return;
                    }
                    // An unmodified document is not rewritten, but the back-stack cleanup and
                    // PdfSaved still run.
                    if (doc.IsModified())
                    {
                        await doc.SaveAsync();
                    }
                    // Holiday and seminar-summary pages are removed from the back stack, so going
                    // back after saving does not land on those forms again.
                    var list = new List<Type> { typeof(HolidayRequestDetailView), typeof(NewHolidayRequestView), typeof(RecordSeminarSummaryView), typeof(UpdateSeminarSummaryView) };
                    Application.BackstackHelper.RemoveViews(Frame.BackStack, list);
                    ViewModel.PdfSaved();
                    doc = null;
                }
                catch (Exception e)
                {
                    Logger.Log(e.Message, Severity.Error);
                    Logger.Log(e.StackTrace, Severity.Error);
                    // Any failure from saving, the back-stack cleanup or PdfSaved is logged with
                    // its stack trace and shown to the user as a German error popup.
                    ViewModel.PopupCreator.ShowSimplePopup(new PopupOptions("Fehler", "Das PDF konnte nicht gespeichert werden."), false);
                }
            }
            ViewModel.IsSaving = false;
        }

        /// <summary>
        /// Closes without saving the document. It removes seminar record and update pages, not
        /// holiday pages, and then calls PdfSaved just as a save does.
        /// </summary>
        private void Header_OnCloseButtonClicked(object sender, EventArgs e)
        {
            var backstack = Frame.BackStack;
            var list = new List<Type> { typeof(RecordSeminarSummaryView), typeof(UpdateSeminarSummaryView), typeof(RecordSeminarView), typeof(UpdateSeminarView) };
            Application.BackstackHelper.RemoveViews(backstack, list);
            ViewModel.PdfSaved();
        }
    }
}
