using System;

namespace ContentService.Exceptions
{
    /// <summary>
    /// Base of the service's errors; AdditionalErrorCode travels to the client in the packed reason phrase.
    /// </summary>
    public class ContentServiceException : Exception
    {
        /// <summary>
        /// Null when the exception was made from a message alone.
        /// </summary>
        public string AdditionalErrorCode { get; private set; }

        public ContentServiceException(string message)
            : base(message)
        {
        }

        public ContentServiceException(string message, string additionalErrorCode, Exception innerException)
            : base(message, innerException)
        {
            AdditionalErrorCode = additionalErrorCode;
        }
    }

    public class NotFoundContentServiceException : ContentServiceException
    {
        public NotFoundContentServiceException(string message) : base(message) { }
        /// <summary>
        /// The format goes through string.Format, so a literal brace must be doubled or a
        /// FormatException is thrown. A lone string argument binds to the overload above and is
        /// kept as is.
        /// </summary>
        public NotFoundContentServiceException(string format, params object[] args) : base(string.Format(format, args)) { }
        public NotFoundContentServiceException(string message, string additionalErrorCode, Exception innerException)
            : base(message, additionalErrorCode, innerException) { }
    }

    public class BadRequestContentServiceException : ContentServiceException
    {
        public BadRequestContentServiceException(string message) : base(message) { }
        public BadRequestContentServiceException(string message, string additionalErrorCode, Exception innerException)
            : base(message, additionalErrorCode, innerException) { }
    }

    public class AuthentificationContentServiceException : ContentServiceException
    {
        public AuthentificationContentServiceException(string message) : base(message) { }
        public AuthentificationContentServiceException(string message, string additionalErrorCode, Exception innerException)
            : base(message, additionalErrorCode, innerException) { }
    }

    public class ForbiddenContentServiceException : ContentServiceException
    {
        public ForbiddenContentServiceException(string message) : base(message) { }
        public ForbiddenContentServiceException(string message, string additionalErrorCode, Exception innerException)
            : base(message, additionalErrorCode, innerException) { }
    }

    public class UnknownStateContentServiceException : ContentServiceException
    {
        /// <summary>
        /// Always carries a code and never an inner exception.
        /// </summary>
        public UnknownStateContentServiceException(string message, string additionalErrorCode)
            : base(message, additionalErrorCode, null) { }
    }
}
