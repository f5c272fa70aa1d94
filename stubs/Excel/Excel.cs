// Plain stand-in of the Excel interop types (Microsoft.Office.Interop.Excel, Microsoft.Office.Core),
// written for this project: Excel is a host program and can't be had here, and no registry serves
// its interop assemblies. It holds only the members that MRExcel calls: an application with a
// workbook of named sheets of cells that keeps what is set on them (values, merges, fonts, number
// formats, borders, alignment, column widths, row heights, wrap, pictures, page setup), copies and
// activates sheets, and whose SaveCopyAs writes each sheet's cell values to the named file as plain
// text, a line a row and a tab between cells. It is no COM object.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Microsoft.Office.Core
{
    public enum MsoTriState
    {
        msoFalse,
        msoTrue
    }
}

namespace Microsoft.Office.Interop.Excel
{
    public enum XlLineStyle
    {
        xlLineStyleNone,
        xlContinuous
    }

    public enum XlLineType
    {
        xlContinuous
    }

    public enum XlHAlign
    {
        xlHAlignLeft,
        xlHAlignCenter,
        xlHAlignRight
    }

    public enum XlPageOrientation
    {
        xlPortrait,
        xlLandscape
    }

    public enum XlBorderWeight
    {
        xlThin
    }

    public enum XlColorIndex
    {
        xlColorIndexAutomatic
    }

    public class Application
    {
        public Application()
        {
            Workbooks = new Workbooks();
        }

        public Workbooks Workbooks { get; private set; }
        public bool Visible { get; set; }

        public double InchesToPoints(double Inches)
        {
            return Inches * 72;
        }

        /// <summary>
        /// Quit does nothing in this stub, unlike Excel, whose Quit ends the Excel process.
        /// </summary>
        public void Quit()
        {
        }
    }

    public class Workbooks
    {
        /// <summary>A new workbook with one sheet, Sheet1.</summary>
        public _Workbook Add(object Template)
        {
            // Template is ignored here, unlike Excel, which bases the new workbook on it and
            // otherwise gives it as many sheets as Application.SheetsInNewWorkbook says.
            return new _Workbook();
        }
    }

    public class _Workbook
    {
        public _Workbook()
        {
            Worksheets = new Sheets();
            Worksheets.Add(new _Worksheet(this, "Sheet1"));
            ActiveSheet = Worksheets[1];
        }

        public Sheets Worksheets { get; private set; }
        public object ActiveSheet { get; internal set; }

        /// <summary>Each sheet's cell values in turn: a line a row, a tab between cells.</summary>
        public void SaveCopyAs(object Filename)
        {
            StringBuilder text = new StringBuilder();
            foreach (_Worksheet sheet in Worksheets)
            {
                List<KeyValuePair<Tuple<int, int>, Cell>> filled = sheet.CellMap.Where(c => c.Value.Value != null).ToList();
                int rows = filled.Count == 0 ? 0 : filled.Max(c => c.Key.Item1);
                int cols = filled.Count == 0 ? 0 : filled.Max(c => c.Key.Item2);
                for (int r = 1; r <= rows; r++)
                {
                    text.AppendLine(string.Join("\t", Enumerable.Range(1, cols).Select(c => Convert.ToString(sheet.At(r, c).Value))));
                }
            }
            File.WriteAllText(Filename.ToString(), text.ToString());
        }

        /// <summary>
        /// Close does nothing in this stub: no save happens whatever SaveChanges and Filename say,
        /// unlike Excel, which closes the workbook and saves it to Filename when SaveChanges is
        /// true.
        /// </summary>
        public void Close(object SaveChanges, object Filename, object RouteWorkbook)
        {
        }
    }

    /// <summary>The sheets of a workbook; Excel counts them from 1.</summary>
    public class Sheets : List<_Worksheet>
    {
        public new object this[int Index]
        {
            get { return get_Item(Index); }
        }

        public object get_Item(object Index)
        {
            // Only a number is accepted here; Excel also takes a sheet name, which in this stub
            // fails in Convert.ToInt32.
            return base[Convert.ToInt32(Index) - 1];
        }
    }

    public class Cell
    {
        public object Value;
        public object FontSize;
        public object FontBold;
        public object NumberFormat;
        public object LineStyle;
        public object HorizontalAlignment;
        public object WrapText;

        public Cell Clone()
        {
            return (Cell)MemberwiseClone();
        }
    }

    public class Shape
    {
        public string Filename;
        public float Left, Top, Width, Height;
    }

    public class Shapes : List<Shape>
    {
        public Shape AddPicture(string Filename, Core.MsoTriState LinkToFile, Core.MsoTriState SaveWithDocument, float Left, float Top, float Width, float Height)
        {
            if (!File.Exists(Filename))
            {
                throw new FileNotFoundException("Picture not found.", Filename);
            }
            Shape shape = new Shape { Filename = Filename, Left = Left, Top = Top, Width = Width, Height = Height };
            Add(shape);
            return shape;
        }
    }

    public class PageSetup
    {
        public XlPageOrientation Orientation = XlPageOrientation.xlPortrait;
        public object Zoom = 100;
        public object FitToPagesTall;
        public object FitToPagesWide;
        public double TopMargin, BottomMargin, LeftMargin, RightMargin;

