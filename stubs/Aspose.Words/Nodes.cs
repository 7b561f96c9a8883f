// Stand-in for Aspose.Words, a paid library that is not to be had here: the document tree (nodes,
// sections, paragraphs, tables) with only the members that RALTAVIK.Base and DealOffice call,
// kept as WordprocessingML elements of DocumentFormat.OpenXml. Files are read and written in
// .docx format whatever their extension; a Word 97-2003 binary file cannot be opened.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using Aspose.Words.Tables;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Words
{
    public enum NodeType { Any, Document, Section, Body, HeaderFooter, Table, Row, Cell, Paragraph, Run }

    public enum ImportFormatMode { KeepSourceFormatting }

    public enum HeaderFooterType { HeaderPrimary, FooterPrimary }

    /// <summary>
    /// A view of one element of the tree. Each element has one Node, so nodes compare by reference.
    /// </summary>
    public class Node
    {
        // The namespace of the two elements that WordprocessingML lacks: the document and a section.
        internal const string StubNamespace = "urn:stub:sections";
        private static readonly ConditionalWeakTable<OpenXmlElement, Node> nodes = new ConditionalWeakTable<OpenXmlElement, Node>();
        internal readonly OpenXmlElement E;
        private readonly NodeType nodeType;

        internal Node(OpenXmlElement element, NodeType type)
        {
            E = element;
            nodeType = type;
            nodes.Add(element, this);
        }

        internal static Node Wrap(OpenXmlElement element)
        {
            Node node = null;
            if (element == null || nodes.TryGetValue(element, out node))
                return node;
            switch (element.LocalName)
            {
                case "p": return new Paragraph(element);
                case "r": return new Run(element);
                case "tbl": return new Table(element);
                case "tr": return new Row(element);
                case "tc": return new Cell(element);
                case "body": return new Body(element);
                case "hdr":
                case "ftr": return new HeaderFooter(element);
                case "sect": return new Section(element);
            }
            // Elements such as bookmarks, field marks or drawings get NodeType.Any in this stub;
            // in Aspose no node reports Any, as each of these has a type of its own.
            return element is OpenXmlCompositeElement ? new CompositeNode(element, NodeType.Any) : new Node(element, NodeType.Any);
        }

        /// <summary>Properties such as pPr, tcPr or sectPr are part of their node, not nodes.</summary>
        internal static bool IsNode(OpenXmlElement element)
        {
            return !element.LocalName.EndsWith("Pr") && element.LocalName != "tblGrid" && element.LocalName != "tblPrEx";
        }

        public NodeType NodeType
        {
            get { return nodeType; }
        }

        public CompositeNode ParentNode
        {
            get { return (CompositeNode)Wrap(E.Parent); }
        }

        public Document Document
        {
            get { return Wrap(E.Ancestors().LastOrDefault() ?? E) as Document; }
        }

        public Range Range
        {
            get { return new Range(this); }
        }

        public void Remove()
        {
            E.Remove();
        }

        public Node Clone(bool isCloneChildren)
        {
            OpenXmlElement copy = E.CloneNode(true);
            if (!isCloneChildren)
            {
                foreach (OpenXmlElement child in copy.ChildElements.Where(IsNode).ToList())
                    child.Remove();
            }
            return Wrap(copy);
        }

        /// <summary>The node itself when it is a paragraph, else the paragraphs inside it.</summary>
        internal IEnumerable<W.Paragraph> Paragraphs
        {
            get { return E is W.Paragraph ? new[] { (W.Paragraph)E } : E.Descendants<W.Paragraph>(); }
        }

        /// <summary>The text of the node, each paragraph ended by "\r\n".</summary>
        public string ToTxt()
        {
            return string.Concat(Paragraphs.Select(p => Range.TextOf(p) + "\r\n"));
        }
    }

    public class CompositeNode : Node, IEnumerable
    {
        internal CompositeNode(OpenXmlElement element, NodeType type) : base(element, type)
        {
        }

        internal IEnumerable<T> Children<T>() where T : Node
        {
            return E.ChildElements.Where(IsNode).Select(Wrap).OfType<T>();
        }

        public NodeCollection ChildNodes
        {
            get { return new NodeCollection(() => Children<Node>()); }
        }

        public bool HasChildNodes
        {
            get { return Children<Node>().Any(); }
        }

        public Node AppendChild(Node newChild)
        {
            // The stub does not check which document newChild comes from. Open XML throws when the
            // element already has a parent, where Aspose first removes it from its old place and
            // throws for a node of another document; the same holds for InsertAfter and
            // InsertBefore.
            E.AppendChild(newChild.E);
            return newChild;
        }

        public Node InsertAfter(Node newChild, Node refChild)
        {
            E.InsertAfter(newChild.E, refChild.E);
            return newChild;
        }

        public Node InsertBefore(Node newChild, Node refChild)
        {
            E.InsertBefore(newChild.E, refChild.E);
            return newChild;
        }

        public Node GetChild(NodeType nodeType, int index, bool isDeep)
        {
            // A negative index gives null in this stub; Aspose counts a negative index from the
            // end, so -1 is the last node.
            return GetChildNodes(nodeType, isDeep).ElementAtOrDefault(index);
        }

        public NodeCollection GetChildNodes(NodeType nodeType, bool isDeep)
        {
            return new NodeCollection(() => (isDeep ? E.Descendants() : E.ChildElements).Where(IsNode).Select(Wrap)
                .Where(n => nodeType == NodeType.Any || n.NodeType == nodeType));
        }

        public IEnumerator GetEnumerator()
        {
            return Children<Node>().ToList().GetEnumerator();
        }
    }

    /// <summary>A live list of nodes: it reads the tree each time it is used.</summary>
    public class NodeCollection<T> : IEnumerable<T> where T : Node
    {
        private readonly Func<IEnumerable<T>> items;

        internal NodeCollection(Func<IEnumerable<T>> items)
        {
            this.items = items;
        }

        public int Count
        {
            get { return items().Count(); }
        }

        public T this[int index]
        {
            // A negative index throws here, unlike Aspose, where -1 reads the last node.
            get { return items().ElementAt(index); }
        }

        public int IndexOf(T node)
        {
            return items().ToList().IndexOf(node);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items().ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class NodeCollection : NodeCollection<Node>
    {
        internal NodeCollection(Func<IEnumerable<Node>> items) : base(items)
        {
        }
    }

    public class Document : CompositeNode
    {
        // The file as it was opened: its other parts (numbering, images, settings) are saved again.
        private readonly byte[] package;
        internal readonly W.Styles Styles;

        public Document() : base(new OpenXmlUnknownElement("s", "doc", StubNamespace), NodeType.Document)
        {
            Styles = new W.Styles(NormalStyle());
            W.SectionProperties page = new W.SectionProperties(new W.PageSize { Width = 11906, Height = 16838 },
                new W.PageMargin { Top = 1440, Bottom = 1440, Left = 1800, Right = 1800, Header = 851, Footer = 992, Gutter = 0 });
            AddSection(page, new[] { new W.Paragraph() }, null);
        }

        public Document(string fileName) : base(new OpenXmlUnknownElement("s", "doc", StubNamespace), NodeType.Document)
        {
            package = File.ReadAllBytes(fileName);
            using (MemoryStream stream = new MemoryStream(package))
            using (WordprocessingDocument word = WordprocessingDocument.Open(stream, false))
            {
                MainDocumentPart main = word.MainDocumentPart;
                Styles = main.StyleDefinitionsPart != null ? (W.Styles)main.StyleDefinitionsPart.Styles.CloneNode(true) : new W.Styles(NormalStyle());
                // A paragraph whose properties hold a sectPr ends a section; the body's own sectPr ends the last.
                List<OpenXmlElement> blocks = new List<OpenXmlElement>();
                foreach (OpenXmlElement child in main.Document.Body.ChildElements)
                {
                    OpenXmlElement copy = child.CloneNode(true);
                    W.SectionProperties page = copy as W.SectionProperties;
                    if (page == null)
                    {
                        blocks.Add(copy);
                        W.ParagraphProperties format = copy is W.Paragraph ? ((W.Paragraph)copy).ParagraphProperties : null;
                        page = format != null ? format.GetFirstChild<W.SectionProperties>() : null;
                        if (page != null)
                            page.Remove();
                    }
                    if (page != null)
                    {
                        AddSection(page, blocks, main);
                        blocks.Clear();
                    }
                }
                if (blocks.Count > 0 || !Sections.Any())
                    AddSection(new W.SectionProperties(), blocks, main);
            }
        }

        /// <summary>The default paragraph style, for a document that has none.</summary>
        internal static W.Style NormalStyle()
        {
            return new W.Style(new W.StyleName { Val = "Normal" }, new W.PrimaryStyle()) { Type = W.StyleValues.Paragraph, Default = true, StyleId = "Normal" };
        }

        /// <summary>A section holds its body, then its headers and footers, then its sectPr.</summary>
        private void AddSection(W.SectionProperties page, IEnumerable<OpenXmlElement> blocks, MainDocumentPart main)
        {
            OpenXmlUnknownElement section = new OpenXmlUnknownElement("s", "sect", StubNamespace);
            section.AppendChild(new W.Body(blocks));
            foreach (W.HeaderFooterReferenceType reference in page.Elements<W.HeaderFooterReferenceType>().ToList())
            {
                OpenXmlElement content = main.GetPartById(reference.Id).RootElement.CloneNode(true);
                HeaderFooter.SetKind(content, reference.Type == null ? "default" : reference.Type.InnerText);
                section.AppendChild(content);
                reference.Remove();
            }
            section.AppendChild(page);
            E.AppendChild(section);
        }

        public NodeCollection<Section> Sections
        {
            get { return new NodeCollection<Section>(() => Children<Section>()); }
        }

        public Section FirstSection
        {
            get { return Sections.FirstOrDefault(); }
        }

        public void AppendDocument(Document srcDoc, ImportFormatMode importFormatMode)
        {
            NodeImporter importer = new NodeImporter(srcDoc, this, importFormatMode);
            foreach (Section section in srcDoc.Sections)
                AppendChild(importer.ImportNode(section, true));
        }

        /// <summary>
        /// Fills each table of contents with the text of the headings 1 to 3 that have any. Page
        /// numbers need a layout engine, so those are left for Word to update.
        /// </summary>
        public void UpdateFields()
        {
            // Only TOC fields are refreshed in this stub, always from headings 1 to 3 whatever the
            // field's switches say; Aspose updates fields of every kind.
            foreach (W.FieldCode code in E.Descendants<W.FieldCode>().Where(c => c.Text.Trim().StartsWith("TOC")).ToList())
            {
                W.Paragraph start = code.Ancestors<W.Paragraph>().First();
                // The field ends at the end mark that closes its begin mark.
                List<W.FieldChar> marks = E.Descendants<W.FieldChar>().ToList();
                int depth = 0;
                W.FieldChar end = null;
                for (int i = marks.FindLastIndex(m => m.IsBefore(code) && m.FieldCharType.Value == W.FieldCharValues.Begin); end == null; i++)
                {
                    if (marks[i].FieldCharType.Value == W.FieldCharValues.Begin)
                        depth++;
                    else if (marks[i].FieldCharType.Value == W.FieldCharValues.End && --depth == 0)
                        end = marks[i];
                }
                W.Paragraph last = end.Ancestors<W.Paragraph>().First();
                foreach (OpenXmlElement entry in start.ElementsAfter().TakeWhile(e => e != last).ToList())
                    entry.Remove();
                foreach (W.Paragraph heading in E.Descendants<W.Paragraph>().ToList())
                {
                    int level = HeadingLevel(heading);
                    string text = Range.TextOf(heading);
                    if (level >= 1 && level <= 3 && text.Length > 0)
                        last.InsertBeforeSelf(new W.Paragraph(new W.ParagraphProperties(new W.ParagraphStyleId { Val = "TOC" + level }),
                            new W.Run(new W.Text(text) { Space = SpaceProcessingModeValues.Preserve })));
                }
            }
        }

        /// <summary>1 to 9 for a heading, by its outline level or its style's name (its id where the document lacks it) or outline level; 0 otherwise.</summary>
        private int HeadingLevel(W.Paragraph paragraph)
        {
            W.ParagraphProperties format = paragraph.ParagraphProperties;
            if (format != null && format.OutlineLevel != null)
                return format.OutlineLevel.Val.Value + 1;
            string id = format != null && format.ParagraphStyleId != null ? format.ParagraphStyleId.Val.Value : null;
            W.Style style = Styles.Elements<W.Style>().FirstOrDefault(s => s.StyleId == id);
            Match name = Regex.Match(style != null && style.StyleName != null ? style.StyleName.Val.Value : id ?? "", @"^heading\s*([1-9])$", RegexOptions.IgnoreCase);
            if (name.Success)
                return int.Parse(name.Groups[1].Value);
            W.OutlineLevel outline = style != null && style.StyleParagraphProperties != null ? style.StyleParagraphProperties.OutlineLevel : null;
            return outline != null ? outline.Val.Value + 1 : 0;
        }

        /// <summary>Saves in .docx format, whatever the extension.</summary>
        public void Save(string fileName)
        {
            MemoryStream stream = new MemoryStream();
            if (package != null)
                stream.Write(package, 0, package.Length);
            using (WordprocessingDocument word = package == null
                ? WordprocessingDocument.Create(stream, WordprocessingDocumentType.Document)
                : WordprocessingDocument.Open(stream, true))
            {
                if (word.DocumentType != WordprocessingDocumentType.Document)
                    word.ChangeDocumentType(WordprocessingDocumentType.Document);
                MainDocumentPart main = word.MainDocumentPart ?? word.AddMainDocumentPart();
                main.DeleteParts(main.HeaderParts.ToList());
                main.DeleteParts(main.FooterParts.ToList());
                W.Body body = new W.Body();
                List<Section> sections = Sections.ToList();
                for (int i = 0; i < sections.Count; i++)
                {
                    W.SectionProperties page = (W.SectionProperties)sections[i].PageSetup.Properties.CloneNode(true);
                    foreach (HeaderFooter headerFooter in sections[i].HeadersFooters.Reverse())
                        page.InsertAt(headerFooter.Save(main), 0);
                    foreach (OpenXmlElement block in sections[i].Body.E.ChildElements)
                        body.AppendChild(block.CloneNode(true));
                    if (i == sections.Count - 1)
                    {
                        body.AppendChild(page);
                        break;
                    }
                    W.Paragraph end = body.LastChild as W.Paragraph ?? body.AppendChild(new W.Paragraph());
                    (end.ParagraphProperties ?? (end.ParagraphProperties = new W.ParagraphProperties())).AddChild(page);
                }
                if (main.Document == null)
                    main.Document = new W.Document(body);
                else
                    main.Document.Body = body;
                (main.StyleDefinitionsPart ?? main.AddNewPart<StyleDefinitionsPart>()).Styles = (W.Styles)Styles.CloneNode(true);
            }
            File.WriteAllBytes(fileName, stream.ToArray());
        }
    }

    public class Section : CompositeNode
    {
        internal Section(OpenXmlElement element) : base(element, NodeType.Section)
        {
        }

        public Body Body
        {
            get { return Children<Body>().First(); }
        }

        public HeaderFooterCollection HeadersFooters
        {
            get { return new HeaderFooterCollection(this); }
        }

        public PageSetup PageSetup
        {
            get { return new PageSetup(E.GetFirstChild<W.SectionProperties>()); }
        }

        /// <summary>The header or footer of this kind, added when the section has none.</summary>
        internal HeaderFooter GetHeaderFooter(HeaderFooterType type)
        {
            string name = type == HeaderFooterType.HeaderPrimary ? "hdr" : "ftr";
            HeaderFooter found = Children<HeaderFooter>().FirstOrDefault(h => h.E.LocalName == name && h.Kind == "default");
            if (found != null)
                return found;
            OpenXmlElement content = type == HeaderFooterType.HeaderPrimary ? (OpenXmlElement)new W.Header(new W.Paragraph()) : new W.Footer(new W.Paragraph());
            HeaderFooter.SetKind(content, "default");
            E.InsertBefore(content, E.GetFirstChild<W.SectionProperties>());
            return (HeaderFooter)Wrap(content);
        }
    }

    public class Body : CompositeNode
    {
        internal Body(OpenXmlElement element) : base(element, NodeType.Body)
        {
        }

        public NodeCollection<Table> Tables
        {
            get { return new NodeCollection<Table>(() => Children<Table>()); }
        }
    }

    /// <summary>
    /// A header or footer of its section. A section without one of a kind shows the previous
    /// section's, as in Word.
    /// </summary>
    public class HeaderFooter : CompositeNode
    {
        internal HeaderFooter(OpenXmlElement element) : base(element, NodeType.HeaderFooter)
        {
        }

        /// <summary>"default", "first" or "even", as in the headerReference that named it.</summary>
        internal string Kind
        {
            get { return E.GetAttribute("kind", StubNamespace).Value; }
        }

        internal static void SetKind(OpenXmlElement content, string kind)
        {
            content.SetAttribute(new OpenXmlAttribute("s", "kind", StubNamespace, kind));
        }

        /// <summary>Writes the content into a part of its own and returns the reference to it.</summary>
        internal W.HeaderFooterReferenceType Save(MainDocumentPart main)
        {
            OpenXmlElement content = E.CloneNode(true);
            content.RemoveAttribute("kind", StubNamespace);
            W.HeaderFooterReferenceType reference;
            if (content is W.Header)
            {
                HeaderPart part = main.AddNewPart<HeaderPart>();
                part.Header = (W.Header)content;
                reference = new W.HeaderReference { Id = main.GetIdOfPart(part) };
            }
            else
            {
                FooterPart part = main.AddNewPart<FooterPart>();
                part.Footer = (W.Footer)content;
                reference = new W.FooterReference { Id = main.GetIdOfPart(part) };
            }
            reference.SetAttribute(new OpenXmlAttribute("w", "type", "http://schemas.openxmlformats.org/wordprocessingml/2006/main", Kind));
            return reference;
        }
    }

    public class HeaderFooterCollection : NodeCollection<HeaderFooter>
    {
        private readonly Section section;

        internal HeaderFooterCollection(Section section) : base(() => section.Children<HeaderFooter>())
        {
            this.section = section;
        }

        /// <summary>
        /// Linking drops the section's own headers and footers, so it shows the previous section's;
        /// unlinking copies those in. The first section has none before it and stays as it is.
        /// </summary>
        public void LinkToPrevious(bool isLinkToPrevious)
        {
            Section previous = Node.Wrap(section.E.PreviousSibling()) as Section;
            if (previous == null)
                return;
            if (isLinkToPrevious)
            {
                foreach (HeaderFooter own in this)
                    own.Remove();
                return;
            }
            foreach (HeaderFooter inherited in previous.HeadersFooters)
            {
                if (!this.Any(h => h.E.LocalName == inherited.E.LocalName && h.Kind == inherited.Kind))
                    section.E.InsertBefore(inherited.E.CloneNode(true), section.E.GetFirstChild<W.SectionProperties>());
            }
        }
    }

    public class Paragraph : CompositeNode
    {
        internal Paragraph(OpenXmlElement element) : base(element, NodeType.Paragraph)
        {
        }

        /// <summary>
        /// The doc argument is ignored, so Document of the new paragraph is null until it is put
        /// into a document's tree; in Aspose it is doc from the start.
        /// </summary>
        public Paragraph(Document doc) : this(new W.Paragraph())
        {
        }

        public ParagraphFormat ParagraphFormat
        {
            get { return new ParagraphFormat(() => (W.Paragraph)E); }
        }

        public bool IsEndOfSection
        {
            get { return E.Parent is W.Body && E.NextSibling() == null; }
        }
    }

    public class Run : Node
    {
        internal Run(OpenXmlElement element) : base(element, NodeType.Run)
        {
        }

        /// <summary>
        /// As with Paragraph, doc is ignored and Document stays null until the run is put into a
        /// tree, unlike Aspose.
        /// </summary>
        public Run(Document doc) : this(new W.Run())
        {
        }

        public string Text
        {
            set
            {
                // Only the run's text elements are replaced, so tabs or breaks in it stay, and the
                // text cannot be read back; Aspose's Text replaces the whole run content and has a
                // getter.
                E.RemoveAllChildren<W.Text>();
                E.AppendChild(new W.Text(value) { Space = SpaceProcessingModeValues.Preserve });
            }
        }
    }

    /// <summary>Copies nodes from one document for another, with the styles they name that it lacks.</summary>
    public class NodeImporter
    {
        private readonly Document source;
        private readonly Document destination;

        public NodeImporter(Document srcDoc, Document dstDoc, ImportFormatMode importFormatMode)
        {
            source = srcDoc;
            destination = dstDoc;
        }

        public Node ImportNode(Node srcNode, bool isImportChildren)
        {
            Node copy = srcNode.Clone(isImportChildren);
            IEnumerable<string> names = copy.E.Descendants().Where(e => e is W.ParagraphStyleId || e is W.RunStyle || e is W.TableStyle)
                .Select(e => e.GetAttribute("val", "http://schemas.openxmlformats.org/wordprocessingml/2006/main").Value);
            foreach (string name in names.Distinct().ToList())
            {
                W.Style style = source.Styles.Elements<W.Style>().FirstOrDefault(s => s.StyleId == name);
                // importFormatMode is ignored. A style the destination already has under the same
                // id is kept as it is, so imported text takes on the destination's look, while
                // Aspose's KeepSourceFormatting keeps the source formatting of such text.
                if (style != null && !destination.Styles.Elements<W.Style>().Any(s => s.StyleId == name))
                    destination.Styles.AppendChild(style.CloneNode(true));
            }
            return copy;
        }
    }
}

namespace Aspose.Words.Tables
{
    public enum TableAlignment { Center }

    public class Table : CompositeNode
    {
        internal Table(OpenXmlElement element) : base(element, NodeType.Table)
        {
        }

        private W.TableProperties Properties
        {
            get { return E.GetFirstChild<W.TableProperties>() ?? E.PrependChild(new W.TableProperties()); }
        }

        public NodeCollection<Row> Rows
        {
            get { return new NodeCollection<Row>(() => Children<Row>()); }
        }

        public Row FirstRow
        {
            get { return Rows.FirstOrDefault(); }
        }

        /// <summary>Without autofit the table keeps the widths its cells have.</summary>
        public bool AllowAutoFit
        {
            set { Format.Put(Properties, value ? null : new W.TableLayout { Type = W.TableLayoutValues.Fixed }); }
        }

        public TableAlignment Alignment
        {
            set { Format.Put(Properties, new W.TableJustification { Val = new W.TableRowAlignmentValues(Format.Xml(value)) }); }
        }
    }

    public class Row : CompositeNode
    {
        internal Row(OpenXmlElement element) : base(element, NodeType.Row)
        {
        }

        public NodeCollection<Cell> Cells
        {
            get { return new NodeCollection<Cell>(() => Children<Cell>()); }
        }
    }

    public class Cell : CompositeNode
    {
        internal Cell(OpenXmlElement element) : base(element, NodeType.Cell)
        {
        }
    }
}
