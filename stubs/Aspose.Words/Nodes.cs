// Stand-in for Aspose.Words (paid, not served here): the document node tree, kept in memory.
// It holds only the members that DocumentComposer calls; see README.md.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Aspose.Words.Lists;

namespace Aspose.Words
{
	public enum NodeType { Any, Document, Section, Body, Paragraph, Run, Table, Row, Cell, BookmarkStart, BookmarkEnd, FieldStart, FieldSeparator, FieldEnd, Shape }

	public enum StyleIdentifier { Normal, Heading1, Heading2, Heading3, Heading4, Heading5, Heading6, Heading7, Heading8, Heading9 }

	public enum ParagraphAlignment { Left, Right }

	public abstract class Node
	{
		protected Node(Document doc)
		{
			Document = doc ?? this as Document;
		}

		public Document Document { get; internal set; }

		public CompositeNode ParentNode { get; internal set; }

		public NodeType NodeType => (NodeType)Enum.Parse(typeof(NodeType), GetType().Name);

		public Node PreviousSibling => Sibling(-1);

		public Node NextSibling => Sibling(1);

		public Range Range => new Range(this);

		public virtual string GetText() => "";

		public void Remove()
		{
			ParentNode?.Children.Remove(this);
			ParentNode = null;
		}

		public Node Clone(bool isCloneChildren) => Formats.Read(Formats.Write(this, isCloneChildren), Document, null);

		public CompositeNode GetAncestor(NodeType nodeType)
		{
			var node = ParentNode;
			while (node != null && node.NodeType != nodeType) node = node.ParentNode;
			return node;
		}

		public Node NextPreOrder(Node rootNode)
		{
			var composite = this as CompositeNode;
			if (composite != null && composite.HasChildNodes) return composite.FirstChild;
			Node node = this;
			while (node != null && node != rootNode && node.NextSibling == null) node = node.ParentNode;
			return node == null || node == rootNode ? null : node.NextSibling;
		}

		public Node PreviousPreOrder(Node rootNode)
		{
			if (this == rootNode) return null;
			var node = PreviousSibling;
			if (node == null) return ParentNode;
			while (node is CompositeNode && ((CompositeNode)node).HasChildNodes) node = ((CompositeNode)node).LastChild;
			return node;
		}

		private Node Sibling(int step)
		{
			var siblings = ParentNode?.Children;
			var index = siblings == null ? -1 : siblings.IndexOf(this) + step;
			return index >= 0 && index < siblings.Count ? siblings[index] : null;
		}
	}

	public class NodeCollection : List<Node>
	{
	}

	public abstract class CompositeNode : Node
	{
		internal readonly List<Node> Children = new List<Node>();

		protected CompositeNode(Document doc) : base(doc)
		{
		}

		public bool HasChildNodes => Children.Count > 0;

		public Node FirstChild => Children.FirstOrDefault();

		public Node LastChild => Children.LastOrDefault();

		public override string GetText() => string.Concat(Children.Select(child => child.GetText()));

		public NodeCollection GetChildNodes(NodeType nodeType, bool isDeep)
		{
			// The matching nodes are copied once into a new list, which later changes to the tree
			// do not update. Aspose.Words' GetChildNodes gives a live collection instead.
			var nodes = new NodeCollection();
			foreach (var child in Children)
			{
				if (nodeType == NodeType.Any || child.NodeType == nodeType) nodes.Add(child);
				if (isDeep && child is CompositeNode) nodes.AddRange(((CompositeNode)child).GetChildNodes(nodeType, true));
			}
			return nodes;
		}

		public Node AppendChild(Node newChild) => Insert(Children.Count, newChild);

		public Node InsertBefore(Node newChild, Node refChild) => refChild == null ? AppendChild(newChild) : Insert(Children.IndexOf(refChild), newChild);

		public Node InsertAfter(Node newChild, Node refChild) => Insert(refChild == null ? 0 : Children.IndexOf(refChild) + 1, newChild);

		public void RemoveAllChildren()
		{
			foreach (var child in Children.ToList()) child.Remove();
		}

		internal T First<T>() => Children.OfType<T>().FirstOrDefault();

		private Node Insert(int index, Node newChild)
		{
			if (newChild.ParentNode == this && Children.IndexOf(newChild) < index) index--;
			newChild.Remove();
			Children.Insert(index, newChild);
			newChild.ParentNode = this;
			// A node taken from another document joins this one, with the list that it belongs to.
			var adopted = (newChild as CompositeNode)?.GetChildNodes(NodeType.Any, true) ?? new NodeCollection();
			// Aspose.Words throws when a node created for another document is inserted and
			// requires ImportNode first. This stub moves the node and its descendants into this
			// document as they are.
			foreach (var node in adopted.Concat(new[] { newChild }))
			{
				node.Document = Document;
				var list = (node as Paragraph)?.ListFormat.List;
				if (list != null && !Document.Lists.Contains(list)) Document.Lists.Add(list);
			}
			return newChild;
		}
	}

	public class Section : CompositeNode
	{
		public Section(Document doc) : base(doc)
		{
		}

		public Body Body => First<Body>();