        public PageSetup Clone()
        {
            return (PageSetup)MemberwiseClone();
        }
    }

    public class _Worksheet
    {
        internal const double DefaultColumnWidth = 8.43, PointsPerCharacter = 48 / 8.43, DefaultRowHeight = 15;

        internal readonly _Workbook Book;
        internal Dictionary<Tuple<int, int>, Cell> CellMap = new Dictionary<Tuple<int, int>, Cell>();
        public Dictionary<int, double> ColumnWidths = new Dictionary<int, double>();
        public Dictionary<int, double> RowHeights = new Dictionary<int, double>();
        public List<Range> MergedAreas = new List<Range>();
        public List<Tuple<Range, object, XlBorderWeight, XlColorIndex, object>> BordersAround = new List<Tuple<Range, object, XlBorderWeight, XlColorIndex, object>>();
        public Range Selection;

        internal _Worksheet(_Workbook book, string name)
        {
            Book = book;
            Name = name;
            Shapes = new Shapes();
            PageSetup = new PageSetup();
        }

        public string Name { get; set; }
        public Shapes Shapes { get; private set; }
        public PageSetup PageSetup { get; private set; }

        public Range Cells
        {
            get { return new Range(this, 1, 1, int.MaxValue, int.MaxValue); }
        }

        public SheetLines Columns
        {
            get { return new SheetLines(this, true); }
        }

        public SheetLines Rows
        {
            get { return new SheetLines(this, false); }
        }

        internal Cell At(int row, int column)
        {
            Tuple<int, int> key = Tuple.Create(row, column);
            Cell cell;
            if (!CellMap.TryGetValue(key, out cell))
            {
                CellMap[key] = cell = new Cell();
            }
            return cell;
        }

        public Range get_Range(object Cell1, object Cell2)
        {
            Range a = (Range)Cell1, b = (Range)Cell2;
            return new Range(this, Math.Min(a.Row, b.Row), Math.Min(a.Column, b.Column), Math.Max(a.Row, b.Row), Math.Max(a.Column, b.Column));
        }

        public void Activate()
        {
            Book.ActiveSheet = this;
        }

        /// <summary>Puts a copy of this sheet before Before or after After, named "Name (n)".</summary>
        public void Copy(object Before, object After)
        {
            _Worksheet copy = (_Worksheet)MemberwiseClone();
            int n = 2;
            while (Book.Worksheets.Any(s => s.Name == Name + " (" + n + ")"))
            {
                n++;
            }
            copy.Name = Name + " (" + n + ")";
            copy.CellMap = CellMap.ToDictionary(c => c.Key, c => c.Value.Clone());
            copy.ColumnWidths = new Dictionary<int, double>(ColumnWidths);
            copy.RowHeights = new Dictionary<int, double>(RowHeights);
            copy.MergedAreas = MergedAreas.Select(m => new Range(copy, m.Row, m.Column, m.LastRow, m.LastColumn)).ToList();
            copy.BordersAround = BordersAround.Select(b => Tuple.Create(new Range(copy, b.Item1.Row, b.Item1.Column, b.Item1.LastRow, b.Item1.LastColumn), b.Item2, b.Item3, b.Item4, b.Item5)).ToList();
            copy.Shapes = new Shapes();
            copy.Shapes.AddRange(Shapes);
            copy.PageSetup = PageSetup.Clone();
            _Worksheet before = Before as _Worksheet;
            // With neither Before nor After, IndexOf(null) gives -1, so the copy goes to the front
            // of this workbook, unlike Excel, which puts such a copy in a new workbook.
            int at = before != null ? Book.Worksheets.IndexOf(before) : Book.Worksheets.IndexOf((_Worksheet)After) + 1;
            Book.Worksheets.Insert(at, copy);
        }
    }

    /// <summary>Whole columns ("A", "A:C") or rows ("3", "1:4") of a sheet.</summary>
    public class SheetLines
    {
        private readonly _Worksheet sheet;
        private readonly bool columns;

        internal SheetLines(_Worksheet sheet, bool columns)
        {
            this.sheet = sheet;
            this.columns = columns;
        }

        public object this[object RowIndex, object ColumnIndex]
        {
            get
            {
                int[] span = RowIndex.ToString().Split(':').Select(Number).ToArray();
                return columns
                    ? new Range(sheet, 1, span.First(), int.MaxValue, span.Last())
                    : new Range(sheet, span.First(), 1, span.Last(), int.MaxValue);
            }
        }

        private static int Number(string part)
        {
            int n;
            return int.TryParse(part, out n) ? n : part.ToUpperInvariant().Aggregate(0, (sum, letter) => sum * 26 + letter - 'A' + 1);
        }
    }

    /// <summary>A block of cells, from Row/Column to LastRow/LastColumn.</summary>
    public class Range
    {
        public readonly _Worksheet Worksheet;
        public readonly int Row, Column, LastRow, LastColumn;

