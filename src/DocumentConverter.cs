/*
 * Converts a Word-format document into HTML or PDF held in a new MemoryStream. The input can be
 * bytes, a stream or an already loaded ITextDocument. Raw inputs are loaded through
 * DocumentFactory, so invisible bookmarks are removed before saving.
 */
using System.IO;
using System.Linq;
using Aspose.Words;

namespace Ixtevo.Objectif.Components.DocumentComposerComponent.DocumentComposer
{
	public static class DocumentConverter
	{
		public static byte[] ToHtml(byte[] sourceDocument)
		{
			// ToArray copies the whole buffer whatever the stream's current position is.
			var memoryStream = ToHtml(new MemoryStream(sourceDocument));
			return memoryStream.ToArray();
		}

		public static MemoryStream ToHtml(Stream sourceDocument)
		{
			var tdf = new DocumentFactory();
			var textDocument = tdf.LoadTextDocument(sourceDocument);
			var htmlMemoryStream = new MemoryStream();
			textDocument.UnderlyingDocument.Save(htmlMemoryStream, SaveFormat.Html);
			return htmlMemoryStream;
		}

		public static MemoryStream ToPdf(Stream sourceDocument)
		{
			var tdf = new DocumentFactory();
			var textDocument = tdf.LoadTextDocument(sourceDocument);
			var pdfMemoryStream = new MemoryStream();
			// Fields are updated before PDF output so that computed results are refreshed in the
			// rendered file; the HTML path skips this step.
			textDocument.UnderlyingDocument.UpdateFields();
			textDocument.UnderlyingDocument.Save(pdfMemoryStream, SaveFormat.Pdf);
			return pdfMemoryStream;
		}

		public static MemoryStream ToPdf(ITextDocument textDocument)
		{
			var pdfMemoryStream = new MemoryStream();
			textDocument.UnderlyingDocument.UpdateFields();
			textDocument.UnderlyingDocument.Save(pdfMemoryStream, SaveFormat.Pdf);
			return pdfMemoryStream;
		}
	}
}
