namespace Client.EpubServices.Portable.Classes
{
    /// <summary>
    /// A content file of the book.
    /// </summary>
    public class EpubFile
    {
    }
}