		public PageSetup PageSetup { get; } = new PageSetup();
	}

	public enum Orientation { Portrait, Landscape }

	public class PageSetup
	{
		public Orientation Orientation { get; set; }
	}

	public class Body : CompositeNode
	{
		public Body(Document doc) : base(doc)
		{
		}

		public Paragraph FirstParagraph => First<Paragraph>();

		public Paragraph LastParagraph => Children.OfType<Paragraph>().LastOrDefault();
	}

	public class Paragraph : CompositeNode
	{
		public Paragraph(Document doc) : base(doc)
		{
			ListFormat = new ListFormat(this);
		}

		public ParagraphFormat ParagraphFormat { get; } = new ParagraphFormat();

		public ListFormat ListFormat { get; }

		public bool IsListItem => ListFormat.List != null;

		public override string GetText() => base.GetText() + "\r";
	}

	public class ParagraphFormat
	{
		public StyleIdentifier StyleIdentifier { get; set; }

		public ParagraphAlignment Alignment { get; set; }

		public double LeftIndent { get; set; }

		public double RightIndent { get; set; }

		public double SpaceBefore { get; set; }

		public double SpaceAfter { get; set; }
	}

	public class ListFormat
	{
		private readonly Paragraph paragraph;

		internal ListFormat(Paragraph paragraph)
		{
			this.paragraph = paragraph;
		}

		public List List { get; set; }

		public void ApplyBulletDefault()
		{
			List = new List();
			paragraph.Document.Lists.Add(List);
		}

		public void RemoveNumbers()
		{
			List = null;
		}
	}

	public class Run : Node
	{
		public Run(Document doc) : base(doc)
		{
		}

		public Run(Document doc, string text) : base(doc)
		{
			Text = text;
		}

		public string Text { get; set; } = "";

		public Font Font { get; } = new Font();

		public override string GetText() => Text;
	}

	public class Font
	{
		public bool Bold { get; set; }

		public bool Italic { get; set; }

		public bool Hidden { get; set; }

		public Color Color { get; set; }

		public string Name { get; set; } = "Times New Roman";

		public double Size { get; set; } = 12;
	}

	public class BookmarkStart : Node
	{
		public BookmarkStart(Document doc) : base(doc)
		{
		}

		public BookmarkStart(Document doc, string name) : base(doc)
		{
			Name = name;
		}

		public string Name { get; set; }

		public Bookmark Bookmark => new Bookmark(this);
	}

	public class BookmarkEnd : Node
	{
		public BookmarkEnd(Document doc) : base(doc)
		{
		}

		public BookmarkEnd(Document doc, string name) : base(doc)
		{
			Name = name;
		}

		public string Name { get; set; }
	}

	public class Bookmark
	{
		internal Bookmark(BookmarkStart bookmarkStart)
		{
			BookmarkStart = bookmarkStart;
		}

		public BookmarkStart BookmarkStart { get; }

		public BookmarkEnd BookmarkEnd => BookmarkStart.Document.GetChildNodes(NodeType.BookmarkEnd, true).Cast<BookmarkEnd>().FirstOrDefault(end => end.Name == Name);

		public string Name
		{
			get { return BookmarkStart.Name; }
			set
			{
				var end = BookmarkEnd;
				BookmarkStart.Name = value;
				if (end != null) end.Name = value;
			}
		}

		/// <summary>Removes the bookmark's start and end; its content stays.</summary>
		public void Remove()
		{
			BookmarkEnd?.Remove();
			BookmarkStart.Remove();
		}
	}

	public class BookmarkCollection : List<Bookmark>
	{
		internal BookmarkCollection(IEnumerable<Bookmark> bookmarks) : base(bookmarks)
		{
		}

		public Bookmark this[string bookmarkName] => Find(bookmark => bookmark.Name == bookmarkName);
	}

	public class Range
	{
		private readonly Node node;

		internal Range(Node node)
		{
			this.node = node;
		}

		public string Text => node.GetText();

		public BookmarkCollection Bookmarks => new BookmarkCollection(((node as CompositeNode)?.GetChildNodes(NodeType.BookmarkStart, true) ?? new NodeCollection()).Cast<BookmarkStart>().Select(start => start.Bookmark));
	}
}

namespace Aspose.Words.Lists
{
	public class List
	{
	}

	public class ListCollection : System.Collections.Generic.List<List>
	{
	}
}

namespace Aspose.Words.Fields
{
	public class FieldStart : Node
	{
		public FieldStart(Document doc) : base(doc)
		{
		}

		public override string GetText() => "\u0013";

		public Field GetField() => new Field(this);
	}

	public class FieldSeparator : Node
	{
		public FieldSeparator(Document doc) : base(doc)
		{
		}

		public override string GetText() => "\u0014";
	}

	public class FieldEnd : Node
	{
		public FieldEnd(Document doc) : base(doc)
		{
		}

		public override string GetText() => "\u0015";
	}

	public class Field
	{
		private readonly FieldStart start;

		internal Field(FieldStart start)
		{
			this.start = start;
		}

