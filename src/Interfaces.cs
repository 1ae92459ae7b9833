/*
 * Declares the contract for composing word-processing documents: a factory that returns
 * ITextDocument instances, and the editing surface those instances offer. A document can come from
 * a path, bytes, a stream, an RTF string or a blank start. Most editing members come in groups
 * that target no bookmark, one bookmark name, or a start and end bookmark pair. Several members
 * take selector delegates so callers decide per bookmark, property or field. UnderlyingDocument
 * exposes the Aspose.Words Document, and the Node-based members work on that same node tree.
 */
using Aspose.Words;
using Aspose.Words.Drawing;
using System;
using System.Collections.Generic;
using System.IO;

namespace Ixtevo.Objectif.Components.DocumentComposerComponent.DocumentComposer
{
    /// <summary>
    /// Target format for GetDocumentAsByteArray, GetDocumentAsStream and CopyTo; these eight
    /// members are the formats those calls can be asked for.
    /// </summary>
    public enum FileFormat
    {
        Doc,
        Docx,
        Dot,
        Dotx,
        Odt,
        Ott,
        Rtf,
        Pdf
    }

    /// <summary>
    /// Return type of the selector delegates that RemoveBookmarks and RemoveDocumentProperties call
    /// with a name, and that UpdateFields and RemoveFields call with an IFieldInfo.
    /// </summary>
    public enum SelectorResult
    {
        Take,
        TakeAndStop,
        Skip,
        Stop
    }

    /// <summary>
    /// Every member returns an ITextDocument; the byte-array and stream overloads let callers load
    /// a document that has no file path.
    /// </summary>
    public interface IDocumentFactory
    {
        ITextDocument LoadTextDocument(string fileName);
        ITextDocument LoadTextDocument(byte[] document);

        ITextDocument LoadTextDocument(Stream document);

        ITextDocument LoadTextDocumentFromRTFString(string rtfContent);
        ITextDocument OpenNewTextDocument();
    }

    /// <summary>
    /// Read-only view of a field handed to the field selectors, giving its code and its current
    /// result as text.
    /// </summary>
    public interface IFieldInfo
    {
        string FieldCode { get; }
        string FieldResult { get; }
    }

    /// <summary>
    /// Members such as CreateHeading, InsertDocument, RemoveNodes and FindShapeByName take or
    /// return nodes of the tree behind UnderlyingDocument, so they can be mixed with direct
    /// Aspose.Words calls on that Document.
    /// </summary>
    public interface ITextDocument
    {
        string HierarchicalDocumentName { get; set; }

        void Save();

        void SaveAs(string fileName);
        
        void Protect();

        string GetProtectionTypeAsString();

        /// <summary>
        /// Returns the document in the given format as a byte array; GetDocumentAsStream returns a
        /// stream, and CopyTo writes into a stream the caller supplies.
        /// </summary>
        byte[] GetDocumentAsByteArray(FileFormat format);

        Stream GetDocumentAsStream(FileFormat format);

        void CopyTo(Stream destinationStream, FileFormat format);

        void ClearBookmarkContent(string bookmarkName);

        /// <summary>
        /// Overloads with a start and an end name address content between two bookmarks, while
        /// single-name overloads address one bookmark; the same pairing recurs in the Append, Show,
        /// Hide and Replace groups below.
        /// </summary>
        void ClearBookmarkContent(string bookmarkStartName, string bookmarkEndName);

        void RenameBookmark(string oldName, string newName);

        void RemoveBookmark(string bookmarkName);

        void RemoveBookmarks(Func<string, SelectorResult> selector);

        void AppendDocument(string fileName, bool insertPageBreak);

        void AppendDocument(ITextDocument document, bool insertPageBreak);

        void AppendDocumentToBookmark(string bookmarkName, string fileName, bool insertPageBreak);

        void AppendDocumentToBookmark(string bookmarkStartName, string bookmarkEndName, string fileName, bool insertPageBreak);

