namespace Client.Core.Portable.Exceptions
{
    /// <summary>
    /// Used when a URI does not have the expected form.
    /// </summary>
    public class InvalidUriException : BaseException
    {
        public InvalidUriException(string code)
            : base(code)
        {
        }
    }
}
