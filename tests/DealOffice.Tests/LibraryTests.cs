/*
 * Checks LZWordForAspose calls by building small .docx files with the Word helper, loading them
 * into the library, calling the methods and saving. Each result is then reopened with the Open XML
 * SDK and checked by its body paragraph texts and section properties. Kinds gives the type of each
 * section break in document order, and SectionEnd builds a document with two sections.
 */
using System.Collections;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using RALTAVIK.Base;
using Xunit;
using static DealOffice.Tests.Word;

namespace DealOffice.Tests
{
    /// <summary>The calls of RALTAVIK.Base that DealOffice does not use, on documents saved and read back.</summary>
    public class LibraryTests
    {
        /// <summary>
        /// xUnit makes a new class instance for each test, so each test gets its own temporary
        /// folder and no test sees another's files.
        /// </summary>
        private readonly Word word = new Word();
        private readonly LZWordForAspose library = new LZWordForAspose();

        /// <summary>
        /// Putting SectionProperties inside a paragraph's properties ends a section at that
        /// paragraph, so with the body's final SectionProperties the document has two sections.
        /// </summary>
        private static Paragraph SectionEnd(string text)
        {
            Paragraph end = P(text);
            end.PrependChild(new ParagraphProperties(new SectionProperties()));
            return end;
        }

        /// <summary>
        /// Descendants finds paragraph-level and body-level section properties alike; a section
        /// with no SectionType element yields null.
        /// </summary>
        private static string[] Kinds(WordprocessingDocument document)
        {
            return document.MainDocumentPart.Document.Body.Descendants<SectionProperties>()
                .Select(s => s.GetFirstChild<SectionType>()?.Val?.InnerText).ToArray();
        }

        [Fact]
        public void SectionsAreInsertedRemovedAndAppended()
        {
            LZWordDocument target = library.GetDocument(word.Docx("target.docx", null, P("Top"), P("{S}"), P("End")));
            LZWordDocument source = library.GetDocument(word.Docx("source.docx", null, P("Source")));
            // The source holds one section, from Docx's body SectionProperties, so index 1 is out
            // of range and the call returns false.
            Assert.False(library.InsertSection(target, "S", source, 1));
            // The tag is passed without braces and matches the paragraph "{S}", which the expected
            // texts show replaced by "Source".
            Assert.True(library.InsertSection(target, "S", source, 0));
            // Append is tested through its three forms (file path, loaded document and builder),
            // and each adds one "Source" after "End".
            Assert.True(library.AppendFile(target, word.Folder + "source.docx"));
            Assert.True(library.AppendFile(target, source));
            Assert.True(library.AppendFile(target, library.GetDocumentBuilder(word.Folder + "source.docx")));
            // Removing the source's sections after the appends leaves the target's copies in
            // place, as the expected paragraphs show.
            Assert.False(library.RemoveSection(source, 1));
            Assert.True(library.RemoveSection(source, 0));
            library.SaveFile(target, word.Folder + "sections.docx", null);
            Assert.Equal(new[] { "Top", "Source", "End", "Source", "Source", "Source" }, word.Paragraphs("sections.docx"));
            using (WordprocessingDocument saved = word.Open("sections.docx"))
                Assert.Equal(4, Kinds(saved).Length);
        }