        void AppendDocumentToBookmark(string bookmarkName, ITextDocument document, bool insertPageBreak);

        void AppendDocumentToBookmark(string bookmarkStartName, string bookmarkEndName, ITextDocument document, bool insertPageBreak);

        /// <summary>
        /// Each of the four spacing values is nullable, so a caller can pass some of them and leave
        /// the others null.
        /// </summary>
        void AppendDocumentContentWithoutBreaksToBookmark(string bookmarkName, ITextDocument document, int headingLevelShift, double? leftIndent, double? rightIndent, double? spaceBefore, double? spaceAfter);

        void AppendDocumentContentWithoutBreaksToBookmark(string bookmarkName, ITextDocument document, int headingLevelShift);

        void AppendParagraphBreak();

        void AppendParagraphBreakToBookmark(string bookmarkName);

        void AppendParagraphBreakToBookmark(string bookmarkStartName, string bookmarkEndName);

        void AppendLineBreak();

        void AppendLineBreakToBookmark(string bookmarkName);

        void AppendLineBreakToBookmark(string bookmarkStartName, string bookmarkEndName);

        void AppendPageBreak();

        void AppendPageBreakToBookmark(string bookmarkName);

        void AppendPageBreakToBookmark(string bookmarkStartName, string bookmarkEndName);

        void AppendHeading(string text, int level);

        void AppendHeadingToBookmark(string bookmarkName, string text, int level);

        void AppendHeadingToBookmark(string bookmarkStartName, string bookmarkEndName, string text, int level);

        void AppendText(string text, bool bold, bool italic);

        void AppendTextToBookmark(string bookmarkName, string text, bool bold, bool italic);

        void AppendTextToBookmark(string bookmarkStartName, string bookmarkEndName, string text, bool bold, bool italic);

        void AppendText(string text);

        void AppendTextToBookmark(string bookmarkName, string text);

        void AppendTextToBookmark(string bookmarkStartName, string bookmarkEndName, string text);

        void AppendList(IEnumerable<string> items);

        void AppendListToBookmark(string bookmarkName, IEnumerable<string> items);

        void AppendListToBookmark(string bookmarkStartName, string bookmarkEndName, IEnumerable<string> items);

        void AppendPicture(string fileName);

        void AppendPictureToBookmark(string bookmarkName, string fileName);

        void AppendPictureToBookmark(string bookmarkStartName, string bookmarkEndName, string fileName);

        void RemoveDocumentProperty(string propertyName);

        void RemoveDocumentProperties(Func<string, SelectorResult> selector);

        void SetDocumentProperties(IDictionary<string, string> properties);

        void SetDocumentProperty(string propertyName, string propertyValue);

        string ReadDocumentProperty(string propertyName);

        void SetVariable(string key, string value);

        void RemoveVariable(string key);

        string ReadVariable(string key);

        bool ExistsVariable(string key);

        IDictionary<string, string> GetVariables();

        /// <summary>
        /// UpdateField decides with a plain bool per field, while UpdateFields and the RemoveFields
        /// overloads use SelectorResult; the RemoveFields overloads add removeContent and then
        /// deleteParagraphIfEmpty as further flags.
        /// </summary>
        void UpdateField(Func<IFieldInfo, bool> selector);

        void UpdateFields(Func<IFieldInfo, SelectorResult> selector);

        void RemoveFields(Func<IFieldInfo, SelectorResult> selector);

        void RemoveFields(Func<IFieldInfo, SelectorResult> selector, bool removeContent);

        void RemoveFields(Func<IFieldInfo, SelectorResult> selector, bool removeContent, bool deleteParagraphIfEmpty);

        void FillTable(ICollection<IDictionary<string, object>> values);

        void ShowTable(params string[] bookmarkNames);

        void HideTable(params string[] bookmarkNames);
        void ShowBookmarkContent(string bookmarkName);

