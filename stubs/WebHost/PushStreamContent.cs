// Stand-in for System.Net.Http.PushStreamContent of ASP.NET Web API 2 (Mono's Web API assemblies
// have none; 020 RangedStream calls it): content whose body the given action writes to the output
// stream; the body is complete when the action closes that stream. The response stream itself is
// left to the host to close.
using System.IO;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace System.Net.Http
{
    public class PushStreamContent : HttpContent
    {
        private readonly Action<Stream, HttpContent, TransportContext> _onStreamAvailable;

        /// <summary>
        /// Only this constructor exists in this stub; Web API 2 also offers constructors without a
        /// media type and constructors taking an async Func that returns a Task.
        /// </summary>
        public PushStreamContent(Action<Stream, HttpContent, TransportContext> onStreamAvailable, string mediaType)
        {
            _onStreamAvailable = onStreamAvailable;
            Headers.ContentType = new MediaTypeHeaderValue(mediaType);
        }

        protected override Task SerializeToStreamAsync(Stream stream, TransportContext context)
        {
            var completion = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            try
            {
                _onStreamAvailable(new CompleteOnCloseStream(stream, completion), this, context);
            }
            catch (Exception e)
            {
                completion.TrySetException(e);
            }
            return completion.Task;
        }

        protected override bool TryComputeLength(out long length)
        {
            length = -1;
            return false;
        }

        private class CompleteOnCloseStream : Stream
        {
            private readonly Stream _inner;
            private readonly TaskCompletionSource<bool> _completion;

            public CompleteOnCloseStream(Stream inner, TaskCompletionSource<bool> completion)
            {
                _inner = inner;
                _completion = completion;
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    _inner.Flush();
                    _completion.TrySetResult(true);
                }
                base.Dispose(disposing);
            }

            /// <summary>
            /// Reads, seeks, Length and Position are refused here, whereas Web API's
            /// close-completing wrapper passes them on to the response stream.
            /// </summary>
            public override bool CanRead => false;
            public override bool CanSeek => false;
            public override bool CanWrite => _inner.CanWrite;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public override void Flush() => _inner.Flush();
            public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
            public override void Write(byte[] buffer, int offset, int count) => _inner.Write(buffer, offset, count);
        }
    }
}
