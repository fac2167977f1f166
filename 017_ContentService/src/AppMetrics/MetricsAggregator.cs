/*
 * Collects process-wide diagnostics in three static dictionaries that share one lock: integer
 * counters (Set, Increment and the exception counters), running float statistics (Measure), and
 * current text states (StateOn, StateOff). WriteTo prints all of them as one sorted block between
 * separator lines, after the start time, the current time and the last measured sleep interval.
 * The static constructor subscribes to system power-mode events, so a suspend followed by a resume
 * records how long the machine slept. Each member takes the same lock, so calls may come from any
 * thread in any order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace ContentService.AppMetrics
{
    public static class MetricsAggregator
    {
        /// <summary>
        /// Overwrites any existing count, so a new name starts at the given value rather than at 1.
        /// </summary>
        internal static void Set(string name, int count)
        {
            lock(SpinLock)
            {
                if (MetricItems.ContainsKey(name))                
                    MetricItems[name] = count;
                else
                    MetricItems.Add(name, count);
            }
        }

        public static void Increment(string name)
        {
            lock (SpinLock)
            {
                // A name seen for the first time starts at 1, so the first call counts as one
                // occurrence.
                if (MetricItems.ContainsKey(name))
                    MetricItems[name]++;
                else
                    MetricItems.Add(name, 1);
            }
        }

        public static void WriteTo(TextWriter textWriter)
        {
            lock (SpinLock)
            {
                var ct = DateTime.Now;
                textWriter.WriteLine(new string('=', 20));
                textWriter.WriteLine($".Start: {StartTime}");
                // Elapsed minutes since StartTime with two decimals; for example, 90 seconds
                // prints as 1.50.
                textWriter.WriteLine($".Current: {ct} ({ct.Subtract(StartTime).TotalMinutes:F2} min)");
                // Holds only the latest suspend-to-resume interval, and stays zero until a resume
                // has been seen.
                textWriter.WriteLine($".Sleep: {SuspendTimeSpan} ({SuspendTimeSpan.TotalMinutes:F2} min)");

                var lines = new List<string>();
                // Avg is Sum divided by Count; Count is at least 1 because an entry is created
                // with its first value.
                lines.AddRange(MeasureItems.Select(m => $"{m.Key} - {m.Value.Count} Total: {m.Value.Sum:0.00} Avg: {m.Value.Sum / m.Value.Count:0.00} Max: {m.Value.Max:0.00} Min: {m.Value.Min:0.00})"));
                lines.AddRange(MetricItems.Select(m => $"{m.Key} - {m.Value}"));
                lines.AddRange(StatedItems.Select(m => $"state: {m.Key} - {m.Value}"));
                // Sorting the merged lines with the default string comparer mixes the three kinds
                // by text, so "state:" and "exception:" entries group by their prefixes.
                lines.OrderBy(v => v).ToList().ForEach(textWriter.WriteLine);

                textWriter.WriteLine(new string('=', 20));
            }
        }

        public static void Increment(Exception e)
        {
            lock (SpinLock)
            {
                // Monitor locks are reentrant, so taking SpinLock again inside Increment(string)
                // does not deadlock; each distinct message gets its own counter.
                Increment($"exception: {e.Message}");
            }
        }

        internal static void Measure(string name, float value)
        {
            lock (SpinLock)
            {
                if (MeasureItems.ContainsKey(name))
                {
                    var item = MeasureItems[name];
                    item.Min = Math.Min(item.Min, value);
                    item.Max = Math.Max(item.Max, value);
                    item.Sum += value;
                    item.Count++;
                    // MeausureItem is a struct, so item is a copy; this write-back is what stores
                    // the update.
                    MeasureItems[name] = item;
                }
                else
                {
                    var item = new MeausureItem
                    {
                        Min = value,
                        Max = value,
                        Sum = value,
                        Count = 1,
                    };
                    MeasureItems.Add(name, item);
                }
            }
        }

        internal static void Increment(string tag, Exception e)
        {
            lock (SpinLock)
            {
                Increment($"exception [{tag}]: {e.Message}");
            }
        }

        internal static void StateOff(string tag)
        {
            lock (SpinLock)
            {
                StatedItems.Remove(tag);
            }
        }

        internal static void StateOn(string tag, string state)
        {
            lock (SpinLock)
            {
                StatedItems[tag] = state;
            }
        }

        static MetricsAggregator()
        {
            // Suspend stamps the time, and the following Resume turns it into SuspendTimeSpan,
            // replacing any earlier value.
            SystemEvents.PowerModeChanged += (sender, e) =>
            {
                switch (e.Mode)
                {
                    case PowerModes.Suspend:
                        SuspendTime = DateTime.Now;
                        break;

                    case PowerModes.Resume:
                        SuspendTimeSpan = DateTime.Now - SuspendTime;
                        break;
                }
            };
        }

        struct MeausureItem
        {
            public float Min { get; set; }
            public float Max { get; set; }
            public float Sum { get; set; }
            public int Count { get; set; }
        }

        /// <summary>
        /// Set during static initialization, on the class's first use.
        /// </summary>
        private static readonly DateTime StartTime = DateTime.Now;
        private static readonly object SpinLock = new object();
        private static readonly IDictionary<string, int> MetricItems = new Dictionary<string, int>();
        private static readonly IDictionary<string, string> StatedItems = new Dictionary<string, string>();
        private static readonly IDictionary<string, MeausureItem> MeasureItems = new Dictionary<string, MeausureItem>();

        private static DateTime SuspendTime;
        private static TimeSpan SuspendTimeSpan = TimeSpan.FromSeconds(0);
    }
}
