/*
 * Reads printable page ranges from a lease's license parameters. It looks for the parameter named
 * pagesForPrinting, ignoring case, and requires its type to be list. Each JSON array entry that
 * holds values becomes a PrintPageRange whose first element is From and second is To.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DalraRex;
using Portable.Core.Models;

namespace Portable.Core.Helpers
{
    public static class LeaseHelper
    {
        /// <summary>
        /// Returns false and leaves the out value null when there are no params, the parameter is
        /// missing, its type is not list, or its value has no entries.
        /// </summary>
        public static bool TryGetPrintPageRange(this Lease lease, out PrintPageRange[] printPageRange)
        {
            printPageRange = null;
            var internalRanges = new List<PrintPageRange>();

            var jPrintPageRange =
                lease.LicenseParams?.FirstOrDefault(
                    p => String.Equals(p.Name, "pagesForPrinting", StringComparison.OrdinalIgnoreCase));

            if (jPrintPageRange == null)
                return false;

            if (!String.Equals((string) jPrintPageRange.Type, "list", StringComparison.OrdinalIgnoreCase))
                return false;

            var jPrintPageRanges = (Newtonsoft.Json.Linq.JToken) jPrintPageRange.Value;

            if (!jPrintPageRanges.HasValues)
                return false;

            var values = jPrintPageRanges.ToList();

            foreach (var jRange in values)
            {
                // Empty arrays and scalar entries have no child values, so they are skipped.
                if (jRange.HasValues)
                {
                    int? from = null;
                    int? to = null;

                    // Entry [3,7] gives From 3, To 7; [5] gives From 5, To null; elements past the
                    // second are ignored.
                    var pages = jRange.ToObject<int[]>();
                    if (pages.Length > 0)
                    {
                        from = pages[0];
                    }

                    if (pages.Length > 1)
                    {
                        to = pages[1];
                    }
                    internalRanges.Add(new PrintPageRange(from, to));
                }
            }

            // True even when every entry was skipped, yielding an empty array.
            printPageRange = internalRanges.ToArray();

            return true;
        }
    }
}
