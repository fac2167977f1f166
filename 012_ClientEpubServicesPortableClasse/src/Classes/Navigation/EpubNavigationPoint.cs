/*
 * Holds one node of the book's navigation map: its labels, the content it points to, and its child
 * nodes, so the map forms a tree; each label keeps only its text.
 */
using System.Collections.Generic;

namespace Client.EpubServices.Portable.Classes.Navigation
{
    public class EpubNavigationPoint
    {
        public List<EpubNavigationLabel> NavigationLabels { get; set; }
        public EpubNavigationContent Content { get; set; }
        public List<EpubNavigationPoint> ChildNavigationPoints { get; set; }
    }

    public class EpubNavigationLabel
    {
        public string Text { get; set; }
    }

    /// <summary>
    /// Source is the target file, optionally with "#anchor".
    /// </summary>
    public class EpubNavigationContent
    {
        public string Source { get; set; }
    }
}
