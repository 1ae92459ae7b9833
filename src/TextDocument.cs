/*
 * Wraps one Aspose.Words Document and edits it in place. It writes text, headings, lists,
 * pictures, breaks and whole documents, fills and hides bookmark ranges and tables, manages
 * variables, properties and fields, and swaps shape images. Every write goes through AtEnd or
 * AtBookmark, which place a fresh DocumentBuilder and hand it to a writer such as WriteText,
 * WriteHeading, WriteList or a single builder call. Bulk removals and updates over bookmarks,
 * properties and fields go through Select, driven by a SelectorResult selector. Heading levels are
 * read from and shifted within DocumentFactory.HeadingStyles by HeadingLevel and ShiftHeadings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using Aspose.Words;
using Aspose.Words.Drawing;
using Aspose.Words.Fields;
using Aspose.Words.Tables;

namespace Ixtevo.Objectif.Components.DocumentComposerComponent.DocumentComposer
{
	/// <summary>
	/// The ITextDocument over an Aspose.Words document. "At the end" is the end of the document's
	/// last paragraph; "to a bookmark" is just before the end of the range that BookmarkInfo finds,
	/// and nothing happens when the bookmark is missing.
	/// </summary>
	public class TextDocument : ITextDocument
	{
		/// <summary>
		/// Set only by the file-name constructor and read only by Save. SaveAs never changes it, so
		/// a later Save still writes to the file the document was opened from.
		/// </summary>
		private readonly string fileName;

		public TextDocument()
		{
			UnderlyingDocument = new Document();
		}

		public TextDocument(string fileName)
		{
			this.fileName = fileName;
			UnderlyingDocument = new Document(fileName);
		}

		public TextDocument(Stream stream)
		{
			// The caller keeps ownership of the stream; it is not disposed here.
			UnderlyingDocument = new Document(stream);
		}

		public Document UnderlyingDocument { get; }

		public string HierarchicalDocumentName { get; set; }

		public bool TrackRevision
		{
			get { return UnderlyingDocument.TrackRevisions; }
			set { UnderlyingDocument.TrackRevisions = value; }
		}

		public void Save()
		{
			UnderlyingDocument.Save(fileName);
		}

		public void SaveAs(string fileName)
		{
			// Aspose.Words picks the save format from the extension, so one document can be
			// written as .docx, .rtf and .pdf in turn.
			UnderlyingDocument.Save(fileName);
		}

		public void Protect()
		{
			// Read-only protection is applied without a password.
			UnderlyingDocument.Protect(ProtectionType.ReadOnly);
		}

		public string GetProtectionTypeAsString()
		{
			// Gives the enum member's name, for example "ReadOnly" after Protect or "NoProtection"
			// before it.
			return UnderlyingDocument.ProtectionType.ToString();
		}

		public byte[] GetDocumentAsByteArray(FileFormat format)
		{
			using (var stream = new MemoryStream())
			{
				CopyTo(stream, format);
				// ToArray copies every byte written, whatever the stream's position, so no rewind
				// is needed here.
				return stream.ToArray();
			}
		}

		public Stream GetDocumentAsStream(FileFormat format)
		{
			var stream = new MemoryStream();
			CopyTo(stream, format);
			// The stream is rewound so a reader starts at the first byte. The caller owns the
			// stream and must dispose it.
			stream.Position = 0;
			return stream;
		}

		public void CopyTo(Stream destinationStream, FileFormat format)
		{
			// FileFormat is mapped to SaveFormat by member name, for example FileFormat.Rtf gives
			// "Rtf" and then SaveFormat.Rtf. Enum.Parse is case-sensitive here and throws
			// ArgumentException for a name that SaveFormat lacks.
			UnderlyingDocument.Save(destinationStream, (SaveFormat)Enum.Parse(typeof(SaveFormat), format.ToString()));
		}

		#region Bookmarks

		public void ClearBookmarkContent(string bookmarkName)
		{
			ClearBookmarkContent(bookmarkName, bookmarkName);
		}

		public void ClearBookmarkContent(string bookmarkStartName, string bookmarkEndName)
		{
			var bookmarkInfo = new BookmarkInfo(UnderlyingDocument, bookmarkStartName, bookmarkEndName);
			if (bookmarkInfo.BookmarkFound)
			{
				// Passing false keeps the bookmark's own start and end nodes. The bookmark
				// therefore survives empty and can be written to again, which
				// ReplaceBookmarkContent relies on.
				RemoveNodes(bookmarkInfo.StartNode, bookmarkInfo.EndNode, false);
			}
		}

		public void RemoveBookmarkContent(string bookmarkName)
		{
			// Behaves like ClearBookmarkContent: the content goes and the bookmark stays.
			ClearBookmarkContent(bookmarkName);
		}

		public void RenameBookmark(string oldName, string newName)
		{
			var bookmark = UnderlyingDocument.Range.Bookmarks[oldName];
			if (bookmark != null)
			{
				// When the old name is missing, the document is left unchanged.
				bookmark.Name = newName;
			}
		}

		public void RemoveBookmark(string bookmarkName)
		{
			// Bookmark.Remove takes away only the bookmark markers; the text they enclosed stays
			// in the document.
			UnderlyingDocument.Range.Bookmarks[bookmarkName]?.Remove();
		}

		public void RemoveBookmarks(Func<string, SelectorResult> selector)
		{
			// The names are copied into a list before anything is removed. The walk therefore
			// never runs over the live bookmark collection while RemoveBookmark shrinks it.
			Select(UnderlyingDocument.Range.Bookmarks.Select(bookmark => bookmark.Name).ToList(), selector, RemoveBookmark);
		}

		void ITextDocument.RemoveInvisibleBookmarks()
		{
			// Reachable only through ITextDocument. It takes every bookmark whose name starts with
			// an underscore, the prefix Word uses for hidden bookmarks, and skips all others.
			RemoveBookmarks(name => name.StartsWith("_") ? SelectorResult.Take : SelectorResult.Skip);
		}

		public bool DoesBookmarkExist(string bookmarkName)
		{
			return UnderlyingDocument.Range.Bookmarks[bookmarkName] != null;
		}

		public Node RemoveBookmarkAndContent(string bookmarkName)
		{
			var bookmark = UnderlyingDocument.Range.Bookmarks[bookmarkName];
			// A missing bookmark gives null. Otherwise the result is the node that followed the
			// bookmark end before removal.
			return bookmark == null ? null : RemoveBookmarkAndContent(bookmark.BookmarkStart, bookmark.BookmarkEnd);
		}

		public Node RemoveBookmarkAndContent(BookmarkStart bookmarkStart, BookmarkEnd bookmarkEnd)
		{
			return RemoveNodes(bookmarkStart, bookmarkEnd, true);
		}

		/// <summary>Removes the nodes that lie wholly between start and end in document order.</summary>
		public Node RemoveNodes(Node start, Node end, bool includeStartEnd)
		{
			// When start and end are removed too, end cannot serve as the following node, so the
			// caller gets the node after it instead.
			var following = includeStartEnd ? end.NextPreOrder(UnderlyingDocument) : end;
			var nodes = includeStartEnd ? new List<Node> { start, end } : new List<Node>();
			// The walk starts after start, so start's ancestors, such as its paragraph, are never
			// visited or removed. For example, with start in paragraph P1, end in P3 and P2
			// between them, the runs after start in P1, all of P2 and the runs before end in P3
			// go, while P1 and P3 remain as paragraphs.
			for (var node = start.NextPreOrder(UnderlyingDocument); node != null && node != end;)
			{
				// A node that contains end cannot be taken whole without taking end with it. The
				// walk steps into that node's children instead.
				if (IsAncestor(node, end))
				{
					node = node.NextPreOrder(UnderlyingDocument);
					continue;
				}
				nodes.Add(node);
				// After a node is taken whole, its subtree is skipped. The walk climbs until it
				// reaches an ancestor that has a next sibling.
				while (node != null && node.NextSibling == null)
				{
					node = node.ParentNode;
				}
				// Climbing past the root leaves node null, which ends the walk.
				node = node?.NextSibling;
			}
			// Removal waits until the walk is done, because removing a node earlier would cut the
			// NextSibling and ParentNode links the walk follows.
			nodes.ForEach(node => node.Remove());
			return following;
		}

		public void RemoveBookmarkAndVariable(string name)
		{
			RemoveBookmark(name);
			// One name serves as both the bookmark name and the variable key.
			RemoveVariable(name);
		}

		#endregion

		#region Writing at the end or at a bookmark

		public void AppendParagraphBreak()
		{
			AtEnd(builder => builder.InsertParagraph());
		}

		public void AppendParagraphBreakToBookmark(string bookmarkName)
		{
			AppendParagraphBreakToBookmark(bookmarkName, bookmarkName);
		}

		public void AppendParagraphBreakToBookmark(string bookmarkStartName, string bookmarkEndName)
		{
			AtBookmark(bookmarkStartName, bookmarkEndName, builder => builder.InsertParagraph());
		}

		public void AppendLineBreak()
		{
			AtEnd(builder => builder.InsertBreak(BreakType.LineBreak));
		}

		public void AppendLineBreakToBookmark(string bookmarkName)
		{
			AppendLineBreakToBookmark(bookmarkName, bookmarkName);
		}

		public void AppendLineBreakToBookmark(string bookmarkStartName, string bookmarkEndName)
		{
			AtBookmark(bookmarkStartName, bookmarkEndName, builder => builder.InsertBreak(BreakType.LineBreak));
		}

		public void AppendPageBreak()
		{
			AtEnd(builder => builder.InsertBreak(BreakType.PageBreak));
		}

		public void AppendPageBreakToBookmark(string bookmarkName)
		{
			AppendPageBreakToBookmark(bookmarkName, bookmarkName);
		}

		public void AppendPageBreakToBookmark(string bookmarkStartName, string bookmarkEndName)
		{
			AtBookmark(bookmarkStartName, bookmarkEndName, builder => builder.InsertBreak(BreakType.PageBreak));
		}

		public void AppendHeading(string text, int level)
		{
			AtEnd(builder => WriteHeading(builder, text, level));
		}

		public void AppendHeadingToBookmark(string bookmarkName, string text, int level)
		{
			AppendHeadingToBookmark(bookmarkName, bookmarkName, text, level);
		}

		public void AppendHeadingToBookmark(string bookmarkStartName, string bookmarkEndName, string text, int level)
		{
			AtBookmark(bookmarkStartName, bookmarkEndName, builder => WriteHeading(builder, text, level));
		}

		public void AppendText(string text)
		{
			AppendText(text, false, false);
		}

		public void AppendText(string text, bool bold, bool italic)
		{
			AtEnd(builder => WriteText(builder, text, bold, italic));
		}

		public void AppendTextToBookmark(string bookmarkName, string text)
		{
			AppendTextToBookmark(bookmarkName, bookmarkName, text);
		}

		public void AppendTextToBookmark(string bookmarkStartName, string bookmarkEndName, string text)
		{
			AppendTextToBookmark(bookmarkStartName, bookmarkEndName, text, false, false);
		}

		public void AppendTextToBookmark(string bookmarkName, string text, bool bold, bool italic)
		{
			AppendTextToBookmark(bookmarkName, bookmarkName, text, bold, italic);
		}

		public void AppendTextToBookmark(string bookmarkStartName, string bookmarkEndName, string text, bool bold, bool italic)
		{
			AtBookmark(bookmarkStartName, bookmarkEndName, builder => WriteText(builder, text, bold, italic));
		}

		public void AppendList(IEnumerable<string> items)
		{
			AtEnd(builder => WriteList(builder, items));
		}

		public void AppendListToBookmark(string bookmarkName, IEnumerable<string> items)
		{
			AppendListToBookmark(bookmarkName, bookmarkName, items);
		}

		public void AppendListToBookmark(string bookmarkStartName, string bookmarkEndName, IEnumerable<string> items)
		{
			AtBookmark(bookmarkStartName, bookmarkEndName, builder => WriteList(builder, items));
		}

		public void AppendPicture(string fileName)
		{
			AtEnd(builder => builder.InsertImage(fileName));
		}

		public void AppendPictureToBookmark(string bookmarkName, string fileName)
		{
			AppendPictureToBookmark(bookmarkName, bookmarkName, fileName);
		}

		public void AppendPictureToBookmark(string bookmarkStartName, string bookmarkEndName, string fileName)
		{
			AtBookmark(bookmarkStartName, bookmarkEndName, builder => builder.InsertImage(fileName));
		}

		public void AppendPictureToBookmark(string bookmarkName, byte[] imageData)
		{
			AppendPictureToBookmark(bookmarkName, bookmarkName, imageData);
		}

		public void AppendPictureToBookmark(string bookmarkStartName, string bookmarkEndName, byte[] imageData)
		{
			AtBookmark(bookmarkStartName, bookmarkEndName, builder => builder.InsertImage(imageData));
		}

		public void GenerateWeblink(string bookmarkName, string hyperlink, string alias)
		{
			// The alias is the text shown and hyperlink is the target. Passing false makes the
			// target a URL rather than a bookmark name.
			AtBookmark(bookmarkName, bookmarkName, builder => builder.InsertHyperlink(alias, hyperlink, false));
		}

		public void ReplaceBookmarkContent(string bookmarkName, string text)
		{
			ReplaceBookmarkContent(bookmarkName, bookmarkName, text, 0);
		}

		public void ReplaceBookmarkContent(string bookmarkName, string text, int headingLevelShift)
		{
			ReplaceBookmarkContent(bookmarkName, bookmarkName, text, headingLevelShift);
		}

		public void ReplaceBookmarkContent(string bookmarkStartName, string bookmarkEndName, string text)
		{
			ReplaceBookmarkContent(bookmarkStartName, bookmarkEndName, text, 0);
		}

		/// <summary>Text that starts with {\rtf is loaded as RTF and its content inserted.</summary>
		public void ReplaceBookmarkContent(string bookmarkStartName, string bookmarkEndName, string text, int headingLevelShift)
		{
			// Clearing first makes the new text replace the old instead of adding to it. The
			// bookmark's markers stay, so AtBookmark still finds it.
			ClearBookmarkContent(bookmarkStartName, bookmarkEndName);
			AtBookmark(bookmarkStartName, bookmarkEndName, builder =>
			{
				if (!text.StartsWith(@"{\rtf"))
				{
					builder.Write(text);
					return;
				}
				// The RTF text is encoded as UTF-8 and loaded as a separate document. Its headings
				// are shifted in that copy only, and the host document's headings are left alone.
				// Text such as "Hello" takes the plain branch above and becomes a single written
				// run.
				var rtfDocument = new Document(new MemoryStream(Encoding.UTF8.GetBytes(text)));
				ShiftHeadings(rtfDocument, headingLevelShift);
				builder.InsertDocument(rtfDocument, ImportFormatMode.KeepSourceFormatting);
			});
		}

		public void ShowBookmarkContent(string bookmarkName)
		{
			ShowBookmarkContent(bookmarkName, bookmarkName);
		}

		public void ShowBookmarkContent(string bookmarkStartName, string bookmarkEndName)
		{
			SetBookmarkContentHidden(bookmarkStartName, bookmarkEndName, false);
		}

		public void HideBookmarkContent(string bookmarkName)
		{
			HideBookmarkContent(bookmarkName, bookmarkName);
		}

		public void HideBookmarkContent(string bookmarkStartName, string bookmarkEndName)
		{
			SetBookmarkContentHidden(bookmarkStartName, bookmarkEndName, true);
		}

		public void CreateHeading(Paragraph parent, string text, int level)
		{
			parent.AppendChild(new Run(UnderlyingDocument, text));
			// Level 1 maps to index 0, so the level must lie between 1 and the number of
			// HeadingStyles. The text is appended after whatever the paragraph already holds.
			parent.ParagraphFormat.StyleIdentifier = DocumentFactory.HeadingStyles[level - 1];
		}

		#endregion

		#region Composing

		public void AppendDocument(string fileName, bool insertPageBreak)
		{
			AppendDocument(new TextDocument(fileName), insertPageBreak);
		}

		/// <summary>The other document's sections follow this one's, after a page break when asked.</summary>
		public void AppendDocument(ITextDocument document, bool insertPageBreak)
		{
			if (insertPageBreak)
			{
				// The page break is written at the end of this document's last paragraph before
				// the new sections are attached.
				AppendPageBreak();
			}
			foreach (var section in document.UnderlyingDocument.Sections)
			{
				// Each section is deep-copied, so the source document stays as it was. Each copy
				// follows this document's last section and keeps its own section settings.
				UnderlyingDocument.AppendChild(section.Clone(true));
			}
		}

		public void AppendDocumentToBookmark(string bookmarkName, string fileName, bool insertPageBreak)
		{
			AppendDocumentToBookmark(bookmarkName, bookmarkName, fileName, insertPageBreak);
		}

		public void AppendDocumentToBookmark(string bookmarkStartName, string bookmarkEndName, string fileName, bool insertPageBreak)
		{
			AppendDocumentToBookmark(bookmarkStartName, bookmarkEndName, new TextDocument(fileName), insertPageBreak);
		}

		public void AppendDocumentToBookmark(string bookmarkName, ITextDocument document, bool insertPageBreak)
		{
			AppendDocumentToBookmark(bookmarkName, bookmarkName, document, insertPageBreak);
		}

		public void AppendDocumentToBookmark(string bookmarkStartName, string bookmarkEndName, ITextDocument document, bool insertPageBreak)
		{
			AtBookmark(bookmarkStartName, bookmarkEndName, builder =>
			{
				if (insertPageBreak)
				{
					builder.InsertBreak(BreakType.PageBreak);
				}
				// KeepSourceFormatting brings the inserted document's styles over as they are,
				// rather than mapping them to this document's styles.
				builder.InsertDocument(document.UnderlyingDocument, ImportFormatMode.KeepSourceFormatting);
			});
		}

		public void AppendDocumentContentWithoutBreaksToBookmark(string bookmarkName, ITextDocument document, int headingLevelShift)
		{
			AppendDocumentContentWithoutBreaksToBookmark(bookmarkName, document, headingLevelShift, null, null, null, null);
		}

		public void AppendDocumentContentWithoutBreaksToBookmark(string bookmarkName, ITextDocument document, int headingLevelShift, double? leftIndent, double? rightIndent, double? spaceBefore, double? spaceAfter)
		{
			// The whole source is deep-copied, so shifting headings and editing runs and
			// paragraphs below never touch the caller's document.
			var content = (Document)document.UnderlyingDocument.Clone(true);
			ShiftHeadings(content, headingLevelShift);
			foreach (Run run in content.GetChildNodes(NodeType.Run, true))
			{
				// Form-feed characters are page-break characters in Aspose.Words text, so deleting
				// them from every run drops the source's page breaks.
				run.Text = run.Text.Replace("\f", "");
			}
			foreach (Paragraph paragraph in content.GetChildNodes(NodeType.Paragraph, true))
			{
				var format = paragraph.ParagraphFormat;
				// A null keeps each paragraph's own value. For example, leftIndent 0 with the
				// other three null sets every paragraph's left indent to 0 and changes nothing
				// else.
				format.LeftIndent = leftIndent ?? format.LeftIndent;
				format.RightIndent = rightIndent ?? format.RightIndent;
				format.SpaceBefore = spaceBefore ?? format.SpaceBefore;
				format.SpaceAfter = spaceAfter ?? format.SpaceAfter;
			}
			AtBookmark(bookmarkName, bookmarkName, builder => builder.InsertDocument(content, ImportFormatMode.KeepSourceFormatting));
		}

		/// <summary>Inserts the other document's paragraphs and tables after the paragraph.</summary>
		/// <returns>The last node inserted.</returns>
		public Node InsertDocument(Paragraph insertIntoParagraph, ITextDocument srcTextDocument)
		{
			Node last = insertIntoParagraph;
			foreach (var section in srcTextDocument.UnderlyingDocument.Sections)
			{
				foreach (var node in section.Body.GetChildNodes(NodeType.Any, false))
				{
					// last moves forward with each insertion, so the source nodes keep their
					// order. Only direct children of each body, such as paragraphs and tables, are
					// taken. With an empty source, the paragraph itself is returned.
					last = last.ParentNode.InsertAfter(node.Clone(true), last);
				}
			}
			return last;
		}

		public void InsertRTF(Paragraph paragraph, string rtf)
		{
			// The RTF content goes after the paragraph as new siblings; the paragraph's own
			// content stays.
			InsertDocument(paragraph, new DocumentFactory().LoadTextDocumentFromRTFString(rtf));
		}

		public ITextDocument RebuildRtf()
		{
			// RepairLists changes this document in place before the RTF round trip. The result is
			// a separate TextDocument read from a stream, so it has no file name of its own.
			DocumentFactory.RepairLists(this);
			return new TextDocument(GetDocumentAsStream(FileFormat.Rtf));
		}

		#endregion

		#region Headings

		public void UpdateHeadingStyles(int headingStyleShift)
		{
			// A positive shift moves headings to larger level numbers; for example, a shift of 1
			// turns level 1 into level 2. Results are clamped as ShiftHeadings describes.
			ShiftHeadings(UnderlyingDocument, headingStyleShift);
		}

		public int GetPrecedingHeadingLevel(string bookmarkName)
		{
			var bookmark = UnderlyingDocument.Range.Bookmarks[bookmarkName];
			// The walk goes backwards in pre-order. Ancestors precede their children in pre-order,
			// so the bookmark's own paragraph is the first paragraph met, and it counts if it is
			// itself a heading. A missing bookmark or no heading before the bookmark gives 0.
			for (var node = bookmark?.BookmarkStart.PreviousPreOrder(UnderlyingDocument); node != null; node = node.PreviousPreOrder(UnderlyingDocument))
			{
				if (HeadingLevel(node) > 0)
				{
					return HeadingLevel(node);
				}
			}
			return 0;
		}

		public IEnumerable<string> GetSectionNames()
		{
			// A section whose body has no first paragraph yields null. ToList reads the names at
			// call time.
			return UnderlyingDocument.Sections.Select(section => section.Body.FirstParagraph?.GetText().Trim()).ToList();
		}

		/// <summary>
		/// Each heading of the level, in the sections at the indices (all when null), with the nodes
		/// that follow it up to the next heading of that level or higher.
		/// </summary>
		public IEnumerable<HeadingWithChildren> GetHeadingsWithChildren(int headingLevel, IEnumerable<int> sectionIndizesToParse, bool isExistingDocument, string coloredDocumentFileName = null)
		{
			if (!isExistingDocument)
			{
				// Fields are updated only for newly composed documents, so headings and their
				// content show current field results.
				UnderlyingDocument.UpdateFields();
			}
			// The colored copy is a deep clone, so its body children line up index by index with
			// the original's.
			var colored = (Document)UnderlyingDocument.Clone(true);
			var colors = new[] { Color.Blue, Color.Green };
			var headings = new List<HeadingWithChildren>();
			foreach (var sectionIndex in sectionIndizesToParse ?? Enumerable.Range(0, UnderlyingDocument.Sections.Count))
			{
				var nodes = UnderlyingDocument.Sections[sectionIndex].Body.GetChildNodes(NodeType.Any, false);
				var coloredNodes = colored.Sections[sectionIndex].Body.GetChildNodes(NodeType.Any, false);
				for (var index = 0; index < nodes.Count; index++)
				{
					// Only paragraphs at exactly the requested level start a group.
					if (HeadingLevel(nodes[index]) != headingLevel)
					{
						continue;
					}
					var heading = new HeadingWithChildren { Heading = nodes[index].GetText().Trim(), ChildrenContent = new Document() };
					var body = heading.ChildrenContent.FirstSection.Body;
					// The new Document starts with an empty paragraph, which is removed so the
					// body holds only the copied nodes.
					body.RemoveAllChildren();
					// The group ends at the next heading with a level number of headingLevel or
					// less. For example, with headingLevel 2, Heading 3 paragraphs, tables and
					// plain paragraphs join the group, while a Heading 1 or Heading 2 ends it.
					for (var child = index + 1; child < nodes.Count && !(HeadingLevel(nodes[child]) > 0 && HeadingLevel(nodes[child]) <= headingLevel); child++)
					{
						body.AppendChild(nodes[child].Clone(true));
						foreach (Run run in ((CompositeNode)coloredNodes[child]).GetChildNodes(NodeType.Run, true))
						{
							// The color index counts headings across all sections before this one
							// is added, so groups alternate: the first is Blue, the second Green,
							// the third Blue again.
							run.Font.Color = colors[headings.Count % colors.Length];
						}
					}
					headings.Add(heading);
				}
			}
			if (coloredDocumentFileName != null)
			{
				// The colored copy is written only when a file name is given, in the format its
				// extension names.
				colored.Save(coloredDocumentFileName);
			}
			return headings;
		}

		#endregion

		#region Properties and variables

		public void SetDocumentProperty(string propertyName, string propertyValue)
		{
			UnderlyingDocument.CustomDocumentProperties.Add(propertyName, propertyValue);
		}

		public void SetDocumentProperties(IDictionary<string, string> properties)
		{
			foreach (var property in properties)
			{
				SetDocumentProperty(property.Key, property.Value);
			}
		}

		public string ReadDocumentProperty(string propertyName)
		{
			// The null-conditional operator turns a missing property into null instead of an
			// exception.
			return UnderlyingDocument.CustomDocumentProperties[propertyName]?.ToString();
		}

		public void RemoveDocumentProperty(string propertyName)
		{
			UnderlyingDocument.CustomDocumentProperties.Remove(propertyName);
		}

		public void RemoveDocumentProperties(Func<string, SelectorResult> selector)
		{
			// The names are copied into a list first, so removing properties does not alter the
			// collection being walked.
			Select(UnderlyingDocument.CustomDocumentProperties.Select(property => property.Name).ToList(), selector, RemoveDocumentProperty);
		}

		public void UpdateDocumentProperties(string author, DateTime changeDate, bool setCreationDate = false)
		{
			UpdateDocumentProperties(author, changeDate, true, setCreationDate);
		}

		public void UpdateDocumentProperties(string author, DateTime changeDate, bool changeAuthor, bool setCreationDate = false)
		{
			var properties = UnderlyingDocument.BuiltInDocumentProperties;
			// LastSavedBy and LastSavedTime are always set. Author is set only with changeAuthor,
			// and CreatedTime only with setCreationDate.
			properties.LastSavedBy = author;
			properties.LastSavedTime = changeDate;
			if (changeAuthor)
			{
				properties.Author = author;
			}
			if (setCreationDate)
			{
				properties.CreatedTime = changeDate;
			}
		}

		public void SetVariable(string key, string value)
		{
			// Adds the variable, or overwrites its value when the key already exists.
			UnderlyingDocument.Variables[key] = value;
		}

		public void RemoveVariable(string key)
		{
			UnderlyingDocument.Variables.Remove(key);
		}

		public string ReadVariable(string key)
		{
			return UnderlyingDocument.Variables[key];
		}

		public bool ExistsVariable(string key)
		{
			return UnderlyingDocument.Variables.Contains(key);
		}

		public IDictionary<string, string> GetVariables()
		{
			// The result is a snapshot copy with the default string comparer, so lookups in it are
			// case-sensitive and later changes to the document do not reach it.
			return UnderlyingDocument.Variables.ToDictionary(variable => variable.Key, variable => variable.Value);
		}

		#endregion

		#region Fields

		public void UpdateField(Func<IFieldInfo, bool> selector)
		{
			// Every field the predicate accepts is updated; this overload has no way to stop
			// early.
			foreach (var field in Fields().Where(field => selector(field)))
			{
				field.Start.GetField().Update();
			}
		}

		public void UpdateFields(Func<IFieldInfo, SelectorResult> selector)
		{
			Select<FieldInfo>(Fields(), selector, field => field.Start.GetField().Update());
		}

		public void RemoveFields(Func<IFieldInfo, SelectorResult> selector)
		{
			RemoveFields(selector, false);
		}

		public void RemoveFields(Func<IFieldInfo, SelectorResult> selector, bool removeContent)
		{
			RemoveFields(selector, removeContent, false);
		}

		public void RemoveFields(Func<IFieldInfo, SelectorResult> selector, bool removeContent, bool deleteParagraphIfEmpty)
		{
			Select<FieldInfo>(Fields(), selector, field =>
			{
				// The parent is read before the field is removed, while the field is still
				// attached to it.
				var parent = field.GetParentNode();
				field.Remove(removeContent);
				// The paragraph goes only when asked and when its trimmed text is empty after the
				// field has left it.
				if (deleteParagraphIfEmpty && parent is Paragraph && parent.GetText().Trim().Length == 0)
				{
					parent.Remove();
				}
			});
		}

		#endregion

		#region Tables

		/// <summary>
		/// The row that holds the bookmarks named after the first dictionary's keys is the template:
		/// each dictionary gets a copy of it with the values in the bookmarked cells, then the
		/// template row is removed.
		/// </summary>
		public void FillTable(ICollection<IDictionary<string, object>> values)
		{
			var first = values.FirstOrDefault();
			// The template is the row holding the first key, in the first dictionary, that names
			// an existing bookmark. Later dictionaries do not affect this choice. An empty
			// collection, no matching bookmark, or a bookmark outside any table row leaves the
			// document untouched.
			var bookmark = first?.Keys.Select(key => UnderlyingDocument.Range.Bookmarks[key]).FirstOrDefault(found => found != null);
			var template = bookmark?.BookmarkStart.GetAncestor(NodeType.Row);
			if (template == null)
			{
				return;
			}
			foreach (var rowValues in values)
			{
				var row = (Row)template.Clone(true);
				// Each copy goes in before the template, so rows appear in dictionary order above
				// it. For example, [{Name:A,Qty:1},{Name:B,Qty:2}] gives rows A 1 and B 2, after
				// which the template row is removed.
				template.ParentNode.InsertBefore(row, template);
				foreach (var value in rowValues)
				{
					// The lookup is limited to the copied row's own bookmarks. A key without a
					// bookmark in the row is passed over, leaving that cell as it was in the
					// template.
					var cell = (Cell)row.Range.Bookmarks[value.Key]?.BookmarkStart.GetAncestor(NodeType.Cell);
					if (cell != null)
					{
						var paragraph = cell.FirstParagraph;
						cell.RemoveAllChildren();
						// The cell keeps only its first paragraph, emptied, so the bookmark
						// markers in it go too. The value becomes its only run with default font
						// formatting. Convert.ToString turns null into an empty string.
						paragraph.RemoveAllChildren();
						cell.AppendChild(paragraph);
						paragraph.AppendChild(new Run(UnderlyingDocument, Convert.ToString(value.Value)));
					}
				}
			}
			template.Remove();
		}

		public void ShowTable(params string[] bookmarkNames)
		{
			SetTablesHidden(bookmarkNames, false);
		}

		public void HideTable(params string[] bookmarkNames)
		{
			SetTablesHidden(bookmarkNames, true);
		}

		public void AutoFitAllTables()
		{
			foreach (Table table in UnderlyingDocument.GetChildNodes(NodeType.Table, true))
			{
				// Every table is resized, nested ones included, since the node search is deep.
				table.AutoFit(AutoFitBehavior.AutoFitToWindow);
				table.AllowAutoFit = true;
			}
		}

		#endregion

		#region Shapes

		public T FindNextNodeByType<T>(Node node) where T : class
		{
			// Pre-order puts a node's own descendants right after it, so those are searched first,
			// then everything later in the document. If nothing matches, the result is null.
			for (var next = node.NextPreOrder(UnderlyingDocument); next != null; next = next.NextPreOrder(UnderlyingDocument))
			{
				if (next is T)
				{
					return next as T;
				}
			}
			return null;
		}

		public T FindPreviousNodeByType<T>(Node node) where T : class
		{
			for (var previous = node.PreviousPreOrder(UnderlyingDocument); previous != null; previous = previous.PreviousPreOrder(UnderlyingDocument))
			{
				if (previous is T)
				{
					return previous as T;
				}
			}
			return null;
		}

		public Shape GetShapeFromBookmark(string bookmarkName)
		{
			var bookmark = UnderlyingDocument.Range.Bookmarks[bookmarkName];
			// The search is not limited to the bookmark's range; it returns the first shape
			// anywhere after the bookmark start.
			return bookmark == null ? null : FindNextNodeByType<Shape>(bookmark.BookmarkStart);
		}

		public Shape FindShapeByName(string name)
		{
			return FindShapesByName(name).FirstOrDefault();
		}

		public IEnumerable<Shape> FindShapesByName(string name)
		{
			// Names are matched exactly and case-sensitively. ToList fixes the set before callers
			// rename or change the shapes.
			return UnderlyingDocument.GetChildNodes(NodeType.Shape, true).Cast<Shape>().Where(shape => shape.Name == name).ToList();
		}

		public void UpdateImageShape(Shape imageShape, byte[] imageData)
		{
			// Only the image bytes change; the shape keeps its box size.
			imageShape.ImageData.ImageBytes = imageData;
		}

		/// <summary>
		/// The image is fitted into each shape's box keeping its aspect ratio, and made larger than its
		/// own size only when allowUpscaling.
		/// </summary>
		public void UpdateImageShapeByName(string shapeName, byte[] imageData, bool allowUpscaling)
		{
			foreach (var shape in FindShapesByName(shapeName))
			{
				UpdateImageShape(shape, imageData);
				var size = shape.ImageData.ImageSize;
				// The scale is the smaller of the width and height ratios, so the image fits the
				// box. For example, a 200×100 pt box and a 400×100 pt image give min(0.5, 1) =
				// 0.5, or 200×50. A 50×25 image gives a scale of 4, which is capped to 1 without
				// upscaling, leaving it at 50×25.
				var scale = Math.Min(shape.Width / size.WidthPoints, shape.Height / size.HeightPoints);
				if (!allowUpscaling)
				{
					scale = Math.Min(scale, 1);
				}
				shape.Width = size.WidthPoints * scale;
				shape.Height = size.HeightPoints * scale;
			}
		}

		public void RenameShapes(string oldName, string newName)
		{
			foreach (var shape in FindShapesByName(oldName))
			{
				shape.Name = newName;
			}
		}

		#endregion

		#region Clean-up

		public void RemoveEmptyParagraphs()
		{
			foreach (Paragraph paragraph in UnderlyingDocument.GetChildNodes(NodeType.Paragraph, true))
			{
				// A paragraph that holds a shape is kept, even though its text is blank.
				if (paragraph.GetText().Trim().Length == 0 && paragraph.GetChildNodes(NodeType.Shape, true).Count == 0)
				{
					paragraph.Remove();
				}
			}
		}

		public void UnCustomizeDocument()
		{
			UnCustomizeDocument(false);
		}

		/// <summary>Removes the variables and custom properties and turns every field into its result text.</summary>
		public void UnCustomizeDocument(bool removeBoockmarks)
		{
			UnderlyingDocument.Variables.Clear();
			UnderlyingDocument.CustomDocumentProperties.Clear();
			foreach (var field in Fields())
			{
				field.Remove(false);
			}
			if (removeBoockmarks)
			{
				// Takes every bookmark, hidden ones included.
				RemoveBookmarks(name => SelectorResult.Take);
			}
		}

		#endregion

		/// <summary>
		/// Hands each item to the selector: Take and TakeAndStop hand it on to take, TakeAndStop and
		/// Stop end the walk, Skip passes it over.
		/// </summary>
		private static void Select<T>(IEnumerable<T> items, Func<T, SelectorResult> selector, Action<T> take)
		{
			foreach (var item in items)
			{
				// The selector sees items in order, once each, and items after a stop are never
				// shown to it. For example, Skip, Take, TakeAndStop takes the second and third
				// items and ends the walk.
				var result = selector(item);
				if (result == SelectorResult.Take || result == SelectorResult.TakeAndStop)
				{
					take(item);
				}
				if (result == SelectorResult.TakeAndStop || result == SelectorResult.Stop)
				{
					return;
				}
			}
		}

		private static bool IsAncestor(Node ancestor, Node node)
		{
			// The check starts at the node's parent, so a node never counts as its own ancestor.
			for (var parent = node.ParentNode; parent != null; parent = parent.ParentNode)
			{
				if (parent == ancestor)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>The heading level of a paragraph (level 1 is HeadingStyles[0]); 0 for any other node.</summary>
		private static int HeadingLevel(Node node)
		{
			var paragraph = node as Paragraph;
			// IndexOf gives -1 for a style that is not a heading, so adding 1 yields 0. A style at
			// index 2 yields level 3.
			return paragraph == null ? 0 : DocumentFactory.HeadingStyles.IndexOf(paragraph.ParagraphFormat.StyleIdentifier) + 1;
		}

		/// <summary>Moves every heading by shift levels, kept within HeadingStyles.</summary>
		private static void ShiftHeadings(Document document, int shift)
		{
			foreach (Paragraph paragraph in document.GetChildNodes(NodeType.Paragraph, true))
			{
				var level = HeadingLevel(paragraph);
				if (level > 0)
				{
					// The new level is clamped to the range 1 to HeadingStyles.Count. For example,
					// level 2 with a shift of -3 gives -1, clamped to level 1; a level past the
					// last style is clamped to the last one.
					paragraph.ParagraphFormat.StyleIdentifier = DocumentFactory.HeadingStyles[Math.Max(1, Math.Min(DocumentFactory.HeadingStyles.Count, level + shift)) - 1];
				}
			}
		}

		private IEnumerable<FieldInfo> Fields()
		{
			// Each field start, nested ones included, yields one FieldInfo in document order. The
			// sequence is lazy, so nodes are read as the caller enumerates.
			return UnderlyingDocument.GetChildNodes(NodeType.FieldStart, true).Cast<FieldStart>().Select(start => new FieldInfo(start));
		}

		private void AtEnd(Action<DocumentBuilder> write)
		{
			var builder = new DocumentBuilder(UnderlyingDocument);
			// A fresh builder per call means font settings such as Bold never carry over from one
			// append to the next.
			builder.MoveToDocumentEnd();
			write(builder);
		}

		private void AtBookmark(string bookmarkStartName, string bookmarkEndName, Action<DocumentBuilder> write)
		{
			var bookmarkInfo = new BookmarkInfo(UnderlyingDocument, bookmarkStartName, bookmarkEndName);
			if (bookmarkInfo.BookmarkFound)
			{
				var builder = new DocumentBuilder(UnderlyingDocument);
				// Writing at EndNode puts the new content just before it. A missing bookmark
				// writes nothing and raises no error.
				builder.MoveTo(bookmarkInfo.EndNode);
				write(builder);
			}
		}

		private static void WriteText(DocumentBuilder builder, string text, bool bold, bool italic)
		{
			// Bold and Italic are set on every call, so false explicitly turns them off for this
			// text.
			builder.Bold = bold;
			builder.Italic = italic;
			builder.Write(text);
		}

		/// <summary>The heading gets a paragraph of its own; what follows goes on in a new one.</summary>
		private void WriteHeading(DocumentBuilder builder, string text, int level)
		{
			// Reusing the current paragraph when the cursor is at its start avoids leaving an
			// empty paragraph before the heading.
			var heading = IsAtParagraphStart(builder) ? builder.CurrentParagraph : builder.InsertParagraph();
			builder.InsertParagraph();
			CreateHeading(heading, text, level);
		}

		/// <summary>One bulleted paragraph for each item; what follows goes on in a plain paragraph.</summary>
		private static void WriteList(DocumentBuilder builder, IEnumerable<string> items)
		{
			// A break comes first unless the cursor is at a paragraph start, so the bullet is not
			// applied to text already in that paragraph.
			if (!IsAtParagraphStart(builder))
			{
				builder.InsertParagraph();
			}
			builder.ListFormat.ApplyBulletDefault();
			foreach (var item in items)
			{
				builder.Write(item);
				builder.InsertParagraph();
			}
			// The last break leaves the builder in a fresh paragraph that still has the bullet, so
			// its numbering is removed. For example, items "a" and "b" give two bulleted
			// paragraphs followed by one plain empty paragraph.
			builder.ListFormat.RemoveNumbers();
		}

		private static bool IsAtParagraphStart(DocumentBuilder builder)
		{
			// Aspose.Words reports CurrentNode as null at a paragraph's end. An empty paragraph,
			// whose FirstChild is also null, therefore counts as at its start, as in a brand-new
			// document.
			return builder.CurrentNode == builder.CurrentParagraph.FirstChild;
		}

		private void SetBookmarkContentHidden(string bookmarkStartName, string bookmarkEndName, bool hidden)
		{
			var bookmarkInfo = new BookmarkInfo(UnderlyingDocument, bookmarkStartName, bookmarkEndName);
			// Only runs between StartNode and EndNode change. Paragraph marks and other non-run
			// nodes in the range keep their visibility.
			for (var node = bookmarkInfo.StartNode; node != null && node != bookmarkInfo.EndNode; node = node.NextPreOrder(UnderlyingDocument))
			{
				var run = node as Run;
				if (run != null)
				{
					run.Font.Hidden = hidden;
				}
			}
		}

		private void SetTablesHidden(IEnumerable<string> bookmarkNames, bool hidden)
		{
			foreach (var name in bookmarkNames)
			{
				var table = UnderlyingDocument.Range.Bookmarks[name]?.BookmarkStart.GetAncestor(NodeType.Table);
				// A name with no bookmark, or with a bookmark outside any table, gives an empty
				// collection and is passed over.
				foreach (Run run in table?.GetChildNodes(NodeType.Run, true) ?? new NodeCollection())
				{
					run.Font.Hidden = hidden;
				}
			}
		}
	}
}
