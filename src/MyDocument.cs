/*
 * Renders a small HTML subset into a TextBlock's inlines. The parser splits the text into tag and
 * text elements, and one pass keeps nesting counters for bold, italic and underline plus the
 * currently open hyperlink, styling each text run by the state in force when it is reached.
 * Line-break elements become LineBreak inlines, and trailing ones are trimmed at the end.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;

namespace TormeNia.Main
{
    /**
     * Simple HTML (b, strong, i, em, u, a href, br, p, li, h1-h6...) as TextBlock inlines
     */
    public static class MyDocument
    {
        public static void fromHtml(string html, TextBlock target)
        {
            // Clearing first makes each call replace earlier content, and a null html leaves the
            // block empty.
            target.Inlines.Clear();
            if (html == null)
            {
                return;
            }
            MyHTMLParser htmlParser = new MyHTMLParser();
            htmlParser.isFixElement = true; // collapses white space, block tags give "\n"
            htmlParser.isDecodeHtml = true;
            htmlParser.isDecodeHtmlAttribute = true;
            htmlParser.parse(html);

            // Counters rather than flags keep nesting right: in <b><b>x</b>y</b> the text y stays
            // bold until the outer close.
            int bold = 0;
            int italic = 0;
            int underline = 0;
            Hyperlink link = null;
            for (int i = 0; i < htmlParser.elemV.size(); i++)
            {
                MyHtmlElement elem = htmlParser.getElem(i);
                if (elem.isText)
                {
                    if (MyUtilBase.isEmpty(elem.textNonHtml))
                    {
                        continue;
                    }
                    Run run = new Run(elem.textNonHtml);
                    if (bold > 0)
                    {
                        run.FontWeight = FontWeights.Bold;
                    }
                    if (italic > 0)
                    {
                        run.FontStyle = FontStyles.Italic;
                    }
                    if (underline > 0)
                    {
                        run.TextDecorations = TextDecorations.Underline;
                    }
                    if (link != null)
                    {
                        link.Inlines.Add(run);
                    }
                    else
                    {
                        target.Inlines.Add(run);
                    }
                    continue;
                }
                // A self-closed tag such as <b/> changes nothing.
                int step = elem.isStartTag && !elem.isEndTag ? 1 : (elem.isEndTag && !elem.isStartTag ? -1 : 0);
                string tag = elem.tagName;
                if ("b".Equals(tag) || "strong".Equals(tag))
                {
                    // Math.Max keeps a stray closing tag from driving the count below zero, which
                    // would leave the text after a later opening tag unstyled.
                    bold = Math.Max(0, bold + step);
                }
                else if ("i".Equals(tag) || "em".Equals(tag))
                {
                    italic = Math.Max(0, italic + step);
                }
                else if ("u".Equals(tag))
                {
                    underline = Math.Max(0, underline + step);
                }
                else if ("a".Equals(tag))
                {
                    // Every a tag ends the current link first. A new Hyperlink opens only on a
                    // start tag with a non-empty href, so an anchor without href leaves plain
                    // text.
                    link = null;
                    string href = elem.getAttributeValue("href");
                    if (step == 1 && !MyUtilBase.isEmpty(href))
                    {
                        link = new Hyperlink();
                        // href is a local of this loop pass, so each link's handler opens its own
                        // address.
                        link.Click += (s, e) => MyUtil.callInternetBrowser(href);
                        target.Inlines.Add(link);
                    }
                }
                else if ("\n".Equals(elem.textNonHtml) && target.Inlines.Count > 0)
                {
                    // Only the parser's "\n" elements add a break, and none is added before any
                    // content, so leading breaks are dropped.
                    target.Inlines.Add(new LineBreak());
                }
            }
            // Removes every trailing break, so the text does not end in blank lines.
            while (target.Inlines.Count > 0 && target.Inlines.LastInline is LineBreak)
            {
                target.Inlines.Remove(target.Inlines.LastInline);
            }
        }
    }
}
