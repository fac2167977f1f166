/*
 * Exposes a read-only second-screen presence flag, plus event arguments that carry that flag's
 * value.
 */
using System;

namespace ExtraControlFeatures.Interfaces
{
    public interface ISecondScreenMonitor
    {
        bool IsSecondScreenPresented { get; }
    }

    public partial class SecondScreenChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Captures the flag once, at construction.
        /// </summary>
        public SecondScreenChangedEventArgs(bool isSecondScreenPresented)
        {
            IsSecondScreenPresented = isSecondScreenPresented;
        }
    }
}
