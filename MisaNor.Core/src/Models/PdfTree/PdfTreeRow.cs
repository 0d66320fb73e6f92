/*
 * Represents one table row as a fixed array of columns with a row height and per-column widths;
 * each column object is created on first use. Content placed in a slot is wrapped in a
 * PdfTreeColumn whose parent is the row, so sizes are capped up the chain from content to column
 * to row.
 */
using System;

namespace MisaNor.Core.Models.PdfTree
{
    public class PdfTreeRow : BasePdfTreeMember
    {
        public override PdfEntryType Type { get { return PdfEntryType.Row; } }

        public int Columns { get; private set; }
        private readonly PdfTreeColumn[] _columns;

        public PdfTreeRow(int columns, double rowHeight = 0)
        {
            Columns = columns;
            Height = rowHeight;
            _columns = new PdfTreeColumn[columns];
        }

        public void InsertOrReplaceChild(int col, IPdfTreeMember child, double colWidth = 0)
        {
            if (col > Columns)
                throw new ArgumentException(string.Format("Col={0}; MaxColumns={1}", col, Columns));

            // An existing column is reused, so a second insert into the same slot replaces its
            // content and overwrites its width, even with the default 0.
            var column = _columns[col] ?? new PdfTreeColumn();

            column.Width = colWidth;
            child.Parent = column;
            column.Content = child;
            column.Height = Height;
            column.Parent = this;

            _columns[col] = column;
            if (column.Height > Height)
            {
                Height = column.Height;
            }
        }

        public IPdfTreeMember GetChild(int col)
        {
            if (col > Columns)
                throw new ArgumentException(string.Format("Col={0}; MaxColumns={1}", col, Columns));

            // An empty slot yields a new PdfTreePlain with no parent; a filled slot yields the
            // column wrapper, not the content itself.
            return _columns[col] != null
                    ? (IPdfTreeMember)_columns[col]
                    : new PdfTreePlain();
        }

        public double ColWidth(int col)
        {
            if (col > Columns)
                throw new ArgumentException(string.Format("Col={0}; MaxColumns={1}", col, Columns));

            // An unset column falls back to an even share of the row width: a row 300 wide with 3
            // columns gives 100, and a row of width 0 gives 0.
            return _columns[col] != null
                    ? _columns[col].Width
                    : Width / Columns;
        }
    }
}
