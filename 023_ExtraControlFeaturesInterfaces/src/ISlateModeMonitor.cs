/*
 * Exposes a read-only slate-mode flag, plus event arguments that carry that flag's value.
 */
using System;

namespace ExtraControlFeatures.Interfaces
{
    public interface ISlateModeMonitor
    {
        bool IsInSlateMode { get; }
    }

    public partial class SlateModeChangedEventArgs : EventArgs
    {        
        /// <summary>
        /// Captures the flag once, at construction.
        /// </summary>
        public SlateModeChangedEventArgs(bool isInSlateMode)
        {
            IsInSlateMode = isInSlateMode;
        }
    }
}
