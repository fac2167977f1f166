namespace Client.EpubServices.Portable.Classes.Opf
{
    /// <summary>
    /// A manifest item; MediaOverlay holds the id of the item's media overlay (SMIL) item.
    /// </summary>
    public class EpubManifestItem
    {
        public string Id { get; set; }
        public string Href { get; set; }
        public string MediaOverlay { get; set; }
    }
}
