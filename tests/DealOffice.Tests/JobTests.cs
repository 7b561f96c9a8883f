/*
 * Runs DealOffice jobs end to end: each test writes input documents through the Word helper,
 * starts a job by name with its settings text, then checks the ERROR value under FANKUI in
 * wordCofig.ini, the paragraphs and cells of the written files and, for tables, their merge marks
 * and raised or lowered runs. One test checks the message line printed when a window handle is
 * given, and two check KCBGCG in Gicad8.cfg.
 */
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Xunit;
using static DealOffice.Tests.Word;

namespace DealOffice.Tests
{
    /// <summary>DealOffice's jobs, each run as the calling program starts it, on input that reaches no message box.</summary>
    public class JobTests
    {
        /// <summary>
        /// xUnit makes a new JobTests for every test, so no Word is shared between tests.
        /// </summary>
        private readonly Word word = new Word();

        [Fact]
        public void TextWritesEachKeyAtTheStartOfItsOwnCopyOfTheTemplate()
        {
            word.Docx("note.doc", null, P("Template"));
            // AllSet names the template, the note key lists the output names, and each value is
            // split at # into paragraphs: first=Alpha#Beta gives Alpha and Beta ahead of the
            // template's own text.
            word.Start("TEXT", "[Contents]\r\nAllSet=note\r\n[Keys]\r\nnote=first,second\r\n[Values]\r\nfirst=Alpha#Beta\r\nsecond=Gamma\r\n");
            Assert.Equal("0", word.Setting("wordCofig.ini", "FANKUI", "ERROR"));
            Assert.Equal(new[] { "Alpha", "Beta", "Template" }, word.Paragraphs("out/first.doc"));
            Assert.Equal(new[] { "Gamma", "Template" }, word.Paragraphs("out/second.doc"));
        }

        [Fact]
        public void FileToFilePutsEachExistingFileInPlaceOfItsPosition()
        {
            // {0} is split over two runs, so the tag must be found across runs; {0}, {1} and {2}
            // stand for a.docx, b.docx and missing.docx in that order.
            word.Docx("target.docx", null, P("Head"), P("{", "0}"), P("{1}"), P("{2}"), P("Tail"));
            word.Docx("a.docx", null, P("A1"), P("A2"));
            word.Docx("b.docx", null, P("B"));
            word.Start("FILETOFILE", "[FILES]\r\nTARGETFILE=" + word.Win("target.docx") + "\r\nSOURCEFILES="
                + word.Win("a.docx") + "," + word.Win("b.docx") + "," + word.Win("missing.docx") + "\r\n");
            Assert.Equal("0", word.Setting("wordCofig.ini", "FANKUI", "ERROR"));
            // a.docx fills {0} with A1 and A2, b.docx fills {1}, and the missing file leaves an
            // empty paragraph for {2}, with ERROR still 0.
            Assert.Equal(new[] { "Head", "A1", "A2", "B", "", "Tail" }, word.Paragraphs("out/target.docx"));
        }

        [Fact]
        public void TemplateTagsBecomeTheirValuesInBodyCellAndHeader()
        {
            // [name] is split between two runs and also sits in a table cell and the header;
            // [gone] is listed as a key of one but has no value under Values.
            word.Docx("one.dot", new Header(P("Head [name]")), P("[na", "me] and [gone]"), Table(new[] { "[name]" }));
            word.Docx("two.dot", null, P("[name]"));
            word.Start("FSXPJ", "[Contents]\r\nAllSet=one,two\r\n[Keys]\r\none=name,gone\r\ntwo=name\r\n[Values]\r\nname=张三\r\n");
            Assert.Equal("0", word.Setting("wordCofig.ini", "FANKUI", "ERROR"));
            // FSXPJ is expected to set KCBGCG to 1, whereas the SCKCBG run below expects 0.
            Assert.Equal("1", word.Setting("Gicad8.cfg", "Project", "KCBGCG"));
            // [gone], having no value, becomes empty, so "[name] and [gone]" reads "张三 and ".
            Assert.Equal(new[] { "张三 and " }, word.Paragraphs("out/one.doc"));
            Assert.Equal("张三", word.Cells("out/one.doc")[0][0]);
            using (WordprocessingDocument one = word.Open("out/one.doc"))
                Assert.Equal("Head 张三", Text(one.MainDocumentPart.HeaderParts.Single().Header));
            Assert.Equal(new[] { "张三" }, word.Paragraphs("out/two.doc"));
        }

