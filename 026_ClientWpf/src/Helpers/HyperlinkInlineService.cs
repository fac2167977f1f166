/*
 * Turns the string set through the attached Text property into TextBlock inlines. Each
 * regex-matched URL becomes a clickable Hyperlink, and the text around it stays as plain runs.
 * Clicks go to OnUrlClick, which uses the static Navigator shared by every TextBlock that uses
 * this property.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Client.Wpf.Navigator;

namespace Client.Wpf.Helpers
{
    public static class HyperlinkInlineService
    {
        private static readonly System.Text.RegularExpressions.Regex ReUrl = new System.Text.RegularExpressions.Regex(@"((www\.|(http|https|pelteno|mailto)\:(\/\/)?)[a-zA-Zа-яА-Я0-9_\/&#95;:@=.+?!,##%&~-]*[^.|\'|\# |\!|\(|?|,| |>|<|;|\)])");
        public static readonly DependencyProperty TextProperty = DependencyProperty.RegisterAttached(
            "Text",
            typeof(string),
            typeof(HyperlinkInlineService),
            new PropertyMetadata(null, OnTextChanged));

        public static INavigator Navigator { get; set; }

        public static string GetText(DependencyObject d)
        {
            return d.GetValue(TextProperty) as string;
        }

        public static void SetText(DependencyObject d, string value)
        {
            d.SetValue(TextProperty, value);
        }

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only TextBlocks are rendered; on any other element the value is stored and nothing
            // else happens.
            var textBlock = d as TextBlock;
            if (textBlock == null)
                return;

            // Clearing first means a null or empty value leaves the TextBlock blank instead of
            // keeping old inlines.
            textBlock.Inlines.Clear();

            var newText = (string)e.NewValue;
            if (string.IsNullOrEmpty(newText))
                return;


            var startIndex = 0;
            foreach (System.Text.RegularExpressions.Match match in ReUrl.Matches(newText))
            {
                // plain text before URL
                if (match.Index != startIndex)
                {
                    var plainText = newText.Substring(startIndex, match.Index - startIndex);
                    textBlock.Inlines.Add(new Run(plainText));
                }

                // URL parts
                Uri uri = null;
                try
                {
                    uri = new Uri(match.Value.StartsWith("www.") ? "http://" + match.Value : match.Value);
                }

                catch (UriFormatException) { }
                var name = match.Value;
                // change if e-mail
                var rx = new System.Text.RegularExpressions.Regex(@"^mailto:");
                name = rx.Replace(name, "");

                var hyperlink = new Hyperlink(new Run(name))
                {
                    NavigateUri = uri
                };
                hyperlink.Click += OnUrlClick;
                textBlock.Inlines.Add(hyperlink);

                startIndex = match.Index + match.Length;
            }

            // add remaining text after last URL
            if (startIndex < newText.Length)
            {
                textBlock.Inlines.Add(new Run(newText.Substring(startIndex)));
            }
        }

        private static void OnUrlClick(object sender, RoutedEventArgs e)
        {
            var h = (Hyperlink)sender;
            if (h.NavigateUri == null)
                return;
            // Process.Start receives mailto links, and every link when Navigator is null; any
            // other link opens in a new tab.
            if (Navigator != null && !h.NavigateUri.ToString().StartsWith("mailto:"))
                Navigator.GoTo(h.NavigateUri, NavigationTarget.NewTab);
            else
                Process.Start(h.NavigateUri.ToString());
        }
    }
}
