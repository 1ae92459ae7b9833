/*
 * Resolves one or two named bookmarks in an Aspose.Words document into a pair of boundary nodes,
 * and answers whether a given node is one of those bookmarks' markers or an ancestor of one. The
 * constructor does every lookup. If either name is unknown, BookmarkFound is false and the private
 * bookmark properties stay null, so the four query methods can be used only after BookmarkFound
 * has been checked.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Aspose.Words;

namespace Ixtevo.Objectif.Components.DocumentComposerComponent.DocumentComposer
{
	public class BookmarkInfo
	{
		public Node StartNode { get; private set; }
		public Node EndNode { get; private set; }
		public bool BookmarkFound { get; private set; }
		
		/// <summary>
		/// Start bookmark (BookmarkStart)
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
		private Bookmark StartBookmark { get; set; }

		/// <summary>
		/// End bookmark (could be the same of StartBookmark)
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
		private Bookmark EndBookmark { get; set; }

		public BookmarkInfo(Document document, string bookmarkStartName, string bookmarkEndName)
		{
			if (document == null)
			{
				throw new ArgumentNullException("document");
			}
			if (bookmarkStartName == null)
			{
				throw new ArgumentNullException("bookmarkStartName");
			}
			if (string.IsNullOrEmpty(bookmarkStartName))
			{
				throw new ArgumentException("Parameter must not be empty", "bookmarkStartName");
			}
			if (bookmarkEndName == null)
			{
				throw new ArgumentNullException("bookmarkEndName");
			}
			if (string.IsNullOrEmpty(bookmarkEndName))
			{
				throw new ArgumentException("Parameter must not be empty", "bookmarkEndName");
			}

			//bookmarkStartName == bookmarkEndName => use complete bookmark
			//bookmarkStartName != bookmarkEndName => only use half of bookmark (bookmark start and end point might not be the same)
			bool singleBookmark = bookmarkStartName.Equals(bookmarkEndName);

			// An unknown name yields null here, and the next steps record that in BookmarkFound
			// instead of throwing.
			Bookmark startBookmark = document.Range.Bookmarks[bookmarkStartName];
			Bookmark endBookmark = singleBookmark ? startBookmark : document.Range.Bookmarks[bookmarkEndName];

			BookmarkFound = (startBookmark != null && endBookmark != null);

			if (BookmarkFound)
			{
				// With one name the range spans the whole bookmark, from its BookmarkStart to its
				// BookmarkEnd. With two names it is the gap between them. For example, names "A"
				// and "B" give StartNode = A.BookmarkEnd and EndNode = B.BookmarkStart.
				StartNode = !singleBookmark ? startBookmark.BookmarkEnd : startBookmark.BookmarkStart;
				EndNode   = !singleBookmark ?   endBookmark.BookmarkStart : endBookmark.BookmarkEnd;
				StartBookmark = startBookmark;
				EndBookmark = endBookmark;
			}
		}

		public bool DoesNodeBelongToBookmarkStart(Node node)
		{
			return StartBookmark.BookmarkStart == node || StartBookmark.BookmarkEnd == node;
		}

		public bool DoesNodeBelongToBookmarkEnd(Node node)
		{
			return EndBookmark.BookmarkStart == node || EndBookmark.BookmarkEnd == node;
		}

		public bool IsParentOfBookmarkStart(Node node)
		{
			return this.IsParentNode(node, this.StartBookmark.BookmarkStart) || this.IsParentNode(node, this.StartBookmark.BookmarkEnd);
		}

		public bool IsParentOfBookmarkEnd(Node node)
		{
			return this.IsParentNode(node, this.EndBookmark.BookmarkStart) || this.IsParentNode(node, this.EndBookmark.BookmarkEnd);
		}

		private bool IsParentNode(Node parentNode, Node childNode)
		{
			bool isParentNode = false;
			// Walks up from childNode and compares each ancestor with parentNode. The child itself
			// is never compared, so a node does not count as its own parent. Reaching the root
			// without a match returns false.
			for (Node node = childNode; node.ParentNode != null; node = node.ParentNode)
			{
				if (node.ParentNode == parentNode)
				{
					isParentNode = true;
					break;
				}
			}

			return isParentNode;
		}
	}
}
