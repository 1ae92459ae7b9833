/*
 * Exercises DocumentFactory and ITextDocument end to end with xUnit: each test builds a document,
 * either through the interface or by appending Aspose.Words nodes directly, runs operations on it
 * and checks the node tree, the text or the reloaded output. The internal helpers WithBookmarks,
 * Text and Paragraphs are also called from RuleTests. Text turns a bookmark's content into a
 * compact string, and most expected values are written in that form. Many tests round-trip through
 * bytes, files or streams in some FileFormat, so their assertions cover what survives saving and
 * not only the in-memory state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using Aspose.Words;
using Aspose.Words.Drawing;
using Xunit;

namespace Ixtevo.Objectif.Components.DocumentComposerComponent.DocumentComposer.Tests
{
	/// <summary>The document operations, through DocumentFactory and TextDocument as a caller uses them.</summary>
	public class DocumentTests
	{
		/// <summary>
		/// One factory for all tests; every test opens or loads its own documents from it, so tests
		/// share no document state.
		/// </summary>
		private static readonly DocumentFactory Factory = new DocumentFactory();

		/// <summary>A new document whose first paragraph holds "Before ", then each bookmark around "name-text ".</summary>
		internal static ITextDocument WithBookmarks(params string[] names)
		{
			var document = Factory.OpenNewTextDocument();
			var doc = document.UnderlyingDocument;
			var paragraph = doc.FirstSection.Body.FirstParagraph;
			paragraph.AppendChild(new Run(doc, "Before "));
			foreach (var name in names)
			{
				paragraph.AppendChild(new BookmarkStart(doc, name));
				paragraph.AppendChild(new Run(doc, name + "-text"));
				paragraph.AppendChild(new BookmarkEnd(doc, name));
				// The separating space lies outside the bookmark, so clearing or removing a
				// bookmark's content leaves double spaces, as EditsBookmarks expects in "Before
				// b-text  d-text".
				paragraph.AppendChild(new Run(doc, " "));
			}
			return document;
		}

		/// <summary>The runs' text inside the bookmark, "|" where a paragraph begins.</summary>
		internal static string Text(ITextDocument document, string name)
		{
			var bookmark = document.UnderlyingDocument.Range.Bookmarks[name];
			var text = "";
			for (Node node = bookmark.BookmarkStart; node != bookmark.BookmarkEnd; node = node.NextPreOrder(document.UnderlyingDocument))
			{
				// A Paragraph node is visited before its runs, so "|" marks entry into each
				// following paragraph. Field codes are Runs and so appear too, as the HYPERLINK
				// code does in WritesAtTheEndAndAtABookmark. Shapes and field markers add nothing.
				text += node is Run ? node.GetText() : node is Paragraph ? "|" : "";
			}
			return text;
		}

		/// <summary>
		/// Deep search, so paragraphs inside table cells are included, in document order.
		/// </summary>
		internal static List<Paragraph> Paragraphs(ITextDocument document)
		{
			return document.UnderlyingDocument.GetChildNodes(NodeType.Paragraph, true).Cast<Paragraph>().ToList();
		}

		/// <summary>
		/// A blank bitmap encoded as PNG; only its pixel size matters, and the shape-size
		/// assertions depend on it.
		/// </summary>
		private static byte[] Png(int width, int height)
		{
			using (var bitmap = new Bitmap(width, height))
			using (var stream = new MemoryStream())
			{
				bitmap.Save(stream, ImageFormat.Png);
				return stream.ToArray();
			}
		}

		/// <summary>
		/// A new GUID per call keeps paths from different tests apart.
		/// </summary>
		private static string Temp(string extension)
		{
			return Path.Combine(Path.GetTempPath(), Guid.NewGuid() + extension);
		}

		[Fact]
		public void OpensFromFileBytesStreamAndNewWithoutHiddenBookmarks()
		{
			var path = Temp(".docx");
			WithBookmarks("keep", "_Toc1").SaveAs(path);
			var stream = new MemoryStream(File.ReadAllBytes(path));
			// The stream is left at its end, so this only passes if loading from a stream reads
			// the content from the start rather than from the current position.
			stream.Seek(0, SeekOrigin.End);
			// The same saved file is loaded by path, by bytes and by stream. Each load must keep
			// "keep", drop "_Toc1" and keep both texts.
			foreach (var document in new[] { Factory.LoadTextDocument(path), Factory.LoadTextDocument(File.ReadAllBytes(path)), Factory.LoadTextDocument(stream) })
			{
				Assert.True(document.DoesBookmarkExist("keep"));
				Assert.False(document.DoesBookmarkExist("_Toc1"));
				Assert.Equal("Before keep-text _Toc1-text", document.UnderlyingDocument.GetText().Trim());
			}
			// A new document holds no text beyond whitespace.
			Assert.Equal("", Factory.OpenNewTextDocument().UnderlyingDocument.GetText().Trim());
		}

		[Fact]
		public void SavesAndExportsEachFormat()
		{
			var path = Temp(".doc");
			var document = WithBookmarks("b");
			document.SaveAs(path);
			var opened = Factory.LoadTextDocument(path);
			opened.AppendText("more");
			// Save with no path is expected to write back to the file the document was loaded
			// from, since reloading that path shows "more".
			opened.Save();
			Assert.Equal("Before b-text more", Factory.LoadTextDocument(path).UnderlyingDocument.GetText().Trim());
			// Exports the original in-memory document, without "more", in every FileFormat value.
			foreach (FileFormat format in Enum.GetValues(typeof(FileFormat)))
			{
				var bytes = document.GetDocumentAsByteArray(format);
				var stream = document.GetDocumentAsStream(format);
				// Reading one byte more than expected makes the arrays equal only when the stream
				// starts at position 0 and holds exactly the same bytes.
				Assert.Equal(bytes, new BinaryReader(stream).ReadBytes(bytes.Length + 1));
				// PDF output is checked only by its header; every other format must load back to
				// the same text.
				if (format == FileFormat.Pdf)
				{
					Assert.StartsWith("%PDF", Encoding.ASCII.GetString(bytes));
				}
				else
				{
					Assert.Equal("Before b-text", Factory.LoadTextDocument(bytes).UnderlyingDocument.GetText().Trim());
				}
			}
		}

		[Fact]
		public void ConvertsToHtmlAndPdf()
		{
			var document = Factory.OpenNewTextDocument();
			document.AppendHeading("Title", 1);
			// The <b>Body</b> assertion below shows these arguments are expected to produce a bold
			// run.
			document.AppendText("Body", true, false);
			var docx = document.GetDocumentAsByteArray(FileFormat.Docx);
			var html = Encoding.UTF8.GetString(DocumentConverter.ToHtml(docx));
			Assert.Contains("<h1>Title</h1>", html);
			Assert.Contains("<b>Body</b>", html);
			var pdf = Encoding.ASCII.GetString(DocumentConverter.ToPdf(new MemoryStream(docx)).ToArray());
			Assert.StartsWith("%PDF", pdf);
			// Expects the heading to appear in the raw PDF as a literal string.
			Assert.Contains("(Title)", pdf);
		}

		[Fact]
		public void ProtectsAndTracksRevisions()
		{
			var document = Factory.OpenNewTextDocument();
			Assert.Equal("NoProtection", document.GetProtectionTypeAsString());
			document.Protect();
			document.TrackRevision = true;
			// Protection and revision tracking must survive a Dotx round trip, and Protect with no
			// arguments gives "ReadOnly".
			var loaded = Factory.LoadTextDocument(document.GetDocumentAsByteArray(FileFormat.Dotx));
			Assert.Equal("ReadOnly", loaded.GetProtectionTypeAsString());
			Assert.True(loaded.TrackRevision);
		}

		[Fact]
		public void EditsBookmarks()
		{
			var document = WithBookmarks("a", "b", "c", "d");
			document.ClearBookmarkContent("a");
			Assert.Equal("", Text(document, "a"));
			document.RenameBookmark("b", "b2");
			Assert.False(document.DoesBookmarkExist("b"));
			Assert.Equal("b-text", Text(document, "b2"));
			// The returned node is the space run that followed c's bookmark end.
			var next = document.RemoveBookmarkAndContent("c");
			Assert.False(document.DoesBookmarkExist("c"));
			Assert.Equal(" ", next.GetText());
			// d gets a variable of the same name, so the next call must remove both.
			document.SetVariable("d", "1");
			document.RemoveBookmarkAndVariable("d");
			Assert.False(document.DoesBookmarkExist("d") || document.ExistsVariable("d"));
			Assert.Equal("Before  b-text  d-text", document.UnderlyingDocument.GetText().Trim());
			// Bookmarks left are a and b2, visited in document order: a is taken and removed, then
			// Stop at b2 ends the walk before b2 is touched.
			document.RemoveBookmarks(name => name == "b2" ? SelectorResult.Stop : SelectorResult.Take);
			Assert.True(document.DoesBookmarkExist("b2"));
			Assert.False(document.DoesBookmarkExist("a"));
		}

		[Fact]
		public void WritesAtTheEndAndAtABookmark()
		{
			var document = WithBookmarks("bm");
			// Everything written to the bookmark lands before its end, so Text traces it.
			// Paragraphs become [0] "Before bm-text more", [1] Head, [2] one, [3] two, and [4] the
			// picture and the hyperlink.
			document.AppendTextToBookmark("bm", " more", true, false);
			document.AppendHeadingToBookmark("bm", "Head", 2);
			document.AppendListToBookmark("bm", new[] { "one", "two" });
			document.AppendPictureToBookmark("bm", Png(4, 4));
			document.GenerateWeblink("bm", "http://localhost/", "Site");
			Assert.Equal("bm-text more|Head|one|two|HYPERLINK \"http://localhost/\"Site", Text(document, "bm"));
			var paragraphs = Paragraphs(document);
			// Heading level 2 maps to StyleIdentifier.Heading2.
			Assert.Equal(StyleIdentifier.Heading2, paragraphs[1].ParagraphFormat.StyleIdentifier);
			Assert.Equal(new[] { false, false, true, true, false }, paragraphs.Select(paragraph => paragraph.IsListItem));
			Assert.IsType<Shape>(paragraphs[4].FirstChild);
			var path = Temp(".png");
			File.WriteAllBytes(path, Png(2, 2));
			// These end-of-document appends go into paragraph 4, the last one. GetText shows the
			// line break as \v and the page break as \f, then \r where the paragraph ends, and the
			// heading lands in a new paragraph 5.
			document.AppendPicture(path);
			document.AppendLineBreak();
			document.AppendText("end", false, true);
			document.AppendPageBreak();
			document.AppendParagraphBreak();
			document.AppendHeading("Last", 1);
			paragraphs = Paragraphs(document);
			Assert.EndsWith("\vend\f\r", paragraphs[4].GetText());
			// Paragraph 4 then holds both pictures, the one from the bookmark and the one from the
			// file.
			Assert.Equal(2, paragraphs[4].GetChildNodes(NodeType.Shape, false).Count);
			Assert.Equal("Last", paragraphs[5].GetText().Trim());
			Assert.Equal(StyleIdentifier.Heading1, paragraphs[5].ParagraphFormat.StyleIdentifier);
		}

		[Fact]
		public void ReplacesShowsAndHidesBookmarkContent()
		{
			var document = WithBookmarks("bm");
			document.ReplaceBookmarkContent("bm", "new");
			Assert.Equal("new", Text(document, "bm"));
			// The RTF paragraph at outline level 0 is expected to become Heading2, one level below
			// Heading1, matching the argument 1. The "|" marks show Title and Body arriving as
			// paragraphs of their own.
			document.ReplaceBookmarkContent("bm", @"{\rtf1\pard\outlinelevel0 Title\par\pard Body}", 1);
			Assert.Equal("|Title|Body|", Text(document, "bm"));
			Assert.Equal(StyleIdentifier.Heading2, Paragraphs(document)[1].ParagraphFormat.StyleIdentifier);
			document.HideBookmarkContent("bm");
			var html = Encoding.UTF8.GetString(DocumentConverter.ToHtml(document.GetDocumentAsByteArray(FileFormat.Docx)));
			// Hidden content is left out of the HTML export, while text outside the bookmark
			// stays.
			Assert.DoesNotContain("Title", html);
			Assert.Contains("Before", html);
			document.ShowBookmarkContent("bm");
			// Show must clear Hidden on every run in the document, including those that Hide set.
			Assert.All(document.UnderlyingDocument.GetChildNodes(NodeType.Run, true).Cast<Run>(), run => Assert.False(run.Font.Hidden));
		}

		[Fact]
		public void ComposesDocuments()
		{
			var other = Factory.OpenNewTextDocument();
			other.AppendHeading("Other", 1);
			other.AppendText("text");
			other.AppendPageBreak();
			var document = WithBookmarks("a", "b");
			// Inserting with false keeps other's page break: "\f" follows "text", and the final
			// "|" shows the bookmark end sitting in a paragraph after the inserted content.
			document.AppendDocumentToBookmark("a", other, false);
			Assert.Equal("a-text|Other|text\f|", Text(document, "a"));
			// This variant leaves out the page break, as the next assertion shows. The inserted
			// Heading1 "Other" is expected to become Heading2, with left indent 20 and space after
			// 6.
			document.AppendDocumentContentWithoutBreaksToBookmark("b", other, 1, 20, null, null, 6);
			Assert.Equal("b-text|Other|text|", Text(document, "b"));
			// Single works because only this copy of "Other" has indent 20; the copy inserted at
			// bookmark a keeps its own formatting.
			var inserted = Paragraphs(document).Single(paragraph => paragraph.GetText() == "Other\r" && paragraph.ParagraphFormat.LeftIndent == 20);
			Assert.Equal(StyleIdentifier.Heading2, inserted.ParagraphFormat.StyleIdentifier);
			Assert.Equal(6, inserted.ParagraphFormat.SpaceAfter);
			// The RTF arrives as a new paragraph right after paragraph 0, so it becomes paragraph
			// 1.
			document.InsertRTF(Paragraphs(document)[0], @"{\rtf1 From {\b RTF}}");
			Assert.Equal("From RTF", Paragraphs(document)[1].GetText().Trim());
			// With true, other becomes a second section whose text matches it exactly, and the
			// first section is expected to end with a page break.
			document.AppendDocument(other, true);
			var sections = document.UnderlyingDocument.Sections;
			Assert.Equal(2, sections.Count);
			Assert.EndsWith("\f\r", sections[0].GetText());
			Assert.Equal("Other\rtext\f\r", sections[1].GetText());
		}

		[Fact]
		public void OutlinesHeadings()
		{
			var document = Factory.OpenNewTextDocument();
			document.AppendHeading("A", 1);
			document.AppendText("a text");
			document.AppendHeading("A1", 2);
			document.AppendText("a1 text");
			// The bookmark and the DOCVARIABLE field go into the last paragraph, "a1 text", under
			// heading A1.
			var paragraph = Paragraphs(document).Last();
			paragraph.AppendChild(new BookmarkStart(document.UnderlyingDocument, "bm"));
			paragraph.AppendChild(new BookmarkEnd(document.UnderlyingDocument, "bm"));
			var builder = new DocumentBuilder(document.UnderlyingDocument);
			builder.MoveTo(paragraph);
			builder.InsertField("DOCVARIABLE v", "");
			document.SetVariable("v", "value");
			var second = Factory.OpenNewTextDocument();
			second.AppendHeading("B", 1);
			second.AppendText("b text");
			document.AppendDocument(second, false);
			var colored = Temp(".docx");
			// Headings at level 1 are A and B. A's children RTF must hold A1 at outline level 1
			// and the field result "value", and nothing from B's part. The path argument is
			// expected to produce a file that records a blue font colour.
			var headings = document.GetHeadingsWithChildren(1, null, false, colored).ToList();
			Assert.Equal(new[] { "A", "B" }, headings.Select(heading => heading.Heading));
			Assert.Contains(@"\outlinelevel1{\plain A1}", headings[0].ChildrenContentRtf);
			Assert.DoesNotContain("b text", headings[0].ChildrenContentRtf);
			Assert.Contains("{\\plain value}", headings[0].ChildrenContentRtf);
			Assert.Contains("Font.Color=\"" + Color.Blue.ToArgb(), File.ReadAllText(colored));
			// The nearest heading before bm is A1, hence level 2.
			Assert.Equal(2, document.GetPrecedingHeadingLevel("bm"));
			Assert.Equal(new[] { "A", "B" }, document.GetSectionNames());
			// After UpdateHeadingStyles(1), a request for level 2 with index list {0} is expected
			// to return only A.
			document.UpdateHeadingStyles(1);
			Assert.Equal(new[] { "A" }, document.GetHeadingsWithChildren(2, new[] { 0 }, true).Select(heading => heading.Heading));
		}

		[Fact]
		public void LoadsRtfStringWithList()
		{
			// The paragraphs name \ls1 and \ls2, yet the document is expected to hold a single
			// list after loading, with the third paragraph outside it.
			var document = Factory.LoadTextDocumentFromRTFString(@"{\rtf1\pard\ls1 one\par\pard\ls2 two\par\pard plain}");
			Assert.Single(document.UnderlyingDocument.Lists);
			Assert.Equal(new[] { "one", "two", "plain" }, Paragraphs(document).Select(paragraph => paragraph.GetText().Trim()));
			Assert.Equal(new[] { true, true, false }, Paragraphs(document).Select(paragraph => paragraph.IsListItem));
		}

		[Fact]
		public void KeepsDocumentProperties()
		{
			var document = Factory.OpenNewTextDocument();
			document.SetDocumentProperties(new Dictionary<string, string> { { "a", "1" }, { "b", "2" }, { "c", "3" } });
			// Overwrites a in place, so it reads "x" later.
			document.SetDocumentProperty("a", "x");
			// a is skipped, b is taken and removal stops there, so c stays.
			document.RemoveDocumentProperties(name => name == "b" ? SelectorResult.TakeAndStop : SelectorResult.Skip);
			// The asserted values after the Odt round trip show the first call setting Author and
			// the created time and the second setting only LastSavedBy and the last-saved time.
			document.UpdateDocumentProperties("Ann", new DateTime(2020, 1, 2), true);
			document.UpdateDocumentProperties("Bob", new DateTime(2021, 1, 2), false, false);
			var loaded = Factory.LoadTextDocument(document.GetDocumentAsByteArray(FileFormat.Odt));
			Assert.Equal(new[] { "x", null, "3" }, new[] { "a", "b", "c" }.Select(loaded.ReadDocumentProperty));
			var builtIn = loaded.UnderlyingDocument.BuiltInDocumentProperties;
			Assert.Equal(new object[] { "Ann", "Bob", new DateTime(2021, 1, 2), new DateTime(2020, 1, 2) }, new object[] { builtIn.Author, builtIn.LastSavedBy, builtIn.LastSavedTime, builtIn.CreatedTime });
			loaded.RemoveDocumentProperty("a");
			Assert.Null(loaded.ReadDocumentProperty("a"));
		}

		[Fact]
		public void KeepsVariables()
		{
			var document = Factory.OpenNewTextDocument();
			document.SetVariable("Name", "Ann");
			document.SetVariable("Gone", "x");
			document.RemoveVariable("Gone");
			var loaded = Factory.LoadTextDocument(document.GetDocumentAsByteArray(FileFormat.Ott));
			// Variable lookup ignores case: "name" finds "Name".
			Assert.Equal("Ann", loaded.ReadVariable("name"));
			Assert.Null(loaded.ReadVariable("Gone"));
			Assert.True(loaded.ExistsVariable("Name"));
			Assert.Equal(new Dictionary<string, string> { { "Name", "Ann" } }, loaded.GetVariables());
		}

		[Fact]
		public void UpdatesAndRemovesFields()
		{
			var document = Factory.OpenNewTextDocument();
			var builder = new DocumentBuilder(document.UnderlyingDocument);
			// The builder starts at the document start, giving two paragraphs, each holding one
			// field whose result is "old".
			builder.InsertField("DOCVARIABLE Name", "old");
			builder.InsertParagraph();
			builder.InsertField("DOCPROPERTY Author", "old");
			document.SetVariable("Name", "Ann");
			document.UpdateDocumentProperties("Bob", DateTime.Now);
			// TakeAndStop updates only the first field, so the DOCPROPERTY result is still "old".
			document.UpdateFields(field => SelectorResult.TakeAndStop);
			Assert.Equal(new[] { "Ann", "old" }, Results(document));
			document = Factory.LoadTextDocument(document.GetDocumentAsByteArray(FileFormat.Doc));
			// After a Doc round trip, the predicate picks only the DOCPROPERTY field for updating.
			document.UpdateField(field => field.FieldCode.StartsWith("DOCPROPERTY"));
			Assert.Equal(new[] { "Ann", "Bob" }, Results(document));
			// The first call removes only the first field and keeps its result "Ann" as text. The
			// second call, with both flags set, leaves no trace of the second paragraph.
			document.RemoveFields(field => SelectorResult.TakeAndStop);
			document.RemoveFields(field => SelectorResult.Take, true, true);
			Assert.Equal(new[] { "Ann\r" }, Paragraphs(document).Select(paragraph => paragraph.GetText()));
		}

		/// <summary>
		/// Returning false for every field reads each result without selecting any field for
		/// update; the order of the array is the order in which UpdateField calls back.
		/// </summary>
		internal static string[] Results(ITextDocument document)
		{
			var results = new List<string>();
			document.UpdateField(field =>
			{
				results.Add(field.FieldResult);
				return false;
			});
			return results.ToArray();
		}

		[Fact]
		public void CleansUp()
		{
			var document = WithBookmarks("bm");
			document.SetVariable("v", "1");
			document.SetDocumentProperty("p", "1");
			// The field goes in at the document start, so its result "1" ends up directly before
			// "Before".
			new DocumentBuilder(document.UnderlyingDocument).InsertField("DOCVARIABLE v", "1");
			// Two paragraph breaks followed by text leave an empty paragraph for
			// RemoveEmptyParagraphs to delete.
			document.AppendParagraphBreak();
			document.AppendParagraphBreak();
			document.AppendText("end");
			document.RemoveEmptyParagraphs();
			// Without an argument the bookmark must survive; with true the bookmarks, variables,
			// custom properties and field markers all go. Only the field result "1" stays, as
			// plain text.
			document.UnCustomizeDocument();
			Assert.True(document.DoesBookmarkExist("bm"));
			document.UnCustomizeDocument(true);
			Assert.Empty(document.GetVariables());
			Assert.Null(document.ReadDocumentProperty("p"));
			Assert.False(document.DoesBookmarkExist("bm"));
			Assert.Empty(document.UnderlyingDocument.GetChildNodes(NodeType.FieldStart, true));
			Assert.Equal(new[] { "1Before bm-text \r", "end\r" }, Paragraphs(document).Select(paragraph => paragraph.GetText()));
		}

		[Fact]
		public void FillsShowsAndHidesTables()
		{
			var document = Factory.OpenNewTextDocument();
			var doc = document.UnderlyingDocument;
			var builder = new DocumentBuilder(doc);
			var table = builder.StartTable();
			// The first row holds only the "table" bookmark start, which HideTable and ShowTable
			// use to find the table.
			builder.InsertCell().FirstParagraph.AppendChild(new BookmarkStart(doc, "table"));
			builder.EndRow();
			foreach (var name in new[] { "name", "qty" })
			{
				var paragraph = builder.InsertCell().FirstParagraph;
				// The second row is the template: one cell per key, each bookmark named after a
				// dictionary key.
				paragraph.AppendChild(new BookmarkStart(doc, name));
				paragraph.AppendChild(new Run(doc, "x"));
				paragraph.AppendChild(new BookmarkEnd(doc, name));
			}
			builder.EndRow();
			builder.EndTable();
			var rows = new[] { "a", "b", "c" }.Select((name, index) => (IDictionary<string, object>)new Dictionary<string, object> { { "name", name }, { "qty", index } }).ToList();
			// The template row is expected to become one row per dictionary in order, with the int
			// qty written as "0", "1", "2". The first row is untouched and the template bookmarks
			// are gone.
			document.FillTable(rows);
			Assert.Equal(new[] { "\r", "a\r0\r", "b\r1\r", "c\r2\r" }, table.Rows.Select(row => row.GetText()));
			Assert.False(document.DoesBookmarkExist("name"));
			document.HideTable("table");
			Assert.All(table.GetChildNodes(NodeType.Run, true).Cast<Run>(), run => Assert.True(run.Font.Hidden));
			document.ShowTable("table");
			Assert.All(table.GetChildNodes(NodeType.Run, true).Cast<Run>(), run => Assert.False(run.Font.Hidden));
			document.AutoFitAllTables();
			// AutoFitAllTables is checked through the HTML export, where the table gets width
			// 100%.
			Assert.Contains("<table style=\"width:100%\">", Encoding.UTF8.GetString(DocumentConverter.ToHtml(document.GetDocumentAsByteArray(FileFormat.Docx))));
		}

		[Fact]
		public void FindsAndUpdatesShapes()
		{
			var document = WithBookmarks("pic");
			document.AppendPictureToBookmark("pic", Png(100, 50));
			var shape = document.GetShapeFromBookmark("pic");
			// At 0.75 points per pixel, 100×50 pixels give 75×37.5 points.
			Assert.Equal(new[] { 75, 37.5 }, new[] { shape.Width, shape.Height });
			shape.Name = "logo";
			Assert.Same(shape, document.FindShapeByName("logo"));
			// The first Shape after the first section's start is the inserted picture, and the
			// nearest BookmarkStart before it is "pic".
			Assert.Same(shape, document.FindNextNodeByType<Shape>(document.UnderlyingDocument.FirstSection));
			Assert.Equal("pic", document.FindPreviousNodeByType<BookmarkStart>(shape).Name);
			document.RenameShapes("logo", "img");
			Assert.Same(shape, document.FindShapesByName("img").Single());
			// The sizes fit the new image's natural size into the current box with its aspect
			// ratio kept. 200×50 px (150×37.5 pt) into 75×37.5 scales by 0.5, giving 75×18.75.
			document.UpdateImageShapeByName("img", Png(200, 50), false);
			Assert.Equal(new[] { 75, 18.75 }, new[] { shape.Width, shape.Height });
			// With true the image may grow: 20×10 px (15×7.5 pt) into 75×18.75 scales by min(5,
			// 2.5) = 2.5, giving 37.5×18.75.
			document.UpdateImageShapeByName("img", Png(20, 10), true);
			Assert.Equal(new[] { 37.5, 18.75 }, new[] { shape.Width, shape.Height });
			// With false the scale is capped at 1, so the same image keeps its natural 15×7.5.
			document.UpdateImageShapeByName("img", Png(20, 10), false);
			Assert.Equal(new[] { 15, 7.5 }, new[] { shape.Width, shape.Height });
		}
	}
}
