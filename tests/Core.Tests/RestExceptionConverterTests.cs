/*
 * Checks how RestExceptionConverter turns an HTTP status and a packed reason phrase into a typed
 * ClientRestException.
 */
using System.Net;
using Client.REST.Exceptions;
using Xunit;

namespace Core.Tests
{
    public class RestExceptionConverterTests
    {
        [Fact]
        public void PackedPhraseIsUnpackedIntoTheTypedError()
        {
            // The packed phrase carries both the message and a server code, which CheckSuccess
            // unpacks into the error.
            var phrase = RestExceptionConverter.CreatePackedMessageWithError("no such lease", "E42");
            ClientRestException error;
            Assert.False(RestExceptionConverter.CheckSuccess(HttpStatusCode.NotFound, phrase, out error));
            var notFound = Assert.IsType<NotFoundClientRestException>(error);
            Assert.Equal("E42", notFound.ServerCode);
            Assert.Equal("no such lease", notFound.Message);
        }

        [Theory]
        [InlineData(HttpStatusCode.Unauthorized, typeof(AuthorizationClientRestException))]
        [InlineData(HttpStatusCode.Forbidden, typeof(ForbiddenClientRestException))]
        [InlineData(HttpStatusCode.BadRequest, typeof(InvalidRequestClientRestException))]
        [InlineData(HttpStatusCode.InternalServerError, typeof(ClientRestException))]
        public void StatusMapsToItsException(HttpStatusCode status, System.Type expected)
        {
            ClientRestException error;
            // The return value is ignored; IsType needs the exact type, so a 500 must give the
            // base ClientRestException itself.
            RestExceptionConverter.CheckSuccess(status, RestExceptionConverter.CreatePackedMessageWithError("m", "c"), out error);
            Assert.IsType(expected, error);
        }

        [Fact]
        public void SuccessNeedsNoPhrase()
        {
            ClientRestException error;
            // A success status returns true with a null error, even for an empty phrase.
            Assert.True(RestExceptionConverter.CheckSuccess(HttpStatusCode.OK, "", out error));
            Assert.Null(error);
        }
    }
}
