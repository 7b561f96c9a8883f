// Stand-in for Aspose.Words (see Nodes.cs): finding and replacing text. A match is found inside
// one paragraph even when its text is split over several runs, in the body, tables, headers and
// footers alike.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Words
{
    public enum ReplaceAction { Skip }

    public interface IReplacingCallback
    {
        ReplaceAction Replacing(ReplacingArgs e);
    }

    public class ReplacingArgs
    {
        internal ReplacingArgs(Match match, Node matchNode)
        {
            Match = match;
            MatchNode = matchNode;
        }

        public Match Match { get; private set; }

        /// <summary>The run in which the match starts.</summary>
        public Node MatchNode { get; private set; }
    }

    public class Range
    {
        private readonly Node node;

        internal Range(Node node)
        {
            this.node = node;
        }

        public int Replace(string pattern, string replacement, bool isMatchCase, bool isMatchWholeWord)
        {
            string text = Regex.Escape(pattern);
            if (isMatchWholeWord)
                text = @"\b" + text + @"\b";
            // Last match first, so that the places of the others stay where they were found.
            return Find(new Regex(text, isMatchCase ? RegexOptions.None : RegexOptions.IgnoreCase), false,
                (texts, match) => Splice(texts, match.Index, match.Length, replacement));
        }

        /// <summary>Hands each match to the callback, which changes the document itself.</summary>
        public int Replace(Regex pattern, IReplacingCallback handler, bool isForward)
        {
            return Find(pattern, isForward,
                (texts, match) => handler.Replacing(new ReplacingArgs(match, Node.Wrap(TextAt(texts, match.Index).Parent))));
        }

        private int Find(Regex pattern, bool isForward, Action<List<W.Text>, Match> found)
        {
            int count = 0;
            foreach (W.Paragraph paragraph in node.Paragraphs.ToList())
            {
                List<W.Text> texts = Texts(paragraph);
                List<Match> matches = pattern.Matches(string.Concat(texts.Select(t => t.Text))).Cast<Match>().Where(m => m.Length > 0).ToList();
                if (!isForward)
                    matches.Reverse();
                // A callback that removes the paragraph ends the search in it.
                foreach (Match match in matches.TakeWhile(m => paragraph.Parent != null))
                {
                    found(texts, match);
                    count++;
                }
            }
            return count;
        }

        /// <summary>The texts of a paragraph's own runs, leaving out those of paragraphs nested in it.</summary>
        private static List<W.Text> Texts(W.Paragraph paragraph)
        {
            return paragraph.Descendants<W.Text>().Where(t => t.Ancestors<W.Paragraph>().First() == paragraph).ToList();
        }

        internal static string TextOf(W.Paragraph paragraph)
        {
            return string.Concat(Texts(paragraph).Select(t => t.Text));
        }

        private static W.Text TextAt(List<W.Text> texts, int index)
        {
            int start = 0;
            return texts.First(t => index < (start += t.Text.Length));
        }

        /// <summary>Puts the replacement where the match starts and takes its other characters out of the runs they lie in.</summary>
        private static void Splice(List<W.Text> texts, int index, int length, string replacement)
        {
            int start = 0;
            foreach (W.Text text in texts)
            {
                string value = text.Text;
                int from = Math.Max(index - start, 0);
                int to = Math.Min(index + length - start, value.Length);
                if (from < to)
                {
                    text.Text = value.Substring(0, from) + (index >= start ? replacement : "") + value.Substring(to);
                    text.Space = SpaceProcessingModeValues.Preserve;
                }
                start += value.Length;
            }
        }
    }
}
