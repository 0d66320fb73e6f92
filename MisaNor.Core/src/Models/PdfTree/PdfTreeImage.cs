/*
 * Places an image, given by its path, in the PDF layout tree.
 */
namespace MisaNor.Core.Models.PdfTree
{
    public class PdfTreeImage : BasePdfTreeMember
    {
        public override PdfEntryType Type { get { return PdfEntryType.Image; } }

        public string ImagePath { get; set; }

        /// <summary>
        /// This hides the inherited property, so a value set here is separate from the one read
        /// through a BasePdfTreeMember reference.
        /// </summary>
        public new PdfTreeHorizontalAlignment HorizontalAlignment { get; set; }

        public PdfTreeImage(string imagePath)
        {
            ImagePath = imagePath;
        }
    }
}
