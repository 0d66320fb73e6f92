/*
 * Forms the top of a PDF layout tree: it names the output file and keeps its child nodes in the
 * order they were added.
 */
using System.Collections.Generic;

namespace MisaNor.Core.Models.PdfTree
{
    public class PdfTreeRoot : BasePdfTreeMember
    {
        public override PdfEntryType Type { get { return PdfEntryType.Root; } }

        public string Filename { get; private set; }
        public List<IPdfTreeMember> Children { get; private set; }

        public PdfTreeRoot(string filename)
        {
            Children = new List<IPdfTreeMember>();
            Filename = filename;
        }

        public void AddChild(IPdfTreeMember child)
        {
            if (Children == null)
                Children = new List<IPdfTreeMember>();

            // Setting the parent before adding lets the root's nonzero width and height cap each
            // child's size.
            child.Parent = this;
            Children.Add(child);
        }
    }
}
