using System.Collections.Generic;

namespace Client.EpubServices.Portable.Classes.MediaOverlay
{
    public class EpubSmil
    {
        public IList<EpubParallel> Parallel { get; set; }
    }

    /// <summary>
    /// One par of an overlay: the text element it reads and the audio clip for it.
    /// </summary>
    public class EpubParallel
    {
        public string Id { get; set; }
        public string TextSrc { get; set; }
        public EpubAudio EpubAudio { get; set; }
    }

    public class EpubAudio
    {
        public string Src { get; set; }
        public double ClipBeginMs { get; set; }
        public double ClipEndMs { get; set; }
    }
}
