/*
 * Carries whether a second screen is present, as a get-only value.
 */
namespace ExtraControlFeatures.Interfaces
{
    public partial class SecondScreenChangedEventArgs
    {
        public bool IsSecondScreenPresented { get; }
    }
}
