// Stand-in for pdftron's optional content (pdftron.PDF.OCG: layer groups and their config): no layer is made.
using pdftron.SDF;

namespace pdftron.PDF.OCG
{
    public class Group
    {
        public static Group Create(PDFDoc doc, string name) => null;
        public Obj GetSDFObj() => null;
    }

    public class Config
    {
        public static Config Create(PDFDoc doc, bool defaultConfig) => null;
        public void SetName(string name) { }
        public Obj GetOrder() => null;
        public void SetOrder(Obj order) { }
    }
}
