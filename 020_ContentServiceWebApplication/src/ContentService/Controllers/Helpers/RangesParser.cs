/*
 * Turns the first range of an HTTP Range header into one inclusive byte span of an item whose
 * length is known, and a missing header means the whole item. Explicit bounds are kept as sent, so
 * IsValid tells whether the span fits inside the item.
 */
using System;
using System.Linq;
using System.Net.Http.Headers;

namespace ContentService.Controllers.Helpers
{
    internal class RangesParser
    {
        const long MaxChunkSize = 1024 * 1024;
        readonly long _last;

        public RangesParser(RangeHeaderValue ranges, long itemLength)
        {
            EntityLength = itemLength;
            _last = itemLength - 1;
            if (ranges == null)
            {
                From = 0;
                To = _last;
                return;
            }
            var range = ranges.Ranges.First();
            // The key records which bounds are present, with From adding 2 and To adding 1. Case 1
            // is a suffix, so bytes=-500 on a 1000-byte item gives 500..999. Case 2 is an open
            // start, capped at MaxChunkSize past From. Case 3 uses both bounds as sent, and 0
            // throws.
            switch ((range.From == null ? 0 : 1) * 2 + (range.To == null ? 0 : 1))
            {
                case 1:
                    From = Math.Max(0, itemLength - range.To.Value); 
                    To = _last;
                    break;
                case 2:
                    From = range.From.Value;
                    To = Math.Min(range.From.Value + MaxChunkSize, _last);
                    break;
                case 3:
                    From = range.From.Value; 
                    To = range.To.Value;
                    break;
                default:
                    throw new InvalidOperationException();
            }
        }

        public bool IsFullLength { get{ return From == 0 && To == _last; } }
        public long From { get; private set; }
        public long To { get; private set; }
        public long Count{ get { return To - From + 1; } }
        public long EntityLength { get; private set; }
        public bool IsValid { get { return From >= 0 && From <= To && To < EntityLength; } }
    }
}
