/*
 * Pairs a heading text with a separate Document holding the content beneath it, and renders that
 * content as an RTF string on demand.
 */
using System.IO;
using Aspose.Words;

namespace Ixtevo.Objectif.Components.DocumentComposerComponent.DocumentComposer
{
	public class HeadingWithChildren
	{
		public string Heading { get; set; }
		
		public Document ChildrenContent { get; set; }

		public string ChildrenContentRtf
		{
			get
			{
				if (this.ChildrenContent == null) return null;
				using (var memoryStream = new MemoryStream())
				{
					this.ChildrenContent.Save(memoryStream, SaveFormat.Rtf);
					// Rewinding is needed because Save leaves the position after the written data.
					// A null ChildrenContent yields null rather than an empty string.
					memoryStream.Seek(0, SeekOrigin.Begin);
					using (var reader = new StreamReader(memoryStream))
					{
						return reader.ReadToEnd();
					}
				}
			}
		}
	}
}