        internal Range(_Worksheet sheet, int row, int column, int lastRow, int lastColumn)
        {
            Worksheet = sheet;
            Row = row;
            Column = column;
            LastRow = lastRow;
            LastColumn = lastColumn;
        }

        internal Cell First
        {
            get { return Worksheet.At(Row, Column); }
        }

        internal void Each(Action<Cell> set)
        {
            for (int r = Row; r <= LastRow; r++)
            {
                for (int c = Column; c <= LastColumn; c++)
                {
                    set(Worksheet.At(r, c));
                }
            }
        }

        /// <summary>The cell at RowIndex, ColumnIndex counted from this range's first cell.</summary>
        public object this[object RowIndex, object ColumnIndex]
        {
            get
            {
                int r = Row + Convert.ToInt32(RowIndex) - 1, c = Column + Convert.ToInt32(ColumnIndex) - 1;
                return new Range(Worksheet, r, c, r, c);
            }
            set { ((Range)this[RowIndex, ColumnIndex]).Value2 = value; }
        }

        public Range Cells
        {
            get { return this; }
        }

        public Range EntireRow
        {
            get { return new Range(Worksheet, Row, 1, LastRow, int.MaxValue); }
        }

        public Font Font
        {
            get { return new Font(this); }
        }

        public Borders Borders
        {
            get { return new Borders(this); }
        }

        /// <summary>Set on every cell, except the cells that a merge hides behind its first cell.</summary>
        public object Value2
        {
            // The getter gives only the first cell's value, even for a block, unlike Excel, which
            // gives a two-dimensional array for a range of more than one cell.
            get { return First.Value; }
            set
            {
                for (int r = Row; r <= LastRow; r++)
                {
                    for (int c = Column; c <= LastColumn; c++)
                    {
                        if (!Worksheet.MergedAreas.Any(m => m.Row <= r && r <= m.LastRow && m.Column <= c && c <= m.LastColumn && (m.Row != r || m.Column != c)))
                        {
                            Worksheet.At(r, c).Value = value;
                        }
                    }
                }
            }
        }

        public object NumberFormat
        {
            get { return First.NumberFormat; }
            set { Each(c => c.NumberFormat = value); }
        }

        public object HorizontalAlignment
        {
            get { return First.HorizontalAlignment; }
            set { Each(c => c.HorizontalAlignment = value); }
        }

        public object WrapText
        {
            get { return First.WrapText; }
            set { Each(c => c.WrapText = value); }
        }

        public object ColumnWidth
        {
            get { return Width(Column); }
            set
            {
                for (int c = Column; c <= LastColumn; c++)
                {
                    Worksheet.ColumnWidths[c] = Convert.ToDouble(value);
                }
            }
        }

        public object RowHeight
        {
            get { return Height(Row); }
            set
            {
                for (int r = Row; r <= LastRow; r++)
                {
                    Worksheet.RowHeights[r] = Convert.ToDouble(value);
                }
            }
        }

        /// <summary>Points from the sheet's left edge.</summary>
        public object Left
        {
            // Column widths in characters become points at one fixed ratio here, unlike Excel,
            // where that ratio depends on the workbook's standard font.
            get { return Enumerable.Range(1, Column - 1).Sum(c => Width(c) * _Worksheet.PointsPerCharacter); }
        }

        /// <summary>Points from the sheet's top edge.</summary>
        public object Top
        {
            get { return Enumerable.Range(1, Row - 1).Sum(r => Height(r)); }
        }

        private double Width(int column)
        {
            double width;
            return Worksheet.ColumnWidths.TryGetValue(column, out width) ? width : _Worksheet.DefaultColumnWidth;
        }

        private double Height(int row)
        {
            double height;
            return Worksheet.RowHeights.TryGetValue(row, out height) ? height : _Worksheet.DefaultRowHeight;
        }

        public void Merge(object Across)
        {
            // Across is ignored and the whole block becomes one merge, unlike Excel, which merges
            // each row of the block separately when Across is true.
            Worksheet.MergedAreas.Add(this);
        }

        public void Select()
        {
            Worksheet.Selection = this;
        }

        /// <summary>Row heights go back to fitting their text: no height is set on them any more.</summary>
        public void AutoFit()
        {
            for (int r = Row; r <= LastRow; r++)
            {
                Worksheet.RowHeights.Remove(r);
            }
        }

        public void BorderAround(object LineStyle, XlBorderWeight Weight, XlColorIndex ColorIndex, object Color)
        {
            Worksheet.BordersAround.Add(Tuple.Create(this, LineStyle, Weight, ColorIndex, Color));
        }
    }

    public class Font
    {
        private readonly Range range;

        internal Font(Range range)
        {
            this.range = range;
        }

        public object Size
        {
            get { return range.First.FontSize; }
            set { range.Each(c => c.FontSize = value); }
        }

        public object Bold
        {
            get { return range.First.FontBold; }
            set { range.Each(c => c.FontBold = value); }
        }
    }

    public class Borders
    {
        private readonly Range range;

        internal Borders(Range range)
        {
            this.range = range;
        }

        public object LineStyle
        {
            get { return range.First.LineStyle; }
            set { range.Each(c => c.LineStyle = value); }
        }
    }
}
