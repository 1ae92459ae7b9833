using System.IO;
using Aspose.Words;

namespace Ixtevo.Objectif.Components.DocumentComposerComponent.DocumentComposer.Examples
{
	/// <summary>
	/// Composes a small document through DocumentFactory (a heading, text, a bookmark filled, a
	/// variable shown by a field) and saves it as .docx, .rtf and .pdf into the folder given.
	/// </summary>
	internal static class Program
	{
		private static void Main(string[] args)
		{
			var folder = args.Length > 0 ? args[0] : ".";
			Directory.CreateDirectory(folder);
			var document = new DocumentFactory().OpenNewTextDocument();
			var doc = document.UnderlyingDocument;
			document.AppendHeading("Offer", 1);
			document.AppendText("Dear ");
			var paragraph = doc.LastSection.Body.LastParagraph;
			paragraph.AppendChild(new BookmarkStart(doc, "Customer"));
			paragraph.AppendChild(new BookmarkEnd(doc, "Customer"));
			document.ReplaceBookmarkContent("Customer", "Ann Smith");
			document.AppendParagraphBreak();
			document.AppendText("Offer number: ", true, false);
			var builder = new DocumentBuilder(doc);
			builder.MoveToDocumentEnd();
			builder.InsertField("DOCVARIABLE OfferNumber", "");
			document.SetVariable("OfferNumber", "2026-001");
			document.UpdateFields(field => SelectorResult.Take);
			foreach (var extension in new[] { ".docx", ".rtf", ".pdf" })
			{
				document.SaveAs(Path.Combine(folder, "offer" + extension));
			}
		}
	}
}
