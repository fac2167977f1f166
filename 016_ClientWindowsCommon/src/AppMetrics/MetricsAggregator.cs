/*
 * Keeps process-wide diagnostics in three static dictionaries: integer counters, named string
 * states, and min/max/sum/count summaries of float measurements. It writes them out as a text
 * report. Every method takes the same lock object, so calls from several threads update the
 * dictionaries one at a time. WriteTo formats all three collections while holding that lock, mixes
 * their lines into one list sorted as strings, and frames the list with a header and footer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace AppMetrics
{
	public static class MetricsAggregator
	{
		/// <summary>
		/// Captured when the type is initialized; the report's elapsed minutes are measured from
		/// this moment.
		/// </summary>
		static readonly DateTime StartTime = DateTime.Now;
		static readonly object SpinLock = new object();

		static readonly IDictionary<string, int> MetricItems = new Dictionary<string, int>();
		static readonly IDictionary<string, string> StatedItems = new Dictionary<string, string>();
		static readonly IDictionary<string, MeausureItem> MeasureItems = new Dictionary<string, MeausureItem>();

		static DateTime SuspendTime;
		/// <summary>
		/// Printed as the Sleep line of the report.
		/// </summary>
		static TimeSpan SuspendTimeSpan = TimeSpan.FromSeconds (0);

		internal static void Set (string name, int count)
		{
			lock (MetricsAggregator.SpinLock) {
				// A repeated name overwrites the stored count instead of adding to it.
				if (MetricItems.ContainsKey (name)) {
					MetricItems [name] = count;
					return;
				}
				MetricItems.Add (name, count);
			}
		}

		public static void Increment (string name)
		{
			lock (MetricsAggregator.SpinLock) {
				if (MetricItems.ContainsKey (name)) {
					MetricItems [name] = MetricItems [name] + 1;
					return;
				}
				MetricItems.Add (name, 1);
			}
		}

		/// <summary>
		/// Being a struct, an item read from the dictionary is a copy, so Measure has to store the
		/// changed copy back.
		/// </summary>
		struct MeausureItem
		{
			public float Min { get; set; }
			public float Max { get; set; }
			public float Sum { get; set; }
			public int Count { get; set; }
		}

		public static void WriteTo (TextWriter textWriter)
		{
			lock (MetricsAggregator.SpinLock) {
				var c = DateTime.Now;
		
				textWriter.WriteLine (string.Format ("{0} Metrics {0}", new string ('=', 20)));
				textWriter.WriteLine (string.Format (".Start: {0}", StartTime));
				textWriter.WriteLine (string.Format (".Current: {0} ({1:F2} min)", c, c.Subtract(StartTime).TotalMinutes));
				textWriter.WriteLine (string.Format (".Sleep: {0} ({1:F2} min)", SuspendTimeSpan, SuspendTimeSpan.TotalMinutes));

				var lines = new List<string>();

				// Avg is Sum / Count, and Count is at least 1 because entries start with Count =
				// 1; for values 2 and 4 the line shows Total 6.00 Avg 3.00 Max 4.00 Min 2.00.
				lines.AddRange(MeasureItems.Select (m => string.Format ("{0} - {1} Total: {2:0.00} Avg: {3:0.00} Max: {4:0.00} Min: {5:0.00})", m.Key, m.Value.Count, m.Value.Sum, m.Value.Sum / m.Value.Count, m.Value.Max, m.Value.Min)));
				lines.AddRange(MetricItems.Select (m => string.Format ("{0} - {1}", m.Key, m.Value)));
				lines.AddRange(StatedItems.Select (m => string.Format ("state: {0} - {1}", m.Key, m.Value)));

				// The sort is on the whole formatted string, so lines of all three kinds
				// interleave by text, e.g. all "exception: ..." counters group together and all
				// "state: ..." lines group together.
				lines
					.OrderBy(v=>v)
					.ToList()
					.ForEach(textWriter.WriteLine);
				
				textWriter.WriteLine (new string ('=', 20));
			}
		}

		public static void Increment (Exception e)
		{
			lock (MetricsAggregator.SpinLock) {
				// The nested Increment takes the same lock again on the same thread, which a C#
				// lock allows.
				Increment (string.Format ("exception: {0}", e.Message));
			}
		}

		internal static void Measure (string name, float value)
		{
			lock (MetricsAggregator.SpinLock) {
				if (MeasureItems.ContainsKey (name)) {
					var item = MeasureItems [name];
					item.Min = Math.Min (item.Min, value);
					item.Max = Math.Max (item.Max, value);
					item.Sum += value;
					item.Count++;
					// Without this write-back the updated min, max, sum and count would be lost.
					MeasureItems [name] = item;
					return;
				}

				var r = new MeausureItem{ Min = value, Max = value, Sum = value, Count = 1 };
				MeasureItems.Add (name, r);
			}
		}

		internal static void Increment (string tag, Exception e)
		{
			lock (MetricsAggregator.SpinLock) {
				Increment (string.Format ("exception [{0}]: {1}", tag, e.Message));
			}
		}

		internal static void StateOff (string tag)
		{
			lock (MetricsAggregator.SpinLock) {
				// Removing a tag that is not present has no effect.
				StatedItems.Remove (tag);
			}
		}

		internal static void StateOn (string tag, string state)
		{
			lock (MetricsAggregator.SpinLock) {
				// The indexer adds a new tag or replaces the previous state for an existing one.
				StatedItems [tag] = state;
			}
		}
	}
}
