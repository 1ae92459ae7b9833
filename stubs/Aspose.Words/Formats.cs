// Stand-in for Aspose.Words (paid, not served here): saving and loading. The Word formats are the
// stand-in's own XML form of the node tree, which Word cannot read; RTF is read and written, HTML and
// a text-only PDF are written. See README.md.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using Aspose.Words.Fields;
using Aspose.Words.Lists;
using Aspose.Words.Tables;

namespace Aspose.Words
{
	internal static class Formats
	{
		private const BindingFlags Properties = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		private static readonly Dictionary<string, Type> NodeTypes = typeof(Node).Assembly.GetTypes().Where(type => type.IsSubclassOf(typeof(Node)) && !type.IsAbstract).ToDictionary(type => type.Name);
		private static readonly Regex RtfToken = new Regex(@"\G\\(?:([a-z]+)(-?\d+)? ?|'([0-9a-fA-F]{2})|(.))", RegexOptions.Singleline);
		private static readonly string[] RtfDestinations = { "fonttbl", "colortbl", "stylesheet", "info", "listtable", "listoverridetable", "listtext", "pict", "header", "footer", "fldinst" };

		internal static void Save(Document document, Stream stream, SaveFormat format)
		{
			if (format == SaveFormat.Pdf)
			{
				WritePdf(document, stream);
				return;
			}
			using (var writer = new StreamWriter(stream, new UTF8Encoding(false), 4096, true))
			{
				if (format == SaveFormat.Rtf) WriteRtf(document, writer);
				else if (format == SaveFormat.Html) writer.Write("<html><head><meta charset=\"utf-8\"></head><body>" + Html(document) + "</body></html>");
				else
				{
					using (var xml = XmlWriter.Create(writer, new XmlWriterSettings { CheckCharacters = false }))
					{
						Write(document, true).Save(xml);
					}
				}
			}
		}

		/// <summary>RTF when the text starts with {\rtf, else the XML form.</summary>
		internal static void Load(Document document, string text)
		{
			if (text.StartsWith(@"{\rtf")) ReadRtf(document, text);
			else Read(XElement.Load(XmlReader.Create(new StringReader(text), new XmlReaderSettings { CheckCharacters = false })), document, document);
		}

		// The XML form: an element for each node, an attribute for each property and format setting.
		internal static XElement Write(Node node, bool deep)
		{
			var element = new XElement(node.GetType().Name);
			WriteProperties(element, "", node, node.Document);
			var document = node as Document;
			if (document != null)
			{
				element.Add(document.Variables.Select(variable => new XElement("Variable", new XAttribute("Name", variable.Key), new XAttribute("Value", variable.Value))));
				element.Add(document.CustomDocumentProperties.Select(property => new XElement("Property", new XAttribute("Name", property.Name), new XAttribute("Value", property.ToString()))));
			}
			if (deep && node is CompositeNode) element.Add(((CompositeNode)node).Children.Select(child => Write(child, true)));
			return element;
		}

		/// <summary>Reads an element into target, or into a new node of the document when target is null.</summary>
		internal static Node Read(XElement element, Document document, Node target)
		{
			var name = element.Name.LocalName;
			var node = target ?? (name == "Document" ? new Document(true) : (Node)Activator.CreateInstance(NodeTypes[name], document));
			document = node.Document;
			foreach (var attribute in element.Attributes()) Set(node, attribute.Name.LocalName, attribute.Value, document);
			foreach (var child in element.Elements())
			{
				if (child.Name == "Variable") document.Variables[(string)child.Attribute("Name")] = (string)child.Attribute("Value");
				else if (child.Name == "Property") document.CustomDocumentProperties.Add((string)child.Attribute("Name"), (string)child.Attribute("Value"));
				else ((CompositeNode)node).AppendChild(Read(child, document, null));
			}
			return node;
		}

		/// <summary>Copies the settings of one format object (Font, CellFormat, ...) onto another.</summary>
		internal static void Copy(object source, object target)
		{
			var element = new XElement("Copy");
			WriteProperties(element, "", source, null);
			foreach (var attribute in element.Attributes()) Set(target, attribute.Name.LocalName, attribute.Value, null);
		}

