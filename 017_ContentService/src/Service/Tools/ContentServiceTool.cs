/*
 * Base for the service's tools. RunAsync wraps the subclass's RunIt with a "Running" state, a
 * timing measurement in milliseconds and a catch-all. Callers therefore never see an exception
 * from a tool.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace ContentService.Service.Tools
{
    
    using global::ContentService.Service.Logger;

    using global::ContentService.AppMetrics;

    internal abstract class ContentServiceTool
    {
        protected abstract Task RunIt();

        public async Task RunAsync()
        {
            try
            {
                // The metric key is "Tool " plus the runtime subclass name, for example "Tool
                // ResourceDownloadTool".
                string toolName = $"Tool {GetType().Name}";

                var sw = Stopwatch.StartNew();
                MetricsAggregator.StateOn(toolName, "Running");

                await RunIt();

                MetricsAggregator.StateOff(toolName);
                MetricsAggregator.Measure(toolName, sw.ElapsedMilliseconds);
            }
            catch (Exception e)
            {
                // The exception is counted and logged at Debug and is not rethrown, so a failed
                // tool returns normally.
                MetricsAggregator.Increment(e);
                ServiceLog.Debug(
                    "Tool {0} failure: {1}",
                    GetType(),
                    e.Message);
            }
        }
    }
}
