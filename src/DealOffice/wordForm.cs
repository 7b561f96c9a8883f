/*
 * Builds Word documents from INI settings through the LZWordForAspose wrapper and Aspose.Words,
 * then closes itself. The Load handler calls InitVars first, which sets the paths every other
 * method relies on. It then picks one job from the DbManage/DateTransfer value: fill templates
 * (wordModel and SetWordTemplet), insert a table at a tag (wordTable and InsertTable), write text
 * into templates (wordText and InsertText), or merge files into a target (WordFilesToWordFile and
 * InsertFilesToFile). Each job records failures in the shared m_nError field rather than throwing,
 * and the handler writes that code back to the word INI at the end.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Drawing.Printing;
using System.IO;
using System.Windows.Forms;
using RALTAVIK.Base;
using Aspose.Words;
using Aspose.Words.Tables;
using System.Collections;
using System.Data;
using System.Collections.Generic;

namespace DealOffice
{
    /// <summary>
    /// Has no visible controls of its own; its only user-facing output is message boxes.
    /// </summary>
    public class wordForm : System.Windows.Forms.Form
    {
        public const int WM_USER = 1024;
        /// <summary>
        /// Full path of the word INI that supplies keys, values, table data and paths, and that
        /// receives the FANKUI/ERROR result; InitVars sets it.
        /// </summary>
        public string m_strWordIni;
        /// <summary>
        /// Full path of the project configuration file, found through startStyle.ini; it holds
        /// DbManage/DateTransfer and receives Project/KCBGCG.
        /// </summary>
        public string m_strCfg;
        public string m_strIni;
        /// <summary>
        /// Output folder read from the word INI. Some callers append a file name directly, without
        /// adding a separator.
        /// </summary>
        private string m_strOutputPath;
        private string m_strTempletPath;
        private string m_strDateTransfer;
        /// <summary>
        /// Result code written back by the Load handler: 0 when no failure is caught, 1 when a
        /// document cannot be opened or saved, and 2 when a template table is narrower than the
        /// data.
        /// </summary>
        private int m_nError;
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal,
     int size, string filePath);
        [DllImport("User32.dll")]
        public static extern int SendMessage(int hWnd, int Msg, int wParam, ref COPYDATASTRUCT lParam);

        //读ini文件
        public string GetIniKeys(string section,
            string key, string strIni, string strDefault)
        {
            // The buffer holds 50000 characters, and GetPrivateProfileString truncates longer
            // values to fit. If the key or section is missing, strDefault is returned.
            StringBuilder temp = new StringBuilder(50000);
            GetPrivateProfileString(section, key, strDefault, temp, 50000, strIni);
            return temp.ToString();
        }
        private System.ComponentModel.IContainer components = null;
        public wordForm()
        {
            InitializeComponent();
        }
        //WORD合并
        private void WordFilesToWordFile()
        {
            // TARGETFILE names the document that receives the inserts. SOURCEFILES is a
            // comma-separated list whose positions become the insert tags 0, 1, 2 and so on.
            string strTemplateFile = GetIniKeys("FILES", "TARGETFILE", m_strWordIni, "");
            string strFileNames = GetIniKeys("FILES", "SOURCEFILES", m_strWordIni, "");
            string[] arrFileNames = strFileNames.Split(',');
            InsertFilesToFile(strTemplateFile, arrFileNames);
        }
        private void InsertFilesToFile(string strFileName, string[] arrFileNames)
        {
            LZWordForAspose wordOperator = new LZWordForAspose();
            LZWordDocument wordDocument;
            try
            {
                //获取指定WORD模板
                wordDocument = wordOperator.GetDocument(strFileName);
            }
            catch (Exception ex)
            {
                // If the target cannot be opened, the method stops before any insert and sets
                // error 1.
                MessageBox.Show("文件\"" + strFileName + "\"已经打开,请先关闭该文档再执行操作！", "提示");
                m_nError = 1;
                return;
            }
            LZDocumentBuilder lzBuilder = wordOperator.GetDocumentBuilder(wordDocument);
            DocumentBuilder builder = (DocumentBuilder)lzBuilder.GetDocumentBuilder();
            int nCount = arrFileNames.GetLength(0);
            for (int i = 0; i < nCount; i++)
            {
                // Empty entries are skipped, such as those from a trailing comma, but the index
                // still advances, so later files keep their positional tag.
                if (string.IsNullOrEmpty(arrFileNames[i]))
                {
                }
                else
                {
                    // A missing source file is skipped silently and leaves m_nError unchanged.
                    if (!System.IO.File.Exists(arrFileNames[i]))
                    {
                        continue;
                    }
                    //插入文件
                    try
                    {
                        // The loop index is passed as the tag name, so the file at list position 2
                        // is inserted at the tag named "2".
                        wordOperator.InsertFile(wordDocument, i.ToString(), arrFileNames[i]);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("文件\"" + arrFileNames[i] + "\"已经打开,请先关闭该文档再执行操作！", "提示");
                        m_nError = 1;
                        return;
                    }
                }
            }
            for (int i = 0; i < 20; i++)
            {
                // Clears any leftover placeholders {0} to {19}, for example those whose source
                // file was empty or missing, so that they don't show in the output.
                wordOperator.TagReplace(wordDocument, "{" + i.ToString() + "}", "");
            }
            // Keeps only the file name after the last backslash, so "D:\t\a.doc" becomes "a.doc".
            // It is appended to the output folder as is, with no separator added.
            string fileName1 = strFileName.Substring(strFileName.LastIndexOf('\\') + 1);

            string strOutputFile = m_strOutputPath + fileName1;

            try
            {
                wordOperator.SaveFile(wordDocument, strOutputFile, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show("文件\"" + strOutputFile + "\"已经打开,请先关闭再生成计算书！", "提示");
                m_nError = 1;
            }
        }
        //插入模板本身含有的文字内容
        private bool SetWordTemplet(string strCurWord)
        {
            // This value is read but not used by the steps below.
            string strGCBH = GetIniKeys("Project", "GCBH", m_strCfg, "-1");
            //默认取模板路径在配置文件中模板名,和生成文档名相同
            string strWordTemplatePath;
            // In KCBGFZGJ mode the template is a .doc; in every other mode it is a .dot. Either
            // way the result is saved as a .doc of the same name in the output folder.
            if (m_strDateTransfer == "KCBGFZGJ")
                strWordTemplatePath = m_strTempletPath + "\\" + strCurWord + ".doc";
            else
                strWordTemplatePath = m_strTempletPath + "\\" + strCurWord + ".dot";
            string strOutputPath = m_strOutputPath + "\\" + strCurWord + ".doc";
            // Keys/<name> lists the tag names for this document. Each tag [k] in the template is
            // replaced by Values/k; a key missing from Values clears its tag.
            string strCellKeys = GetIniKeys("Keys", strCurWord, m_strWordIni, "");
            string[] arrayCellKeys = strCellKeys.Split(',');
            int nCellCount = arrayCellKeys.GetLength(0);
            string[] arrayCellValues = new string[nCellCount];

            LZWordForAspose wordOperator = new LZWordForAspose();
            LZWordDocument wordDocument = null;
            try
            {
                //获取指定WORD模板
                wordDocument = wordOperator.GetDocument(strWordTemplatePath);
            }
            catch (Exception ex)
            {
                MessageBox.Show("文件\"" + strWordTemplatePath + "\"已经打开,请先关闭该文档再执行操作！", "提示");
                m_nError = 1;
                return false;
            }
            LZDocumentBuilder lzBuilder = wordOperator.GetDocumentBuilder(wordDocument);
            DocumentBuilder builder = (DocumentBuilder)lzBuilder.GetDocumentBuilder();
            Document doc = ((Document)wordDocument.GetDocment());

            //先循环将word文档中标签替换
            for (int i = 0; i < nCellCount; i++)
            {
                arrayCellValues[i] = GetIniKeys("Values", arrayCellKeys[i], m_strWordIni, "");
                wordOperator.TagReplace(wordDocument, "[" + arrayCellKeys[i] + "]", arrayCellValues[i]);
            }
            if (strCurWord == "勘探点一览表")
            {
                // The value is a comma-separated list of borehole names. Each name is also a key
                // in Tables whose value fills one table row.
                string strRanges = GetIniKeys("Tables", "钻孔编号", m_strWordIni, "");
                string[] arryTitles = strRanges.Split(',');
                // The template holds 26 borehole rows. One copy of the first row of the table that
                // is filled below (index 0) is added for each borehole over 26.
                if (arryTitles.GetLength(0) > 26)
                {
                    Aspose.Words.Tables.Table tableTemp = (Aspose.Words.Tables.Table)doc.GetChild(NodeType.Table, 0, true);
                    for (int i = 0; i < arryTitles.GetLength(0) - 26; i++)
                    {
                        //Clone the first row and insert the copy after it
                        Aspose.Words.Tables.Row sourceRow = tableTemp.FirstRow;
                        Aspose.Words.Tables.Row clonedRow = (Aspose.Words.Tables.Row)sourceRow.Clone(true);
                        tableTemp.InsertAfter(clonedRow, sourceRow);
                    }
                }
                // Row i of the first table gets the comma-separated values of the i-th listed
                // name, one per column starting at column 0. WriteTextWithScript lets a value
                // carry super- and subscript marks.
                for (int i = 0; i < arryTitles.GetLength(0); i++)
                {
                    string strValue = GetIniKeys("Tables", arryTitles[i], m_strWordIni, "");
                    string[] arryValue = strValue.Split(',');
                    for (int j = 0; j < arryValue.GetLength(0); j++)
                    {
                        builder.MoveToCell(0, i, j, 0);
                        WriteTextWithScript(builder, arryValue[j]);
                    }
                }
                string strSum = GetIniKeys("Tables", "合计", m_strWordIni, "");
                string[] arryTemp = strSum.Split(',');
                // The totals row is filled only when exactly six values are given. They go to
                // columns 1, 2, 6, 7, 10 and 11.
                if (arryTemp.GetLength(0) == 6)
                {
                    // The totals row sits right after the data rows. With 30 boreholes, 4 rows
                    // were inserted above, so the totals move from row 26 to row 30.
                    int nSumIndex = 26;
                    if (arryTitles.GetLength(0) > 26)
                    {
                        nSumIndex = nSumIndex + arryTitles.GetLength(0) - 26;
                    }
                    builder.MoveToCell(0, nSumIndex, 1, 0);
                    builder.Write(arryTemp[0]);
                    builder.MoveToCell(0, nSumIndex, 2, 0);
                    builder.Write(arryTemp[1]);
                    builder.MoveToCell(0, nSumIndex, 6, 0);
                    builder.Write(arryTemp[2]);
                    builder.MoveToCell(0, nSumIndex, 7, 0);
                    builder.Write(arryTemp[3]);
                    builder.MoveToCell(0, nSumIndex, 10, 0);
                    builder.Write(arryTemp[4]);
                    builder.MoveToCell(0, nSumIndex, 11, 0);
                    builder.Write(arryTemp[5]);
                }
            }
            //处理表格部分
            if (m_strDateTransfer == "KCBGFZGJ")
            {
                string strCells = GetIniKeys("Contents", "CELLS", m_strWordIni, "");
                // "#" in the INI stands for a line break inside a cell, and "$" separates cells.
                strCells = strCells.Replace("#", "\r\n");
                string[] arrayCells = strCells.Split('$');
                string strRows = GetIniKeys("Contents", "TABLEROWS", m_strWordIni, "0");
                string strCols = GetIniKeys("Contents", "TABLECOLS", m_strWordIni, "0");
                string strMerges = GetIniKeys("Contents", "MERGE", m_strWordIni, "");
                // Merge ranges are separated by "#". Each is "x1,x2,y1,y2", with x as the column
                // and y as the row of the data grid; entries without exactly four parts are
                // ignored.
                string[] arMerges = strMerges.Split('#');

                // An empty or non-numeric row or column count is not caught and makes
                // Convert.ToInt32 throw.
                int nRow = Convert.ToInt32(strRows);
                int nCol = Convert.ToInt32(strCols);
                int nCellLen = arrayCells.GetLength(0);
                int nIndex = 0;

                string[,] strCell = new string[nRow, nCol];
                bool bIsMerge = false;
                int lOffsetRow = 0;
                int lOffsetCol = 0;
                int heihgt = 0;
                int width = 0;
                List<LZRange> lstRange = new List<LZRange>();
                for (int i = 0; i < arMerges.GetLength(0); i++)
                {
                    string[] arMerg = arMerges[i].Split(',');
                    if (arMerg.GetLength(0) == 4)
                    {
                        int x1 = Convert.ToInt32(arMerg[0]);
                        int x2 = Convert.ToInt32(arMerg[1]);
                        int y1 = Convert.ToInt32(arMerg[2]);
                        int y2 = Convert.ToInt32(arMerg[3]);

                        lstRange.Add(new LZRange() { X1 = x1, X2 = x2, Y1 = y1, Y2 = y2 });
                    }
                }
                // Cells are laid out row by row, and cells the list runs short of become empty.
                // With 2 rows, 3 columns and "a$b$c$d", row 0 gets a, b, c and row 1 gets d and
                // two empty cells.
                for (int i = 0; i < nRow; i++)
                {
                    for (int j = 0; j < nCol; j++)
                    {
                        if (nIndex >= nCellLen)
                        {
                            strCell[i, j] = "";
                        }
                        else
                        {
                            strCell[i, j] = arrayCells[nIndex];
                            nIndex++;
                        }
                    }
                }
                //遍历所有的表格，找合适的模板
                NodeCollection arTables = doc.GetChildNodes(NodeType.Table, true);
                foreach (Aspose.Words.Tables.Table curTable in arTables)
                {
                    // The Table object has no property for its index in the document, so it is calculated here.
                    int tableIndex = curTable.ParentNode.ChildNodes.IndexOf(curTable);
                    System.Console.WriteLine("Start of Table {0}", tableIndex);

                    //iterate over rows and for each row iterate over its cells
                    foreach (Aspose.Words.Tables.Row curRow in curTable.Rows)
                    {
                        // width counts the cells of the current row; after the row loop it holds
                        // the cell count of the table's last row.
                        width = 0;
                        int rowIndex = curTable.Rows.IndexOf(curRow);

                        System.Console.WriteLine("\tStart of Row {0}", rowIndex);

                        //iterate over all cells in the current row
                        foreach (Aspose.Words.Tables.Cell curCell in curRow.Cells)
                        {

                            int cellIndex = curRow.Cells.IndexOf(curCell);
                            string strItem = curCell.ToTxt();
                            strItem = strItem.Trim();


                            //SP代表模板表格的切入点
                            if (strItem == "[SP]")
                            {
                                bIsMerge = true;
                                lOffsetRow = heihgt;
                                lOffsetCol = width;
                                // Removes the marker text from the whole document, so the corner
                                // cell starts empty before it is filled.
                                wordOperator.TagReplace(wordDocument, "[SP]", "");
                            }
                            width++;
                            System.Console.WriteLine("\t\tContents of Cell:{0} = \"{1}\"", cellIndex, strItem);
                        }

                        System.Console.WriteLine("\tEnd of Row {0}", rowIndex);
                        heihgt++;
                    }

                    System.Console.WriteLine("End of Table {0}", tableIndex);
                    System.Console.WriteLine();
                    // This check runs for each table as it is scanned, whether or not the marker
                    // has been found yet. It fails with error 2 and returns without saving when
                    // the grid would extend past the last row's cell count.
                    if (lOffsetCol + nCol > width)
                    {
                        MessageBox.Show("模板和表格不对应！", "提示");
                        m_nError = 2;
                        return false;
                    }
                    //如果模板表格高度比数据小添加模板表格
                    if (nRow + lOffsetRow > heihgt)
                    {
                        Aspose.Words.Tables.Table tableTemp = (Aspose.Words.Tables.Table)doc.GetChild(NodeType.Table, 0, true);
                        for (int i = 0; i < nRow - heihgt + lOffsetRow; i++)
                        {
                            //Clone the template row and insert the copy after it
                            Aspose.Words.Tables.Row sourceRow = tableTemp.Rows[lOffsetRow];
                            Aspose.Words.Tables.Row clonedRow = (Aspose.Words.Tables.Row)sourceRow.Clone(true);
                            tableTemp.InsertAfter(clonedRow, sourceRow);
                        }
                    }
                    nIndex = 0;
                    if (bIsMerge)
                    {
                        // The lookup is keyed by "column,row" of the data grid. A cell outside
                        // every range has both merge flags cleared, so formatting left in the
                        // template is reset.
                        Hashtable table = new Hashtable();
                        if (lstRange != null)
                        {
                            table = GetRangeMerge(lstRange);
                        }
                        for (int i = 0; i < nRow; i++)
                        {
                            for (int j = 0; j < nCol; j++)
                            {
                                // The cursor is moved into the cell first, so the merge flags set
                                // through builder.CellFormat apply to that cell. This pass runs
                                // before any text is written.
                                builder.MoveToCell(0, i + lOffsetRow, j + lOffsetCol, 0);
                                string strKey = string.Format("{0},{1}", j, i);
                                if (!table.ContainsKey(strKey))
                                {
                                    builder.CellFormat.HorizontalMerge = CellMerge.None;
                                    builder.CellFormat.VerticalMerge = CellMerge.None;
                                }
                                else
                                {
                                    LZMerge mergeItem = (table[strKey] as LZMerge);
                                    if (mergeItem.IsFirst == true)
                                    {
                                        builder.CellFormat.HorizontalMerge = mergeItem.HorizontalMerge;
                                        builder.CellFormat.VerticalMerge = mergeItem.VerticalMerge;
                                    }
                                    else
                                    {
                                        builder.CellFormat.HorizontalMerge = mergeItem.HorizontalMerge;
                                        builder.CellFormat.VerticalMerge = mergeItem.VerticalMerge;
                                    }
                                }
                            }
                        }
                        // nIndex was reset above, so it counts cells written again. Cells past the
                        // end of the parsed list are not written.
                        for (int i = 0; i < nRow; i++)
                        {
                            for (int j = 0; j < nCol; j++)
                            {
                                if (nIndex >= nCellLen)
                                {
                                    strCell[i, j] = "";
                                }
                                else
                                {
                                    builder.MoveToCell(0, i + lOffsetRow, j + lOffsetCol, 0);
                                    WriteTextWithScript(builder, strCell[i, j]);
                                    nIndex++;
                                }
                            }
                        }
                        // The [SP] table is filled; the tables after it are left as they are.
                        break;
                    }
                }
            }
            try
            {
                // A failed save sets error 1 but still returns true. Only the missing template and
                // the width check return false.
                wordOperator.SaveFile(wordDocument, strOutputPath, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show("文件\"" + strOutputPath + "\"已经打开,请先关闭该文档再执行操作！", "提示");
                m_nError = 1;
            }
            return true;
        }

        /// <summary>
        /// Expands each range into one entry per cell, keyed "x,y". For the range x 0..1, y 0..1:
        /// "0,0" gets First on both axes, "0,1" gets vertical Previous and horizontal First, "1,0"
        /// gets horizontal Previous and vertical First, and "1,1" gets Previous on both.
        /// </summary>
        public Hashtable GetRangeMerge(List<LZRange> list)
        {
            Hashtable table = new Hashtable();
            foreach (LZRange range in list)
            {
                for (int i = range.X1; i <= range.X2; i++)
                {
                    for (int j = range.Y1; j <= range.Y2; j++)
                    {
                        LZMerge merge = new LZMerge();
                        // A flag is set to First only when the range extends further on that axis,
                        // so a one-column range never starts a horizontal merge.
                        if ((i == range.X1) && (j == range.Y1))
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
                        else if ((i == range.X1) && (j > range.Y1))
                        {
                            merge.VerticalMerge = CellMerge.Previous;
                            if (i < range.X2)
                            {
                                merge.HorizontalMerge = CellMerge.First;
                            }
                        }
                        else if ((j == range.Y1) && (i > range.X1))
                        {
                            merge.HorizontalMerge = CellMerge.Previous;
                            if (j < range.Y2)
                            {
                                merge.VerticalMerge = CellMerge.First;
                            }
                        }
                        else
                        {
                            merge.HorizontalMerge = CellMerge.Previous;
                            merge.VerticalMerge = CellMerge.Previous;
                        }
                        // When ranges overlap, the range listed later overwrites the entries for
                        // the shared cells.
                        table[string.Format("{0},{1}", i, j)] = merge;
                    }
                }
            }
            return table;
        }
        //插入表格
        private void InsertTable(string[] strTitles, string[,] strCells,
            int nRows, int nCols, string strTag, string strTemplateFile,
            string strSaveFile, string[] strMerges)
        {
            LZWordForAspose wordOperator = new LZWordForAspose();
            LZWordDocument wordDocument = null;
            LZDocumentBuilder lzBuilder;
            DocumentBuilder builder;
            try
            {
                //获取指定WORD模板
                wordDocument = wordOperator.GetDocument(strTemplateFile);
                lzBuilder = wordOperator.GetDocumentBuilder(wordDocument);
                builder = (DocumentBuilder)lzBuilder.GetDocumentBuilder();
                // This shading is set on the builder before the wrapper inserts the table.
                builder.CellFormat.Shading.BackgroundPatternColor = System.Drawing.Color.Red;
            }
            catch (Exception ex)
            {
                MessageBox.Show("文件\"" + strTemplateFile + "\"已经打开,请先关闭该文档再执行操作！", "提示");
                m_nError = 1;
                return;
            }

            //使用表格参数插入表格
            Hashtable bookmarkTableProperty = new Hashtable();
            // These keyed entries are the table options handed to the wrapper's InsertTable below.
            // Only the keys set here are known to this code.
            bookmarkTableProperty["CELL-WIDTH"] = 10;
            // The header table has one column per title and a single row whose values are the
            // titles themselves. strTitles needs at least nCols entries, and repeated titles make
            // DataTable.Columns.Add throw.
            DataTable biaotou = new DataTable();
            for (int i = 0; i < nCols; i++)
            {
                biaotou.Columns.Add(strTitles[i]);
            }
            DataRow dRow = biaotou.NewRow();
            for (int i = 0; i < nCols; i++)
            {
                dRow[strTitles[i]] = strTitles[i];
            }
            biaotou.Rows.Add(dRow);
            // No header merge ranges are built, so this list is passed empty.
            List<LZRange> lstTouRange = new List<LZRange>();//表头合并范围
            DataTable biaojv = new DataTable();//表体数据         
            for (int i = 0; i < nCols; i++)
            {
                biaojv.Columns.Add(strTitles[i]);
            }
            // Body rows follow the grid from wordTable, with cells looked up by the title of their
            // column.
            for (int i = 0; i < nRows; i++)
            {
                DataRow row = biaojv.NewRow();
                for (int j = 0; j < nCols; j++)
                {
                    row[strTitles[j]] = strCells[i, j];
                }
                biaojv.Rows.Add(row);
            }
            List<LZRange> lseTableRange = new List<LZRange>();//表体合并范围
            for (int i = 0; i < strMerges.GetLength(0); i++)
            {
                string[] arMerg = strMerges[i].Split(',');
                if (arMerg.GetLength(0) == 4)
                {
                    int x1 = Convert.ToInt32(arMerg[0]);
                    int x2 = Convert.ToInt32(arMerg[1]);
                    int y1 = Convert.ToInt32(arMerg[2]);
                    int y2 = Convert.ToInt32(arMerg[3]);

                    lseTableRange.Add(new LZRange() { X1 = x1, X2 = x2, Y1 = y1, Y2 = y2 });
                }
            }
            //插入表格书签
            bookmarkTableProperty["TABLE-HEADER-DATA"] = biaotou;
            bookmarkTableProperty["TABLE-HEADER-RANGE"] = lstTouRange;
            bookmarkTableProperty["TABLE-BODY-RANGE"] = lseTableRange;
            bookmarkTableProperty["TABLE-HEADER-ISSHOW"] = true;
            // The table is inserted at the tag read from Contents/TABLETAG, whose default is "0".
            // It is saved to TABLESAVEPATH, not to the output folder.
            wordOperator.InsertTable(wordDocument, strTag, biaojv, bookmarkTableProperty);
            try
            {
                wordOperator.SaveFile(wordDocument, strSaveFile, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show("文件\"" + strSaveFile + "\"已经打开,请先关闭该文档再执行操作！", "提示");
                m_nError = 1;
            }

        }
        /// <summary>
        /// Plain text is written as is. Marked text is written one character at a time: "@" before
        /// a character makes it superscript and "$" makes it subscript, while "!" only flags the
        /// text as marked and is dropped.
        /// </summary>
        private void WriteTextWithScript(DocumentBuilder builder, string str)
        {
            if (HaveScript(str) == false)
            {
                if (!string.IsNullOrEmpty(str))
                {
                    builder.Write(str);
                }
                else
                {
                    builder.Write("");
                }
            }
            else
            {
                List<int> lstSup = new List<int>();
                List<int> lstSub = new List<int>();
                string stemp = str;
                // Each marker's position is measured in the text with the other two kinds of
                // marker removed. Removing each "@" as it is found makes every recorded index
                // point at the character that followed it.
                stemp = stemp.Replace("!", "");
                stemp = stemp.Replace("$", "");
                int nIndex = 0;
                nIndex = stemp.IndexOf("@");
                while (nIndex != -1)
                {
                    lstSup.Add(nIndex);
                    stemp = stemp.Remove(nIndex, 1);
                    nIndex = stemp.IndexOf("@");
                }
                stemp = str;
                stemp = stemp.Replace("!", "");
                stemp = stemp.Replace("@", "");
                nIndex = stemp.IndexOf("$");
                while (nIndex != -1)
                {
                    lstSub.Add(nIndex);
                    stemp = stemp.Remove(nIndex, 1);
                    nIndex = stemp.IndexOf("$");
                }
                stemp = str;
                stemp = stemp.Replace("!", "");
                stemp = stemp.Replace("@", "");
                stemp = stemp.Replace("$", "");
                // Worked example: for "!H$2O" the subscript list holds 1 and the text is "H2O", so
                // only "2" is written as subscript. For "!m@2" the superscript list holds 1, so
                // only "2" is raised.
                for (int nFlag = 0; nFlag < stemp.Length; nFlag++)
                {
                    for (int i = 0; i < lstSub.Count; i++)
                    {
                        if (nFlag == lstSub[i])
                        {
                            builder.Font.Subscript = true;
                            break;
                        }
                        else
                        {
                            builder.Font.Subscript = false;
                        }
                    }
                    for (int i = 0; i < lstSup.Count; i++)
                    {
                        if (nFlag == lstSup[i])
                        {
                            builder.Font.Superscript = true;
                            break;
                        }
                        else
                        {
                            builder.Font.Superscript = false;
                        }
                    }
                    builder.Write(stemp.Substring(nFlag, 1));
                    // Both flags are cleared after every character, so nothing carries over to the
                    // next character or to later writes with this builder.
                    builder.Font.Subscript = false;
                    builder.Font.Superscript = false;
                }
            }
        }

        private bool HaveScript(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return false;
            }
            // A "!" is required together with "@" or "$". A string holding "@" or "$" without "!"
            // is written literally.
            if ((str.Contains("!") && str.Contains("@")) || (str.Contains("!") && str.Contains("$")))
            {
                return true;
            }
            return false;
        }
        //插入文章

        private void InsertText(string strTemplateFile, string strSaveName, string strText)
        {

            // The template name is appended to the template folder without a separator, and the
            // saved name to the output folder in the same way.
            string strTxtTemplate = m_strTempletPath + strTemplateFile + ".doc";
            LZWordForAspose wordOperator = new LZWordForAspose();
            LZWordDocument wordDocument = null;
            LZDocumentBuilder lzBuilder;
            DocumentBuilder builder;
            try
            {
                //获取指定WORD模板
                wordDocument = wordOperator.GetDocument(strTxtTemplate);
                lzBuilder = wordOperator.GetDocumentBuilder(wordDocument);
                builder = (DocumentBuilder)lzBuilder.GetDocumentBuilder();
                // The text is written wherever the builder is placed when the wrapper returns it.
                // Any exception from opening the template or writing reports error 1 and skips the
                // save.
                builder.Write(strText);
                builder.Writeln();
            }
            catch (Exception ex)
            {
                MessageBox.Show("文件\"" + strTxtTemplate + "\"已经打开,请先关闭该文档再执行操作！", "提示");
                m_nError = 1;
                return;
            }
            string strOutputPath = m_strOutputPath + strSaveName + ".doc";
            try
            {
                wordOperator.SaveFile(wordDocument, strOutputPath, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show("文件\"" + strOutputPath + "\"已经打开,请先关闭该文档再执行操作！", "提示");
                m_nError = 1;
            }
        }
        //文章
        private void wordText()
        {
            string strAll = GetIniKeys("Contents", "AllSet", m_strWordIni, "");
            // This list is split on the full-width comma '，', unlike wordModel, which splits the
            // same key on ',' .
            string[] arrAll = strAll.Split('，');
            for (int i = 0; i < arrAll.GetLength(0); i++)
            {
                // Each group name in AllSet is both the template name and a Keys entry listing
                // output names. Each output gets its own document, made from a fresh copy of the
                // group's template and holding Values/<name> with "#" turned into line breaks.
                string strTemplateFile1 = GetIniKeys("Keys", arrAll[i], m_strWordIni, "");
                string[] arrTemplateFile1 = strTemplateFile1.Split(',');
                for (int j = 0; j < arrTemplateFile1.GetLength(0); j++)
                {
                    string strValue = GetIniKeys("Values", arrTemplateFile1[j], m_strWordIni, "");
                    strValue = strValue.Replace("#", "\r\n");
                    InsertText(arrAll[i], arrTemplateFile1[j], strValue);
                }
            }
        }
        private void wordTable()
        {
            string strTitles = GetIniKeys("Contents", "TITLES", m_strWordIni, "");
            string[] arTitles = strTitles.Split(',');
            string strCellLen = GetIniKeys("Contents", "CELLSLEN", m_strWordIni, "");
            // CELLSLEN is parsed before ISLONG is checked, so it must hold an integer in either
            // case; an empty value makes Convert.ToInt32 throw.
            int nCellLen = Convert.ToInt32(strCellLen);
            string strLong = GetIniKeys("Contents", "ISLONG", m_strWordIni, "");
            string strCells = "";
            // When ISLONG is "1", the cell text is split over keys CELLS0 to CELLS{n-1} and joined
            // in order before splitting on "$". This keeps long lists under the 50000-character
            // read limit of each key.
            if (strLong == "1")
            {
                for (int i = 0; i < nCellLen; i++)
                {
                    string strKey = string.Format("CELLS{0:D}", i);
                    string strTemp = GetIniKeys("Contents", strKey, m_strWordIni, "");
                    strCells = strCells + strTemp;
                }
            }
            else
            {
                strCells = GetIniKeys("Contents", "CELLS", m_strWordIni, "");
            }
            string[] arrayCells = strCells.Split('$');
            string strMerges = GetIniKeys("Contents", "MERGE", m_strWordIni, "");
            string[] arMerges = strMerges.Split('#');
            string strTableTemplateFile = GetIniKeys("PATH", "TABLETEMPLATEPATH", m_strWordIni, "");
            string strTableSaveFile = GetIniKeys("PATH", "TABLESAVEPATH", m_strWordIni, "");
            string strRows = GetIniKeys("Contents", "TABLEROWS", m_strWordIni, "0");
            string strCols = GetIniKeys("Contents", "TABLECOLS", m_strWordIni, "0");
            string strTag = GetIniKeys("Contents", "TABLETAG", m_strWordIni, "0");
            int nRow = Convert.ToInt32(strRows);
            int nCol = Convert.ToInt32(strCols);
            int nCellLength = arrayCells.GetLength(0);
            int nIndex = 0;

            string[,] strCell = new string[nRow, nCol];
            // Fills the grid row by row and pads with empty strings, in the same way as the
            // KCBGFZGJ branch of SetWordTemplet.
            for (int i = 0; i < nRow; i++)
            {
                for (int j = 0; j < nCol; j++)
                {
                    if (nIndex >= nCellLength)
                    {
                        strCell[i, j] = "";
                    }
                    else
                    {
                        strCell[i, j] = arrayCells[nIndex];
                        nIndex++;
                    }
                }
            }
            InsertTable(arTitles, strCell, nRow, nCol, strTag, strTableTemplateFile,
                strTableSaveFile, arMerges);
        }
        //初始化变量
        private void InitVars()
        {
            m_nError = 0;
            // The INI chain runs from startStyle.ini, which names the config file, to the config
            // file, which names the word INI. Each lookup has a default file name used when the
            // key is missing.
            m_strIni = System.AppDomain.CurrentDomain.BaseDirectory + "Gicad8.ini";
            string strStartIni = System.AppDomain.CurrentDomain.BaseDirectory + "\\startStyle.ini";
            string strCfgFile = GetIniKeys("STARTPARA", "CFGFILE", strStartIni, "Gicad8.cfg");
            m_strCfg = System.AppDomain.CurrentDomain.BaseDirectory + strCfgFile;
            string strWord = GetIniKeys("DbManage", "Templet", m_strCfg, "wordCofig.ini");
            m_strWordIni = System.AppDomain.CurrentDomain.BaseDirectory + strWord;
            //文档输出路径
            m_strOutputPath = GetIniKeys("PATH", "OutputPath", m_strWordIni, "");
            // The folder is created only when a path is configured and does not yet exist; an
            // empty path is left alone.
            if (!(Directory.Exists(m_strOutputPath) || string.IsNullOrEmpty(m_strOutputPath)))
                Directory.CreateDirectory(m_strOutputPath);
            //文档模板路径
            m_strTempletPath = GetIniKeys("PATH", "TempletPath", m_strWordIni, "");
        }
        /// <summary>
        /// Message id sent to the window named in HWND/WORDT once template filling finishes in
        /// SCKCBG mode.
        /// </summary>
        private static int m_MSGID = 2024;
        private void wordModel()
        {
            string strAll = GetIniKeys("Contents", "AllSet", m_strWordIni, "");
            string[] arrAll = strAll.Split(',');
            for (int i = 0; i < arrAll.GetLength(0); i++)
            {
                // The bool result is ignored, so a failed document does not stop the others; its
                // error code remains in m_nError.
                SetWordTemplet(arrAll[i]);
            }
            string strHwnd = GetIniKeys("HWND", "WORDT", m_strWordIni, "");
            string strFlag = GetIniKeys("DbManage", "DateTransfer", m_strCfg, "");
            // When a window handle is configured, the caller is told by message (SCKCBG mode only)
            // and KCBGCG is set to "0". Without one, KCBGCG is set to "1" and SCKCBG mode shows a
            // success box. The handle must be numeric, or Convert.ToInt32 throws.
            if (strHwnd != "")
            {
                // The structure is sent with its fields unset, so the message carries only its id.
                COPYDATASTRUCT returnStr = new COPYDATASTRUCT();
                int hwnd = Convert.ToInt32(strHwnd);
                if (strFlag == "SCKCBG")
                    SendMessage(hwnd, m_MSGID, 0, ref returnStr);
                WritePrivateProfileString("Project", "KCBGCG", "0", m_strCfg);
            }
            else
            {
                WritePrivateProfileString("Project", "KCBGCG", "1", m_strCfg);
                if (strFlag == "SCKCBG")
                    MessageBox.Show("生成勘察报告成功!", "提示");
            }
        }

        private void wordForm_Load(object sender, System.EventArgs e)
        {
            // InitVars must run first, because every job reads the paths and INI names it sets.
            InitVars();
            m_strDateTransfer = GetIniKeys("DbManage", "DateTransfer", m_strCfg, "");
            // Any other DateTransfer value runs no job, and the form closes with error code 0.
            if (m_strDateTransfer == "FSXPJ" || m_strDateTransfer == "SCKCBG" || m_strDateTransfer == "KCBGFZGJ")//风水箱或勘察报告
            {
                wordModel();
            }
            else if (m_strDateTransfer == "TABLEINSERT")//表格插入
            {
                wordTable();
            }
            else if (m_strDateTransfer == "TEXT") //文章
            {
                wordText();
            }
            else if (m_strDateTransfer == "FILETOFILE")//文件合并
            {
                WordFilesToWordFile();
            }
            Close();
            // The code is written after Close returns. Any job's value, including 0 when nothing
            // failed, replaces the previous FANKUI/ERROR value.
            WritePrivateProfileString("FANKUI", "ERROR", m_nError.ToString(), m_strWordIni);
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Wires the Load handler here, so all of the document work starts as soon as the form is
        /// loaded.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(wordForm));
            this.SuspendLayout();
            // 
            // wordForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "wordForm";
            this.Load += new System.EventHandler(this.wordForm_Load);
            this.ResumeLayout(false);
        }
    }
}
