/*
 * Creates ITextDocument instances from a file name, bytes, a stream, an RTF string or from
 * scratch, and offers a static helper that rejoins split lists. Each load path ends in the
 * TextDocument constructor followed by RemoveInvisibleBookmarks, so loaded documents arrive
 * already stripped of those bookmarks. The byte and RTF overloads wrap their input in a
 * MemoryStream and delegate to the stream overload. Only OpenNewTextDocument skips bookmark
 * removal.
 */
using Aspose.Words;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Ixtevo.Objectif.Components.DocumentComposerComponent.DocumentComposer
{
	// ReSharper disable once InconsistentNaming		
	public class DocumentFactory : IDocumentFactory
	{
		/// <summary>
		/// Index 0 is Heading1 and index 8 is Heading9; per the inline note, unused levels must
		/// stay at the end of the list.
		/// </summary>
		public static readonly List<StyleIdentifier> HeadingStyles = new List<StyleIdentifier>
		{
			StyleIdentifier.Heading1, //not used heading levels must be at the end of the list
			StyleIdentifier.Heading2,
			StyleIdentifier.Heading3,
			StyleIdentifier.Heading4,
			StyleIdentifier.Heading5,
			StyleIdentifier.Heading6,
			StyleIdentifier.Heading7,
			StyleIdentifier.Heading8,
			StyleIdentifier.Heading9,
		};

		public ITextDocument LoadTextDocument(string fileName)
		{
			if (fileName == null)
			{
				throw new ArgumentNullException("fileName");
			}

			var textDocument = new TextDocument(fileName);
			((ITextDocument)textDocument).RemoveInvisibleBookmarks();

			return textDocument;
		}

		public ITextDocument LoadTextDocument(byte[] document)
		{
			if (document == null)
			{
				throw new ArgumentNullException("document");
			}

			ITextDocument textDocument;
			// Loading completes inside the using block, before the byte-backed stream is disposed.
			using (var documentMemoryStream = new MemoryStream(document))
			{
				textDocument = LoadTextDocument(documentMemoryStream);
			}

			return textDocument;
		}

		public ITextDocument LoadTextDocument(Stream document)
		{
			if (document == null)
			{
				throw new ArgumentNullException("document");
			}

			var textDocument = new TextDocument(document);
			((ITextDocument)textDocument).RemoveInvisibleBookmarks();

			return textDocument;
		}

		public ITextDocument LoadTextDocumentFromRTFString(string rtfContent)
		{
			using (var memory = new MemoryStream())
			{
				// Flush moves the writer's buffered text into memory before the stream is handed
				// to the loader.
				var writer = new StreamWriter(memory);
				writer.Write(rtfContent);
				writer.Flush();
				var doc = LoadTextDocument(memory);
				// Only documents that contain lists are rebuilt through RebuildRtf; others are
				// returned exactly as loaded.
				if (doc.UnderlyingDocument.Lists.Count > 0)
				{
					doc = doc.RebuildRtf();
				}
				return doc;
			}
		}

		/// <summary>
		///		This function makes sure that multi page lists which are split by a page break are continued.
		///		Each list paragraph that directly follows another list paragraph is assigned the list of its predecessor.
		/// </summary>
		/// <param name="textDocument"></param>
		public static void RepairLists(ITextDocument textDocument)
		{
			var concreteTextDocument = textDocument as TextDocument;
			// Any other ITextDocument implementation is left untouched.
			if (concreteTextDocument == null || concreteTextDocument.UnderlyingDocument == null) return;

			foreach (var paragraph in concreteTextDocument.UnderlyingDocument.GetChildNodes(NodeType.Paragraph, true).Cast<Paragraph>())
			{
				// The loop runs in document order, so in a run of consecutive list items each one
				// takes its predecessor's already-relinked list. As a result, the whole run ends
				// up sharing the first item's list.
				if (paragraph.IsListItem && paragraph.PreviousSibling is Paragraph && ((Paragraph)paragraph.PreviousSibling).IsListItem)
				{
					paragraph.ListFormat.List = ((Paragraph)paragraph.PreviousSibling).ListFormat.List;
				}
			}
		}

		public ITextDocument OpenNewTextDocument()
		{
			return new TextDocument();
		}
	}
}
