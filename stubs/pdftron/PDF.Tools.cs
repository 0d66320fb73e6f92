// Stand-in for pdftron's tool library (pdftron.PDF.Tools and its view models) that 007's copied tool sources name: AnnotEdit, AuthorDialogViewModel, ViewModelBase, RelayCommand.
using System;

namespace pdftron.PDF.Tools
{
    public class AnnotEdit { }
}

namespace pdftron.PDF.Tools.Controls.ViewModels
{
    public class AuthorDialogViewModel { }
}

namespace pdftron.PDF.Tools.Controls.ViewModels.Common
{
    public class ViewModelBase
    {
        protected void RaisePropertyChanged(string propertyName) { }
    }

    public class RelayCommand
    {
        public RelayCommand(Action<object> execute) { }
    }
}