		private static void WriteProperties(XElement element, string prefix, object source, Document document)
		{
			foreach (var property in source.GetType().GetProperties(Properties).Where(property => property.GetIndexParameters().Length == 0))
			{
				var type = property.PropertyType;
				if (property.GetSetMethod(true) != null && IsValue(type))
				{
					var value = property.GetValue(source);
					if (value != null) element.SetAttributeValue(prefix + property.Name, Format(value, document));
				}
				else if (IsFormat(type))
				{
					WriteProperties(element, prefix + property.Name + ".", property.GetValue(source), document);
				}
			}
		}

		private static void Set(object target, string path, string text, Document document)
		{
			var names = path.Split('.');
			foreach (var name in names.Take(names.Length - 1)) target = target.GetType().GetProperty(name, Properties).GetValue(target);
			var property = target.GetType().GetProperty(names.Last(), Properties);
			property.SetValue(target, Parse(text, property.PropertyType, document));
		}

		private static bool IsValue(Type type) => type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(Color) || type == typeof(byte[]) || type == typeof(DateTime) || type == typeof(List);

		// Formats are the objects that nodes hold their settings in; a node, collection or bookmark is none.
		private static bool IsFormat(Type type) => type.Assembly == typeof(Node).Assembly && !typeof(Node).IsAssignableFrom(type) && !typeof(IEnumerable).IsAssignableFrom(type) && type != typeof(Bookmark) && type.GetProperties().Any(property => property.GetSetMethod() != null);

