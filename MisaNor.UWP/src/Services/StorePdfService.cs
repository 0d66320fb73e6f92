/*
 * Downloads PDF files over HTTP into the app's local storage, deletes stored files, and lays out
 * new PDF documents from a PdfTreeRoot tree with the PDFTron library. Downloads and generated
 * files both find their target through GetFile, which walks a nested folder path under a storage
 * root and creates missing folders on the way. Generation walks the tree's top-level children in
 * order: CheckPage picks or starts a page, HandleTreeMember dispatches to a handler per entry
 * type, and the handlers draw at the shared cursor _x/_y and move it. The cursor starts near the
 * top of the page and decreases, because PDF coordinates grow upward from the bottom-left corner.
 * Pages are collected in _pages and only added to the document by FinishDoc, which then saves it
 * into the target file.
 */
using MisaNor.Core.Exceptions;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Exceptions;
using MisaNor.Core.Models.PdfTree;
using MisaNor.Core.Services;
using MisaNor.Core.Services.ExceptionHandling;
using MisaNor.Core.Services.Users;
using MisaNor.UWP.Extensions;
using Prinonor.Common.Debugging;
using Prinonor.Common.Net.Http;
using Prinonor.MvvmCross.Plugins.NetworkConnection;
using pdftron.PDF;
using pdftron.SDF;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.Storage.Streams;
using WinRTXamlToolkit.IO.Extensions;
using GlobalConstants = MisaNor.Core.GlobalConstants;


namespace MisaNor.UWP.Services
{
    /// <summary>
    /// The layout fields below are shared by every generation call on an instance and are reset at
    /// the start of each CreatePdf run, so one instance builds one document at a time.
    /// </summary>
    public class StorePdfService : IPdfService
    {
        private readonly IUserService _userService;
        private readonly INetworkConnection _networkConnection;
        private readonly IExceptionService _exceptionService;

        /// <summary>
        /// Layout cursor in PDF points, measured from the page's bottom-left corner. _y starts at
        /// PageHeight - SpaceY (1160) and decreases as content is placed, and _x is the left edge
        /// for the next element.
        /// </summary>
        double _x;
        double _y;

        /// <summary>
        /// Page size in points. Every page is created with _rect, which spans x 0..827 and y
        /// 0..1200. The wrapping code uses the literal 787, which equals PageWidth minus SpaceX.
        /// </summary>
        const double PageWidth = 827;
        const double PageHeight = 1200;
        /// <summary>
        /// SpaceX is the starting left edge and the right margin in table widths. SpaceY sets where
        /// a page starts at the top and where a bottom-aligned table ends. CheckPage compares _y
        /// against SpaceX, which has the same value of 40.
        /// </summary>
        const double SpaceX = 40;
        const double SpaceY = 40;
        const double LineSpacing = 3.0;

        /// <summary>
        /// Pages created during one CreatePdf run, in creation order. They are not part of the
        /// document until FinishDoc pushes them back.
        /// </summary>
        readonly List<Page> _pages = new List<Page>();
        readonly Rect _rect = new Rect(0, PageHeight, PageWidth, 0);

        public StorePdfService(IUserService userService, INetworkConnection networkConnection, IExceptionService exceptionService)
        {
            _userService = userService;
            _networkConnection = networkConnection;
            _exceptionService = exceptionService;
        }

        /// <summary>
        /// Returns the stream itself when it can seek. Otherwise it copies the stream into a
        /// MemoryStream, disposes the original and rewinds the copy to 0, so that Length can be
        /// read and reading starts from the beginning. Callers must continue with the returned
        /// stream, because the one passed in may now be disposed.
        /// </summary>
        private Stream EnsureSeekableStream(Stream stream)
        {
            if (stream.CanSeek)
            {
                return stream;
            }

            var seekableBuffer = new MemoryStream();
            stream.CopyTo(seekableBuffer);
            stream.Dispose();
            seekableBuffer.Seek(0, SeekOrigin.Begin);
            return seekableBuffer;
        }

        /// <summary>
        /// Writes the stream to filename under the folder path in local app data. Missing folders
        /// are created, and an existing file is opened rather than failing. The stream is made
        /// seekable first because its Length sizes the read. WriteBytesAsync replaces the file's
        /// content, and the stream is disposed once the bytes are written.
        /// </summary>
        private async Task SaveFile(string filename, IEnumerable<string> folders, Stream fileStream)
        {
            var currentLocation = ApplicationData.Current.LocalFolder;

            var storageFile = await GetFile(filename, folders.ToList(), currentLocation);
            fileStream = EnsureSeekableStream(fileStream);
            var fileLength = fileStream.Length;
            using (var stream = fileStream)
            {
                var fileData = await stream.ReadFullyAsync(fileLength);
                await FileIO.WriteBytesAsync(storageFile, fileData);
            }
        }

        public Task<bool> DownloadPdf(string endpoint, string filename, string folder, bool throwsHttpException = false)
        {
            return DownloadPdf(endpoint, filename, new List<string> { folder }, throwsHttpException);
        }

