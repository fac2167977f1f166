/*
 * Holds the navigation map as the list of its top-level points.
 */
using System.Collections.Generic;

namespace Client.EpubServices.Portable.Classes.Navigation
{
    public class EpubNavigation
    {
        public IList<EpubNavigationPoint> NavMap { get; set; }
    }
}
