// Stand-in for Aspose.Words (paid, not served here): the document with its variables, properties
// and protection, loading and saving through Formats. It holds no licence; see README.md.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Aspose.Words.Fields;
using Aspose.Words.Lists;

namespace Aspose.Words
{
	public enum SaveFormat { Doc, Docx, Dot, Dotx, Odt, Ott, Rtf, Html, Pdf }

	public enum ProtectionType { NoProtection, ReadOnly }

	public enum ImportFormatMode { KeepSourceFormatting, KeepDifferentStyles }

	public class Document : CompositeNode
	{
		public Document() : base(null)
		{
			var section = (Section)AppendChild(new Section(this));
			section.AppendChild(new Body(this));
			section.Body.AppendChild(new Paragraph(this));
		}

		public Document(string fileName) : base(null)
		{
			using (var stream = File.OpenRead(fileName))
			{
				Load(stream);
			}
		}

		/// <summary>Reads the stream from its start, whatever its position.</summary>
		public Document(Stream stream) : base(null)
		{
			Load(stream);
		}

		internal Document(bool empty) : base(null)
		{
		}

		public VariableCollection Variables { get; } = new VariableCollection();

		public CustomDocumentProperties CustomDocumentProperties { get; } = new CustomDocumentProperties();

		public BuiltInDocumentProperties BuiltInDocumentProperties { get; } = new BuiltInDocumentProperties();

		public ListCollection Lists { get; } = new ListCollection();

		public ProtectionType ProtectionType { get; private set; }

		public bool TrackRevisions { get; set; }

		/// <summary>
		/// Returns a new list on each read, a snapshot of the sections at that moment. Aspose.Words
		/// returns a live SectionCollection instead.
		/// </summary>
		public List<Section> Sections => Children.Cast<Section>().ToList();

		public Section FirstSection => First<Section>();

		public Section LastSection => Sections.LastOrDefault();

		public void Protect(ProtectionType type)
		{
			ProtectionType = type;
		}

		public void UpdateFields()
		{
			foreach (FieldStart start in GetChildNodes(NodeType.FieldStart, true))
			{
				start.GetField().Update();
			}
		}

		/// <summary>Chooses the format by the file name's extension.</summary>
		public void Save(string fileName)
		{
			using (var stream = File.Create(fileName))
			{
				Save(stream, (SaveFormat)Enum.Parse(typeof(SaveFormat), Path.GetExtension(fileName).TrimStart('.'), true));
			}
		}

		public void Save(Stream stream, SaveFormat saveFormat) => Formats.Save(this, stream, saveFormat);

		private void Load(Stream stream)
		{
			stream.Seek(0, SeekOrigin.Begin);
			Formats.Load(this, new StreamReader(stream).ReadToEnd());
		}
	}

	/// <summary>Document variables; names are case-insensitive, a missing one reads as null.</summary>
	public class VariableCollection : IEnumerable<KeyValuePair<string, string>>
	{
		private readonly SortedDictionary<string, string> variables = new SortedDictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public string this[string name]
		{
			get { return variables.TryGetValue(name, out var value) ? value : null; }
			set { variables[name] = value ?? ""; }
		}

		public bool Contains(string name) => variables.ContainsKey(name);

		public void Remove(string name) => variables.Remove(name);

		public void Clear() => variables.Clear();

		public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => variables.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class DocumentProperty
	{
		internal DocumentProperty(string name, object value)
		{
			Name = name;
			Value = value;
		}

		public string Name { get; }

		public object Value { get; }

		public override string ToString() => Convert.ToString(Value);
	}

	public class CustomDocumentProperties : IEnumerable<DocumentProperty>
	{
		private readonly List<DocumentProperty> properties = new List<DocumentProperty>();

		public DocumentProperty this[string name] => properties.FirstOrDefault(property => string.Equals(property.Name, name, StringComparison.OrdinalIgnoreCase));

		public DocumentProperty Add(string name, string value)
		{
			Remove(name);
			properties.Add(new DocumentProperty(name, value));
			return this[name];
		}

		public void Remove(string name) => properties.Remove(this[name]);

		public void Clear() => properties.Clear();

		public IEnumerator<DocumentProperty> GetEnumerator() => properties.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class BuiltInDocumentProperties
	{
		public string Author { get; set; }

		public string LastSavedBy { get; set; }

		public DateTime LastSavedTime { get; set; }

		public DateTime CreatedTime { get; set; }

		/// <summary>The built-in property of that name, or null.</summary>
		public DocumentProperty this[string name]
		{
			get
			{
				var property = GetType().GetProperty(name);
				return property == null ? null : new DocumentProperty(name, property.GetValue(this));
			}
		}
	}

	/// <summary>The stand-in holds no licence and grants none: applying one always fails.</summary>
	public class License
	{
		public void SetLicense(string licenseName)
		{
			// Aspose.Words' License.SetLicense applies the licence file it is given and throws
			// only when that file cannot be found or is invalid; this stub refuses every name.
			throw new InvalidOperationException("The Aspose.Words stand-in grants no licence: " + licenseName + " is refused.");
		}
	}
}
