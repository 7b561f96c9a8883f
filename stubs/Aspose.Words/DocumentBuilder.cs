// Stand-in for Aspose.Words (see Nodes.cs): DocumentBuilder, which writes at its cursor, and the
// formatting it and the nodes carry (font, paragraph, cell, row, page setup), with only the
// members that RALTAVIK.Base and DealOffice call.
using System;
using System.Drawing;
using System.Linq;
using DocumentFormat.OpenXml;
using Aspose.Words.Tables;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Words
{
    /// <summary>
    /// Aspose.Words also has column breaks and section breaks that start on an even page, an odd
    /// page or a new column; this stub has only these four kinds.
    /// </summary>
    public enum BreakType { LineBreak, PageBreak, SectionBreakContinuous, SectionBreakNewPage }

    /// <summary>
    /// This enum and the three after it have one member each, where the Aspose.Words enums of the
    /// same names have several, such as Left, Right and Justify for ParagraphAlignment.
    /// </summary>
    public enum ParagraphAlignment { Center }

    public enum SectionStart { Continuous }

    public enum NumberStyle { Arabic }

    public enum LineStyle { Single }

    public class DocumentBuilder
    {
        private readonly Document document;
        // The cursor stands in this paragraph before this child; at the paragraph's end when it is null.
        private W.Paragraph paragraph;
        private OpenXmlElement position;
        // What the next run, cell and row are given.
        private W.RunProperties runFormat;
        private readonly W.TableCellProperties cellFormat = new W.TableCellProperties();
        private readonly W.TableRowProperties rowFormat = new W.TableRowProperties();
        /// <summary>
        /// The builder holds only one open table. In Aspose.Words a table can be started inside a
        /// cell of another table. Here StartTable in a cell replaces this field and clears the row,
        /// so after the inner EndTable the outer table is no longer held.
        /// </summary>
        private W.Table table;
        private W.TableRow row;
        private W.Paragraph afterTable;

        public DocumentBuilder() : this(new Document())
        {
        }

        public DocumentBuilder(Document doc)
        {
            document = doc;
            MoveToSection(0);
        }

        public Document Document
        {
            get { return document; }
        }

        public Font Font
        {
            get { return new Font(() => runFormat); }
        }

        /// <summary>
        /// This property can only be set here, while DocumentBuilder.Bold in Aspose.Words can also
        /// be read.
        /// </summary>
        public bool Bold
        {
            set { Format.Put(runFormat, value ? new W.Bold() : null); }
        }

        public ParagraphFormat ParagraphFormat
        {
            get { return new ParagraphFormat(() => paragraph); }
        }

        public Paragraph CurrentParagraph
        {
            get { return (Paragraph)Node.Wrap(paragraph); }
        }

        public CellFormat CellFormat
        {
            get { return new CellFormat(this); }
        }

        public RowFormat RowFormat
        {
            get { return new RowFormat(this); }
        }

        private Section CurrentSection
        {
            get { return (Section)Node.Wrap(paragraph.Ancestors().First(a => a.LocalName == "sect")); }
        }

        internal W.TableCell CurrentCell
        {
            get { return paragraph.Parent as W.TableCell; }
        }

        /// <summary>Changes the properties that the next cells get, and the cell at the cursor.</summary>
        internal void ChangeCell(Action<W.TableCellProperties> change)
        {
            change(cellFormat);
            if (CurrentCell != null)
                change(CurrentCell.TableCellProperties ?? (CurrentCell.TableCellProperties = new W.TableCellProperties()));
        }

        internal W.TableCellProperties CellProperties
        {
            get { return CurrentCell != null && CurrentCell.TableCellProperties != null ? CurrentCell.TableCellProperties : cellFormat; }
        }

        internal void ChangeRow(Action<W.TableRowProperties> change)
        {
            change(rowFormat);
            W.TableRow current = CurrentCell != null ? CurrentCell.Parent as W.TableRow : null;
            if (current != null)
                change(current.TableRowProperties ?? (current.TableRowProperties = new W.TableRowProperties()));
        }

        /// <summary>Puts the cursor at the start of the paragraph, and takes the font there when asked.</summary>
        private void MoveTo(W.Paragraph target, bool takeFont)
        {
            paragraph = target;
            position = target.ChildElements.FirstOrDefault(Node.IsNode);
            if (!takeFont)
                return;
            W.Run run = position as W.Run;
            W.ParagraphMarkRunProperties mark = target.ParagraphProperties != null ? target.ParagraphProperties.ParagraphMarkRunProperties : null;
            if (run != null && run.RunProperties != null)
                runFormat = (W.RunProperties)run.RunProperties.CloneNode(true);
            else
                runFormat = new W.RunProperties(mark != null ? mark.ChildElements.Select(c => c.CloneNode(true)) : Enumerable.Empty<OpenXmlElement>());
        }

        private static W.Paragraph FirstParagraph(OpenXmlElement container)
        {
            return container.Elements<W.Paragraph>().FirstOrDefault() ?? container.AppendChild(new W.Paragraph());
        }

        public void MoveToSection(int sectionIndex)
        {
            MoveTo(FirstParagraph(document.Sections[sectionIndex].Body.E), true);
        }

        /// <summary>Moves to the start of the current section's header or footer, which is added when missing.</summary>
        public void MoveToHeaderFooter(HeaderFooterType headerFooterType)
        {
            MoveTo(FirstParagraph(CurrentSection.GetHeaderFooter(headerFooterType).E), true);
        }

        /// <summary>
        /// Moves to the start of a cell of a table of the current section (characterIndex 0, as its
        /// callers pass). A table, row or cell that does not exist throws.
        /// </summary>
        public void MoveToCell(int tableIndex, int rowIndex, int columnIndex, int characterIndex)
        {
            // characterIndex is never read, so the cursor always lands at the start of the cell.
            // In Aspose.Words the cursor moves to that character instead, and -1 means the end of
            // the cell.
            W.Table found = CurrentSection.Body.E.Descendants<W.Table>().ElementAt(tableIndex);
            W.TableCell cell = found.Elements<W.TableRow>().ElementAt(rowIndex).Elements<W.TableCell>().ElementAt(columnIndex);
            MoveTo(FirstParagraph(cell), true);
        }

        private void Insert(OpenXmlElement element)
        {
            if (position == null)
                paragraph.AppendChild(element);
            else
                paragraph.InsertBefore(element, position);
        }

        private W.Run NewRun(OpenXmlElement content)
        {
            return new W.Run(runFormat.CloneNode(true), content);
        }

        /// <summary>Writes at the cursor in the builder's font; "\r\n" starts a new paragraph.</summary>
        public void Write(string text)
        {
            string[] lines = text.Replace("\r\n", "\r").Split('\r');
            for (int i = 0; i < lines.Length; i++)
            {
                if (i > 0)
                    BreakParagraph();
                if (lines[i].Length > 0)
                    Insert(NewRun(new W.Text(lines[i]) { Space = SpaceProcessingModeValues.Preserve }));
            }
        }

        public void Writeln(string text)
        {
            Write(text);
            BreakParagraph();
        }

        public void Writeln()
        {
            BreakParagraph();
        }

        /// <summary>Ends a paragraph at the cursor: what stands before it moves into a paragraph of its own.</summary>
        private void BreakParagraph()
        {
            W.Paragraph before = new W.Paragraph();
            if (paragraph.ParagraphProperties != null)
                before.AppendChild(paragraph.ParagraphProperties.CloneNode(true));
            foreach (OpenXmlElement child in paragraph.ChildElements.TakeWhile(c => c != position).Where(Node.IsNode).ToList())
            {
                child.Remove();
                before.AppendChild(child);
            }
            paragraph.InsertBeforeSelf(before);
        }

        public void InsertBreak(BreakType breakType)
        {
            if (breakType == BreakType.LineBreak)
            {
                Insert(NewRun(new W.Break()));
                return;
            }
            if (breakType == BreakType.PageBreak)
            {
                Insert(NewRun(new W.Break { Type = W.BreakValues.Page }));
                return;
            }
            // What stands before the cursor ends the section; the rest starts a new one with the
            // same page setup and the previous section's headers and footers.
            BreakParagraph();
            Section section = CurrentSection;
            OpenXmlUnknownElement next = new OpenXmlUnknownElement("s", "sect", Node.StubNamespace);
            W.Body body = next.AppendChild(new W.Body());
            W.SectionProperties page = (W.SectionProperties)section.PageSetup.Properties.CloneNode(true);
            Format.Put(page, new W.SectionType
            {
                Val = breakType == BreakType.SectionBreakContinuous ? W.SectionMarkValues.Continuous : W.SectionMarkValues.NextPage
            });
            next.AppendChild(page);
            foreach (OpenXmlElement block in new[] { paragraph }.Concat(paragraph.ElementsAfter()).ToList())
            {
                block.Remove();
                body.AppendChild(block);
            }
            section.E.InsertAfterSelf(next);
        }

        /// <summary>Writes a field's begin mark, its code and the mark before its result.</summary>
        private void BeginField(string code)
        {
            Insert(NewRun(new W.FieldChar { FieldCharType = W.FieldCharValues.Begin }));
            Insert(NewRun(new W.FieldCode(code) { Space = SpaceProcessingModeValues.Preserve }));
            Insert(NewRun(new W.FieldChar { FieldCharType = W.FieldCharValues.Separate }));
        }

        /// <summary>Inserts a field at the cursor; its result is fieldValue until Word updates it.</summary>
        public void InsertField(string fieldCode, string fieldValue)
        {
            // This returns nothing in the stub, while InsertField in Aspose.Words returns the
            // Field it inserted.
            BeginField(" " + fieldCode + " ");
            if (!string.IsNullOrEmpty(fieldValue))
                Insert(NewRun(new W.Text(fieldValue)));
            Insert(NewRun(new W.FieldChar { FieldCharType = W.FieldCharValues.End }));
        }

        /// <summary>A TOC field in paragraphs of its own; Document.UpdateFields fills in its entries.</summary>
        public void InsertTableOfContents(string switches)
        {
            BeginField("TOC " + switches);
            BreakParagraph();
            Insert(NewRun(new W.FieldChar { FieldCharType = W.FieldCharValues.End }));
            BreakParagraph();
        }

        /// <summary>Starts a table before the cursor's paragraph.</summary>
        public void StartTable()
        {
            // StartTable, InsertCell, EndRow and EndTable return nothing in this stub. In
            // Aspose.Words they return the Table, Cell, Row and Table they worked on.
            table = new W.Table(new W.TableProperties(), new W.TableGrid());
            paragraph.InsertBeforeSelf(table);
            afterTable = paragraph;
            row = null;
        }

        /// <summary>Adds a cell to the row, a new row after EndRow, and moves into its paragraph.</summary>
        public void InsertCell()
        {
            if (row == null)
                row = table.AppendChild(new W.TableRow(rowFormat.CloneNode(true)));
            W.Paragraph content = new W.Paragraph();
            if (paragraph.ParagraphProperties != null)
                content.AppendChild(paragraph.ParagraphProperties.CloneNode(true));
            row.AppendChild(new W.TableCell(cellFormat.CloneNode(true), content));
            MoveTo(content, false);
        }

        public void EndRow()
        {
            row = null;
        }

        /// <summary>Gives the table a grid from the widths of its widest row, and moves after it.</summary>
        public void EndTable()
        {
            W.TableRow widest = table.Elements<W.TableRow>().OrderByDescending(r => r.Elements<W.TableCell>().Count()).FirstOrDefault();
            if (widest != null)
            {
                foreach (W.TableCell cell in widest.Elements<W.TableCell>())
                {
                    W.TableCellWidth width = cell.TableCellProperties != null ? cell.TableCellProperties.TableCellWidth : null;
                    table.GetFirstChild<W.TableGrid>().AppendChild(new W.GridColumn { Width = width != null ? width.Width : null });
                }
            }
            MoveTo(afterTable, false);
            table = null;
        }
    }

    /// <summary>Sets one property in the place the schema gives it.</summary>
    internal static class Format
    {
        /// <summary>Replaces the property of type T; with null, removes it.</summary>
        internal static void Put<T>(OpenXmlCompositeElement properties, T value) where T : OpenXmlElement
        {
            properties.RemoveAllChildren<T>();
            if (value != null)
                properties.AddChild(value);
        }

        internal static T Get<T>(OpenXmlCompositeElement properties) where T : OpenXmlElement, new()
        {
            T found = properties.GetFirstChild<T>();
            if (found == null)
                properties.AddChild(found = new T());
            return found;
        }

        /// <summary>The WordprocessingML name of an enum value: Center is "center".</summary>
        internal static string Xml(Enum value)
        {
            string name = value.ToString();
            return char.ToLowerInvariant(name[0]) + name.Substring(1);
        }

        internal static string Hex(Color color)
        {
            return string.Format("{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
        }

        internal static string Twips(double points)
        {
            return ((int)Math.Round(points * 20)).ToString();
        }
    }

    /// <summary>
    /// Size, Name, Superscript and Subscript can only be set in this stub, while the Aspose.Words
    /// Font lets each of them be read as well.
    /// </summary>
    public class Font
    {
        private readonly Func<OpenXmlCompositeElement> properties;

        internal Font(Func<OpenXmlCompositeElement> properties)
        {
            this.properties = properties;
        }

        public double Size
        {
            set { Format.Put(properties(), new W.FontSize { Val = ((int)Math.Round(value * 2)).ToString() }); }
        }

        public string Name
        {
            // This fills in only the ASCII and high-ANSI font names. In Aspose.Words, Font.Name
            // also sets the bidirectional and East Asian names.
            set { Format.Put(properties(), new W.RunFonts { Ascii = value, HighAnsi = value }); }
        }

        public bool Superscript
        {
            set { Script(W.VerticalPositionValues.Superscript, value); }
        }

        public bool Subscript
        {
            set { Script(W.VerticalPositionValues.Subscript, value); }
        }

        /// <summary>Turning one position off leaves the other as it is.</summary>
        private void Script(W.VerticalPositionValues place, bool on)
        {
            W.VerticalTextAlignment current = properties().GetFirstChild<W.VerticalTextAlignment>();
            if (on)
                Format.Put(properties(), new W.VerticalTextAlignment { Val = place });
            else if (current != null && current.Val.Value == place)
                current.Remove();
        }
    }

    public class ParagraphFormat
    {
        private readonly Func<W.Paragraph> paragraph;

        internal ParagraphFormat(Func<W.Paragraph> paragraph)
        {
            this.paragraph = paragraph;
        }

        private W.ParagraphProperties Properties
        {
            get
            {
                W.Paragraph target = paragraph();
                return target.ParagraphProperties ?? (target.ParagraphProperties = new W.ParagraphProperties());
            }
        }

        public ParagraphAlignment Alignment
        {
            set { Format.Put(Properties, new W.Justification { Val = new W.JustificationValues(Format.Xml(value)) }); }
        }
    }

    public class PageSetup
    {
        internal readonly W.SectionProperties Properties;

        internal PageSetup(W.SectionProperties properties)
        {
            Properties = properties;
        }

        public SectionStart SectionStart
        {
            set { Format.Put(Properties, new W.SectionType { Val = new W.SectionMarkValues(Format.Xml(value)) }); }
        }

        /// <summary>A restart is a starting number in pgNumType: 1 until PageStartingNumber says otherwise.</summary>
        public bool RestartPageNumbering
        {
            set
            {
                W.PageNumberType numbering = Format.Get<W.PageNumberType>(Properties);
                if (!value)
                    numbering.Start = null;
                else if (numbering.Start == null)
                    numbering.Start = 1;
            }
        }

        /// <summary>Used where the numbering restarts.</summary>
        public int PageStartingNumber
        {
            set
            {
                W.PageNumberType numbering = Format.Get<W.PageNumberType>(Properties);
                // A number set while numbering does not restart is dropped here, and turning the
                // restart off and on again starts back at 1. Aspose.Words keeps PageStartingNumber
                // on its own, and RestartPageNumbering only decides whether that number is used.
                if (numbering.Start != null)
                    numbering.Start = value;
            }
        }

        /// <summary>Arabic numbers are "decimal" in WordprocessingML.</summary>
        public NumberStyle PageNumberStyle
        {
            // The value passed in is not read, and Decimal is always written. This gives the same
            // result as Aspose.Words only because Arabic is the one member this enum has.
            set { Format.Get<W.PageNumberType>(Properties).Format = W.NumberFormatValues.Decimal; }
        }
    }

    public class Shading
    {
        private readonly DocumentBuilder builder;

        internal Shading(DocumentBuilder builder)
        {
            this.builder = builder;
        }

        public Color BackgroundPatternColor
        {
            set { builder.ChangeCell(p => Format.Put(p, new W.Shading { Val = W.ShadingPatternValues.Clear, Color = "auto", Fill = Format.Hex(value) })); }
        }

        public void ClearFormatting()
        {
            builder.ChangeCell(p => Format.Put<W.Shading>(p, null));
        }
    }

    /// <summary>A row's borders, drawn as the borders of its cells.</summary>
    public class BorderCollection
    {
        private readonly DocumentBuilder builder;

        internal BorderCollection(DocumentBuilder builder)
        {
            this.builder = builder;
        }

        public LineStyle LineStyle
        {
            set { Change(b => b.Val = new W.BorderValues(Format.Xml(value))); }
        }

        public Color Color
        {
            set { Change(b => b.Color = Format.Hex(value)); }
        }

        private void Change(Action<W.BorderType> change)
        {
            builder.ChangeCell(p =>
            {
                W.TableCellBorders borders = Format.Get<W.TableCellBorders>(p);
                foreach (W.BorderType border in new W.BorderType[] { Format.Get<W.TopBorder>(borders), Format.Get<W.LeftBorder>(borders),
                    Format.Get<W.BottomBorder>(borders), Format.Get<W.RightBorder>(borders) })
                {
                    change(border);
                    if (border.Val == null)
                        border.Val = W.BorderValues.Nil;
                    if (border.Size == null)
                        border.Size = 4;
                }
            });
        }
    }
}

namespace Aspose.Words.Tables
{
    public enum CellMerge { None, First, Previous }

    public enum CellVerticalAlignment { Center }

    /// <summary>Formatting that the builder gives the cell at its cursor and the cells inserted after.</summary>
    public class CellFormat
    {
        private readonly DocumentBuilder builder;

        internal CellFormat(DocumentBuilder builder)
        {
            this.builder = builder;
        }

        public CellMerge HorizontalMerge
        {
            set
            {
                builder.ChangeCell(p => Format.Put(p, value == CellMerge.None ? null : new W.HorizontalMerge
                {
                    Val = value == CellMerge.First ? W.MergedCellValues.Restart : W.MergedCellValues.Continue
                }));
            }
        }

        public CellMerge VerticalMerge
        {
            set
            {
                builder.ChangeCell(p => Format.Put(p, value == CellMerge.None ? null : new W.VerticalMerge
                {
                    Val = value == CellMerge.First ? W.MergedCellValues.Restart : W.MergedCellValues.Continue
                }));
            }
        }

        public Shading Shading
        {
            get { return new Shading(builder); }
        }

        /// <summary>In points.</summary>
        public double Width
        {
            get
            {
                W.TableCellWidth width = builder.CellProperties.TableCellWidth;
                return width != null && width.Width != null ? double.Parse(width.Width) / 20 : 0;
            }
            set { builder.ChangeCell(p => Format.Put(p, new W.TableCellWidth { Width = Format.Twips(value), Type = W.TableWidthUnitValues.Dxa })); }
        }

        public CellVerticalAlignment VerticalAlignment
        {
            set { builder.ChangeCell(p => Format.Put(p, new W.TableCellVerticalAlignment { Val = new W.TableVerticalAlignmentValues(Format.Xml(value)) })); }
        }

        public double TopPadding
        {
            set { Padding(new W.TopMargin(), value); }
        }

        public double BottomPadding
        {
            set { Padding(new W.BottomMargin(), value); }
        }

        public double LeftPadding
        {
            set { Padding(new W.LeftMargin(), value); }
        }

        public double RightPadding
        {
            set { Padding(new W.RightMargin(), value); }
        }

        private void Padding<T>(T margin, double points) where T : W.TableWidthType
        {
            margin.Width = Format.Twips(points);
            margin.Type = W.TableWidthUnitValues.Dxa;
            builder.ChangeCell(p => Format.Put(Format.Get<W.TableCellMargin>(p), (T)margin.CloneNode(true)));
        }

        public bool FitText
        {
            set { builder.ChangeCell(p => Format.Put(p, value ? new W.TableCellFitText() : null)); }
        }
    }

    /// <summary>Formatting that the builder gives the row at its cursor and the rows inserted after.</summary>
    public class RowFormat
    {
        private readonly DocumentBuilder builder;

        internal RowFormat(DocumentBuilder builder)
        {
            this.builder = builder;
        }

        public BorderCollection Borders
        {
            get { return new BorderCollection(builder); }
        }

        /// <summary>A heading row repeats at the top of each page.</summary>
        public bool HeadingFormat
        {
            set { builder.ChangeRow(p => Format.Put(p, value ? new W.TableHeader() : null)); }
        }
    }
}
