/*
 * Contract for an author dialog that takes a view model and can be shown or hidden; its click
 * handler reports whether OK was chosen.
 */
using pdftron.PDF.Tools.Controls.ViewModels;
using Windows.UI.Xaml.Controls;

namespace pdftron.PDF.Tools.Utilities
{
    public interface IAuthorDialog
    {
        void SetAuthorViewModel(AuthorDialogViewModel ViewModel);
        void Show();
        void Hide();
    }

    public delegate void OnButtonClickedHandler(IAuthorDialog sender, bool wasOkSelected);
}
