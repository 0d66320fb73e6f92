// Stand-in for pdftron's PDF namespace (pdftron.PDF: document, page, element builder and writer, fonts, images, colours): nothing is drawn or saved.
using System;
using System.Threading.Tasks;
using pdftron.PDF.OCG;
using pdftron.SDF;
using Windows.Storage.Streams;

namespace pdftron.PDF
{
    public enum PDFDocViewPrefsPageMode { e_FullScreen }

    public class PDFDoc : IDisposable
    {
        public Page PageCreate(Rect mediaBox) => null;
        public void PagePushBack(Page page) { }
        public PDFDocViewPrefs GetViewPrefs() => null;
        public Config GetOCGConfig() => null;
        public Obj CreateIndirectArray() => null;
        /// <summary>
        /// Unlike pdftron, which writes the document to the stream, this completes at once and
        /// writes nothing.
        /// </summary>
        public Task SaveAsync(IRandomAccessStream stream, SDFDocSaveOptions flags) => Task.CompletedTask;
        public void Dispose() { }
    }

    public class PDFDocViewPrefs
    {
        public void SetPageMode(PDFDocViewPrefsPageMode mode) { }
    }

    public class Page { }

    public class Rect
    {
        public double x1, y1, x2, y2;

        public Rect() { }

        public Rect(double x1, double y1, double x2, double y2)
        {
            this.x1 = x1; this.y1 = y1; this.x2 = x2; this.y2 = y2;
        }
    }

    public class Element
    {
        public void SetTextMatrix(double a, double b, double c, double d, double h, double v) { }
        public GState GetGState() => null;
        /// <summary>
        /// pdftron fills the given Rect with the element's bounding box; here the Rect keeps
        /// whatever coordinates it had.
        /// </summary>
        public void GetBBox(Rect bbox) { }
        public void SetPathStroke(bool stroke) { }
    }

    public class ElementBuilder : IDisposable
    {
        public Element CreateTextBegin(Font font, double fontSize) => null;
        public Element CreateUnicodeTextRun(string text, Font font, double fontSize) => null;
        public Element CreateTextNewLine() => null;
        public Element CreateTextEnd() => null;
        public Element CreateForm(Obj form) => null;
        public Element CreateImage(Image image, double x, double y, double width, double height) => null;
        public Element CreateRect(double x, double y, double width, double height) => null;
        public void PathBegin() { }
        public void MoveTo(double x, double y) { }
        public void LineTo(double x, double y) { }
        public void ClosePath() { }
        public Element PathEnd() => null;
        public void Dispose() { }
    }

    public class ElementWriter : IDisposable
    {
        public void Begin(Page page) { }
        public void WriteElement(Element element) { }
        public Obj End() => null;
        public void Dispose() { }
    }

    public class GState
    {
        public void SetLeading(double leading) { }
        public void SetFillColorSpace(ColorSpace colorSpace) { }
        public void SetFillColor(ColorPt color) { }
        public void SetStrokeColor(ColorPt color) { }
        public void SetFillOpacity(double opacity) { }
        public void SetLineWidth(double width) { }
    }

    public class ColorPt
    {
        public ColorPt(double x, double y, double z, double w) { }
    }

    public class ColorSpace
    {
        public static ColorSpace CreateDeviceRGB() => null;
    }

    public class Font
    {
        public static Font Create(PDFDoc doc, string name, string charSet) => null;
    }

    public class Image
    {
        public static Image Create(SDFDoc doc, string filename) => null;
        /// <summary>
        /// pdftron gives the image's size in pixels; both getters here give 0.
        /// </summary>
        public int GetImageWidth() => 0;
        public int GetImageHeight() => 0;
    }
}