        [Fact]
        public void ContentsHeadersAndFootersAreSet()
        {
            Paragraph heading = P("Intro");
            heading.PrependChild(new ParagraphProperties(new ParagraphStyleId { Val = "Heading1" }));
            Paragraph body = P("Text");
            body.PrependChild(new ParagraphProperties(new ParagraphStyleId { Val = "BodyText" }));
            LZWordDocument document = library.GetDocument(word.Docx("report.docx", null, heading, body, SectionEnd("Contents end"), P("Part two")));
            // The contents block shows as an empty paragraph, the "Intro" heading entry and
            // another empty paragraph, ahead of the original paragraphs.
            Assert.True(library.CreateCalalog(document));
            library.FormatSectionToContinuous(document);
            library.SetHeaderFooter(document, "Report");
            library.SaveFile(document);
            using (WordprocessingDocument saved = word.Open("report.docx"))
            {
                Assert.Contains(saved.MainDocumentPart.Document.Body.Descendants<FieldCode>(), c => c.Text.StartsWith("TOC"));
                Assert.Equal(new[] { "", "Intro", "", "Intro", "Text", "Contents end", "Part two" }, word.Paragraphs("report.docx"));
                Assert.Equal(new[] { "continuous", "continuous" }, Kinds(saved));
                SectionProperties first = saved.MainDocumentPart.Document.Body.Descendants<SectionProperties>().First();
                Header header = ((HeaderPart)saved.MainDocumentPart.GetPartById(first.GetFirstChild<HeaderReference>().Id)).Header;
                Assert.Equal("Report", Text(header));
                // Open XML font sizes are in half-points, so "18" is a 9-point header run, set on
                // the run and not through styles.
                Assert.Equal("18", header.Descendants<Run>().Single().RunProperties.FontSize.Val.Value);
                Assert.Empty(saved.MainDocumentPart.StyleDefinitionsPart.Styles.Descendants<FontSize>());
                Assert.Contains("PAGE", ((FooterPart)saved.MainDocumentPart.GetPartById(first.GetFirstChild<FooterReference>().Id)).Footer.InnerText);
                Assert.Equal(1, first.GetFirstChild<PageNumberType>().Start.Value);
            }
            // Only the last section is checked here: it gets a footer without a header and page
            // numbers restarting at 1.
            library.SetCatalogFooter(document);
            library.SaveFile(document);
            using (WordprocessingDocument saved = word.Open("report.docx"))
            {
                SectionProperties second = saved.MainDocumentPart.Document.Body.Descendants<SectionProperties>().Last();
                Assert.Null(second.GetFirstChild<HeaderReference>());
                Assert.NotNull(second.GetFirstChild<FooterReference>());
                Assert.Equal(1, second.GetFirstChild<PageNumberType>().Start.Value);
            }
            // After this the second section has no header or footer references of its own, while
            // the first keeps its header and footer.
            library.SetLinkToPrevious(document);
            library.SaveFile(document);
            using (WordprocessingDocument saved = word.Open("report.docx"))
            {
                SectionProperties[] sections = saved.MainDocumentPart.Document.Body.Descendants<SectionProperties>().ToArray();
                Assert.Equal(2, sections[0].Elements<HeaderFooterReferenceType>().Count());
                Assert.Empty(sections[1].Elements<HeaderFooterReferenceType>());
            }
        }

        [Fact]
        public void WritingBreaksReplacingAndInsertingLandAtTheirPlaces()
        {
            LZWordDocument document = library.GetDocument(word.Docx("write.docx", null, P("x"), P("{F}"), P("[K]")));
            // A builder over a loaded document writes at its start, which is why "AB" comes before
            // "x".
            LZDocumentBuilder builder = library.GetDocumentBuilder(document);
            library.Write(builder, "A");
            library.InsertLineBreak(builder);
            library.Writeln(builder, "B");
            library.InsertPageBreak(builder);
            library.InsertSectionBreakContinuous(builder);
            library.Writeln(builder, "C");
            library.InsertSectionBreakNewPage(builder);
            library.WritelnCenter(builder, "Centre");
            library.Writeln(builder, "D");
            // Unlike InsertFile's tag, the Hashtable key is the full text "[K]" including its
            // brackets.
            library.TagReplace(document, new Hashtable { { "[K]", "key" } });
            // With no argument this builder starts empty, and InsertFile puts its paragraphs where
            // "{F}" stood.
            LZDocumentBuilder inserted = library.GetDocumentBuilder();
            library.Writeln(inserted, "Inserted");
            library.InsertFile(document, "F", inserted);
            library.SaveFile(document);
            // "A" and "B" share one paragraph because Write does not end it. The empty paragraphs
            // at 1 and 3 come from the page break and the new-page section break.
            Assert.Equal(new[] { "AB", "", "C", "", "Centre", "D", "x", "Inserted", "key" }, word.Paragraphs("write.docx"));
            using (WordprocessingDocument saved = word.Open("write.docx"))
            {
                Paragraph[] paragraphs = saved.MainDocumentPart.Document.Body.Elements<Paragraph>().ToArray();
                Assert.Single(paragraphs[0].Descendants<Break>(), b => b.Type == null);
                Assert.Single(paragraphs[1].Descendants<Break>(), b => b.Type.Value == BreakValues.Page);
                Assert.Equal(new[] { null, "continuous", "nextPage" }, Kinds(saved));
                Assert.Equal(JustificationValues.Center, paragraphs[4].ParagraphProperties.Justification.Val.Value);
            }
        }
    }
}