        /// <summary>
        /// Builds the absolute URL. Unless the endpoint already contains the index name somewhere,
        /// the index name is prefixed to it, so "docs/5" becomes "{BaseUrl}/{IndexName}/docs/5". An
        /// endpoint that already holds the index name is appended to BaseUrl unchanged.
        /// </summary>
        public async Task<bool> DownloadPdf(string endpoint, string filename, List<string> folders, bool throwsHttpException = false)
        {
            if (!endpoint.Contains(GlobalConstants.IndexName))
            {
                endpoint = $"{GlobalConstants.IndexName}/{endpoint}";
            }

            return await DownloadPdf(
                new Uri($"{GlobalConstants.BaseUrl}/{endpoint}"),
                filename,
                folders,
                throwsHttpException);
        }

        public Task<bool> DownloadPdf(Uri uri, string filename, string folder, bool throwsHttpException = false)
        {
            return DownloadPdf(uri, filename, new List<string> { folder }, throwsHttpException);
        }

        /// <summary>
        /// Returns true when the file was saved. An HTTP error status is reported and returns false,
        /// or is thrown when throwsHttpException is set. It returns false with no report when there
        /// is no network, and false after reporting any other exception.
        /// </summary>
        public async Task<bool> DownloadPdf(Uri uri, string filename, List<string> folders, bool throwsHttpException = false)
        {
            try
            {
                // A blank token is handled like any other failure in the outer catch, and no
                // request is sent.
                var accessToken = await _userService.GetAccessToken();

                if (string.IsNullOrWhiteSpace(accessToken))
                    throw new Exception($@"Der AccessToken ist nicht definiert.");

                // The Authorization header becomes the scheme "Accesstoken" followed by the
                // parameter token="<token>", with the token in double quotes.
                var accesstoken = $"token=\"{accessToken}\"";

                if (_networkConnection.IsConnectedToNetwork())
                {
                    // The header is set on the client's default headers, so it stays on that
                    // client object for later requests made through it.
                    var httpClient = HttpClientProvider.DefaultProvider.Client;
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(
                        "Accesstoken",
                        accesstoken);

                    // GetAsync completes normally for error status codes. Only
                    // EnsureSuccessStatusCode below turns them into an HttpRequestException.
                    var response = await httpClient.GetAsync(uri);

                    // Keeps the HTTP failure so it can be reported after the inner try. An
                    // HttpRequestException raised while reading the body also lands here, but
                    // other exceptions from SaveFile go to the outer catch.
                    HttpRequestException httpExceptionStatusCode = null;
                    try
                    {
                        // A non-success status skips saving, and the method then returns false
                        // unless throwsHttpException is set.
                        response.EnsureSuccessStatusCode();

                        var fileStream = await response.Content.ReadAsStreamAsync();
                        await SaveFile(filename, folders, fileStream);
                    }
                    catch (HttpRequestException exception)
                    {
                        httpExceptionStatusCode = exception;
                    }

                    if (httpExceptionStatusCode != null)
                    {
                        await _exceptionService.HandleException(
                            new HandledException(_userService.CurrentUser.DistrictId, httpExceptionStatusCode));

                        if (throwsHttpException)
                        {
                            // This exception leaves the inner block and is caught by the outer
                            // catch. That catch reports it again and rethrows it, because
                            // throwsHttpException is set.
                            throw new PdfDownloadException(response.StatusCode, httpExceptionStatusCode);
                        }
                    }

                    // True only when the status was successful and SaveFile completed.
                    return httpExceptionStatusCode == null;
                }
            }
            catch (Exception exception)
            {
                await _exceptionService.HandleException(
                    new HandledException(_userService.CurrentUser.DistrictId, exception));

                if (throwsHttpException)
                {
                    throw;
                }
            }

            return false;
        }

        public Task<bool> DeletePdf(string filename, string folder)
        {
            return DeletePdf(filename, new List<string> { folder });
        }

        /// <summary>
        /// Looks up the file with create set to false, so nothing is created while searching.
        /// Returns true only when every folder and the file exist and the file is deleted
        /// permanently. Any exception is logged and yields false, including a null folders list
        /// failing inside GetFile.
        /// </summary>
        public async Task<bool> DeletePdf(string filename, List<string> folders)
        {
            try
            {
                var currentLocation = ApplicationData.Current.LocalFolder;

                var storageFile = await GetFile(filename, folders, currentLocation, false);
                if (storageFile != null)
                {
                    await storageFile.DeleteAsync(Windows.Storage.StorageDeleteOption.PermanentDelete);
                    return true;
                }
            }
            catch (Exception ex)
            {
                // folders can be null here, because a null list reaches this catch from GetFile.
                var folderTitle = folders != null ? string.Join("/", folders) : "null";

                Logger.Error($"filename={filename}; folders={folderTitle}");
                Logger.Error(ex.Message);
                Logger.Error(ex.StackTrace);
            }

            return false;
        }

