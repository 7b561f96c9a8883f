/*
 * Wraps Aspose.Words behind ILZWord, so callers pass documents and builders around as
 * LZWordDocument and LZDocumentBuilder objects, and every method casts them back to Document or
 * DocumentBuilder. Templates are filled through placeholders written as {name}. InsertTable,
 * InsertFile and InsertSection run a case-insensitive regex replace whose callback imports new
 * content after the placeholder's paragraph and then deletes that paragraph. Plain text tags are
 * swapped by TagReplace, and whole documents are joined with AppendFile. Table content comes from
 * a DataTable plus an options Hashtable, and GetRangeMerge expands its range lists into merge
 * flags for each cell. The header, footer and section methods then adjust page numbering before
 * SaveFile writes the result.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Data;
using System.Collections;
using Aspose.Words.Tables;
using Aspose.Words;

namespace RALTAVIK.Base
{
    /// <summary>
    /// Carries an Aspose Document typed as object, plus the path that SaveFile(doc) writes to.
    /// Every method here casts the object back to Document, so wrapping any other type fails with
    /// InvalidCastException on first use.
    /// </summary>
    public class LZWordDocument
    {
        private object m_doc = null;
        /// <summary>
        /// Set by GetDocument(path) or by the caller. A document made by GetDocument() keeps null
        /// here until it is assigned, and SaveFile(doc) needs it.
        /// </summary>
        private string m_filepath = null;


        /// <summary>
        /// //保存路径
        /// </summary>
        public string FilePath
        {
            get { return m_filepath; }
            set { m_filepath = value; }
        }

        public LZWordDocument(object doc)
        {
            m_doc = doc;
        }

        public object GetDocment()
        {
            return m_doc;
        }
    }

    /// <summary>
    /// 插入表格时表格范围
    /// </summary>
    public class LZRange
    {
        /// <summary>
        /// X1..X2 are column indexes and Y1..Y2 are row indexes, both zero-based and inclusive.
        /// GetRangeMerge builds its keys with X first, and the table loops look them up as
        /// column,row.
        /// </summary>
        public int X1 = 0;
        public int X2 = 0;
        public int Y1 = 0;
        public int Y2 = 0;
    }

    /// <summary>
    /// 插入表格合并
    /// </summary>
    public class LZMerge
    {
        /// <summary>
        /// Merge flags for one cell inside a range. IsFirst marks the top-left cell, which is the
        /// only cell whose text is written.
        /// </summary>
        public CellMerge HorizontalMerge = CellMerge.None;
        public CellMerge VerticalMerge = CellMerge.None;
        public bool IsFirst = false;
    }

    /// <summary>
    /// Holds an Aspose DocumentBuilder typed as object. Write, Writeln and the break methods cast
    /// it back and act at its cursor.
    /// </summary>
    public class LZDocumentBuilder
    {
        private object m_doc = null;
        private string m_filepath = null;


        /// <summary>
        /// //保存路径
        /// </summary>
        public string FilePath
        {
            get { return m_filepath; }
            set { m_filepath = value; }
        }

        public LZDocumentBuilder(object doc)
        {
            m_doc = doc;
        }

        public object GetDocumentBuilder()
        {
            return m_doc;
        }
    }

    /// <summary>
    /// 实现Word基本操作，基于Aspose.Words.dll
    /// </summary>
    public class LZWordForAspose : ILZWord
    {
        /// <summary>
        /// 创建文档
        /// </summary>
        public LZWordDocument GetDocument()
        {
            // A blank Document with FilePath left null, so save it with SaveFile(doc, path, param)
            // or set FilePath first.
            return new LZWordDocument(new Document());
        }

        /// <summary>
        /// 打开文档
        /// </summary>
        public LZWordDocument GetDocument(string path)
        {
            // Loading throws if the file cannot be opened. The path is kept so that SaveFile(doc)
            // overwrites the same file.
            LZWordDocument doc = new LZWordDocument(new Document(path));
            doc.FilePath = path;
            return doc;
        }

        /// <summary>
        /// 创建DocumentBuilder
        /// </summary>
        public LZDocumentBuilder GetDocumentBuilder()
        {
            // The builder gets its own new blank document, reachable through its Document
            // property, as AppendFile(doc, docB) and InsertFile(doc, nodeName, docB) use it.
            return new LZDocumentBuilder(new DocumentBuilder());
        }

        /// <summary>
        /// 以Document为基础创建DocumentBuilder
        /// </summary>
        public LZDocumentBuilder GetDocumentBuilder(string path)
        {
            // The loaded document is reachable only through the builder's Document property; no
            // LZWordDocument or FilePath is kept for it.
            return new LZDocumentBuilder(new DocumentBuilder(new Document(path)));
        }

        public LZDocumentBuilder GetDocumentBuilder(LZWordDocument doc)
        {
            // The builder edits the wrapped document itself, so text written through it appears
            // when that LZWordDocument is saved.
            return new LZDocumentBuilder(new DocumentBuilder((Document)(doc.GetDocment())));
        }

        /// <summary>
        /// Adds text to the current paragraph without ending it; Writeln below also ends the
        /// paragraph.
        /// </summary>
        public void Write(LZDocumentBuilder docB, string text)
        {
            ((DocumentBuilder)(docB.GetDocumentBuilder())).Write(text);
        }


        /// <summary>
        /// 常规写入文字，自动换行
        /// </summary>
        /// <param name="text">写入文字</param>
        public void Writeln(LZDocumentBuilder docB, string text)
        {
            ((DocumentBuilder)(docB.GetDocumentBuilder())).Writeln(text);
        }

        /// <summary>
        /// 居中写入文字，自动换行
        /// </summary>
        /// <param name="text">写入文字</param>
        public void WritelnCenter(LZDocumentBuilder docB, string text)
        {
            // The paragraph and its run are built directly as nodes, so the builder's current Font
            // and ParagraphFormat are not applied to them; only the center alignment set here is.
            Document doc = ((DocumentBuilder)(docB.GetDocumentBuilder())).Document;
            Paragraph para = new Paragraph(doc);
            Run run = new Run(doc);
            run.Text = text;
            para.AppendChild(run);
            para.ParagraphFormat.Alignment = ParagraphAlignment.Center;
            // The paragraph goes in before the one holding the builder's cursor, so that text
            // written afterwards through the builder follows it.
            Paragraph current = ((DocumentBuilder)(docB.GetDocumentBuilder())).CurrentParagraph;
            current.ParentNode.InsertBefore(para, current);
        }



        /// <summary>
        /// 换行符分行
        /// </summary>
        public void InsertLineBreak(LZDocumentBuilder docB)
        {
            ((DocumentBuilder)(docB.GetDocumentBuilder())).InsertBreak(BreakType.LineBreak);
        }

        /// <summary>
        /// 分页分行
        /// </summary>
        public void InsertPageBreak(LZDocumentBuilder docB)
        {
            ((DocumentBuilder)(docB.GetDocumentBuilder())).InsertBreak(BreakType.PageBreak);
        }

        /// <summary>
        /// 分节符分行（和上节连续）
        /// </summary>
        public void InsertSectionBreakContinuous(LZDocumentBuilder docB)
        {
            ((DocumentBuilder)(docB.GetDocumentBuilder())).InsertBreak(BreakType.SectionBreakContinuous);
        }

        /// <summary>
        /// 分节符分行(新建页)
        /// </summary>
        public void InsertSectionBreakNewPage(LZDocumentBuilder docB)
        {
            ((DocumentBuilder)(docB.GetDocumentBuilder())).InsertBreak(BreakType.SectionBreakNewPage);
        }

        /// <summary>
        /// 保存文档
        /// </summary>
        /// <param name="doc">文档对象</param>
        /// <param name="param">保存时参数</param>
        public void SaveFile(LZWordDocument doc, Hashtable param)
        {
            // Writes to doc.FilePath, so a document created without a path must have FilePath set
            // first. Aspose picks the output format from the path's extension.
            Document l_doc = ((Document)(doc.GetDocment()));
            l_doc.Save(doc.FilePath);
        }

        /// <summary>
        /// 保存文档
        /// </summary>
        /// <param name="doc">文档对象</param>
        public void SaveFile(LZWordDocument doc)
        {
            SaveFile(doc, null);
        }

        /// <summary>
        /// 保存文档
        /// </summary>
        /// <param name="doc">文档对象</param>
        /// <param name="path">文件地址</param>
        /// <param name="param">保存时参数</param>
        public void SaveFile(LZWordDocument doc, string path, Hashtable param)
        {
            Document l_doc = ((Document)(doc.GetDocment()));
            // Saves to the given path and leaves doc.FilePath unchanged.
            l_doc.Save(path);
        }





        /// <summary>
        /// 插入文档目录，调用Wrold中的代码，Aspose没有对外提供直接插入文档目录的API，采用编程域变相实现
        /// </summary>
        public bool CreateCalalog(LZWordDocument doc)
        {
            // Any exception from inserting or updating is caught and reported as false. Whatever
            // was inserted before the failure stays in the document.
            try
            {
                // A new builder's cursor starts at the beginning of the document, so the table of
                // contents lands before the existing content.
                DocumentBuilder l_docBuilder = new DocumentBuilder(((Document)doc.GetDocment()));
                l_docBuilder.InsertTableOfContents(@"\o ""1-3"" \h \z \u");
                // Without this update the TOC field holds no entries. The call updates every other
                // field in the document as well, such as PAGE fields in footers.
                l_docBuilder.Document.UpdateFields();

                return true;
            }
            catch (System.Exception exp)
            {
                return false;
            }

        }

        /// <summary>
        /// 插入文档，相当于 doc的Append
        /// </summary>
        public bool InsertSection(LZWordDocument docDst, string nodeName, LZWordDocument docSrc, int sectionIndex)
        {
            // The section stays in the source document while its content is copied; RemoveSection
            // can drop it afterwards.
            Document dstDoc = (Document)docDst.GetDocment();
            Document srcDoc = (Document)docSrc.GetDocment();
            // An index past the last section returns false with nothing changed. Otherwise the
            // method returns true whether or not a placeholder was found.
            if (srcDoc.Sections.Count > sectionIndex)
            {
                Section sec = srcDoc.Sections[sectionIndex];
                // The pattern is \{nodeName\}, which matches {nodeName} in any letter case.
                // nodeName goes in unescaped, so regex metacharacters in it keep their meaning.
                // The final false runs the search from the end of the document toward the start,
                // so nodes inserted and paragraphs removed by the callback lie after the matches
                // still waiting.
                dstDoc.Range.Replace(
                new Regex(string.Format(@"\{{{0}\}}", nodeName), RegexOptions.IgnoreCase),
                new InsertSectionHandler(docDst, sec), false);
                return true;
            }
            return false;
        }

        /// <summary>
        /// 移除文档节，一般在InsertSection之后使用
        /// </summary>
        public bool RemoveSection(LZWordDocument docSrc, int sectionIndex)
        {
            // Removing a section shifts the indexes of later sections down by one, so several
            // sections removed by index should go from the highest index down.
            Document srcDoc = (Document)docSrc.GetDocment();
            if (srcDoc.Sections.Count > sectionIndex)
            {
                Section sec = srcDoc.Sections[sectionIndex];
                sec.Remove();
                return true;
            }
            return false;
        }

        //节与节之间换页，替换为连续
        public void FormatSectionToContinuous(LZWordDocument doc)
        {
            // Enumerating a Document yields its sections. Every one of them, the first included,
            // is set to start continuously.
            foreach (Section sec in (Document)(doc.GetDocment()))
            {
                //为连续才能和上节在同一页
                sec.PageSetup.SectionStart = SectionStart.Continuous;
            }
        }


        /// <summary>
        /// Word模板替换
        /// </summary>
        /// <param name="doc">操作文档</param>
        /// <param name="oldWord">源文字</param>
        /// <param name="newWord">新文字</param>
        public void TagReplace(LZWordDocument doc, string oldWord, string newWord)
        {
            Document l_doc = ((Document)(doc.GetDocment()));
            // The two false arguments make matching case-insensitive and not limited to whole
            // words, so a tag also matches inside longer text, and every occurrence is replaced.
            l_doc.Range.Replace(oldWord, newWord, false, false);
        }

        /// <summary>
        /// Word模板替换
        /// </summary>
        /// <param name="doc">操作文档</param>
        /// <param name="replaceKey">替换列表，Key存储源文字，Value存储新文字</param>
        public void TagReplace(LZWordDocument doc, Hashtable replaceKey)
        {
            // Keys must be strings and values must be non-null, since each key is cast to string
            // and each value's ToString is called. Hashtable order is unspecified, so if one
            // replacement's text contains another key, the result depends on which replacement
            // runs first.
            Document l_doc = ((Document)(doc.GetDocment()));
            // A null or empty table leaves the document unchanged.
            if (replaceKey != null && replaceKey.Count > 0)
            {
                foreach (string key in replaceKey.Keys)
                {
                    l_doc.Range.Replace(key, replaceKey[key].ToString(), false, false);
                }
            }
        }

        /// <summary>
        /// 插入表格
        /// </summary>
        public bool InsertTable(LZWordDocument doc, string nodeName, DataTable dt, Hashtable ht)
        {

            // InsertTableHandler builds the table for each {nodeName} paragraph, working backward
            // from the end of the document. The method returns true whether or not a placeholder
            // matched.
            Aspose.Words.Document l_doc = ((Document)(doc.GetDocment()));
            l_doc.Range.Replace(
            new Regex(string.Format(@"\{{{0}\}}", nodeName), RegexOptions.IgnoreCase),
            new InsertTableHandler(doc, dt, ht), false);

            return true;
        }

        /// <summary>
        /// 插入表格
        /// </summary>
        public bool InsertTable(LZWordDocument doc, string nodeName, Aspose.Words.IReplacingCallback replaceCallBack)
        {

            // Same placeholder search, but the caller supplies the callback that decides what
            // happens at each match.
            Document l_doc = ((Document)(doc.GetDocment()));
            l_doc.Range.Replace(
            new Regex(string.Format(@"\{{{0}\}}", nodeName), RegexOptions.IgnoreCase),
            replaceCallBack, false);

            return true;
        }

        /// <summary>
        /// 插入文件，相当于 doc的Append
        /// </summary>
        public bool InsertFile(LZWordDocument doc, string nodeName, string filePath)
        {
            // The handler loads the file when it is constructed, so an unreadable path throws here
            // before any search. Each matching placeholder paragraph then receives its own
            // imported copy of that file's body content.
            Document l_doc = ((Document)(doc.GetDocment()));
            l_doc.Range.Replace(
            new Regex(string.Format(@"\{{{0}\}}", nodeName), RegexOptions.IgnoreCase),
            new InsertFileHandler(doc, filePath), false);
            return true;
        }

        /// <summary>
        /// 插入文件，相当于 doc的Append
        /// </summary>
        public bool InsertFile(LZWordDocument doc, string nodeName, LZDocumentBuilder docB)
        {
            // The builder's document is the source. Its content is imported as copies, so the
            // builder's document is left as it was.
            Document l_doc = ((Document)(doc.GetDocment()));
            l_doc.Range.Replace(
            new Regex(string.Format(@"\{{{0}\}}", nodeName), RegexOptions.IgnoreCase),
            new InsertFileHandler(doc, ((DocumentBuilder)(docB.GetDocumentBuilder())).Document), false);
            return true;
        }

        /// <summary>
        /// 附加文件
        /// </summary>
        public bool AppendFile(LZWordDocument doc, string filePath)
        {
            // Loading happens outside the try, so a bad path throws to the caller; only a failure
            // while appending becomes false.
            Document l_doc = ((Document)(doc.GetDocment()));
            Document l_docSrc = new Document(filePath);
            try
            {
                // Each source section is added as a new section at the end, keeping the source's
                // own styles and formatting.
                l_doc.AppendDocument(l_docSrc, ImportFormatMode.KeepSourceFormatting);
            }
            catch (System.Exception ex)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 附加文件
        /// </summary>
        public bool AppendFile(LZWordDocument doc, LZWordDocument srcDoc)
        {
            Document l_doc = ((Document)(doc.GetDocment()));
            // No exception handling here, so failures propagate; true is returned once
            // AppendDocument returns.
            l_doc.AppendDocument((Document)(srcDoc.GetDocment()), ImportFormatMode.KeepSourceFormatting);
            return true;
        }

        /// <summary>
        /// 附加文件
        /// </summary>
        public bool AppendFile(LZWordDocument doc, LZDocumentBuilder docB)
        {
            Document l_doc = ((Document)(doc.GetDocment()));
            l_doc.AppendDocument(((DocumentBuilder)(docB.GetDocumentBuilder())).Document, ImportFormatMode.KeepSourceFormatting);
            return true;
        }



        /// <summary>
        /// 设置页眉页脚
        /// </summary>
        public void SetHeaderFooter(LZWordDocument doc, string headerText)
        {
            // Section 0 gets the header text and a centered PAGE footer, with numbering restarted
            // at 1. Every later section continues numbering from the one before it.
            Document l_doc = ((Document)(doc.GetDocment()));


            // 设置页眉页脚，适用于多节，但和目录中的节为独立（和节中索引没有联系）
            // 序号1节为目录
            DocumentBuilder builder = new DocumentBuilder(l_doc);
            for (int i = 0; i < l_doc.Sections.Count; i++)
            {
                builder.MoveToSection(i);

                // 页眉
                Section sect = l_doc.Sections[i];
                if (i == 0)
                {
                    builder.MoveToHeaderFooter(HeaderFooterType.HeaderPrimary);
                    builder.ParagraphFormat.Alignment = ParagraphAlignment.Center;
                    // Font changes made through the builder apply to text it writes afterwards, so
                    // the header text written next is 9-point Times New Roman.
                    Font headerFont = builder.Font;
                    headerFont.Size = 9;
                    headerFont.Name = "Times New Roman";
                    builder.Write(headerText);

                    //页脚
                    builder.MoveToHeaderFooter(HeaderFooterType.FooterPrimary);
                    builder.ParagraphFormat.Alignment = ParagraphAlignment.Center;
                    //插入域，AppendField WORD中要右击刷新
                    builder.InsertField("PAGE", "");
                    //让从本节开始编页码
                    sect.PageSetup.RestartPageNumbering = true;
                    // Together with RestartPageNumbering, this makes section 0's first page show
                    // 1, in Arabic digits.
                    sect.PageSetup.PageStartingNumber = 1;
                    sect.PageSetup.PageNumberStyle = NumberStyle.Arabic;
                }
                else
                {
                    // With restart off, page numbers run on from the previous section instead of
                    // starting over.
                    sect.PageSetup.RestartPageNumbering = false;
                }
            }
        }

        /// <summary>
        /// 设置页眉页脚
        /// </summary>
        public void SetCatalogFooter(LZWordDocument doc)
        {
            Document l_doc = ((Document)(doc.GetDocment()));

            DocumentBuilder builder = new DocumentBuilder(l_doc);
            // The loop starts at 1, so section 0 is left untouched; with fewer than two sections
            // the method does nothing.
            for (int i = 1; i < l_doc.Sections.Count; i++)
            {
                builder.MoveToSection(i);

                Section sect = l_doc.Sections[i];

                //去掉页眉
                foreach (HeaderFooter hf in sect.HeadersFooters)
                {
                    // Each header and footer of this section is deleted. Sections after section 1
                    // are therefore left with none of their own.
                    hf.Remove();
                }

                // Section 1 gets a centered PAGE footer and restarts numbering at 1; later
                // sections continue its count.
                if (i == 1)
                {
                    //页脚
                    builder.MoveToHeaderFooter(HeaderFooterType.FooterPrimary);
                    builder.ParagraphFormat.Alignment = ParagraphAlignment.Center;
                    //插入域，AppendField WORD中要右击刷新
                    builder.InsertField("PAGE", "");
                    //让从本节开始编页码
                    sect.PageSetup.RestartPageNumbering = true;
                    sect.PageSetup.PageStartingNumber = 1;
                    sect.PageSetup.PageNumberStyle = NumberStyle.Arabic;
                }
                else
                {
                    sect.PageSetup.RestartPageNumbering = false;
                }
            }
        }

        /// <summary>
        /// 避免在2003下打开文件总是提示修改过
        /// </summary>
        /// <param name="doc"></param>
        public void SetLinkToPrevious(LZWordDocument doc)
        {
            Document l_doc = ((Document)(doc.GetDocment()));

            foreach (Section sect in l_doc.Sections)
            {
                // Links each section's headers and footers to those of the section before it, so
                // each later section shows the previous section's headers and footers rather than
                // its own.
                sect.HeadersFooters.LinkToPrevious(true);
            }
        }


        /// <summary>
        /// 文档插入另一个文档
        /// </summary>
        /// <param name="insertAfterNode"></param>
        /// <param name="srcDoc"></param>
        public static void InsertDocument(Node insertAfterNode, Document srcDoc)
        {
            // The anchor must be a paragraph or a table, because nodes are inserted into its
            // parent story as siblings. Any other node type throws ArgumentException before
            // anything changes.
            if (!insertAfterNode.NodeType.Equals(NodeType.Paragraph) & !insertAfterNode.NodeType.Equals(NodeType.Table))
                throw new System.ArgumentException("The destination node should be either a paragraph or table.");

            //获得节点的父节点
            CompositeNode dstStory = insertAfterNode.ParentNode;
            // NodeImporter类在要复制的节点和目标节点之间的文档复制节点
            NodeImporter importer = new NodeImporter(srcDoc, insertAfterNode.Document, ImportFormatMode.KeepSourceFormatting);

            // 起始点节的工作
            foreach (Aspose.Words.Section srcSection in srcDoc.Sections)
            {
                // Only body nodes are taken. Source headers, footers and page setup are not
                // copied, and all source sections pour into the one destination story with no
                // section breaks between them.
                foreach (Node srcNode in srcSection.Body)
                {
                    // 跳过“最后”编辑。头的作用，如果链接到目标同时出现。
                    if (srcNode.NodeType.Equals(NodeType.Paragraph))
                    {
                        Paragraph para = (Paragraph)srcNode;
                        // The empty paragraph that ends a source section is dropped, so no blank
                        // line is added for it; a last paragraph with content is kept.
                        if (para.IsEndOfSection && !para.HasChildNodes)
                            continue;
                    }

                    // 创建段落节接下来导入节节点插入。
                    Node newNode = importer.ImportNode(srcNode, true);

                    dstStory.InsertAfter(newNode, insertAfterNode);

                    // Moving the anchor to the node just inserted keeps source order. For source
                    // nodes A, B, C after paragraph P, the story becomes P, A, B, C rather than P,
                    // C, B, A.
                    insertAfterNode = newNode;
                }
            }
        }


        /// <summary>
        /// 文档插入文档页面
        /// </summary>
        /// <param name="insertAfterNode"></param>
        /// <param name="srcSection"></param>
        public static void InsertSection(Node insertAfterNode, Section srcSection)
        {
            // Same checks and steps as InsertDocument, but for the body of a single section.
            if (!insertAfterNode.NodeType.Equals(NodeType.Paragraph) & !insertAfterNode.NodeType.Equals(NodeType.Table))
                throw new System.ArgumentException("The destination node should be either a paragraph or table.");

            //获得节点的父节点
            CompositeNode dstStory = insertAfterNode.ParentNode;
            // NodeImporter类在要复制的节点和目标节点之间的文档复制节点
            NodeImporter importer = new NodeImporter(srcSection.Document, insertAfterNode.Document, ImportFormatMode.KeepSourceFormatting);

            // 起始点节的工作
            foreach (Node srcNode in srcSection.Body)
            {
                // 跳过“最后”编辑。头的作用，如果链接到目标同时出现。
                if (srcNode.NodeType.Equals(NodeType.Paragraph))
                {
                    Paragraph para = (Paragraph)srcNode;
                    if (para.IsEndOfSection && !para.HasChildNodes)
                        continue;
                }

                // 创建段落节接下来导入节节点插入。
                Node newNode = importer.ImportNode(srcNode, true);

                dstStory.InsertAfter(newNode, insertAfterNode);

                insertAfterNode = newNode;
            }
        }

        /// <summary>
        /// Builds a table in a separate document from the DataTable and the options, inserts it
        /// after the placeholder paragraph, then removes that paragraph. Option keys read:
        /// CELL-WIDTH (text parsed as int), TABLE-HEADER-ISSHOW (text parsed as bool),
        /// TABLE-HEADER-DATA (DataTable), and TABLE-HEADER-RANGE and TABLE-BODY-RANGE
        /// (List&lt;LZRange&gt;). A value of another type throws when it is cast.
        /// </summary>
        private class InsertTableHandler : IReplacingCallback
        {
            private LZWordDocument m_lzword = null;
            private DataTable m_dt = null;
            private Hashtable m_ht = null;
            /// <summary>
            /// Each callback overwrites this, so it reflects only the most recent match.
            /// </summary>
            private bool m_Success = false;

            public bool Success
            {
                get { return m_Success; }
            }

            public InsertTableHandler(LZWordDocument lzword, DataTable dt, Hashtable ht)
            {
                m_lzword = lzword;
                m_dt = dt;
                m_ht = ht;
            }

            /// <summary>
            /// Expands each range into one LZMerge per cell, keyed as "column,row". For X1=0, X2=1,
            /// Y1=0, Y2=1: cell 0,0 is IsFirst with both merges First; 0,1 gets vertical Previous
            /// and horizontal First; 1,0 gets horizontal Previous and vertical First; 1,1 gets both
            /// Previous. A one-cell range gives IsFirst with both merges None. Where ranges
            /// overlap, the later range's entry wins.
            /// </summary>
            public Hashtable GetRangeMerge(List<LZRange> list)
            {
                Hashtable ht = new Hashtable();
                foreach (LZRange range in list)
                {
                    for (int i = range.X1; i <= range.X2; i++)
                    {
                        for (int j = range.Y1; j <= range.Y2; j++)
                        {
                            LZMerge merge = new LZMerge();
                            if (i == range.X1 && j == range.Y1)
                            {
                                merge.IsFirst = true;

                                if (i < range.X2)
                                {
                                    merge.HorizontalMerge = CellMerge.First;
                                }
                                if (j < range.Y2)
                                {
                                    merge.VerticalMerge = CellMerge.First;
                                }
                            }
                            else if (i == range.X1 && j > range.Y1)
                            {
                                // Left column below the top row: continues the vertical merge, and
                                // starts a horizontal one if the range is wider than one column.
                                merge.VerticalMerge = CellMerge.Previous;

                                if (i < range.X2)
                                {
                                    merge.HorizontalMerge = CellMerge.First;
                                }
                            }
                            else if (j == range.Y1 && i > range.X1)
                            {
                                // Top row to the right of the first cell: continues the horizontal
                                // merge, and starts a vertical one if the range is taller than one
                                // row.
                                merge.HorizontalMerge = CellMerge.Previous;

                                if (j < range.Y2)
                                {
                                    merge.VerticalMerge = CellMerge.First;
                                }
                            }
                            else
                            {
                                // Interior cells continue both merges.
                                merge.HorizontalMerge = CellMerge.Previous;
                                merge.VerticalMerge = CellMerge.Previous;
                            }
                            ht[string.Format("{0},{1}", i, j)] = merge;
                        }
                    }
                }
                return ht;
            }


            #region IReplacingCallback 成员


            /// <summary>
            /// The whole paragraph holding the match is replaced, not just the matched text, so any
            /// other text in that paragraph is lost. Returning Skip leaves the matched text to
            /// disappear with its paragraph.
            /// </summary>
            Aspose.Words.ReplaceAction IReplacingCallback.Replacing(ReplacingArgs e)
            {
                m_Success = e.Match.Success;
                if (e.Match.Success)
                {
                    // Word文档节点
                    Aspose.Words.Paragraph para = (Aspose.Words.Paragraph)e.MatchNode.ParentNode;
                    // An empty DataTable inserts no table, but the placeholder paragraph is still
                    // removed below.
                    if (m_dt.Rows.Count > 0)
                    {
                        // 构造文档
                        Aspose.Words.Document doc = new Aspose.Words.Document();
                        // Building in a new blank document means its first section's body holds
                        // only this table, which the Tables[0] lookups below rely on.
                        Aspose.Words.DocumentBuilder bulider = new Aspose.Words.DocumentBuilder(doc);

                        //设置数据表凼      
                        bulider.StartTable();
                        //设置文字居中显示
                        bulider.ParagraphFormat.Alignment = ParagraphAlignment.Center;
                        // Header formatting: 9-point bold text. Bold is switched off again before
                        // the body rows.
                        bulider.Font.Size = 9;
                        bulider.Bold = true;
                        //所有边框格式
                        bulider.RowFormat.Borders.LineStyle = LineStyle.Single;
                        bulider.RowFormat.Borders.Color = System.Drawing.Color.Black;
                        //单元格宽度
                        string cellWidth = "";
                        // Each option is read only when the Hashtable is non-null and contains the
                        // key; otherwise the default above stays.
                        if (m_ht != null)
                        {
                            if (m_ht.ContainsKey("CELL-WIDTH"))
                            {
                                cellWidth = m_ht["CELL-WIDTH"].ToString();
                            }
                        }
                        //表头是否显示
                        bool tableHeaderIsShow = false;
                        if (m_ht != null)
                        {
                            if (m_ht.ContainsKey("TABLE-HEADER-ISSHOW"))
                            {
                                tableHeaderIsShow = bool.Parse(m_ht["TABLE-HEADER-ISSHOW"].ToString());
                            }
                        }
                        //表头数据
                        DataTable tableHeaderData = null;
                        if (m_ht != null)
                        {
                            if (m_ht.ContainsKey("TABLE-HEADER-DATA"))
                            {
                                tableHeaderData = (DataTable)m_ht["TABLE-HEADER-DATA"];
                            }
                        }
                        //表头合并
                        List<LZRange> tableHeaderRange = null;
                        if (m_ht != null)
                        {
                            if (m_ht.ContainsKey("TABLE-HEADER-RANGE"))
                            {
                                tableHeaderRange = (List<LZRange>)m_ht["TABLE-HEADER-RANGE"];
                            }
                        }
                        //数据合并
                        List<LZRange> tableBodyRange = null;
                        if (m_ht != null)
                        {
                            if (m_ht.ContainsKey("TABLE-BODY-RANGE"))
                            {
                                tableBodyRange = (List<LZRange>)m_ht["TABLE-BODY-RANGE"];
                            }
                        }
                        //设置单元格宽度
                        if (!string.IsNullOrEmpty(cellWidth))
                        {
                            // The width is in points and is parsed from text, so a non-numeric
                            // value throws FormatException.
                            bulider.CellFormat.Width = int.Parse(cellWidth);
                        }
                        //垂直居中
                        bulider.CellFormat.VerticalAlignment = CellVerticalAlignment.Center;
                        //单元格内容和边框的间距
                        bulider.CellFormat.BottomPadding = 2;
                        bulider.CellFormat.TopPadding = 2;
                        bulider.CellFormat.LeftPadding = 2;
                        bulider.CellFormat.RightPadding = 2;
                        //设置数据表列名称
                        if (tableHeaderIsShow && tableHeaderData != null)
                        {
                            // Header rows are written only when TABLE-HEADER-ISSHOW is true and
                            // TABLE-HEADER-DATA is given. TABLE-HEADER-RANGE counts rows from the
                            // first header row.
                            Hashtable htHeaderRange = new Hashtable();
                            if (tableHeaderRange != null)
                            {
                                htHeaderRange = GetRangeMerge(tableHeaderRange);
                            }
                            for (int i = 0; i < tableHeaderData.Rows.Count; i++)
                            {
                                for (int j = 0; j < tableHeaderData.Columns.Count; j++)
                                {
                                    bulider.InsertCell();
                                    // Column first, then row, matching GetRangeMerge, where X is
                                    // the column.
                                    string key = string.Format("{0},{1}", j, i);
                                    if (htHeaderRange.ContainsKey(key))
                                    {
                                        LZMerge merge = htHeaderRange[key] as LZMerge;
                                        // CellFormat carries over from one inserted cell to the
                                        // next. Both merge flags are therefore set on every cell,
                                        // None for plain cells, so a previous cell's merge does
                                        // not spread.
                                        if (merge.IsFirst)
                                        {
                                            bulider.CellFormat.HorizontalMerge = merge.HorizontalMerge;
                                            bulider.CellFormat.VerticalMerge = merge.VerticalMerge;
                                            bulider.Write(tableHeaderData.Rows[i][j].ToString());
                                        }
                                        else
                                        {
                                            // Cells covered by a merge get their flags but no
                                            // text, so their DataTable values are not shown.
                                            bulider.CellFormat.HorizontalMerge = merge.HorizontalMerge;
                                            bulider.CellFormat.VerticalMerge = merge.VerticalMerge;
                                        }
                                    }
                                    else
                                    {
                                        bulider.CellFormat.HorizontalMerge = CellMerge.None;
                                        bulider.CellFormat.VerticalMerge = CellMerge.None;
                                        bulider.Write(tableHeaderData.Rows[i][j].ToString());

                                    }
                                }
                                bulider.EndRow();
                            }
                        }

                        //设置表体
                        //去掉底色
                        bulider.CellFormat.Shading.ClearFormatting();
                        //取消粗体
                        bulider.Bold = false;
                        //垂直居中
                        bulider.CellFormat.VerticalAlignment = CellVerticalAlignment.Center;
                        //单元格内容和边框的间距
                        bulider.CellFormat.BottomPadding = 2;
                        bulider.CellFormat.TopPadding = 2;
                        bulider.CellFormat.LeftPadding = 2;
                        bulider.CellFormat.RightPadding = 2;
                        // TABLE-BODY-RANGE counts rows from the first data row, not from the
                        // header, because i starts at 0 over m_dt.
                        Hashtable htRange = new Hashtable();
                        if (tableBodyRange != null)
                        {
                            htRange = GetRangeMerge(tableBodyRange);
                        }
                        for (int i = 0; i < m_dt.Rows.Count; i++)
                        {
                            for (int j = 0; j < m_dt.Columns.Count; j++)
                            {
                                bulider.InsertCell();
                                string key = string.Format("{0},{1}", j, i);
                                if (htRange.ContainsKey(key))
                                {
                                    LZMerge merge = htRange[key] as LZMerge;
                                    if (merge.IsFirst)
                                    {
                                        bulider.CellFormat.HorizontalMerge = merge.HorizontalMerge;
                                        bulider.CellFormat.VerticalMerge = merge.VerticalMerge;
                                        bulider.Write(m_dt.Rows[i][j].ToString());
                                    }
                                    else
                                    {
                                        bulider.CellFormat.HorizontalMerge = merge.HorizontalMerge;
                                        bulider.CellFormat.VerticalMerge = merge.VerticalMerge;
                                    }
                                }
                                else
                                {
                                    bulider.CellFormat.HorizontalMerge = CellMerge.None;
                                    bulider.CellFormat.VerticalMerge = CellMerge.None;
                                    bulider.CellFormat.FitText = false;
                                    bulider.CellFormat.Width = bulider.CellFormat.Width;
                                    bulider.Write(m_dt.Rows[i][j].ToString());
                                }
                            }
                            bulider.RowFormat.HeadingFormat = false;
                            bulider.EndRow();
                        }




                        // After EndTable this is the only table in the new document, so Tables[0]
                        // on the following lines refers to it.
                        bulider.EndTable();
                        //取消表格允许自动调整大小
                        doc.FirstSection.Body.Tables[0].AllowAutoFit = false;
                        //设置表格的水平对齐方式为：居中
                        doc.FirstSection.Body.Tables[0].Alignment = Aspose.Words.Tables.TableAlignment.Center;
                        //插入表格文档
                        InsertDocument(para, doc);

                    }
                    //移除当前的替换节行
                    para.Remove();
                }
                // Skip tells Replace to leave the matched text alone; it has already gone with its
                // paragraph.
                return ReplaceAction.Skip;
            }

            #endregion
        }

        /// <summary>
        /// Inserts the body of a whole source document after each placeholder paragraph and removes
        /// that paragraph. The same loaded source serves every match.
        /// </summary>
        private class InsertFileHandler : IReplacingCallback
        {
            private LZWordDocument m_lzword = null;
            private string m_filepath = null;
            private bool m_Success = false;
            private Aspose.Words.Document srcDoc = null;

            public bool Success
            {
                get { return m_Success; }
            }

            public InsertFileHandler(LZWordDocument lzword, string filepath)
            {
                m_lzword = lzword;
                m_filepath = filepath;
                // Loading here means a bad path throws while InsertFile is still constructing the
                // handler.
                srcDoc = new Aspose.Words.Document(filepath);
            }

            public InsertFileHandler(LZWordDocument lzword, Aspose.Words.Document docS)
            {
                m_lzword = lzword;
                // m_filepath stays null with this constructor; only srcDoc is used.
                srcDoc = docS;
            }

            #region IReplacingCallback 成员


            Aspose.Words.ReplaceAction IReplacingCallback.Replacing(ReplacingArgs e)
            {
                m_Success = e.Match.Success;
                if (e.Match.Success)
                {
                    // Word文档节点
                    Aspose.Words.Paragraph para = (Aspose.Words.Paragraph)e.MatchNode.ParentNode;
                    // 插入的Word文件
                    if (srcDoc != null)
                    {
                        //插入文档内容
                        InsertDocument(para, srcDoc);
                    }
                    //移除当前的替换节行
                    para.Remove();
                }
                return ReplaceAction.Skip;
            }

            #endregion
        }



        /// <summary>
        /// Document文档匹配类
        /// </summary>
        private class InsertSectionHandler : IReplacingCallback
        {
            /// <summary>
            /// Holds one section of another document. For each match it imports that section's body
            /// after the placeholder paragraph and then removes the paragraph.
            /// </summary>
            private LZWordDocument m_lzword = null;
            private string m_filepath = null;
            private bool m_Success = false;

            public bool Success
            {
                get { return m_Success; }
            }

            public InsertSectionHandler(LZWordDocument lzword, Section section)
            {
                m_lzword = lzword;
                srcSection = section;
            }

            private Aspose.Words.Section srcSection = null;
            #region IReplacingCallback 成员

            Aspose.Words.ReplaceAction IReplacingCallback.Replacing(ReplacingArgs e)
            {
                m_Success = e.Match.Success;
                if (e.Match.Success)
                {
                    // Word文档节点
                    Aspose.Words.Paragraph para = (Aspose.Words.Paragraph)e.MatchNode.ParentNode;
                    // 插入的Word文件
                    if (srcSection != null)
                    {
                        // Inside this nested class the call resolves to the static
                        // InsertSection(Node, Section), not to the instance overload that created
                        // the handler.
                        InsertSection(para, srcSection);
                    }
                    //移除当前的替换节行
                    para.Remove();
                }
                return ReplaceAction.Skip;
            }

            #endregion
        }
    }
}
