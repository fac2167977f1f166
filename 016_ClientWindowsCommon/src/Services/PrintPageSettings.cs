/*
 * Read-only value describing one page to print: its WPF bounds, the GDI+ Graphics to draw on, an
 * item index, and a caller-defined state object.
 */
using System.Drawing;
using System.Windows;

namespace Client.Windows.Common.Services
{
    public struct PrintPageSettings
    {
        public readonly int ItemIndex;
        public readonly Rect PageBounds;
        public readonly Graphics Graphics;
        public readonly object State;

        public PrintPageSettings(Rect pageBounds, Graphics graphics, int itemIndex, object state)
        {
            PageBounds = pageBounds;
            Graphics = graphics;
            State = state;
            ItemIndex = itemIndex;
        }
    }
}
