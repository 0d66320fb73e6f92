// Stand-in for pdftron's SDF namespace (pdftron.SDF: low-level document, objects, save options): holds nothing.
using pdftron.PDF;

namespace pdftron.SDF
{
    public enum SDFDocSaveOptions { e_incremental, e_remove_unused }

    public class SDFDoc
    {
        public SDFDoc(PDFDoc doc) { }
    }

    public class Obj
    {
        public void PushBack(Obj obj) { }
    }
}
