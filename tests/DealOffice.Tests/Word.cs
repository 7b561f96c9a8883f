using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace DealOffice.Tests
{
    /// <summary>
    /// A folder of its own for one test: for a run of DealOffice, a copy of its exe with the
    /// settings files written beside it, as the calling program does; templates and output lie
    /// there too. Also makes and reads the documents.
    /// </summary>
    internal sealed class Word
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "dealoffice-" + Guid.NewGuid().ToString("N")) + "/";

        public Word()
        {
            Directory.CreateDirectory(Folder);
        }

        /// <summary>A path in the folder as the calling program writes it, with backslashes.</summary>
        public string Win(string name)
        {
            return (Folder + name).Replace('/', '\\');
        }

        /// <summary>
        /// Writes Gicad8.cfg (the default CFGFILE) and wordCofig.ini, with OutputPath "out\" and
        /// TempletPath the folder (wordIni goes on in that [PATH] section), runs DealOffice and
        /// returns what it printed.
        /// </summary>
        public string Start(string dateTransfer, string wordIni)
        {
            foreach (string pattern in new[] { "DealOffice.exe", "RALTAVIK.Base.dll", "Aspose.Words.dll", "DocumentFormat.OpenXml*.dll", "lib*.so" })
            {
                foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, pattern))
                    File.Copy(file, Folder + Path.GetFileName(file), true);
            }
            File.WriteAllText(Folder + "Gicad8.cfg", "[DbManage]\r\nDateTransfer=" + dateTransfer + "\r\n");
            File.WriteAllText(Folder + "wordCofig.ini", "[PATH]\r\nOutputPath=" + Win("out/") + "\r\nTempletPath=" + Win("") + "\r\n" + wordIni);
            ProcessStartInfo start = new ProcessStartInfo("mono", "DealOffice.exe")
            {
                WorkingDirectory = Folder, UseShellExecute = false, RedirectStandardOutput = true
            };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(start))
            {
                Task<string> output = process.StandardOutput.ReadToEndAsync();
                if (!process.WaitForExit(60000))
                {
                    process.Kill();
                    throw new TimeoutException("DealOffice did not close: a message box is waiting.\n" + output.Result);
                }
                return output.Result;
            }
        }

        /// <summary>A value of a settings file in the folder.</summary>
        public string Setting(string file, string section, string key)
        {
            string[] lines = File.ReadAllLines(Folder + file);
            return lines.SkipWhile(l => l != "[" + section + "]").Skip(1).TakeWhile(l => !l.StartsWith("["))
                .Where(l => l.StartsWith(key + "=")).Select(l => l.Substring(key.Length + 1)).FirstOrDefault();
        }

        /// <summary>Writes a .docx file (whatever the name's extension) with these body blocks and a header.</summary>
        public string Docx(string name, Header header, params OpenXmlElement[] body)
        {
            using (WordprocessingDocument word = WordprocessingDocument.Create(Folder + name, WordprocessingDocumentType.Document))
            {
                MainDocumentPart main = word.AddMainDocumentPart();
                SectionProperties section = new SectionProperties();
                if (header != null)
                {
                    HeaderPart part = main.AddNewPart<HeaderPart>();
                    part.Header = header;
                    section.AppendChild(new HeaderReference { Type = HeaderFooterValues.Default, Id = main.GetIdOfPart(part) });
                }
                main.Document = new Document(new Body(body.Concat(new[] { section })));
            }
            return Folder + name;
        }

        public static Paragraph P(params string[] runs)
        {
            return new Paragraph(runs.Select(r => new Run(new Text(r) { Space = SpaceProcessingModeValues.Preserve })));
        }

        public static Table Table(params string[][] rows)
        {
            return new Table(rows.Select(r => new TableRow(r.Select(c => new TableCell(P(c))))));
        }

        /// <summary>Opens a saved document; the file must be a .docx package whatever its name.</summary>
        public WordprocessingDocument Open(string name)
        {
            return WordprocessingDocument.Open(Folder + name, false);
        }

        public static string Text(OpenXmlElement element)
        {
            IEnumerable<OpenXmlElement> paragraphs = element is Paragraph ? new[] { element } : element.Descendants<Paragraph>().ToArray();
            return string.Join("|", paragraphs.Select(p => string.Concat(p.Descendants<Text>().Select(t => t.Text))));
        }

        /// <summary>The texts of the body's paragraphs outside tables.</summary>
        public string[] Paragraphs(string name)
        {
            using (WordprocessingDocument word = Open(name))
                return word.MainDocumentPart.Document.Body.Elements<Paragraph>().Select(Text).ToArray();
        }

        /// <summary>The texts of the body's table cells, row by row through the tables, a cell's paragraphs joined by "|".</summary>
        public string[][] Cells(string name)
        {
            using (WordprocessingDocument word = Open(name))
                return word.MainDocumentPart.Document.Body.Descendants<TableRow>()
                    .Select(r => r.Elements<TableCell>().Select(Text).ToArray()).ToArray();
        }
    }
}
