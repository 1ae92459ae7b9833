/*
 * Builds a landscape table report with Aspose.Words and saves it as Docx or PDF into a caller's
 * stream. Export and ExportHierarchical each create a fresh Document and DocumentBuilder, write a
 * bold header row through CreateHeaderRow, then add data rows whose cells ExportToCell fills
 * according to each column's ReportCellDataType. Export puts a master row's detail rows into a
 * nested table inside a merged row beneath it, while ExportHierarchical writes child rows
 * recursively with growing left padding. Because the builder carries font, alignment and cell
 * formats from cell to cell, the code resets them at set points.
 */
using Aspose.Words;
using Aspose.Words.Drawing;
using Aspose.Words.Tables;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Ixtevo.Objectif.Components.DocumentComposerComponent.DocumentComposer.Report
{
    /// <summary>
    /// One row for ExportHierarchical: Data values are looked up by each column's Key, ChildRows
    /// are written directly beneath with one more indent level, and BackgroundColor, if set, is
    /// read as a 32-bit ARGB value.
    /// </summary>
    public class HierarchicalReportRowData
    {
        public Dictionary<string, object> Data { get; set; }
        public List<HierarchicalReportRowData> ChildRows { get; set; }

        public long? BackgroundColor { get; set; }
        public ReportRowWeight RowWeight { get; set; }
    }

    /// <summary>
    /// One master row for Export: Data values are looked up by the column dictionary's key, and a
    /// non-empty DetailData list adds a nested table of detail rows under the row.
    /// </summary>
    public class ReportRowData
    {
        public Dictionary<string, object> Data { get; set; }
        public List<Dictionary<string, object>> DetailData { get; set; }
        public ReportRowWeight RowWeight { get; set; }
    }

    /// <summary>
    /// Value for Text cells, where only StateText is written, and for IconWithText cells, where
    /// StateIcon is placed before the text.
    /// </summary>
    public class ReportStateData
    {
        public string StateText { get; set; }
        public byte[] StateIcon { get; set; }
    }


    public class ReportColumnInfo
    {
        /// <summary>
        /// Overwritten by CreateHeaderRow: -1 for hidden columns, otherwise the column's position
        /// in the header; Export orders cells by it.
        /// </summary>
        public int Index { get; set; }
        public string Key { get; set; }
        public string DisplayName { get; set; }
        /// <summary>
        /// Chooses alignment and rendering in ExportToCell; CellStyleFormat is read only for
        /// DateTime columns.
        /// </summary>
        public ReportCellDataType Datatype { get; set; }
        public double? ColumnWidth { get; set; }
        public ReportCellStyleFormat CellStyleFormat { get; set; }
        public object DefaultValue { get; set; }
        public bool IsHidden { get; set; }

        public Dictionary<long, string> EnumValues { get; set; }
        public string EnumTypeName { get; set; }
    }

    public class WordReportGenerator
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(WordReportGenerator));

        /// <summary>
        /// Assigned at the start of each export; the private helpers all write through _docBuilder,
        /// so they depend on an export having created it.
        /// </summary>
        private Document _document;
        private DocumentBuilder _docBuilder;
        private Dictionary<string, ReportColumnInfo> _masterColumns;
        private Dictionary<string, ReportColumnInfo> _detailColumns;
        /// <summary>
        /// When true, RTF text cells are reduced to plain text; when false, they are inserted as
        /// formatted content.
        /// </summary>
        private bool _ignoreRtfFormat;
        private int _maxColumnWidth = 150;
        private System.Drawing.Color? _masterBackColor = null;
        private System.Drawing.Color? _masterForeColor = null;
        private System.Drawing.Color? _detailBackColor = null;
        private System.Drawing.Color? _detailForeColor = null;

        /// <summary>
        /// Captured in Export after the header's cell formatting is cleared; CreateRowsAndChildRows
        /// applies it to cells of rows without a BackgroundColor.
        /// </summary>
        private System.Drawing.Color _defaultRowBackColor;

        /// <summary>
        /// Runs once, before the first instance is created, so the license call precedes any
        /// Document built here.
        /// </summary>
        static WordReportGenerator()
        {
            LicenseLoader.EnsureLicenseIsLoaded();
        }
    

        /// <summary>
        /// A maxColumnWidth of zero or less keeps the default of 150. A null color leaves the
        /// header's shading or font color as the builder already has it.
        /// </summary>
        public WordReportGenerator(int maxColumnWidth, 
                                   bool ignoreRtfFormat,
                                   System.Drawing.Color? masterBackColor = null, 
                                   System.Drawing.Color? masterForeColor = null, 
                                   System.Drawing.Color? detailBackColor = null, 
                                   System.Drawing.Color? detailForeColor = null)
        {
            if (maxColumnWidth > 0)
            {
                _maxColumnWidth = maxColumnWidth;
            }
            _ignoreRtfFormat = ignoreRtfFormat;

            _masterBackColor = masterBackColor;
            _masterForeColor = masterForeColor;

            _detailBackColor = detailBackColor;
            _detailForeColor = detailForeColor;
        }

        /// <summary>
        /// rowIndex mirrors positions in the outer table's Rows: header 0, first master row 1, its
        /// detail container row 2, next master row 3. A row without detail data adds no container
        /// row, and nested detail rows belong to the inner table, so they are not counted.
        /// </summary>
        public void Export(Dictionary<string, ReportColumnInfo> masterColumns, Dictionary<string, ReportColumnInfo> detailColumns, List<ReportRowData> rows, Stream outputFileStream, string defaultFontFamily, double defaultFontSize, string outputExtension = ".docx")
        {
            _masterColumns = masterColumns;
            _detailColumns = detailColumns;

            _document = new Document();
            _docBuilder = new DocumentBuilder(_document);

            _docBuilder.Font.Name = defaultFontFamily;
            _docBuilder.Font.Size = defaultFontSize;
            _docBuilder.PageSetup.Orientation = Orientation.Landscape;

            // Kept so that the font color set by a header's foreColor can be restored before data
            // rows.
            var defaultColor = _docBuilder.Font.Color;

            var table = _docBuilder.StartTable();

            int rowIndex = 0;

            CreateMasterColumns(rowIndex);
            // Marks the header as a heading row, which Word repeats at the top of each page the
            // table spans.
            table.FirstRow.RowFormat.HeadingFormat = true;

            // Bold, border width and shading from the header stay on the builder until cleared, so
            // they are reset before the first data row.
            _docBuilder.CellFormat.ClearFormatting();

            _docBuilder.Font.Color = defaultColor;
            _docBuilder.Bold = false;

            _defaultRowBackColor = _docBuilder.CellFormat.Shading.BackgroundPatternColor;

            foreach (var row in rows)
            {
                rowIndex++;
                // Hidden columns got Index -1 in CreateHeaderRow and are dropped here; ordering by
                // Index gives the header's cell order.
                var masterColumnsSorted = _masterColumns.Where(c => c.Value.Index > -1)
                                                        .OrderBy(c => c.Value.Index)
                                                        .ToList();
                foreach (var item in masterColumnsSorted)
                {
                    var columnId = item.Key;
                    var columnInfo = item.Value;

                    // A cell is inserted even when the value is missing, so each data row has as
                    // many cells as the header has visible columns.
                    var cell = _docBuilder.InsertCell();
                    object cellValue;
                    if (!columnInfo.IsHidden && row.Data.TryGetValue(columnId, out cellValue))
                    {
                        ExportToCell(cellValue, cell, columnInfo);
                    }
                }
                // The ended data row is marked as not a heading row, so it is not repeated like
                // the header.
                _docBuilder.EndRow().RowFormat.HeadingFormat = false;

                if (row.DetailData != null && row.DetailData.Count > 0)
                {
                    rowIndex++;
                    // One cell per visible master column; the first is marked First and the rest
                    // Previous, merging the row into one borderless cell that spans the table
                    // width.
                    for (var i = 0; i < masterColumnsSorted.Count; i++)
                    {
                        _docBuilder.InsertCell();
                        _docBuilder.CellFormat.HorizontalMerge = i == 0 ? CellMerge.First : CellMerge.Previous;
                        _docBuilder.CellFormat.BottomPadding = 2;
                        _docBuilder.CellFormat.TopPadding = 2;
                        _docBuilder.CellFormat.VerticalAlignment = CellVerticalAlignment.Center;

                        _docBuilder.CellFormat.Borders.Top.LineStyle = LineStyle.None;
                        _docBuilder.CellFormat.Borders.Bottom.LineStyle = LineStyle.None;
                        _docBuilder.CellFormat.Borders.Left.LineStyle = LineStyle.None;
                        _docBuilder.CellFormat.Borders.Right.LineStyle = LineStyle.None;
                    }
                    
                    _docBuilder.EndRow();
                    // After the container row ends, the builder moves into its merged cell by
                    // rowIndex so the nested table starts there; clearing the cell format next
                    // drops the merge and border settings, which would otherwise carry into the
                    // detail cells.
                    _docBuilder.MoveTo(table.Rows[rowIndex].FirstCell.FirstParagraph);
                    _docBuilder.CellFormat.ClearFormatting();
                    _docBuilder.Bold = false;
                    _docBuilder.StartTable();
                    var detailRowIndex = 0;

                    // Detail header indexes start at 1, so the first visible detail column gets
                    // Index 1; only their relative order matters for the sort below.
                    CreateDetailColumns(rowIndex);

                    _docBuilder.CellFormat.ClearFormatting();

                    _docBuilder.Font.Color = defaultColor;
                    _docBuilder.Bold = false;

                    foreach (var dr in row.DetailData)
                    {
                        detailRowIndex++;
                        var detailColumnsSorted = _detailColumns.Where(c => c.Value.Index > -1)
                                                                .OrderBy(c => c.Value.Index)
                                                                .ToList();
                        foreach (var item in detailColumnsSorted)
                        {
                            var columnId = item.Key;
                            var columnInfo = item.Value;

                            var cell = _docBuilder.InsertCell();
                            object cellValue;
                            if (!columnInfo.IsHidden && dr.TryGetValue(columnId, out cellValue))
                            {                                
                                ExportToCell(cellValue, cell, columnInfo);
                            }
                        }
                        _docBuilder.EndRow();
                    }

                    // Ends the nested detail table before the next master row is written.
                    _docBuilder.EndTable();
                }
            }

            // AutoFitToWindow stretches the finished outer table to the page width.
            _docBuilder.EndTable();

            //Auto fit to window
            table.AutoFit(AutoFitBehavior.AutoFitToWindow);
            table.AllowAutoFit = true;
                      
            SaveInFormat(outputFileStream, outputExtension);
        }

        /// <summary>
        /// Follows the same header and save steps as Export, but without detail columns; data rows
        /// come from CreateRowsAndChildRows, which looks values up by ReportColumnInfo.Key rather
        /// than by the dictionary key.
        /// </summary>
        public void ExportHierarchical(Dictionary<string, ReportColumnInfo> masterColumns, List<HierarchicalReportRowData> rows, Stream outputFileStream, string defaultFontFamily, double defaultFontSize, string outputExtension = ".docx")
        {
            _masterColumns = masterColumns;

            _document = new Document();
            _docBuilder = new DocumentBuilder(_document);

            _docBuilder.Font.Name = defaultFontFamily;
            _docBuilder.Font.Size = defaultFontSize;
            _docBuilder.PageSetup.Orientation = Orientation.Landscape;

            var defaultColor = _docBuilder.Font.Color;

            var table = _docBuilder.StartTable();

            int rowIndex = 0;

            CreateMasterColumns(rowIndex);
            table.FirstRow.RowFormat.HeadingFormat = true;

            _docBuilder.CellFormat.ClearFormatting();

            _docBuilder.Font.Color = defaultColor;
            _docBuilder.Bold = false;

            CreateRowsAndChildRows(rows);

            _docBuilder.EndTable();

            //Auto fit to window
            table.AutoFit(AutoFitBehavior.AutoFitToWindow);
            table.AllowAutoFit = true;

            SaveInFormat(outputFileStream, outputExtension);
        }

        private void SaveInFormat(Stream outputFileStream, string outputExtension)
        {
            // The whole string is compared, so "pdf" without the dot or ".pdfx" gives Docx.
            var saveFormat = SaveFormat.Docx;

            // ".pdf" in any case selects PDF; any other extension is saved as Docx.
            if (string.Equals(outputExtension, ".pdf", StringComparison.OrdinalIgnoreCase))
            {
                saveFormat = SaveFormat.Pdf;
            }

            _document.Save(outputFileStream, saveFormat);
        }

        /// <summary>
        /// Depth-first: each row is written, then its children at groupLevel + 1, before the next
        /// sibling, so a parent whose first child has one child of its own yields parent, child,
        /// grandchild, then the second child.
        /// </summary>
        private void CreateRowsAndChildRows(List<HierarchicalReportRowData> rows, int groupLevel = 0)
        {
            // A row without children may leave ChildRows null or empty.
            if (rows == null || rows.Count == 0) return;



            foreach (var row in rows)
            {
                // As in the header, only the visible columns are written, in dictionary order.
                foreach (var columnInfo in _masterColumns.Values.Where(c => !c.IsHidden))
                {
                    var columnId = columnInfo.Key;
                    var cell = _docBuilder.InsertCell();
                    // A missing key leaves the cell empty, though it still gets its shading below.
                    if (row.Data.ContainsKey(columnId) && !columnInfo.IsHidden)
                    {
                        ExportToCell(row.Data[columnId], cell, columnInfo);
                    }

                    if (row.BackgroundColor.HasValue)
                    {
                        // In the default unchecked context the long is cut to its low 32 bits and
                        // read as ARGB, so 0xFF00FF00 (4278255360) becomes -16711936, an opaque
                        // green.
                        cell.CellFormat.Shading.BackgroundPatternColor = System.Drawing.Color.FromArgb((int)row.BackgroundColor.Value);
                    }
                    else
                    {
                        cell.CellFormat.Shading.BackgroundPatternColor = _defaultRowBackColor;
                    }

                    
                }

                var newRow = _docBuilder.EndRow();

                // Only the first cell is indented: 3 points at level 0, 18 at level 1, 33 at level
                // 2.
                newRow.FirstCell.CellFormat.LeftPadding = (15 * groupLevel) + 3;
                newRow.RowFormat.HeadingFormat = false;

                CreateRowsAndChildRows(row.ChildRows, groupLevel +1);
            }
        }

        private void CreateMasterColumns(int rowIndex)
        {
            CreateHeaderRow(rowIndex, _masterColumns, _masterBackColor, _masterForeColor);
        }

        private void CreateDetailColumns(int rowIndex)
        {
            CreateHeaderRow(rowIndex, _detailColumns, _detailBackColor, _detailForeColor, 1);
        }

        /// <summary>
        /// Gives every column an Index and writes a bold DisplayName cell for each visible one.
        /// colIndex starts one below columnStartIndex, so with start 0 and columns A visible, B
        /// hidden, C visible the indexes are 0, -1 and 1.
        /// </summary>
        private void CreateHeaderRow(int rowIndex, Dictionary<string, ReportColumnInfo> columns, System.Drawing.Color? backColor, System.Drawing.Color? foreColor, int columnStartIndex = 0)
        { 
            var colIndex = columnStartIndex -1;
            foreach (var columnInfo in columns.Values)
            {
                if (columnInfo.IsHidden)
                {
                    columnInfo.Index = -1;
                }
                else
                {
                    colIndex++;
                    columnInfo.Index = colIndex;

                    _docBuilder.InsertCell();

                    // Border width, bold and colors are set on the builder, so they apply to this
                    // and later cells until the caller clears them.
                    _docBuilder.CellFormat.Borders.LineWidth = 0.8;
                                        
                    _docBuilder.Bold = true;

                    if (backColor.HasValue)
                        _docBuilder.CellFormat.Shading.BackgroundPatternColor = backColor.Value;
                    if (foreColor.HasValue)
                        _docBuilder.Font.Color = foreColor.Value;
                                       
                    _docBuilder.Write(columnInfo.DisplayName);
                }
            }
            _docBuilder.EndRow();
        }

        /// <summary>
        /// Writes through the builder, whose cursor sits in the cell the caller just inserted, so
        /// content lands in that cell. Alignment is set on every call because the builder's
        /// paragraph alignment would otherwise carry over from the previous cell.
        /// </summary>
        private void ExportToCell(object cellValue, Cell cell, ReportColumnInfo columnInfo)
        {
            // align numeric and date/time data types to the right
            switch (columnInfo.Datatype)
            {
                case ReportCellDataType.DateTime:
                case ReportCellDataType.Double:
                case ReportCellDataType.Number:                
                case ReportCellDataType.NumberWithUnit:                
                case ReportCellDataType.Currency:
                    _docBuilder.ParagraphFormat.Alignment = Aspose.Words.ParagraphAlignment.Right;
                    break;
                default:
                    _docBuilder.ParagraphFormat.Alignment = Aspose.Words.ParagraphAlignment.Left;
                    break;
            }

            switch (columnInfo.Datatype)
            {
                case ReportCellDataType.DateTime:
                    // Only a boxed DateTime is written; a string or any other type leaves the cell
                    // empty. With the current culture, Date gives the short date and Time the
                    // short time; otherwise a value at midnight shows only its date and any other
                    // value uses the general "g" form.
                    if (cellValue != null && cellValue.GetType() == typeof(DateTime))
                    {
                        var dateTimeValue = (DateTime)cellValue;
                         
                        if (columnInfo.CellStyleFormat == ReportCellStyleFormat.Date) 
                        {
                            _docBuilder.Write(dateTimeValue.Date.ToShortDateString());
                        }
                        else if (columnInfo.CellStyleFormat == ReportCellStyleFormat.Time) 
                        {
                            _docBuilder.Write(dateTimeValue.ToShortTimeString());
                        }
                        else if (dateTimeValue.TimeOfDay == TimeSpan.Zero)
                        {
                            _docBuilder.Write(dateTimeValue.Date.ToShortDateString());

                        }
                        else
                        {
                            _docBuilder.Write(dateTimeValue.ToString("g"));
                        }                                                
                    }
                    break;

                case ReportCellDataType.Icon:
                case ReportCellDataType.Bitmap:
                    // ImageConverter turns the bytes into an image; any exception during
                    // conversion or insertion is caught, leaving the cell without an image.
                    if (cellValue != null && cellValue.GetType() == typeof(byte[]))
                    {
                        try
                        {                             
                            var ic = new System.Drawing.ImageConverter();
                            using var img = (System.Drawing.Image)ic.ConvertFrom(cellValue);

                            if (img != null)
                            {
                                if (columnInfo.Datatype == ReportCellDataType.Bitmap)
                                {
                                    // Each side under 50 is passed as -1 and others as 50, so an
                                    // image 30 wide and 120 high gives width -1 and height 50.
                                    var imgHeight = (img.Height < 50) ? -1 : 50;
                                    var imgWidth = (img.Width < 50) ? -1 : 50;

                                    _docBuilder.InsertImage(img, RelativeHorizontalPosition.Character, 0, RelativeVerticalPosition.Paragraph, 0, imgWidth, imgHeight, WrapType.Inline);
                                    _docBuilder.Write("\t");
                                }
                                else
                                {
                                    // Icons are always inserted at 13 by 13 regardless of their
                                    // source size.
                                    _docBuilder.InsertImage(img, RelativeHorizontalPosition.Character, 0, RelativeVerticalPosition.Paragraph, 0, 13, 13, WrapType.Inline);
                                    _docBuilder.Write("\t");
                                } 
                            }  

                        }
                        catch
                        {
                        } 
                    }
                    break;

                case ReportCellDataType.Text:
                    {
                        // Accepts a ReportStateData, whose StateText is used, or a string; any
                        // other type, such as a number, writes nothing.
                        if (cellValue == null) return;
                        string text;
                        var stateData = cellValue as ReportStateData;
                        if (stateData != null)
                        {
                            text = stateData.StateText;
                        }
                        else
                        {
                            text = cellValue as string;
                        }

                        if (text == null) return;


                        // Text starting with the RTF header is treated as RTF; when formatting is
                        // ignored, a RichTextBox parses it and only its plain text is written.
                        if (text.StartsWith(@"{\rtf"))
                        {

                            if (_ignoreRtfFormat)
                            {
                                using var rtfTextBox = new System.Windows.Forms.RichTextBox();
                                rtfTextBox.Rtf = text;
                                _docBuilder.Write(rtfTextBox.Text);
                            }
                            else
                            {
                                // The RTF is loaded as its own Document from UTF-8 bytes, and
                                // every shape in it is set to 50 by 50 inline so it stays within
                                // the cell's line flow. The document is then inserted at the
                                // cursor, keeping its differing styles.
                                var rtfDoc = new Document(new MemoryStream(Encoding.UTF8.GetBytes(text)));
                                foreach (Shape shape in rtfDoc.GetChildNodes(NodeType.Shape, true))
                                {
                                    if (shape != null)
                                    {
                                        shape.Height = 50;
                                        shape.Width = 50;
                                        shape.WrapType = WrapType.Inline;
                                    }
                                }
                                _docBuilder.InsertDocument(rtfDoc, ImportFormatMode.KeepDifferentStyles);                             
                            }
                        }
                        else
                        {                            
                            _docBuilder.Write(text);
                        }
                        break;
                    }
                case ReportCellDataType.IconWithText:
                    // Needs a ReportStateData, and other values write nothing. The icon is 13 by
                    // 13 with square wrapping on its right and 3 points of distance, so the state
                    // text flows beside it.
                    var textDataWithIcon = cellValue as ReportStateData;
                    if (textDataWithIcon == null) return;

                    if (textDataWithIcon.StateIcon != null)
                    {
                        const int InsertionIconSize = 13;
                        var shape = _docBuilder.InsertImage(textDataWithIcon.StateIcon, InsertionIconSize, InsertionIconSize);
                        shape.DistanceRight = 3;
                        shape.WrapType = WrapType.Square;
                        shape.WrapSide = WrapSide.Right;
                    }
                    _docBuilder.Write(textDataWithIcon.StateText);
                    
                    break;
                // Shows the fixed text "Weblink" and uses the value as the address; false marks
                // the target as a URL rather than a bookmark.
                case ReportCellDataType.ProductlineWeblink:                    
                    _docBuilder.InsertHyperlink("Weblink", Convert.ToString(cellValue), false);
                    break;
                case ReportCellDataType.Link:
                    // The value serves as both the display text and the address.
                    var linkTarget = Convert.ToString(cellValue);
                    _docBuilder.InsertHyperlink(linkTarget, linkTarget, false);
                    break;
                // Object columns are left empty.
                case ReportCellDataType.Object:
                    break;
                // Bool, Double, Number, Currency, NumberWithUnit, CenteredText, Generic, Date and
                // Time values go through Convert.ToString with the current culture; null gives an
                // empty string.
                default:
                    _docBuilder.Write(Convert.ToString(cellValue));
                    break;
            }
        }
    }
}
