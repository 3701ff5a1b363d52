/*
 * Turns a string with simple BBCode-like tags into formatted content in a WPF TextBlock. A first
 * pass goes through each tag kind in turn. For every match it builds a styled Run or Hyperlink,
 * stores it in a list, and replaces the tag in the text with a numbered "<inline>n</inline>"
 * placeholder. A second pass walks the rewritten text from left to right, adding the plain text
 * between placeholders and the inline that each number points to. If no tag matched, the text is
 * assigned unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Controls;
using System.Diagnostics;

namespace iXInstallmanager.HelpClasses
{
    /// <summary>
    /// generate TextBlock with formated BBCode
    /// </summary>
    public static class FormatTextBlockText
    {
        public static void GenerateFormatedText(TextBlock tb, string bbCode)
        {
            // Tag kinds are processed in insertion order, bold first, so with nested tags the
            // outer match wins: "[b][i]x[/i][/b]" gives one bold Run whose text is literally
            // "[i]x[/i]", and the italic pass then finds nothing.
            Dictionary<string, string> regexForTagMapping = new Dictionary<string, string>();

            // Without RegexOptions.Singleline the "." in these patterns stops at a line break, so
            // a tag pair that spans lines stays as literal text.
            regexForTagMapping.Add("Bold", @"\[b\](?<content>.*?)\[\/b\]");
            regexForTagMapping.Add("Cursive", @"\[i\](?<content>.*?)\[\/i\]");
            regexForTagMapping.Add("Unterstrichen", @"\[u\](?<content>.*?)\[\/u\]");
            regexForTagMapping.Add("Blue", @"\[blue\](?<content>.*?)\[\/blue\]");
            regexForTagMapping.Add("Red", @"\[red\](?<content>.*?)\[\/red\]");
            regexForTagMapping.Add("URL", @"\[url\s*=\s*(?<urlTag>.*?)\](?<content>.*?)\[\/url\]");

            List<Inline> lstInlines = new List<Inline>();

            // One counter serves every tag kind, so each placeholder number equals the index of
            // its inline in lstInlines; for "a [red]x[/red] [b]y[/b]" bold gets 0 and red gets 1,
            // even though red comes first in the text.
            int i = 0;

            foreach (var item in regexForTagMapping)
            {
                Regex reg = new Regex(item.Value);

                Match regMatch = reg.Match(bbCode);
                if (regMatch.Success)
                {
                    while (regMatch.Success)
                    {
                        if (item.Key == "Bold")
                        {
                            Run currRun = new Run(regMatch.Groups["content"].ToString()) { FontWeight = FontWeights.Bold };
                            lstInlines.Add(currRun);
                            // Only the first match left in the text is replaced, which is this one,
                            // because the earlier matches are placeholders already; so a repeated
                            // "[b]x[/b]" gets a placeholder number and an inline for each match.
                            bbCode = reg.Replace(bbCode, "<inline>" + (i++).ToString() + "</inline>", 1);
                        }

                        if (item.Key == "Cursive")
                        {
                            Run currRun = new Run(regMatch.Groups["content"].ToString()) { FontStyle = FontStyles.Italic };
                            lstInlines.Add(currRun);
                            bbCode = reg.Replace(bbCode, "<inline>" + (i++).ToString() + "</inline>", 1);
                        }

                        if (item.Key == "Unterstrichen")
                        {
                            Run currRun = new Run(regMatch.Groups["content"].ToString()) { TextDecorations = TextDecorations.Underline };
                            lstInlines.Add(currRun);
                            bbCode = reg.Replace(bbCode, "<inline>" + (i++).ToString() + "</inline>", 1);
                        }

                        if (item.Key == "Blue")
                        {
                            Run currRun = new Run(regMatch.Groups["content"].ToString()) { Foreground = Brushes.Blue };
                            lstInlines.Add(currRun);
                            bbCode = reg.Replace(bbCode, "<inline>" + (i++).ToString() + "</inline>", 1);
                        }

                        if (item.Key == "Red")
                        {
                            Run currRun = new Run(regMatch.Groups["content"].ToString()) { Foreground = Brushes.Red };
                            lstInlines.Add(currRun);
                            bbCode = reg.Replace(bbCode, "<inline>" + (i++).ToString() + "</inline>", 1);
                        }

                        if (item.Key == "URL")
                        {
                            string urlPath = regMatch.Groups["urlTag"].Value;
                            Hyperlink link = new Hyperlink(new Run(regMatch.Groups["content"].Value));
                            // new Uri needs an absolute URI here; any other string throws
                            // UriFormatException, and the exception leaves this method.
                            link.NavigateUri = new Uri(urlPath);
                            // The handler opens the target through the shell only for absolute
                            // http or https links; a click on a link with any other scheme does
                            // nothing.
                            link.Click += (sender, args) =>
                            {
                                Hyperlink h = sender as Hyperlink;
                                if (h != null && IsWebUri(h.NavigateUri))
                                    Process.Start(h.NavigateUri.ToString());
                            };
                            lstInlines.Add(link);
                            bbCode = reg.Replace(bbCode, "<inline>" + (i++).ToString() + "</inline>", 1);
                        }

                        regMatch = regMatch.NextMatch();
                    }
                }
            }

            string postString = "";

            if (lstInlines.Count > 0)
            {
                // "post" is greedy and Singleline, so one match takes all the text after the first
                // placeholder; NextMatch then fails, and the loop restarts on postString to reach
                // the next placeholder.
                Regex r = new Regex(@"(?<pre>.*?)\<inline\>(?<content>.*?)\<\/inline\>(?<post>.*)", RegexOptions.IgnoreCase | RegexOptions.Singleline);

                Match m = r.Match(bbCode);
                Inline itemToAdd = null;


                if (m.Success)
                {
                    while (m.Success)
                    {
                        if (m.Groups["pre"].Success)
                            tb.Inlines.Add(m.Groups["pre"].Value);

                        // The placeholder number picks the inline by list index, not by its
                        // position in the text.
                        itemToAdd = lstInlines.ElementAt(int.Parse(m.Groups["content"].Value));

                        if (itemToAdd != null)
                            tb.Inlines.Add(itemToAdd);

                        postString = m.Groups["post"].Value;

                        m = m.NextMatch();

                        if (!m.Success)
                        {
                            if (!string.IsNullOrEmpty(postString))
                            {
                                // Once postString holds no placeholder, this match fails, the loop
                                // ends, and the remaining text is added as plain text after the
                                // loop.
                                m = r.Match(postString);
                            }
                        }
                    }

                    tb.Inlines.Add(postString);
                }
                else
                    tb.Text = bbCode;
            }
            else
                tb.Text = bbCode;
        }

        /// <summary>
        /// True only for an absolute URI whose scheme is http or https.
        /// </summary>
        private static bool IsWebUri(Uri uri)
        {
            return uri != null && uri.IsAbsoluteUri &&
                (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }
    }
}
