/*
 * Adds a PDFTron extension that creates a named optional-content layer and appends it to the
 * document's layer configuration order. If there is no configuration, one named Default is
 * created, and if there is no order array, an indirect one is created.
 */
using pdftron.PDF.OCG;

namespace MisaNor.UWP.Extensions
{
    public static class PdfTronExtensions
    {
        public static Group CreateLayer(this pdftron.PDF.PDFDoc doc, string layerName)
        {
            var layer = Group.Create(doc, layerName);
            var config = doc.GetOCGConfig();

            if (config == null)
            {
                config = Config.Create(doc, true);
                config.SetName("Default");
            }

            var array = config.GetOrder();

            if (array == null)
            {
                array = doc.CreateIndirectArray();
                config.SetOrder(array);
            }

            // The layer goes at the end of the order array, after any layers already listed.
            array.PushBack(layer.GetSDFObj());

            return layer;
        }
    }
}