        [Fact]
        public void WithAWindowHandleTheCallingProgramIsSentMessage2024()
        {
            word.Docx("report.dot", null, P("Report"));
            // Start returns what was printed; the handle given as WORDT=4242 and message 2024 must
            // both appear in it.
            string printed = word.Start("SCKCBG", "[Contents]\r\nAllSet=report\r\n[HWND]\r\nWORDT=4242\r\n");
            Assert.Contains("hWnd=4242 Msg=2024", printed);
            Assert.Equal("0", word.Setting("Gicad8.cfg", "Project", "KCBGCG"));
        }

        [Fact]
        public void SpTableIsFilledFromTheSpCellWithRowsAddedAndMerged()
        {
            word.Docx("sheet.doc", null, Table(new[] { "H1", "H2", "H3", "H4" }, new[] { "a", "b", "c", "d" }, new[] { "x", "[SP]", "", "" }), P("Signed"), Table(new[] { "s1", "s2", "s3", "s4" }));
            // Data starts at the [SP] cell, row 2 column 1: the 2 by 3 block takes the six
            // $-separated values, !m@2 being m with a superscript 2 and a#b two lines, expected
            // back as a|b.
            word.Start("KCBGFZGJ", "[Contents]\r\nAllSet=sheet\r\nTABLEROWS=2\r\nTABLECOLS=3\r\nMERGE=0,1,0,0\r\nCELLS=!m@2$a#b$3$4$5$6\r\n");
            Assert.Equal("0", word.Setting("wordCofig.ini", "FANKUI", "ERROR"));
            string[][] cells = word.Cells("out/sheet.doc");
            Assert.Equal(new[] { "x", "m2", "a|b", "3" }, cells[2]);
            // The template has no row below the [SP] row, so one is added; it carries x in the
            // column left of the data.
            Assert.Equal(new[] { "x", "4", "5", "6" }, cells[3]);
            Assert.Equal(new[] { "s1", "s2", "s3", "s4" }, cells[4]);
            // Five rows in all: three of the first table, the added one, and the signature table's
            // row, which stays as it was.
            Assert.Equal(5, cells.Length);
            using (WordprocessingDocument sheet = word.Open("out/sheet.doc"))
            {
                TableCell[] row = sheet.MainDocumentPart.Document.Body.Descendants<TableRow>().ElementAt(2).Elements<TableCell>().ToArray();
                // MERGE reads as first column, last column, first row, last row of the data:
                // 0,1,0,0 merges data columns 0 and 1 of data row 0, table columns 1 and 2 of row
                // 2, leaving column 3 unmerged.
                Assert.Equal(MergedCellValues.Restart, row[1].TableCellProperties.HorizontalMerge.Val.Value);
                Assert.Equal(MergedCellValues.Continue, row[2].TableCellProperties.HorizontalMerge.Val.Value);
                Assert.Null(row[3].TableCellProperties?.HorizontalMerge);
                Assert.Equal("2", row[1].Descendants<Run>().Single(r => r.RunProperties?.VerticalTextAlignment?.Val?.Value == VerticalPositionValues.Superscript).InnerText);
            }
        }

        [Fact]
        public void BoreholeTableGrowsPast26RowsWithTotalsAfterTheData()
        {
            // 27 template rows of 12 empty cells, fewer than the 30 boreholes need.
            string[] row = Enumerable.Repeat("", 12).ToArray();
            word.Docx("勘探点一览表.dot", null, Table(Enumerable.Repeat(row, 27).ToArray()));
            // Each borehole gives its name, !m@2 for m with a superscript 2, and !H$2O for H with
            // a subscript 2.
            string boreholes = string.Concat(Enumerable.Range(1, 30).Select(i => "ZK" + i + "=ZK" + i + ",!m@2,!H$2O\r\n"));
            word.Start("FSXPJ", "[Contents]\r\nAllSet=勘探点一览表\r\n[Tables]\r\n钻孔编号=" + string.Join(",", Enumerable.Range(1, 30).Select(i => "ZK" + i))
                + "\r\n" + boreholes + "合计=s1,s2,s3,s4,s5,s6\r\n");
            string[][] cells = word.Cells("out/勘探点一览表.doc");
            // 30 data rows plus one totals row: 31, so four rows are added to the template's 27.
            Assert.Equal(31, cells.Length);
            Assert.Equal(new[] { "ZK1", "m2", "H2O" }, cells[0].Take(3));
            Assert.Equal("ZK30", cells[29][0]);
            // The six totals land in columns 1, 2, 6, 7, 10 and 11 of the last row; its other
            // columns stay empty.
            Assert.Equal(new[] { "", "s1", "s2", "", "", "", "s3", "s4", "", "", "s5", "s6" }, cells[30]);
            using (WordprocessingDocument table = word.Open("out/勘探点一览表.doc"))
            {
                Run[] twos = table.MainDocumentPart.Document.Body.Descendants<TableRow>().First().Descendants<Run>().Where(r => r.InnerText == "2").ToArray();
                Assert.Equal(new[] { VerticalPositionValues.Superscript, VerticalPositionValues.Subscript },
                    twos.Select(r => r.RunProperties.VerticalTextAlignment.Val.Value));
            }
        }

