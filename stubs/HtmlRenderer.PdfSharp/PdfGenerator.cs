// Stands in for TheArtOfDev.HtmlRenderer.PdfSharp.PdfGenerator of HtmlRenderer for PDFsharp: HtmlPdfGenerator turns the
// HTML rendered from its report template into a PDFsharp document with GeneratePdf(html, PageSize.A4, 20) and saves it.
// This replacement lays out the HTML's text plainly: headings, paragraphs, list items and table rows become blocks
// of word-wrapped lines (bold where the HTML says so), flowing onto new pages as they fill.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using PdfSharp;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace TheArtOfDev.HtmlRenderer.PdfSharp
{
    public static class PdfGenerator
    {
        private const string Family = "Sans";
        private static readonly string[] BlockTags = { "p", "div", "h1", "h2", "h3", "h4", "h5", "h6", "li", "ul", "ol", "tr", "table", "hr", "pre", "blockquote", "body" };

        static PdfGenerator()
        {
            if (GlobalFontSettings.FontResolver == null)
                GlobalFontSettings.FontResolver = new FileFontResolver();
        }

        public static PdfDocument GeneratePdf(string html, PageSize pageSize, int margin)
        {
            var document = new PdfDocument();
            var writer = new PageWriter(document, pageSize, margin);
            foreach (var block in Parse(html ?? ""))
                writer.Write(block);
            writer.Dispose();
            return document;
        }

        /// <summary>A run of words sharing size and indent; a word "\n" breaks the line.</summary>
        private class Block
        {
            public double Size = 10, Gap = 5, Indent;
            public bool Bold;
            public readonly List<(string Text, bool Bold)> Words = new List<(string, bool)>();
        }

        private static IEnumerable<Block> Parse(string html)
        {
            html = Regex.Replace(html, @"<!--.*?-->|<(head|style|script|title)\b.*?</\1\s*>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            var blocks = new List<Block>();
            var lists = new Stack<int>(); // 0 for <ul>, else the next number of an <ol>
            Block current = null;
            int bold = 0, heading = 0, cells = 0;
            Block Current() => current ?? (current = Add(new Block { Size = heading > 0 ? 20 - 2.5 * heading : 10, Gap = heading > 0 ? 6 : 5, Bold = heading > 0, Indent = 15 * lists.Count }));
            Block Add(Block b) { blocks.Add(b); return b; }
            foreach (Match m in Regex.Matches(html, @"<(/?)([a-zA-Z][a-zA-Z0-9]*)[^>]*>|([^<]+)"))
            {
                if (m.Groups[3].Success)
                {
                    var words = WebUtility.HtmlDecode(m.Groups[3].Value).Split(new[] { ' ', '\t', '\r', '\n', '\u00a0' }, StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length > 0)
                        Current().Words.AddRange(words.Select(w => (w, bold > 0)));
                    continue;
                }
                bool close = m.Groups[1].Length > 0;
                var tag = m.Groups[2].Value.ToLowerInvariant();
                if (BlockTags.Contains(tag))
                    current = null;
                if (tag.Length == 2 && tag[0] == 'h' && char.IsDigit(tag[1]))
                    heading = close ? 0 : Math.Min(tag[1] - '0', 4);
                switch (tag)
                {
                    case "b": case "strong":
                        bold = Math.Max(0, bold + (close ? -1 : 1));
                        break;
                    case "br":
                        Current().Words.Add(("\n", false));
                        break;
                    case "ul": case "ol":
                        if (close && lists.Count > 0) lists.Pop();
                        else if (!close) lists.Push(tag == "ol" ? 1 : 0);
                        break;
                    case "li" when !close:
                        var number = lists.Count > 0 ? lists.Pop() : 0;
                        lists.Push(number > 0 ? number + 1 : 0);
                        Current().Gap = 2;
                        current.Words.Add((number > 0 ? number + "." : "\u2022", false));
                        break;
                    case "tr":
                        cells = 0;
                        break;
                    case "td": case "th":
                        if (tag == "th")
                            bold = Math.Max(0, bold + (close ? -1 : 1));
                        if (close)
                            break;
                        if (cells++ > 0) Current().Words.Add(("|", false));
                        Current().Gap = 2;
                        break;
                }
            }
            return blocks.Where(b => b.Words.Count > 0);
        }

        /// <summary>Draws blocks line by line from the top margin down, adding a page whenever the next line would cross the bottom margin.</summary>
        private class PageWriter : IDisposable
        {
            private readonly PdfDocument document;
            private readonly PageSize pageSize;
            private readonly double margin;
            private XGraphics gfx;
            private double y, bottom, width;

            public PageWriter(PdfDocument document, PageSize pageSize, int margin)
            {
                this.document = document;
                this.pageSize = pageSize;
                this.margin = margin;
                NewPage();
            }

            private void NewPage()
            {
                gfx?.Dispose();
                var page = document.AddPage();
                page.Size = pageSize;
                gfx = XGraphics.FromPdfPage(page);
                y = margin;
                bottom = page.Height.Point - margin;
                width = page.Width.Point - 2 * margin;
            }

            public void Write(Block block)
            {
                var regular = new XFont(Family, block.Size, block.Bold ? XFontStyleEx.Bold : XFontStyleEx.Regular);
                var bold = new XFont(Family, block.Size, XFontStyleEx.Bold);
                double lineHeight = regular.GetHeight(), space = gfx.MeasureString(" ", regular).Width, avail = Math.Max(width - block.Indent, 20), x = 0;
                var line = new List<(string Text, XFont Font, double X)>();
                void Flush()
                {
                    if (y + lineHeight > bottom && y > margin)
                        NewPage();
                    foreach (var w in line)
                        gfx.DrawString(w.Text, w.Font, XBrushes.Black, margin + block.Indent + w.X, y, XStringFormats.TopLeft);
                    y += lineHeight;
                    line.Clear();
                    x = 0;
                }
                foreach (var word in block.Words)
                {
                    if (word.Text == "\n")
                    {
                        Flush();
                        continue;
                    }
                    var font = word.Bold ? bold : regular;
                    var text = word.Text;
                    var w = gfx.MeasureString(text, font).Width;
                    if (x > 0 && x + space + w > avail)
                        Flush();
                    while (w > avail) // a word wider than the line is cut where it fills a line
                    {
                        int n = text.Length - 1;
                        while (n > 1 && gfx.MeasureString(text.Substring(0, n), font).Width > avail)
                            n--;
                        line.Add((text.Substring(0, n), font, 0));
                        Flush();
                        text = text.Substring(n);
                        w = gfx.MeasureString(text, font).Width;
                    }
                    line.Add((text, font, x > 0 ? x + space : 0));
                    x += (x > 0 ? space : 0) + w;
                }
                if (line.Count > 0)
                    Flush();
                y += block.Gap;
            }

            public void Dispose() => gfx?.Dispose();
        }

        /// <summary>Serves one sans-serif TrueType file (regular and bold) found on this machine for every family PDFsharp asks for.</summary>
        private class FileFontResolver : IFontResolver
        {
            private static readonly string WindowsFonts = Environment.GetFolderPath(Environment.SpecialFolder.Fonts);
            private static readonly string[] RegularFiles = { Path.Combine(WindowsFonts, "arial.ttf"), "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf", "/usr/share/fonts/dejavu/DejaVuSans.ttf", "/usr/share/fonts/TTF/DejaVuSans.ttf", "/usr/share/fonts/truetype/liberation/LiberationSans-Regular.ttf" };
            private static readonly string[] BoldFiles = { Path.Combine(WindowsFonts, "arialbd.ttf"), "/usr/share/fonts/truetype/dejavu/DejaVuSans-Bold.ttf", "/usr/share/fonts/dejavu/DejaVuSans-Bold.ttf", "/usr/share/fonts/TTF/DejaVuSans-Bold.ttf", "/usr/share/fonts/truetype/liberation/LiberationSans-Bold.ttf" };

            private static string Find(string[] files) => files.FirstOrDefault(f => Path.IsPathRooted(f) && File.Exists(f));

            public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic) =>
                isBold && Find(BoldFiles) != null ? new FontResolverInfo("bold", false, isItalic) : new FontResolverInfo("regular", isBold, isItalic);

            public byte[] GetFont(string faceName) =>
                File.ReadAllBytes(Find(faceName == "bold" ? BoldFiles : RegularFiles) ?? throw new FileNotFoundException("No TrueType font found for the PDF (looked for Arial, DejaVu Sans, Liberation Sans)."));
        }
    }
}
