/*
 * Lays out a grid of rows and columns for the PDF tree; by default the border is shown, black and
 * one unit wide. Rows live in a fixed array and are created on the first AddChild for them, with
 * the table's column count and default row height. Cells are then filled through PdfTreeRow. The
 * width helpers report, per row, the width taken by explicit column widths and how many columns
 * were left at zero.
 */
using System;
using System.Drawing;

namespace MisaNor.Core.Models.PdfTree
{
    public class PdfTreeTable : BasePdfTreeMember
    {
        /// <summary>
        /// Default height given to rows created later, and reported for rows that do not exist yet.
        /// </summary>
        private readonly double _rowHeight;
        private readonly PdfTreeRow[] _rows;
        public override PdfEntryType Type { get { return PdfEntryType.Table; } }

        public int Rows { get; private set; }
        public int Columns { get; private set; }

        public bool ShowBorder { get; set; }
        public Color BorderColor { get; set; }
        public int BorderSize { get; set; }

        public PdfTreeTable(int rows, int columns, double rowHeight = 0)
        {
            _rowHeight = rowHeight;
            Rows = rows;
            Columns = columns;
            _rows = new PdfTreeRow[rows];

            ShowBorder = true;
            BorderColor = Color.Black;
            BorderSize = 1;
        }

        public void AddChild(int row, int col, IPdfTreeMember child, double colWidth = 0)
        {
            if (row > Rows || col > Columns)
                throw new ArgumentException(string.Format("Row={0}; MaxRows={1}; Col={2}; MaxColumns={3}",
                    row, Rows, col, Columns));

            var pdfRow = _rows[row] ?? new PdfTreeRow(Columns, _rowHeight);

            // The parent is set before inserting, so the table's own nonzero width and height cap
            // the row's size.
            pdfRow.Parent = this;
            pdfRow.InsertOrReplaceChild(col, child, colWidth);

            _rows[row] = pdfRow;
        }

        public IPdfTreeMember GetChild(int row, int col)
        {
            if (row > Rows || col > Columns)
                throw new ArgumentException(string.Format("Row={0}; MaxRows={1}; Col={2}; MaxColumns={3}",
                    row, Rows, col, Columns));

            // A row never filled yields a new PdfTreePlain; otherwise the row returns its column
            // wrapper or its own placeholder.
            if (_rows[row] == null)
                return new PdfTreePlain();

            return _rows[row].GetChild(col);
        }

        public double RowHeight(int row)
        {
            if (row > Rows)
                throw new ArgumentException(string.Format("Row={0}; MaxRows={1}", row, Rows));

            return _rows[row] != null
                    ? _rows[row].Height
                    : _rowHeight;
        }

        public double GetBlockedWidth(int row)
        {
            double blockedWidth = 0;

            if (row > Rows)
                throw new ArgumentException(string.Format("Row={0}; MaxRows={1}", row, Rows));

            // For a missing row, a temporary row is built but not stored. Its own width is 0, so
            // every unset column counts 0 and only explicit widths add up. Widths 120, unset,
            // unset give 120.
            var pdfRow = _rows[row] ?? new PdfTreeRow(Columns, _rowHeight) { Parent = this };
            for (int col = 0; col < Columns; col++)
            {
                blockedWidth += pdfRow.ColWidth(col);
            }
            return blockedWidth;
        }

        public int GetStretchedCols(int row)
        {
            int cols = 0;

            if (row > Rows)
                throw new ArgumentException(string.Format("Row={0}; MaxRows={1}", row, Rows));

            var pdfRow = _rows[row] ?? new PdfTreeRow(Columns, _rowHeight) { Parent = this };
            for (int col = 0; col < Columns; col++)
            {
                double width = pdfRow.ColWidth(col);
                // Counts columns whose width is zero within double.Epsilon; for widths 120, unset,
                // unset this returns 2.
                if (Math.Abs(width) < double.Epsilon)
                    cols++;
            }
            return cols;
        }

        public double ColumnWidth(int row, int col)
        {
            if (row > Rows || col > Columns)
                throw new ArgumentException(string.Format("Row={0}; MaxRows={1}; Col={2}; MaxColumns={3}",
                    row, Rows, col, Columns));

            // For a missing row this falls back to an even share of the table width, 300 over 3
            // columns giving 100, whereas GetBlockedWidth counts such a row as 0.
            return _rows[row] != null
                    ? _rows[row].ColWidth(col)
                    : Width / Columns;
        }
    }
}