        /// <summary>
        /// Shared by both TABLEINSERT tests: a 2 by 3 table headed a, b, c goes in place of the {T}
        /// tag and is saved to TABLESAVEPATH.
        /// </summary>
        private const string TableSettings = "TABLETEMPLATEPATH={0}\r\nTABLESAVEPATH={1}\r\n[Contents]\r\nTITLES=a,b,c\r\nTABLEROWS=2\r\nTABLECOLS=3\r\nTABLETAG=T\r\n";

        [Fact]
        public void TableInsertPutsABorderedTableWithABoldHeaderInPlaceOfTheTag()
        {
            word.Docx("tag.docx", null, P("Before"), P("{T}"), P("After"));
            // CELLSLEN=0 takes the values from CELLS, six for the 2 by 3 table.
            word.Start("TABLEINSERT", string.Format(TableSettings, word.Win("tag.docx"), word.Win("table.doc")) + "CELLSLEN=0\r\nCELLS=1$2$3$4$5$6\r\n");
            Assert.Equal("0", word.Setting("wordCofig.ini", "FANKUI", "ERROR"));
            Assert.Equal(new[] { new[] { "a", "b", "c" }, new[] { "1", "2", "3" }, new[] { "4", "5", "6" } }, word.Cells("table.doc"));
            using (WordprocessingDocument table = word.Open("table.doc"))
            {
                Body body = table.MainDocumentPart.Document.Body;
                // The tag paragraph itself is gone: Before, the table, After, then the section
                // properties.
                Assert.Equal(new[] { "p", "tbl", "p", "sectPr" }, body.ChildElements.Select(e => e.LocalName));
                Assert.All(body.Descendants<TableRow>().First().Descendants<Run>(), r => Assert.NotNull(r.RunProperties.Bold));
                Assert.All(body.Descendants<TableRow>().Last().Descendants<Run>(), r => Assert.Null(r.RunProperties.Bold));
                Assert.All(body.Descendants<TableCell>(), c => Assert.Equal(BorderValues.Single, c.TableCellProperties.TableCellBorders.TopBorder.Val.Value));
            }
        }

        [Fact]
        public void TableInsertMergesAcrossAndDownWithCellsSplitOverKeys()
        {
            word.Docx("tag.docx", null, P("{T}"));
            // With ISLONG=1 the values come from CELLS0 and CELLS1, CELLSLEN of them, read as one
            // string: 1$2$3$ and 4$5$6 give 1 to 6.
            word.Start("TABLEINSERT", string.Format(TableSettings, word.Win("tag.docx"), word.Win("table.doc"))
                + "ISLONG=1\r\nCELLSLEN=2\r\nCELLS0=1$2$3$\r\nCELLS1=4$5$6\r\nMERGE=0,1,0,0#2,2,0,1\r\n");
            // Merged-over cells are expected empty: 2 in data row 0 and 6 in data row 1.
            Assert.Equal(new[] { new[] { "a", "b", "c" }, new[] { "1", "", "3" }, new[] { "4", "5", "" } }, word.Cells("table.doc"));
            using (WordprocessingDocument table = word.Open("table.doc"))
            {
                TableCellProperties[][] rows = table.MainDocumentPart.Document.Body.Descendants<TableRow>()
                    .Select(r => r.Elements<TableCell>().Select(c => c.TableCellProperties).ToArray()).ToArray();
                // MERGE=0,1,0,0#2,2,0,1 merges data row 0 across columns 0 and 1, and column 2
                // down data rows 0 and 1, which are table rows 1 and 2 as the title row comes
                // first.
                Assert.Equal(MergedCellValues.Restart, rows[1][0].HorizontalMerge.Val.Value);
                Assert.Equal(MergedCellValues.Continue, rows[1][1].HorizontalMerge.Val.Value);
                Assert.Equal(MergedCellValues.Restart, rows[1][2].VerticalMerge.Val.Value);
                Assert.Equal(MergedCellValues.Continue, rows[2][2].VerticalMerge.Val.Value);
                Assert.Null(rows[2][0].HorizontalMerge);
            }
        }
    }
}
