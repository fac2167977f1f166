/*
 * Keeps a list of registered views and puts each into the Slate or Docked visual state, following
 * the SlateModeMonitor singleton. A view gets the current mode when it is registered and again on
 * every SlateModeChanged event. The shared Instance subscribes once in its constructor and never
 * unsubscribes, so views stay referenced until Unregister is called.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ExtraControlFeatures.Interfaces;
using ExtraControlFeatures.Windows;

namespace Client.Wpf.Helpers
{
    public class ViewStateHelper
    {
        private readonly IList<FrameworkElement> _registeredViews = new List<FrameworkElement>();

        protected ViewStateHelper()
        {
            SlateModeMonitor.Instance.SlateModeChanged += SlateModeMonitorOnSlateModeChanged;
        }

        public static ViewStateHelper Instance = new ViewStateHelper();

        public void Register(FrameworkElement uiElement)
        {
            _registeredViews.Add(uiElement);
            ApplyMode(uiElement, SlateModeMonitor.Instance.IsInSlateMode);
        }

        public void Unregister(FrameworkElement uiElement)
        {
            _registeredViews.Remove(uiElement);
        }

        public void SetAutoDetectSlateMode(bool autoDetectSlateMode)
        {
            // Turning auto-detect off forces every view to Docked; turning it on changes nothing
            // until the monitor raises an event.
            if (!autoDetectSlateMode) SlateModeMonitorOnSlateModeChanged(this, new SlateModeChangedEventArgs(false));
        }

        private void SlateModeMonitorOnSlateModeChanged(object sender, SlateModeChangedEventArgs slateModeChangedEventArgs)
        {
            // Iterates over a snapshot so the list may change while modes are applied.
            _registeredViews.ToList().ForEach(v => ApplyMode(v, slateModeChangedEventArgs.IsInSlateMode));
        }

        private void ApplyMode(FrameworkElement element, bool slateMode)
        {
            var s = slateMode ? "Slate" : "Docked";
            VisualStateManager.GoToState(element, s, true);
            VisualStateManager.GoToElementState(element, s, true);
        }
    }
}