		private static string Format(object value, Document document)
		{
			if (value is Color) return ((Color)value).IsEmpty ? "" : ((Color)value).ToArgb().ToString(CultureInfo.InvariantCulture);
			if (value is byte[]) return Convert.ToBase64String((byte[])value);
			if (value is List) return document.Lists.IndexOf((List)value).ToString(CultureInfo.InvariantCulture);
			if (value is DateTime) return ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		private static object Parse(string text, Type type, Document document)
		{
			if (type == typeof(Color)) return text == "" ? Color.Empty : Color.FromArgb(int.Parse(text, CultureInfo.InvariantCulture));
			if (type == typeof(byte[])) return Convert.FromBase64String(text);
			if (type == typeof(List)) return ListAt(document, int.Parse(text, CultureInfo.InvariantCulture));
			if (type == typeof(DateTime)) return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
			if (type.IsEnum) return Enum.Parse(type, text);
			return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
		}

		private static List ListAt(Document document, int index)
		{
			while (document.Lists.Count <= index) document.Lists.Add(new List());
			return document.Lists[index];
		}

		/// <summary>The runs that show: field codes are left out, field results kept.</summary>
		private static IEnumerable<Run> Runs(Paragraph paragraph)
		{
			var inFieldCode = false;
			foreach (var node in paragraph.Children)
			{
				if (node is FieldStart || node is FieldSeparator) inFieldCode = node is FieldStart;
				else if (node is Run && !inFieldCode) yield return (Run)node;
			}
		}

		// RTF: paragraphs, bold, italic and hidden runs, line and page breaks, headings as outline
		// levels, and list items as \ls, numbered by their place in Document.Lists.
		private static void WriteRtf(Document document, TextWriter writer)
		{
			writer.Write(@"{\rtf1\ansi\deff0{\fonttbl{\f0 Times New Roman;}}");
			var first = true;
			foreach (Paragraph paragraph in document.GetChildNodes(NodeType.Paragraph, true))
			{
				writer.Write((first ? "" : @"\par") + "\n\\pard");
				first = false;
				var level = (int)paragraph.ParagraphFormat.StyleIdentifier;
				if (level > 0) writer.Write(@"\outlinelevel" + (level - 1));
				if (paragraph.IsListItem) writer.Write(@"\ls" + (document.Lists.IndexOf(paragraph.ListFormat.List) + 1));
				foreach (var run in Runs(paragraph))
				{
					writer.Write(@"{\plain" + (run.Font.Bold ? @"\b" : "") + (run.Font.Italic ? @"\i" : "") + (run.Font.Hidden ? @"\v" : "") + " ");
					foreach (var c in run.Text)
					{
						writer.Write(c == '\v' ? @"\line " : c == '\f' ? @"\page " : c == '\t' ? @"\tab " : c == '\\' || c == '{' || c == '}' ? "\\" + c : c > 127 ? @"\u" + (short)c + "?" : c.ToString());
					}
					writer.Write("}");
				}
			}
			writer.Write("}");
		}

		/// <summary>
		/// Only what WriteRtf writes is read back: paragraphs, bold, italic and hidden runs, line
		/// and page breaks, tabs, outline levels and \ls list numbers. Font and colour tables,
		/// style sheets, pictures, headers, footers and field instructions are skipped along with
		/// their groups, and other control words are dropped. Aspose.Words imports all of these
		/// into the document.
		/// </summary>
		private static void ReadRtf(Document document, string rtf)
		{
			document.RemoveAllChildren();
			var section = (Section)document.AppendChild(new Section(document));
			var body = (Body)section.AppendChild(new Body(document));
			var paragraph = (Paragraph)body.AppendChild(new Paragraph(document));
			var font = new Font();
			var groups = new Stack<Font>();
			var skipFrom = int.MaxValue;
			var lists = new Dictionary<int, List>();
			for (var i = 0; i < rtf.Length; i++)
			{
				var c = rtf[i];
				var token = RtfToken.Match(rtf, i);
				if (token.Success) i += token.Length - 1;
				if (c == '{' || c == '}')
				{
					if (c == '{') groups.Push(Copied(font));
					else font = groups.Pop();
					if (groups.Count < skipFrom) skipFrom = int.MaxValue;
					continue;
				}
				if (groups.Count >= skipFrom || c == '\r' || c == '\n') continue;
				if (!token.Success)
				{
					AddText(paragraph, font, c.ToString());
					continue;
				}
				var word = token.Groups[1].Value;
				var number = token.Groups[2].Success ? int.Parse(token.Groups[2].Value, CultureInfo.InvariantCulture) : 1;
				if (token.Groups[3].Success) AddText(paragraph, font, ((char)Convert.ToInt32(token.Groups[3].Value, 16)).ToString());
				else if (token.Groups[4].Success && token.Groups[4].Value == "*" || RtfDestinations.Contains(word)) skipFrom = groups.Count;
				else if (token.Groups[4].Success && "\\{}".Contains(token.Groups[4].Value)) AddText(paragraph, font, token.Groups[4].Value);
				else if (word == "par") paragraph = (Paragraph)body.AppendChild(paragraph.Clone(false));
				else if (word == "pard")
				{
					Copy(new ParagraphFormat(), paragraph.ParagraphFormat);
					paragraph.ListFormat.List = null;
				}
				else if (word == "plain") font = new Font();
				else if (word == "b") font.Bold = number != 0;
				else if (word == "i") font.Italic = number != 0;
				else if (word == "v") font.Hidden = number != 0;
				else if (word == "line" || word == "page" || word == "tab") AddText(paragraph, font, word == "line" ? "\v" : word == "page" ? "\f" : "\t");
				else if (word == "outlinelevel" && number < 9) paragraph.ParagraphFormat.StyleIdentifier = (StyleIdentifier)(number + 1);
				else if (word == "ls") paragraph.ListFormat.List = lists.ContainsKey(number) ? lists[number] : lists[number] = ListAt(document, document.Lists.Count);
				else if (word == "u")
				{
					AddText(paragraph, font, ((char)number).ToString());
					var fallback = RtfToken.Match(rtf, i + 1);
					i += fallback.Success ? fallback.Length : 1;
				}
			}
		}

		private static Font Copied(Font font)
		{
			var copy = new Font();
			Copy(font, copy);
			return copy;
		}

		private static void AddText(Paragraph paragraph, Font font, string text)
		{
			var last = paragraph.LastChild as Run;
			if (last != null && last.Font.Bold == font.Bold && last.Font.Italic == font.Italic && last.Font.Hidden == font.Hidden)
			{
				last.Text += text;
				return;
			}
			var run = (Run)paragraph.AppendChild(new Run(paragraph.Document, text));
			Copy(font, run.Font);
		}

		// HTML: paragraphs, headings as <hN>, tables, bold and italic; hidden text is left out.
		private static string Html(CompositeNode node)
		{
			// Shapes, and so images, are left out. Fonts, colours, alignment, indents and cell
			// formats are not written either. Aspose.Words exports images and this formatting into
			// HTML as well.
			var html = new StringBuilder();
			foreach (var child in node.Children)
			{
				var paragraph = child as Paragraph;
				if (paragraph != null)
				{
					var level = (int)paragraph.ParagraphFormat.StyleIdentifier;
					var tag = level > 0 ? "h" + level : "p";
					html.Append("<" + tag + ">");
					foreach (var run in Runs(paragraph).Where(run => !run.Font.Hidden))
					{
						var text = WebUtility.HtmlEncode(run.Text).Replace("\v", "<br>").Replace("\f", "");
						text = run.Font.Italic ? "<i>" + text + "</i>" : text;
						html.Append(run.Font.Bold ? "<b>" + text + "</b>" : text);
					}
					html.Append("</" + tag + ">\n");
				}
				else if (child is CompositeNode)
				{
					var table = child as Table;
					var tag = table != null ? "table" : child is Row ? "tr" : child is Cell ? "td" : null;
					var style = table?.AutoFitBehavior == AutoFitBehavior.AutoFitToWindow ? " style=\"width:100%\"" : "";
					html.Append(tag == null ? Html((CompositeNode)child) : "<" + tag + style + ">" + Html((CompositeNode)child) + "</" + tag + ">\n");
				}
			}
			return html.ToString();
		}

		// PDF: a valid text-only file with one line per paragraph (and per line break), in Helvetica,
		// a new page when a page is full or at a page break.
		private static void WritePdf(Document document, Stream stream)
		{
			// Pages hold a fixed 50 lines and lines are never wrapped, so a long paragraph runs
			// off the right edge of the page. Aspose.Words lays text out to the page width and
			// also renders images and tables.
			const int linesPerPage = 50;
			var pages = new List<List<string>> { new List<string>() };
			foreach (Paragraph paragraph in document.GetChildNodes(NodeType.Paragraph, true))
			{
				var parts = string.Concat(Runs(paragraph).Where(run => !run.Font.Hidden).Select(run => run.Text)).Split('\f');
				for (var part = 0; part < parts.Length; part++)
				{
					if (part > 0) pages.Add(new List<string>());
					foreach (var line in parts[part].Split('\v'))
					{
						if (pages.Last().Count == linesPerPage) pages.Add(new List<string>());
						pages.Last().Add(line);
					}
				}
			}
			var objects = new List<string>
			{
				"<</Type/Catalog/Pages 2 0 R>>",
				"<</Type/Pages/Kids[" + string.Join(" ", pages.Select((page, index) => (4 + 2 * index) + " 0 R")) + "]/Count " + pages.Count + ">>",
				"<</Type/Font/Subtype/Type1/BaseFont/Helvetica/Encoding/WinAnsiEncoding>>"
			};
			for (var index = 0; index < pages.Count; index++)
			{
				// Every line is set at 11 points whatever the run's font, size, bold or italic
				// setting. Aspose.Words renders each run in its own font.
				var content = "BT /F1 11 Tf 14 TL 50 800 Td" + string.Concat(pages[index].Select(line => " (" + PdfText(line) + ")'")) + " ET";
				objects.Add("<</Type/Page/Parent 2 0 R/MediaBox[0 0 595 842]/Resources<</Font<</F1 3 0 R>>>>/Contents " + (5 + 2 * index) + " 0 R>>");
				objects.Add("<</Length " + content.Length + ">>\nstream\n" + content + "\nendstream");
			}
			var pdf = new StringBuilder("%PDF-1.4\n");
			var offsets = new List<int>();
			for (var index = 0; index < objects.Count; index++)
			{
				offsets.Add(pdf.Length);
				pdf.Append(index + 1 + " 0 obj\n" + objects[index] + "\nendobj\n");
			}
			var xref = pdf.Length;
			pdf.Append("xref\n0 " + (objects.Count + 1) + "\n0000000000 65535 f \n" + string.Concat(offsets.Select(offset => offset.ToString("D10") + " 00000 n \n")));
			pdf.Append("trailer\n<</Size " + (objects.Count + 1) + "/Root 1 0 R>>\nstartxref\n" + xref + "\n%%EOF\n");
			var bytes = Encoding.GetEncoding("ISO-8859-1").GetBytes(pdf.ToString());
			stream.Write(bytes, 0, bytes.Length);
		}

		private static string PdfText(string line) => new string(line.Select(c => c > 255 ? '?' : c < 32 ? ' ' : c).ToArray()).Replace(@"\", @"\\").Replace("(", @"\(").Replace(")", @"\)");
	}
}
