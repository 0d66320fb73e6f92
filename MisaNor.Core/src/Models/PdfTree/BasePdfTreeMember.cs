/*
 * Supplies the size, margin, alignment and parent link shared by the PDF layout nodes, and lets a
 * parent limit a node's size.
 */
using System;

namespace MisaNor.Core.Models.PdfTree
{
    public abstract class BasePdfTreeMember : IPdfTreeMember
    {
        private double _width;
        private double _height;

        public abstract PdfEntryType Type { get; }

        public double Width
        {
            // A parent caps the width only when its own width is nonzero and smaller. Own 200
            // under a parent of 150 gives 150; under a parent of 0 it gives 200. The parent's
            // Width follows the same rule, so the cap reaches up the chain.
            get { return Parent != null && Math.Abs(Parent.Width) > double.Epsilon && Parent.Width < _width ? Parent.Width : _width; }
            set { _width = value; }
        }

        public double Height
        {
            get { return Parent != null && Math.Abs(Parent.Height) > double.Epsilon && Parent.Height < _height ? Parent.Height : _height; }
            set { _height = value; }
        }

        public PdfMargin Margin { get; set; }
        public PdfTreeVerticalAlignment VerticalAlignment { get; set; }
        public PdfTreeHorizontalAlignment HorizontalAlignment { get; set; }
        public IPdfTreeMember Parent { get; set; }

        protected BasePdfTreeMember()
        {
            Width = 0;
            Height = 0;
            Margin = new PdfMargin();
        }

        public double GetSizeX()
        {
            return Margin.Left + Margin.Right + Width;
        }

        public double GetSizeY()
        {
            return Margin.Top + Margin.Bottom + Height;
        }
    }
}
