// Stand-in for Aspose.Words (paid, not served here): a cursor that writes into the node tree.
// What it writes goes in before the node that it was moved to; see README.md.
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Aspose.Words.Drawing;
using Aspose.Words.Fields;
using Aspose.Words.Tables;

namespace Aspose.Words
{
	public enum BreakType { ParagraphBreak, PageBreak, LineBreak }

	public class DocumentBuilder
	{
		private readonly Stack<TableState> tables = new Stack<TableState>();
		private readonly CellFormat cellFormat = new CellFormat();
		private Node cursor;
		private Cell cell;

		public DocumentBuilder(Document doc)
		{
			Document = doc;
			var paragraph = doc.FirstSection.Body.FirstParagraph;
			MoveTo(paragraph.FirstChild ?? paragraph);
		}

		public Document Document { get; }

		public Paragraph CurrentParagraph { get; private set; }

		/// <summary>The node that new content goes in before; null at the end of the paragraph.</summary>
		public Node CurrentNode => cursor;

		public Font Font { get; } = new Font();

		public bool Bold
		{
			get { return Font.Bold; }
			set { Font.Bold = value; }
		}

		public bool Italic
		{
			get { return Font.Italic; }
			set { Font.Italic = value; }
		}

		public ParagraphFormat ParagraphFormat => CurrentParagraph.ParagraphFormat;

		public ListFormat ListFormat => CurrentParagraph.ListFormat;

		/// <summary>The current cell's format; between rows, the format that the next cell starts with.</summary>
		public CellFormat CellFormat => cell?.CellFormat ?? cellFormat;

		public PageSetup PageSetup => ((Section)CurrentParagraph.GetAncestor(NodeType.Section)).PageSetup;

		/// <summary>Before an inline node, or at the end of a paragraph.</summary>
		public void MoveTo(Node node)
		{
			CurrentParagraph = node as Paragraph ?? (Paragraph)node.ParentNode;
			cursor = node is Paragraph ? null : node;
			cell = null;
		}

		public void MoveToDocumentEnd() => MoveTo(Document.LastSection.Body.LastParagraph);

		public void Write(string text)
		{
			var run = new Run(Document, text);
			Formats.Copy(Font, run.Font);
			Insert(run);
		}

		/// <summary>Splits the current paragraph at the cursor; the cursor goes on in the new one.</summary>
		public Paragraph InsertParagraph()
		{
			var paragraph = (Paragraph)CurrentParagraph.Clone(false);
			CurrentParagraph.ParentNode.InsertAfter(paragraph, CurrentParagraph);
			for (var node = cursor; node != null;)
			{
				var next = node.NextSibling;
				paragraph.AppendChild(node);
				node = next;
			}
			return CurrentParagraph = paragraph;
		}

		public void InsertBreak(BreakType breakType)
		{
			if (breakType == BreakType.ParagraphBreak) InsertParagraph();
			else Write(breakType == BreakType.PageBreak ? "\f" : "\v");
		}

		public Shape InsertImage(string fileName) => InsertImage(File.ReadAllBytes(fileName));

		public Shape InsertImage(byte[] imageBytes) => InsertImage(imageBytes, -1, -1);

		/// <summary>A negative width or height keeps the image's own.</summary>
		public Shape InsertImage(byte[] imageBytes, double width, double height)
		{
			var shape = new Shape(Document);
			shape.ImageData.ImageBytes = imageBytes;
			var size = shape.ImageData.ImageSize;
			shape.Width = width < 0 ? size.WidthPoints : width;
			shape.Height = height < 0 ? size.HeightPoints : height;
			Insert(shape);
			return shape;
		}

		public Shape InsertImage(Image image, RelativeHorizontalPosition horzPos, double left, RelativeVerticalPosition vertPos, double top, double width, double height, WrapType wrapType)
		{
			var stream = new MemoryStream();
			image.Save(stream, ImageFormat.Png);
			var shape = InsertImage(stream.ToArray(), width, height);
			shape.WrapType = wrapType;
			return shape;
		}

		public Field InsertHyperlink(string displayText, string urlOrBookmark, bool isBookmark) => InsertField("HYPERLINK " + (isBookmark ? "\\l " : "") + "\"" + urlOrBookmark + "\"", displayText);

		public Field InsertField(string fieldCode, string fieldValue)
		{
			var start = new FieldStart(Document);
			Insert(start);
			Write(fieldCode);
			Insert(new FieldSeparator(Document));
			Write(fieldValue);
			Insert(new FieldEnd(Document));
			return start.GetField();
		}

		/// <summary>Inserts the body content of all the document's sections at the cursor.</summary>
		public Node InsertDocument(Document srcDoc, ImportFormatMode importFormatMode)
		{
			var paragraph = InsertParagraph();
			Node first = null;
			foreach (var section in srcDoc.Sections)
			{
				foreach (var node in section.Body.GetChildNodes(NodeType.Any, false))
				{
					var copy = paragraph.ParentNode.InsertBefore(node.Clone(true), paragraph);
					first = first ?? copy;
				}
			}
			return first;
		}

		/// <summary>Starts a table before the current paragraph, nested when that paragraph is in a cell.</summary>
		public Table StartTable()
		{
			var table = new Table(Document);
			CurrentParagraph.ParentNode.InsertBefore(table, CurrentParagraph);
			tables.Push(new TableState { Table = table, Paragraph = CurrentParagraph });
			return table;
		}

		public Cell InsertCell()
		{
			var state = tables.Peek();
			if (state.Row == null) state.Row = (Row)state.Table.AppendChild(new Row(Document));
			var paragraph = (Paragraph)CurrentParagraph.Clone(false);
			var newCell = new Cell(Document);
			Formats.Copy(CellFormat, newCell.CellFormat);
			state.Row.AppendChild(newCell);
			newCell.AppendChild(paragraph);
			MoveTo(paragraph);
			return cell = newCell;
		}

		public Row EndRow()
		{
			var state = tables.Peek();
			Formats.Copy(CellFormat, cellFormat);
			cell = null;
			var row = state.Row;
			state.Row = null;
			return row;
		}

		/// <summary>Ends the innermost table; the cursor returns to the paragraph that the table stands before.</summary>
		public Table EndTable()
		{
			var state = tables.Pop();
			MoveTo(state.Paragraph);
			return state.Table;
		}

		private void Insert(Node node)
		{
			CurrentParagraph.InsertBefore(node, cursor);
		}

		private class TableState
		{
			public Table Table;
			public Row Row;
			public Paragraph Paragraph;
		}
	}
}
