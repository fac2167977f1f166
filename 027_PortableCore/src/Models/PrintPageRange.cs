/*
 * Immutable page range whose ends may be null; ToString writes [3,7], or [5,] when To is missing.
 */
using System;
using System.Linq;

namespace Portable.Core.Models
{
    public class PrintPageRange
    {
        public PrintPageRange(int? from, int? to)
        {
            From = from;
            To = to;
        }

        public override string ToString()
        {
            return String.Format("[{0},{1}]", From, To);
        }

        public int? From { get;}
        public int? To { get;}
    }
}
