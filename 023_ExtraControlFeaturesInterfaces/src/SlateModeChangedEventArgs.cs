/*
 * Carries whether the device is in slate mode, as a get-only value.
 */
namespace ExtraControlFeatures.Interfaces
{
    public partial class SlateModeChangedEventArgs
    {
        public bool IsInSlateMode { get; }
    }
}
