/*
 * Turns the book's navigation map into a tree of chapters. It recurses into each navigation
 * point's children, so sub-chapters follow the same nesting as the map, and it returns null when
 * the schema has no navigation.
 */
using System.Collections.Generic;
using System.Linq;
using Client.EpubServices.Portable.Classes.Navigation;
using Client.EpubServices.Portable.Interfaces;

namespace Client.EpubServices.Portable.Classes
{
    public class EpubChaptersReader : IEpubChaptersReader
    {
        public IList<EpubChapter> ReadChapters(Epub book)
        {
            if (book.Schema.Navigation != null)
            {
                return ReadChapters(book,(List<EpubNavigationPoint>)book.Schema.Navigation.NavMap);
            }
            return null;
        }

        private List<EpubChapter> ReadChapters(Epub book,List<EpubNavigationPoint> navigationPoints)
        {
            var result = new List<EpubChapter>();
            foreach (var navigationPoint in navigationPoints)
            {
                var item = new EpubChapter();
                // Each navigation point needs at least one label, and the first label's text
                // becomes the title.
                item.Title = navigationPoint.NavigationLabels.First().Text;
                // Splits the source at its first '#': "ch1.xhtml#s2" gives FileName "ch1.xhtml"
                // and Anchor "s2", and a source without '#' leaves Anchor unset.
                int index = navigationPoint.Content.Source.IndexOf('#');
                if (index == -1)
                {
                    item.FileName = navigationPoint.Content.Source;
                }
                else
                {
                    item.FileName = navigationPoint.Content.Source.Substring(0,index);
                    item.Anchor = navigationPoint.Content.Source.Substring(index+1);
                }
                item.SubChapters = ReadChapters(book,navigationPoint.ChildNavigationPoints);
                result.Add(item);
            }
            return result;
        }
    }
}