        void ShowBookmarkContent(string bookmarkStartName, string bookmarkEndName);

        void HideBookmarkContent(string bookmarkName);

        void HideBookmarkContent(string bookmarkStartName, string bookmarkEndName);

        void ReplaceBookmarkContent(string bookmarkName, string text);

        void ReplaceBookmarkContent(string bookmarkName, string text, int headingLevelShift);

        void ReplaceBookmarkContent(string bookmarkStartName, string bookmarkEndName, string text);

        void ReplaceBookmarkContent(string bookmarkStartName, string bookmarkEndName, string text, int headingLevelShift);

        int GetPrecedingHeadingLevel(string bookmarkName);

        bool TrackRevision { get; set; }

        Document UnderlyingDocument { get; }

        void RemoveEmptyParagraphs();

        void CreateHeading(Paragraph parent, string text, int level);

        /// <summary>
        /// Returns a Node of the underlying tree, as RemoveNodes and the RemoveBookmarkAndContent
        /// overloads do.
        /// </summary>
        Node InsertDocument(Paragraph insertIntoParagraph, ITextDocument srcTextDocument);

        void UpdateHeadingStyles(int headingStyleShift);

        Node RemoveBookmarkAndContent(string bookmarkName);
        Node RemoveBookmarkAndContent(BookmarkStart bookmarkStart, BookmarkEnd bookmarkEnd);

        void RemoveBookmarkContent(string bookmarkName);

        Node RemoveNodes(Node start, Node end, bool includeStartEnd);

        /// <summary>
        /// Byte-array counterparts of the file-name AppendPictureToBookmark overloads, for image
        /// data held in memory.
        /// </summary>
        void AppendPictureToBookmark(string bookmarkName, byte[] imageData);

        void AppendPictureToBookmark(string bookmarkStartName, string bookmarkEndName, byte[] imageData);

        void RemoveInvisibleBookmarks();

        Shape GetShapeFromBookmark(string bookmarkName);

        void UpdateImageShape(Shape imageShape, byte[] imageData);

        /// <summary>
        /// The class constraint limits T to reference types, such as the Aspose.Words node types.
        /// </summary>
        T FindNextNodeByType<T>(Node node) where T : class;
        T FindPreviousNodeByType<T>(Node node) where T : class;

        Shape FindShapeByName(string name);

        System.Collections.Generic.IEnumerable<Shape> FindShapesByName(string name);

        void UpdateImageShapeByName(string shapeName, byte[] imageData, bool allowUpscaling);

        void RenameShapes(string oldName, string newName);

        void AutoFitAllTables();

        void RemoveBookmarkAndVariable(string name);

        void InsertRTF(Paragraph paragraph, string rtf);

        void GenerateWeblink(string bookmarkName, string hyperlink, string alias);

        bool DoesBookmarkExist(string bookmarkName);

        /// <summary>
        /// A call with three arguments binds here, since C# prefers the overload that needs no
        /// default value, so its third bool is setCreationDate; passing four arguments selects the
        /// changeAuthor overload.
        /// </summary>
        void UpdateDocumentProperties(string author, DateTime changeDate, bool setCreationDate = false);

        void UpdateDocumentProperties(string author, DateTime changeDate, bool changeAuthor, bool setCreationDate = false);

        void UnCustomizeDocument();

        /// <summary>
        /// The parameter name removeBoockmarks is part of the signature and must be spelled this
        /// way in named-argument calls.
        /// </summary>
        void UnCustomizeDocument(bool removeBoockmarks);

        IEnumerable<string> GetSectionNames();

        /// <summary>
        /// coloredDocumentFileName is optional and defaults to null, so callers may omit it.
        /// </summary>
        IEnumerable<HeadingWithChildren> GetHeadingsWithChildren(int headingLevel, IEnumerable<int> sectionIndizesToParse, bool isExistingDocument, string coloredDocumentFileName = null);

        ITextDocument RebuildRtf();
    }
}
