/*
 * Checks the smaller rules behind the document operations: BookmarkInfo argument checks and the
 * range it finds between two bookmarks, writes to a missing bookmark doing nothing, the four
 * SelectorResult answers, fields lacking a code or a result, and list joining in
 * DocumentFactory.RepairLists. The tests reuse the DocumentTests helpers for setup and for reading
 * paragraphs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aspose.Words;
using Aspose.Words.Fields;
using Aspose.Words.Tables;
using Xunit;

namespace Ixtevo.Objectif.Components.DocumentComposerComponent.DocumentComposer.Tests
{
	/// <summary>The rules that the document operations rest on.</summary>
	public class RuleTests
	{
		[Fact]
		public void BookmarkInfoChecksItsArgumentsAndFindsRanges()
		{
			var document = DocumentTests.WithBookmarks("a", "b");
			var doc = document.UnderlyingDocument;
			// Arguments are the document, then the start and end bookmark names; a null argument
			// throws ArgumentNullException and an empty name throws ArgumentException.
			Assert.Throws<ArgumentNullException>(() => new BookmarkInfo(null, "a", "a"));
			Assert.Throws<ArgumentNullException>(() => new BookmarkInfo(doc, null, "a"));
			Assert.Throws<ArgumentNullException>(() => new BookmarkInfo(doc, "a", null));
			Assert.Throws<ArgumentException>(() => new BookmarkInfo(doc, "", "a"));
			Assert.Throws<ArgumentException>(() => new BookmarkInfo(doc, "a", ""));
			// A missing name is not an error; it only leaves BookmarkFound false.
			Assert.False(new BookmarkInfo(doc, "a", "missing").BookmarkFound);
			// Writing to a missing bookmark is expected to change nothing and throw nothing, as
			// the unchanged text shows.
			document.AppendTextToBookmark("missing", "x");
			document.ReplaceBookmarkContent("missing", "x");
			Assert.Equal("Before a-text b-text", doc.GetText().Trim());
			// The range between two bookmarks runs from a's end to b's start, covering only the
			// space between them.
			var between = new BookmarkInfo(doc, "a", "b");
			Assert.Same(doc.Range.Bookmarks["a"].BookmarkEnd, between.StartNode);
			Assert.Same(doc.Range.Bookmarks["b"].BookmarkStart, between.EndNode);
			// Replacing between a and b swaps that space for "-".
			document.ReplaceBookmarkContent("a", "b", "-");
			Assert.Equal("Before a-text-b-text", doc.GetText().Trim());
		}

		[Fact]
		public void SelectorAnswersTakeSkipStopAndTakeAndStop()
		{
			var document = DocumentTests.WithBookmarks("a", "b", "c", "d", "e");
			// a is skipped, b is taken, c is taken and stops the walk, so d and e stay.
			document.RemoveBookmarks(name => name == "a" ? SelectorResult.Skip : name == "c" ? SelectorResult.TakeAndStop : SelectorResult.Take);
			// Stop on the first bookmark ends the call before anything is removed.
			document.RemoveBookmarks(name => SelectorResult.Stop);
			Assert.Equal(new[] { true, false, false, true, true }, new[] { "a", "b", "c", "d", "e" }.Select(document.DoesBookmarkExist));
		}

		[Fact]
		public void FieldWithEmptyCodeOrResultIsReadAndRemoved()
		{
			var document = new DocumentFactory().OpenNewTextDocument();
			var doc = document.UnderlyingDocument;
			var paragraph = doc.FirstSection.Body.FirstParagraph;
			// Hand-built fields: the first has a result but no code, the second a code but no
			// result.
			foreach (var node in new Node[] { new FieldStart(doc), new FieldSeparator(doc), new Run(doc, "result"), new FieldEnd(doc), new FieldStart(doc), new Run(doc, "DOCVARIABLE x"), new FieldSeparator(doc), new FieldEnd(doc) })
			{
				paragraph.AppendChild(node);
			}
			var fields = new List<string>();
			document.UpdateField(field =>
			{
				fields.Add(field.FieldCode + "|" + field.FieldResult);
				return false;
			});
			Assert.Equal(new[] { "|result", "DOCVARIABLE x|" }, fields);
			// Removing both fields keeps only the first field's result text.
			document.RemoveFields(field => SelectorResult.Take);
			Assert.Equal("result\r", paragraph.GetText());
		}

		[Fact]
		public void RepairListsJoinsOnlyDirectlyFollowingListParagraphs()
		{
			var document = new DocumentFactory().OpenNewTextDocument();
			document.AppendList(new[] { "one" });
			document.AppendList(new[] { "two" });
			document.AppendList(new[] { "three" });
			var paragraphs = DocumentTests.Paragraphs(document);
			// An empty table now stands between the first and second list paragraphs.
			paragraphs[0].ParentNode.InsertAfter(new Table(document.UnderlyingDocument), paragraphs[0]);
			// Only directly adjacent list paragraphs are joined: two and three end up sharing one
			// list, while the table keeps one apart.
			DocumentFactory.RepairLists(document);
			Assert.NotSame(paragraphs[0].ListFormat.List, paragraphs[1].ListFormat.List);
			Assert.Same(paragraphs[1].ListFormat.List, paragraphs[2].ListFormat.List);
		}
	}
}