        /// <summary>
        /// Walks the folder path from currentFolder one level at a time. With create set, missing
        /// folders are created, and the file is created or, under the default OpenIfExists, opened.
        /// Without create, the first missing folder ends the walk and the method returns null; a
        /// missing file also gives null. Example: with ["a", "b"], only "a" present and create
        /// false, the result is null and the file is never looked up. An empty list resolves the
        /// file directly in currentFolder.
        /// </summary>
        private async Task<StorageFile> GetFile(string filename, List<string> folders,
            StorageFolder currentFolder, bool create = true,
            CreationCollisionOption option = CreationCollisionOption.OpenIfExists)
        {
            var folderExists = true;
            // folderExists ends the loop at the first missing folder in lookup mode, because
            // currentFolder is then null.
            for (int i = 0; folderExists && i < folders.Count; i++)
            {
                var folderName = folders[i];
                var exists = await currentFolder.ContainsFolderAsync(folderName);
                if (exists)
                {
                    currentFolder = await currentFolder.GetFolderAsync(folderName);
                }
                else
                {
                    if (create)
                    {
                        currentFolder = await currentFolder.CreateFolderAsync(folderName);
                    }
                    else
                    {
                        currentFolder = null;
                        folderExists = false;
                    }
                }
            }

            if (currentFolder != null)
            {
                if (create)
                {
                    return await currentFolder.CreateFileAsync(filename, option);
                }
                else
                {
                    var fileExists = await currentFolder.ContainsFileAsync(filename);
                    if (fileExists)
                    {
                        return await currentFolder.GetFileAsync(filename);
                    }

                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// Same path walk as GetFile, but rooted at the user's Documents library instead of a
        /// folder passed in by the caller.
        /// </summary>
        private async Task<StorageFile> GetFileFromDocumentsFolder(string filename, List<string> folders,
            bool create = true,
            CreationCollisionOption option = CreationCollisionOption.OpenIfExists)
        {
            var library = KnownFolders.DocumentsLibrary;
            var folderExists = true;
            for (int i = 0; folderExists && i < folders.Count; i++)
            {
                var folderName = folders[i];
                var exists = await library.ContainsFolderAsync(folderName);
                if (exists)
                {
                    library = await library.GetFolderAsync(folderName);
                }
                else
                {
                    if (create)
                    {
                        library = await library.CreateFolderAsync(folderName);
                    }
                    else
                    {
                        library = null;
                        folderExists = false;
                    }
                }
            }

            if (library != null)
            {
                if (create)
                {
                    return await library.CreateFileAsync(filename, option);
                }
                else
                {
                    var fileExists = await library.ContainsFileAsync(filename);
                    if (fileExists)
                    {
                        return await library.GetFileAsync(filename);
                    }

                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// Builds the whole document into file. Exceptions are logged and swallowed, and file.Path
        /// is returned either way, so a returned path does not show that the document was written.
        /// </summary>
        private async Task<string> CreatePdf(PdfTreeRoot root, StorageFile file)
        {
            LoggerExtensions.ForAll($"CreatePdf: file={file.Path}");
            try
            {
                // Zurücksetzen
                _x = SpaceX;
                _y = PageHeight - SpaceY;
                _pages.Clear();

                using (PDFDoc doc = new PDFDoc())
                using (ElementBuilder builder = new ElementBuilder())
                using (ElementWriter writer = new ElementWriter())
                {
                    Page actPage = null;
                    // Only top-level children pass through CheckPage, so page breaks happen
                    // between members. A member that runs below the bottom edge, such as a long
                    // table, is neither moved nor split.
                    foreach (var treeMember in root.Children)
                    {
                        actPage = CheckPage(writer, doc, actPage, treeMember);

                        HandleTreeMember(treeMember, doc, builder, writer, actPage);
                    }

                    // Closes the writer on the page that CheckPage last began, before the pages
                    // are pushed and the document is saved.
                    writer.End();

                    // FinishDoc runs inside the using blocks because it needs the document while
                    // it is still open.
                    await FinishDoc(doc, file);
                }
            }
            catch (Exception e)
            {
                Logger.Log(e.Message, Severity.Error);
                Logger.Log(e.StackTrace, Severity.Error);
            }

            return file.Path;
        }

        /// <summary>
        /// The target is resolved under local app data. Missing folders are created, and an
        /// existing file is opened; FinishDoc then truncates it before saving.
        /// </summary>
        public async Task<string> CreatePdf(PdfTreeRoot root, List<string> folders)
        {
            LoggerExtensions.ForAll($"CreatePdf: folders={folders}; filename={root.Filename}");
            var currentLocation = ApplicationData.Current.LocalFolder;

            var storageFile = await GetFile(root.Filename, folders, currentLocation);

            return await CreatePdf(root, storageFile);
        }

        /// <summary>
        /// Same as CreatePdf, but the folder path is resolved under the user's Documents library
        /// through the same GetFile walk.
        /// </summary>
        public async Task<string> CreatePdfForBonusAgreement(PdfTreeRoot root, List<string> folders)
        {
            LoggerExtensions.ForAll($"CreatePdf: folders={folders}; filename={root.Filename}");
            var documentsLibrary = KnownFolders.DocumentsLibrary;

            var storageFile = await GetFile(root.Filename, folders, documentsLibrary);

            return await CreatePdf(root, storageFile);
        }

        public async Task<string> CreatePdf(PdfTreeRoot root, string foldername)
        {
            LoggerExtensions.ForAll($"CreatePdf: foldername={foldername}; filename={root.Filename}");
            var currentLocation = ApplicationData.Current.LocalFolder;

            var storageFile = await GetFile(root.Filename, new List<string> { foldername }, currentLocation);

            return await CreatePdf(root, storageFile);
        }

        /// <summary>
        /// Appends the pages in creation order, sets full-screen page mode in the view preferences,
        /// and saves with e_remove_unused into the file's stream.
        /// </summary>
        private async Task FinishDoc(PDFDoc doc, StorageFile file)
        {
            LoggerExtensions.ForAll($"FinishDoc: file={file.Path}");
            foreach (var page in _pages)
            {
                doc.PagePushBack(page);
            }

            var x = doc.GetViewPrefs();
            x.SetPageMode(PDFDocViewPrefsPageMode.e_FullScreen);

            using (var stream = await file.OpenAsync(FileAccessMode.ReadWrite))
            {
                // The stream is truncated first, so a reused file keeps none of its earlier bytes,
                // and the whole document is written.
                stream.Size = 0;
                await doc.SaveAsync(stream, SDFDocSaveOptions.e_remove_unused);
            }
        }

        /// <summary>
        /// Dispatches on Type. The width parameter is passed only to text, so a table cell's
        /// computed width controls wrapping. Column entries draw nothing: HandleTable draws their content.
        /// </summary>
        void HandleTreeMember(IPdfTreeMember pdfTreeMember, PDFDoc doc, ElementBuilder builder, ElementWriter writer,
            Page page, double width = -1)
        {
            // The `as` casts hand a null to the handler when the object does not match its Type.
            // Types not listed here pass without drawing or moving the cursor.
            switch (pdfTreeMember.Type)
            {
                case PdfEntryType.Plain:
                    HandlePlain(pdfTreeMember as PdfTreePlain, doc, builder, writer, page);
                    break;
                case PdfEntryType.Text:
                    HandleText(pdfTreeMember as PdfTreeText, doc, builder, writer, page, width);
                    break;
                case PdfEntryType.Line:
                    HandleLine(pdfTreeMember as PdfTreeLine, doc, builder, writer, page);
                    break;
                case PdfEntryType.Table:
                    HandleTable(pdfTreeMember as PdfTreeTable, doc, builder, writer, page);
                    break;
                case PdfEntryType.Column:
                    break;
                case PdfEntryType.Image:
                    HandleImage(pdfTreeMember as PdfTreeImage, doc, builder, writer, page);
                    break;
            }
        }

        /// <summary>
        /// Works as a vertical spacer: it draws nothing and lowers _y by the height and both
        /// margins. Example: Height 20, Top 5 and Bottom 5 lower the cursor by 30.
        /// </summary>
        public void HandlePlain(PdfTreePlain plain, PDFDoc doc, ElementBuilder builder, ElementWriter writer,
            Page page)
        {
            _y -= plain.Height + plain.Margin.Top + plain.Margin.Bottom;
        }

        /// <summary>
        /// Lays out rows from top to bottom. For each row, a first pass draws every cell's content
        /// at the row top and measures the text cells. The cursor then drops by the tallest height,
        /// and a second pass draws the cell borders and a border around the whole row. No page
        /// check happens inside the table, so rows can run past the bottom edge.
        /// </summary>
        void HandleTable(PdfTreeTable pdfTreeTable, PDFDoc doc, ElementBuilder builder, ElementWriter writer, Page page)
        {
            //Sonderbehandlung für HandleTable mit Vertical-Alignment! Y-Achse wird zwischengespeichert und an den Seitenanfang bzw in einen anderen Bereich gesetzt.
            double yBackup = -1;
            // A bottom-aligned table is placed so that its last row ends at y = SpaceY (40) rather
            // than starting at the cursor.
            if (pdfTreeTable.VerticalAlignment == PdfTreeVerticalAlignment.Bottom)
            {
                yBackup = _y;
                _y = SpaceY;
            }

            // _x carries the left margin for the whole table and gives it back at the end.
            _x += pdfTreeTable.Margin.Left;
            _y -= pdfTreeTable.Margin.Top;

            // Example with no Width set: _x of 40 before the margin, Margin.Left 10 and
            // Margin.Right 0 give 827 − 50 − 40 − 0 − 10 = 727.
            double availableTableWidth = pdfTreeTable.Width > Double.Epsilon
                ? pdfTreeTable.Width
                : PageWidth - _x - SpaceX - pdfTreeTable.Margin.Right - pdfTreeTable.Margin.Left;

            if (pdfTreeTable.VerticalAlignment == PdfTreeVerticalAlignment.Bottom)
            {
                // Replaces the top-margin step above. The table's top goes to SpaceY plus its
                // measured height, so its last row ends on SpaceY, as long as MeasureTableHeight
                // matches the row heights computed below.
                _y = SpaceY + MeasureTableHeight(pdfTreeTable, availableTableWidth, doc);
            }

            for (int i = 0; i < pdfTreeTable.Rows; i++)
            {
                // backupYMargin takes the margins of the text cell that set the row height. It
                // stays 0 when RowHeight(i) is the largest value.
                double backupYMargin = 0;
                double backupX = _x;
                double backupY = _y;
                double rowHeight = pdfTreeTable.RowHeight(i);

                double maxWidth = 0;

                for (int j = 0; j < pdfTreeTable.Columns; j++)
                {
                    double width = CellWidth(pdfTreeTable, i, j, availableTableWidth);

                    maxWidth += width;

                    try
                    {
                        // A child that is not a PdfTreeColumn makes column null, and the resulting
                        // exception is logged. The cell is then skipped, but _x still advances by
                        // its width. Non-text content is drawn, but CalculateTextHeight then fails
                        // on the null text, so such a cell never grows the row.
                        var child = pdfTreeTable.GetChild(i, j);
                        var column = child as PdfTreeColumn;
                        HandleTreeMember(column.Content, doc, builder, writer, page, width);
                        var columnContent = column.Content as PdfTreeText;
                        double height =
                            CalculateTextHeight(columnContent,
                                width,
                                doc);

                        if (height > rowHeight)
                        {
                            rowHeight = height;
                            backupYMargin = columnContent.Margin.Top + columnContent.Margin.Bottom;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(ex.Message);
                    }

                    _x += width; //startX hochzählen, um in der zeile weiterzumachen
                    _y = backupY; //startY auf den letzten Wert vor der Abfolge
                }

                _y -= rowHeight + backupYMargin; // um die zeilenhöhe nach unten setzen (text hochspeichern)
                _x = backupX; // startX wieder initial setzen

                // The second pass runs at the row's bottom. CreateRect takes the lower-left
                // corner, so each rectangle spans from _y up to the row top. Fill opacity 0 leaves
                // only the stroked outline visible.
                for (int j = 0; j < pdfTreeTable.Columns; j++)
                {
                    double width = CellWidth(pdfTreeTable, i, j, availableTableWidth);

                    if (pdfTreeTable.ShowBorder)
                    {
                        writer.Begin(page);

                        var rect = builder.CreateRect(_x, _y, width, rowHeight + backupYMargin);
                        rect.SetPathStroke(true);

                        var gsClear = rect.GetGState();
                        gsClear.SetFillOpacity(0.0d);
                        gsClear.SetLineWidth(pdfTreeTable.BorderSize);
                        gsClear.SetStrokeColor(GetColor(pdfTreeTable.BorderColor));

                        writer.WriteElement(rect);

                        writer.End();
                    }

                    _x += width;
                }

                _x = backupX;

                // The outer rectangle spans maxWidth, the sum of the cell widths from the first
                // pass.
                if (pdfTreeTable.ShowBorder)
                {
                    // outer rectangle
                    writer.Begin(page);

                    var rect = builder.CreateRect(_x, _y, maxWidth, rowHeight + backupYMargin);
                    rect.SetPathStroke(true);

                    var gsClear = rect.GetGState();
                    gsClear.SetFillOpacity(0.0d);
                    gsClear.SetLineWidth(pdfTreeTable.BorderSize);
                    gsClear.SetStrokeColor(GetColor(pdfTreeTable.BorderColor));

                    writer.WriteElement(rect);

                    writer.End();
                }

                maxWidth = 0;
            }

            // Sonderbehandlung für HandleTable mit Vertical-Alignment! Wenn Table am Seitenende stehen soll, setzte die Y-Achse für die nächsten Elemente wieder an die Stelle, an der der PdfTreeTable sich befindet.
            if (yBackup > 0)
            {
                _y = yBackup;
            }

            _x -= pdfTreeTable.Margin.Left;
        }


        /// <summary>
        /// Applies the top margin, draws the image through a form object built by CreateImage, and
        /// lowers the cursor. Example: a 200×100 image at _y 1000 with no margins is drawn at half
        /// size, 100×50, from x 313.5 and y 950, so its top edge is at 1000. _y then drops by 100 −
        /// 30 to 930.
        /// </summary>
        void HandleImage(PdfTreeImage pdfTreeImage, PDFDoc doc, ElementBuilder builder, ElementWriter writer, Page page)
        {
            writer.Begin(page);

            _y -= pdfTreeImage.Margin.Top;

            var sdfDoc = new SDFDoc(doc);
            var img = Image.Create(sdfDoc, pdfTreeImage.ImagePath);

            var element = builder.CreateForm(CreateImage(doc, page, img, pdfTreeImage));
            writer.WriteElement(element);

            _y -= img.GetImageHeight() - 30;

            writer.End();
        }

        /// <summary>
        /// Draws the image into its own content stream with a separate writer and builder.
        /// writer.End returns that stream's object, which HandleImage wraps with CreateForm. The
        /// horizontal offset uses the full pixel width, while the drawn size is halved in both
        /// directions.
        /// </summary>
        Obj CreateImage(PDFDoc doc, Page page, Image img, PdfTreeImage pdfTreeImage)
        {
            using (var writer = new ElementWriter())
            {
                using (var builder = new ElementBuilder())
                {
                    writer.Begin(page);
                    var width = img.GetImageWidth();
                    var height = img.GetImageHeight();

                    var y = _y - height + 50;
                    var x = pdfTreeImage.Margin.Left + (PageWidth - width) / 2;

                    var element = builder.CreateImage(img, x, y, width / 2, height / 2);
                    writer.WriteElement(element);
                    return writer.End();
                }
            }
        }

        /// <summary>
        /// Applies the top margin, writes the form built by CreateText, and then applies the bottom
        /// margin. CreateText itself lowers _y by the text's height. A layer named text_layer is
        /// created on each call.
        /// </summary>
        void HandleText(PdfTreeText pdfTreeText, PDFDoc doc, ElementBuilder builder, ElementWriter writer,
            Page page, double tableChildWidth = -1)
        {
            writer.Begin(page);

            _y -= pdfTreeText.Margin.Top;

            var layer = doc.CreateLayer("text_layer");

            var element = builder.CreateForm(
                CreateText(doc, page, layer.GetSDFObj(), pdfTreeText, tableChildWidth));
            writer.WriteElement(element);

            _y -= pdfTreeText.Margin.Bottom;

            writer.End();
        }

        /// <summary>
        /// Wraps the text and writes it as one text block in a separate content stream. The wrap
        /// width is 787 − _x outside tables and the cell width inside them; SplitText subtracts the
        /// margins from it. The cursor is lowered before drawing because the baseline is placed
        /// relative to the new _y.
        /// </summary>
        public Obj CreateText(PDFDoc doc, Page page, Obj layer, PdfTreeText pdfTreeText, double tableChildWidth = -1)
        {
            using (var writer = new ElementWriter())
            {
                using (var builder = new ElementBuilder())
                {
                    writer.Begin(page);

                    var font = Font.Create(doc, "Verdana", "Verdana");

                    var lines = SplitText(pdfTreeText, tableChildWidth == -1 ? 787d - _x : tableChildWidth, font,
                        out double charWidth,
                        out double charHeight);

                    // Line height is the measured height of "A" plus 3. Example: a height of 9
                    // gives 12, which is also used as the leading, so each CreateTextNewLine moves
                    // down 12.
                    charHeight += 3.0d;

                    // An explicit Height reserves exactly that amount of space. Otherwise one
                    // line's height is reserved here and further wrapped lines after drawing.
                    if (pdfTreeText.Height > Double.Epsilon)
                    {
                        _y -= pdfTreeText.Height;
                    }
                    else
                    {
                        _y -= charHeight;
                    }

                    double backUpMarginBottom = 0.0d;

                    if (lines.Count != 1)
                    {
                        backUpMarginBottom = charHeight;
                    }

                    double xPos = 0.0d;
                    // Centering uses the width of the whole unwrapped text and the full page
                    // width. It ignores _x, the margins and any table cell, and every wrapped line
                    // starts at the same x.
                    if (pdfTreeText.TextAlignment == PdfTreeHorizontalAlignment.Center)
                    {
                        var textWidth = GetTextWidth(pdfTreeText, font);
                        xPos = ((PageWidth - textWidth) / 2);
                    }
                    else
                    {
                        xPos = _x + pdfTreeText.Margin.Left;
                    }

                    var textBegin = builder.CreateTextBegin(font, pdfTreeText.FontSize);
                    // The baseline is placed 6 points above the cursor, inside the line height
                    // reserved just above.
                    textBegin.SetTextMatrix(1, 0, 0, 1, xPos, _y + 6);
                    textBegin.GetGState().SetLeading(charHeight);
                    writer.WriteElement(textBegin);

                    foreach (var line in lines)
                    {
                        // The colour is set on each run's fill, since text glyphs are filled.
                        var element = builder.CreateUnicodeTextRun(line, font, pdfTreeText.FontSize);
                        var state = element.GetGState();
                        SetColor(state, pdfTreeText.TextColor);

                        writer.WriteElement(element);
                        writer.WriteElement(builder.CreateTextNewLine());
                    }

                    writer.WriteElement(builder.CreateTextEnd());

                    // Charges the remaining wrapped lines after drawing. Example: 3 lines of
                    // height 12 lower _y by 12 before drawing and by 2 × 12 here, 36 in total.
                    // With an explicit Height this step is skipped.
                    if (pdfTreeText.Height <= Double.Epsilon && lines.Count > 1)
                    {
                        _y -= backUpMarginBottom * (lines.Count - 1);
                    }

                    return writer.End();
                }
            }
        }

        /// <summary>
        /// Wraps like SplitText, but it splits only on spaces. It measures against 787 − _x minus
        /// both margins, unless an explicit Width is set.
        /// </summary>
        private List<string> GetLines(PdfTreeText pdfTreeText, Font font, out double charWidth, out double charHeigth)
        {
            List<string> lines = new List<string>();
            using (var builder = new ElementBuilder())
            {
                var textBegin = builder.CreateTextBegin(font, pdfTreeText.FontSize);
                textBegin.SetTextMatrix(1, 0, 0, 1, 0, 0);

                Rect bb = new Rect();
                Rect bb2 = new Rect();
                Element element2 = builder.CreateUnicodeTextRun("A", font, pdfTreeText.FontSize);
                element2.GetBBox(bb2);
                charWidth = bb2.x2 - bb2.x1;
                charHeigth = bb2.y2 - bb2.y1;

                if (string.IsNullOrWhiteSpace(pdfTreeText.Text))
                    return new List<string> { string.Empty };

                Element element = builder.CreateUnicodeTextRun(pdfTreeText.Text, font, pdfTreeText.FontSize);
                element.GetBBox(bb);

                double availableSpace = 787d - _x - pdfTreeText.Margin.Left - pdfTreeText.Margin.Right;
                if (pdfTreeText.Width > Double.Epsilon)
                {
                    availableSpace = pdfTreeText.GetSizeX();
                }

                if (bb.x2 > availableSpace)
                {
                    var parts = pdfTreeText.Text.Split(' ');
                    string line = string.Empty;
                    for (int i = 0; parts != null && i < parts.Length; i++)
                    {
                        Rect bb3 = new Rect();
                        var actValue = parts[i];
                        var nextValue = i < parts.Length - 1 ? parts[i + 1] : null;

                        line = $"{line} {actValue}";
                        if (nextValue != null)
                        {
                            var value = $"{line} {nextValue}";
                            Element element3 = builder.CreateUnicodeTextRun(value, font, pdfTreeText.FontSize);
                            element3.GetBBox(bb3);
                            var y = bb3.x2 - bb3.x1;
                            if (y > availableSpace)
                            {
                                lines.Add(line);
                                line = string.Empty;
                            }
                        }
                        else if (!string.IsNullOrWhiteSpace(line))
                        {
                            lines.Add(line);
                            line = string.Empty;
                        }
                    }
                }
                else
                {
                    lines.Add(pdfTreeText.Text);
                }
            }

            return lines;
        }

        /// <summary>
        /// Draws a horizontal line Height points thick, from _x + Margin.Left across Width points,
        /// at the lowered _y. Example: _y 500, Top 5, Height 2 and Bottom 5 draw at 493 and leave
        /// the cursor at 488. _x ends at SpaceX, so the next member starts at the left edge.
        /// </summary>
        void HandleLine(PdfTreeLine pdfTreeLine, PDFDoc doc, ElementBuilder builder, ElementWriter writer, Page page)
        {
            _y -= pdfTreeLine.Margin.Top + pdfTreeLine.Height;

            writer.Begin(page);

            builder.MoveTo(_x + pdfTreeLine.Margin.Left, _y);
            builder.PathBegin();

            builder.LineTo(_x + pdfTreeLine.Margin.Left + pdfTreeLine.Width, _y);

            builder.ClosePath();

            var element = builder.PathEnd();

            var gsClear = element.GetGState();
            gsClear.SetFillColor(GetColor(pdfTreeLine.LineColor));
            gsClear.SetLineWidth(pdfTreeLine.Height);
            writer.WriteElement(element);

            writer.End();

            _x += pdfTreeLine.Margin.Left + pdfTreeLine.Width + pdfTreeLine.Margin.Right;
            _x = SpaceX;
            _y -= pdfTreeLine.Margin.Bottom;
        }

        #region Helper

        /// <summary>
        /// Scales 0–255 components to 0–1. For example, R 255, G 128, B 0 give 1.0, about 0.502 and
        /// 0.0. Alpha is scaled the same way and passed as the fourth component.
        /// </summary>
        private ColorPt GetColor(Color color)
        {
            double red = color.R / 255d;
            double blue = color.B / 255d;
            double green = color.G / 255d;
            double alpha = color.A / 255d;

            return new ColorPt(red, green, blue, alpha);
        }

        /// <summary>
        /// The colour space is set first, so the three components are read as DeviceRGB.
        /// </summary>
        private void SetColor(GState gState, Color textColor)
        {
            gState.SetFillColorSpace(ColorSpace.CreateDeviceRGB());
            gState.SetFillColor(GetColor(textColor));
        }

        /// <summary>
        /// Returns the page the next member draws on. A new-page member ends the current page,
        /// begins a fresh one and resets _y but not _x. The first member gets a page without
        /// resetting _y, relying on CreatePdf's reset.
        /// </summary>
        Page CheckPage(ElementWriter writer, PDFDoc doc, Page actPage, IPdfTreeMember treeMember)
        {
            Page newPage = null;
            if (treeMember is PdfTreeNewPage)
            {
                writer.End();

                newPage = doc.PageCreate(_rect);

                writer.Begin(newPage);
                _pages.Add(newPage);
                _y = PageHeight - SpaceY;

                return newPage;
            }

            if (actPage == null)
            {
                newPage = doc.PageCreate(_rect);

                writer.Begin(newPage);
                _pages.Add(newPage);
                return newPage;
            }

            // Once the cursor is at or below 40, the next member starts on a fresh page. Otherwise
            // the last created page is returned, which is the page passed in as actPage.
            if (_y <= SpaceX)
            {
                writer.End();

                newPage = doc.PageCreate(_rect);
                _pages.Add(newPage);
                writer.Begin(newPage);
                _y = PageHeight - SpaceY;
            }

            return _pages.LastOrDefault();
        }

        /// <summary>
        /// Measures the full text as one unwrapped run. CreateText uses the result for centering.
        /// </summary>
        private double GetTextWidth(PdfTreeText pdfTreeText, Font font)
        {
            using (var builder = new ElementBuilder())
            {
                var textBegin = builder.CreateTextBegin(font, pdfTreeText.FontSize);
                textBegin.SetTextMatrix(1, 0, 0, 1, 0, 0);

                Rect bb = new Rect();
                Rect bb2 = new Rect();
                Element element = builder.CreateUnicodeTextRun(pdfTreeText.Text, font, pdfTreeText.FontSize);
                element.GetBBox(bb2);
                return bb2.x2 - bb2.x1;
            }
        }

        /// <summary>
        /// Splits text into lines that fit the available width and reports the size of "A" at the
        /// font size. charHeight is the base for the line height in CreateText and
        /// CalculateTextHeight.
        /// </summary>
        private List<string> SplitText(PdfTreeText pdfTreeText, double availableSpace, Font font, out double charWidth,
            out double charHeigth)
        {
            List<string> lines = new List<string>();
            using (var builder = new ElementBuilder())
            {
                var textBegin = builder.CreateTextBegin(font, pdfTreeText.FontSize);
                textBegin.SetTextMatrix(1, 0, 0, 1, 0, 0);

                Rect bb = new Rect();
                Rect bb2 = new Rect();
                Element element2 = builder.CreateUnicodeTextRun("A", font, pdfTreeText.FontSize);
                element2.GetBBox(bb2);
                charWidth = bb2.x2 - bb2.x1;
                charHeigth = bb2.y2 - bb2.y1;

                // Blank text yields one empty line, so it still takes up one line height.
                if (string.IsNullOrWhiteSpace(pdfTreeText.Text))
                    return new List<string> { string.Empty };

                Element element = builder.CreateUnicodeTextRun(pdfTreeText.Text, font, pdfTreeText.FontSize);
                element.GetBBox(bb);

                double availableWidth = 0d;
                if (availableSpace == -1)
                {
                    availableWidth = 787d - _x - pdfTreeText.Margin.Left - pdfTreeText.Margin.Right;
                }
                else
                {
                    availableWidth = availableSpace - pdfTreeText.Margin.Left - pdfTreeText.Margin.Right;
                }

                // An explicit Width replaces both computed widths.
                if (pdfTreeText.Width > Double.Epsilon)
                {
                    availableWidth = pdfTreeText.GetSizeX();
                }

                // The run starts at x 0, so bb.x2 is the text's width. Text that fits stays one
                // line, and any '\n' in it stays inside that run.
                if (bb.x2 > availableWidth)
                {
                    // Greedy wrapping: each word is appended, and the line is closed when adding
                    // the next word would exceed the width. Every line starts with a space from
                    // the interpolation. Example: "aa bb cc" with room for "aa bb" gives " aa bb"
                    // and " cc". A word wider than the width stays whole on its own line, and '\n'
                    // is only a break point, not a forced break.
                    var parts = pdfTreeText.Text.Split(new char[] { ' ', '\n' });

                    string line = string.Empty;
                    for (int i = 0; parts != null && i < parts.Length; i++)
                    {
                        Rect bb3 = new Rect();
                        var actValue = parts[i];
                        var nextValue = i < parts.Length - 1 ? parts[i + 1] : null;

                        line = $"{line} {actValue}";
                        if (nextValue != null)
                        {
                            var value = $"{line} {nextValue}";
                            Element element3 = builder.CreateUnicodeTextRun(value, font, pdfTreeText.FontSize);
                            element3.GetBBox(bb3);
                            var y = bb3.x2 - bb3.x1;
                            if (y > availableWidth)
                            {
                                lines.Add(line);
                                line = string.Empty;
                            }
                        }
                        else if (!string.IsNullOrWhiteSpace(line))
                        {
                            lines.Add(line);
                            line = string.Empty;
                        }
                    }
                }
                else
                {
                    lines.Add(pdfTreeText.Text);
                }
            }

            return lines;
        }

        /// <summary>
        /// Predicts the height CreateText uses for a text: line count × ("A" height + 3), plus both
        /// margins. Example: 2 lines, height 9 and margins 2 and 2 give 2 × 12 + 4 = 28. It calls
        /// SplitText with the same font and width that CreateText gets inside a table.
        /// </summary>
        private double CalculateTextHeight(PdfTreeText text, double width, PDFDoc doc)
        {
            var font = Font.Create(doc, "Verdana", "Verdana");
            var lines = SplitText(text, width, font, out var charWidth, out var charHeight);

            var lineCount = lines.Count;

            return lineCount * (charHeight + 3) + text.Margin.Bottom + text.Margin.Top;
        }

        private double CalculateTextHeight(int lines, double charHeight, PdfMargin margin)
        {
            return CalculateTextHeight(lines, charHeight) + margin.Top + margin.Bottom;
        }

        private double CalculateTextHeight(int lines, double charHeight)
        {
            return lines * charHeight;
        }

        /// <summary>
        /// A non-zero width is used as it is. Zero shares what is left equally among the stretched
        /// columns. Example: 700 available, 200 blocked and 2 stretched columns give 250 each. No
        /// stretched columns give 0.
        /// </summary>
        private static double CellWidth(PdfTreeTable pdfTreeTable, int row, int column, double availableTableWidth)
        {
            double width = pdfTreeTable.ColumnWidth(row, column);

            if (Math.Abs(width) < Double.Epsilon)
            {
                double blockedWidth = pdfTreeTable.GetBlockedWidth(row);
                int stretchedColumns = pdfTreeTable.GetStretchedCols(row);
                width = stretchedColumns != 0 ? (availableTableWidth - blockedWidth) / stretchedColumns : 0;
            }

            return width;
        }

        /// <summary>
        /// Sums the row heights the way HandleTable computes them, without drawing. Each row takes
        /// the larger of RowHeight(i) and its text cells' heights, plus the margins of the text
        /// cell that won. Non-text cells are skipped. HandleTable calls it to place bottom-aligned
        /// tables.
        /// </summary>
        private double MeasureTableHeight(PdfTreeTable pdfTreeTable, double availableTableWidth, PDFDoc doc)
        {
            double tableHeight = 0;
            for (int i = 0; i < pdfTreeTable.Rows; i++)
            {
                double rowHeight = pdfTreeTable.RowHeight(i);
                double rowMargin = 0;
                for (int j = 0; j < pdfTreeTable.Columns; j++)
                {
                    try
                    {
                        double width = CellWidth(pdfTreeTable, i, j, availableTableWidth);

                        var text = (pdfTreeTable.GetChild(i, j) as PdfTreeColumn)?.Content as PdfTreeText;
                        if (text == null)
                            continue;

                        double height = CalculateTextHeight(text, width, doc);
                        if (height > rowHeight)
                        {
                            rowHeight = height;
                            rowMargin = text.Margin.Top + text.Margin.Bottom;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(ex.Message);
                    }
                }

                tableHeight += rowHeight + rowMargin;
            }

            return tableHeight;
        }

        #endregion Helper
    }
}
