/*
 * Exposes start and stop actions that pass straight through to the injected usage tracker,
 * awaiting each call so tracker failures reach the caller.
 */
using Client.AppServices.Portable.Interfaces;
using ContentService.Interfaces;
using System.Threading.Tasks;

namespace ContentService.Controllers
{
    public class StatCatalogUsageController : IController
    {
        private readonly IContentUsageTracker _tracker;

        public StatCatalogUsageController(IContentUsageTracker tracker)
        {
            _tracker = tracker;
        }

        /// <summary>
        /// Passes uri and title through unchecked, so null or empty values go to the tracker.
        /// </summary>
        public async Task PostStart(string uri, string title)
        {
            await _tracker.StartAsync(uri, title);
        }

        /// <summary>
        /// Takes no arguments, so what gets stopped is left to the tracker.
        /// </summary>
        public async Task PostStop()
        {
            await _tracker.StopAsync();
        }
    }
}
