using System;

namespace Client.Core.Portable.Exceptions
{
    /// <summary>
    /// Application error with a code (Portable.Localization.ErrorCodes) and additional text for the user.
    /// </summary>
    public class BaseException : Exception
    {
        public BaseException(string code)
            : base(code)
        {
        }

        public BaseException(string code, Exception innerException)
            : base(code, innerException)
        {
        }

        public string Additional { get; set; }
    }
}
