/*
 * Extension methods that turn an array of page ranges with optional bounds into print dialog
 * limits and page filters. In every method a null From is read as firstPage and a null To as
 * pageCount. The two filtering methods skip ranges whose start exceeds their end.
 * SetupPrintDialogSettings calls CheckPrintAnyPageNumber to decide whether the current-page option
 * is offered.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using Client.Windows.Common.Services;
using Portable.Core.Models;

namespace Client.Windows.Common.Helpers
{
	public static class PrintPageRangeHelper
	{
		/// <summary>
		/// Stops at the first valid range that holds any number from pageNumbersSource. Empty
		/// ranges or an empty source give false. Example: range 3..5 with pages {1, 4} gives true.
		/// </summary>
		public static bool CheckPrintAnyPageNumber(this PrintPageRange[] printPageRanges, int[] pageNumbersSource, int firstPage, int pageCount)
		{
			var result = false;

			foreach (var range in printPageRanges)
			{
				var from = range.From ?? firstPage;
				var to = range.To ?? pageCount;

				if (from <= to)
				{
					result = pageNumbersSource.Any(cp => from <= cp && cp <= to);
					if (result)
					{
						break;
					}
				}
			}

			return result;
		}

		public static void SetupPrintDialogSettings(this PrintPageRange[] printPageRanges, PrintDialogSettings settings, int[] currentPageNumbers, int firstPage, int pageCount)
		{
			if (printPageRanges == null)
			{
				throw new ArgumentNullException(nameof(printPageRanges));
			}

			if (printPageRanges.Length == 0)
			{
				throw new ArgumentException("Value cannot be an empty collection.", nameof(printPageRanges));
			}

			// Min and Max run over every range, inverted ones included, and are then clamped to
			// the page limits below.
			var minFrom = printPageRanges.Min(r => r.From ?? firstPage);
			var maxTo = printPageRanges.Max(r => r.To ?? pageCount);

			var checkCurrentPageNumber = printPageRanges.CheckPrintAnyPageNumber(currentPageNumbers, firstPage, pageCount);

			// A null bound counts as firstPage or pageCount, so any range open on that side
			// reaches the page limit. Example: From values 2 and 5 with firstPage 1 give a minimum page of 2.
			var minimumPage = Math.Max(minFrom, firstPage);
			var maximumPage = Math.Min(maxTo, pageCount);

			settings.MinimumPage = minimumPage;
			settings.MaximumPage = maximumPage;

			// Both ends of the selection start at the minimum page, so the dialog initially covers
			// one page.
			settings.FromPage = minimumPage;
			settings.ToPage = minimumPage;

			settings.AllowCurrentPage = checkCurrentPageNumber;
		}

		/// <summary>
		/// Builds the union of all valid ranges and keeps the source numbers inside it, in source
		/// order without duplicates. Example: ranges 1..2 and 4..open with pageCount 5 and source
		/// {5, 2, 3, 2} give {5, 2}.
		/// </summary>
		public static int[] GetCorrectPrintPageNumber(this PrintPageRange[] printPageRanges, int[] pageNumbersSource, int firstPage, int pageCount)
		{
			var printPageNumbers = pageNumbersSource;

			var correctPageNumbers = Enumerable.Empty<int>();

			foreach (var range in printPageRanges)
			{
				var from = range.From ?? firstPage;
				var to = range.To ?? pageCount;

				if (from <= to)
				{
					// The count to - from + 1 is at least 1 here because from <= to.
					var nums = Enumerable.Range(from, to - from + 1);
					correctPageNumbers = correctPageNumbers.Union(nums);
				}
			}

			return printPageNumbers.Intersect(correctPageNumbers).ToArray();
		}
	}
}