		/// <summary>
		/// Recomputes the result of DOCVARIABLE (the variable) and DOCPROPERTY (the custom property,
		/// else the built-in one); any other field keeps its result.
		/// </summary>
		public void Update()
		{
			var document = start.Document;
			var code = new List<Node>();
			var result = new List<Node>();
			Node separator = null;
			for (var node = start.NextPreOrder(document); node != null && !(node is FieldEnd); node = node.NextPreOrder(document))
			{
				if (node is FieldSeparator) separator = node;
				else if (node is Run) (separator == null ? code : result).Add(node);
			}
			// The name is the second space-separated word with its quotes trimmed, so a quoted
			// name containing a space is cut at that space, and switches after the name are
			// ignored. Aspose.Words reads the quoted name whole and applies the switches.
			var words = string.Concat(code.Select(node => node.GetText())).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (separator == null || words.Length < 2) return;
			var name = words[1].Trim('"');
			string value = null;
			if (words[0] == "DOCVARIABLE") value = document.Variables[name];
			else if (words[0] == "DOCPROPERTY") value = (document.CustomDocumentProperties[name] ?? document.BuiltInDocumentProperties[name])?.ToString();
			if (value == null) return;
			result.ForEach(node => node.Remove());
			separator.ParentNode.InsertAfter(new Run(document, value), separator);
		}
	}
}

namespace Aspose.Words.Drawing
{
	public enum WrapType { Inline, Square }

	public enum WrapSide { Both, Right }

	public enum RelativeHorizontalPosition { Character }

	public enum RelativeVerticalPosition { Paragraph }

	public class Shape : Node
	{
		public Shape(Document doc) : base(doc)
		{
		}

		public string Name { get; set; }

		public double Width { get; set; }

		public double Height { get; set; }

		public double DistanceRight { get; set; }

		public WrapType WrapType { get; set; }

		public WrapSide WrapSide { get; set; }

		public ImageData ImageData { get; } = new ImageData();
	}

	public class ImageData
	{
		public byte[] ImageBytes { get; set; }

		/// <summary>The image's own size, read from its bytes.</summary>
		public ImageSize ImageSize
		{
			get
			{
				using (var image = Image.FromStream(new MemoryStream(ImageBytes)))
				{
					return new ImageSize { WidthPoints = image.Width * 72.0 / image.HorizontalResolution, HeightPoints = image.Height * 72.0 / image.VerticalResolution };
				}
			}
		}
	}

	public class ImageSize
	{
		public double WidthPoints { get; internal set; }

		public double HeightPoints { get; internal set; }
	}
}

namespace Aspose.Words.Tables
{
	public enum CellMerge { None, First, Previous }

	public enum CellVerticalAlignment { Top, Center }

	public enum AutoFitBehavior { FixedColumnWidths, AutoFitToWindow }

	public enum LineStyle { Single, None }

	public class Table : CompositeNode
	{
		public Table(Document doc) : base(doc)
		{
		}

		/// <summary>
		/// Each call builds a new list, so adding to or removing from it leaves the table
		/// unchanged. Aspose.Words' Rows is a live collection of the table's rows.
		/// </summary>
		public List<Row> Rows => Children.Cast<Row>().ToList();

		public Row FirstRow => First<Row>();

		public bool AllowAutoFit { get; set; }

		internal AutoFitBehavior AutoFitBehavior { get; set; }

		public void AutoFit(AutoFitBehavior behavior)
		{
			// Only the setting is kept, and the HTML output reads it. Column and cell widths stay
			// as they are, whereas Aspose.Words recomputes them.
			AutoFitBehavior = behavior;
		}
	}

	public class Row : CompositeNode
	{
		public Row(Document doc) : base(doc)
		{
		}

		public Cell FirstCell => First<Cell>();

		public RowFormat RowFormat { get; } = new RowFormat();
	}

	public class RowFormat
	{
		public bool HeadingFormat { get; set; }
	}

	public class Cell : CompositeNode
	{
		public Cell(Document doc) : base(doc)
		{
		}

		public Paragraph FirstParagraph => First<Paragraph>();

		public CellFormat CellFormat { get; } = new CellFormat();
	}

	public class CellFormat
	{
		public CellMerge HorizontalMerge { get; set; }

		public double TopPadding { get; set; }

		public double BottomPadding { get; set; }

		public double LeftPadding { get; set; }

		public CellVerticalAlignment VerticalAlignment { get; set; }

		public BorderCollection Borders { get; } = new BorderCollection();

		public Shading Shading { get; } = new Shading();

		public void ClearFormatting() => Formats.Copy(new CellFormat(), this);
	}

	public class Shading
	{
		public Color BackgroundPatternColor { get; set; }
	}

	public class BorderCollection
	{
		public Border Top { get; } = new Border();

		public Border Bottom { get; } = new Border();

		public Border Left { get; } = new Border();

		public Border Right { get; } = new Border();

		/// <summary>Sets the width of all four borders.</summary>
		public double LineWidth
		{
			get { return Top.LineWidth; }
			set { Top.LineWidth = Bottom.LineWidth = Left.LineWidth = Right.LineWidth = value; }
		}
	}

	public class Border
	{
		public LineStyle LineStyle { get; set; }

		public double LineWidth { get; set; }
	}
}
