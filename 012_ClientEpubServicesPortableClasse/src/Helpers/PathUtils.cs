namespace Client.EpubServices.Portable.Helpers
{
    public static class PathUtils
    {
        /// <summary>
        /// The folder part of a "/"-separated path: "OEBPS/smil/c1.smil" gives "OEBPS/smil", a bare
        /// file name gives "".
        /// </summary>
        public static string GetDirectoryPath(string filePath)
        {
            int lastSlashIndex = filePath.LastIndexOf('/');
            return lastSlashIndex == -1 ? string.Empty : filePath.Substring(0, lastSlashIndex);
        }
    }
}
