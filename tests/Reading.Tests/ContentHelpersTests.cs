/*
 * Covers reading helpers through small local implementations of their interfaces: page-number
 * conversion for a paginal state, typed reads from the content view state, stream byte ranges, and
 * AudioPlayerManager playing one fragment. Paginal only carries the page settings. ClockPlayer
 * reports a position that advances with a Stopwatch while playing, so the manager runs in real
 * time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Client.ContentServices.Portable.Classes;
using Client.ContentServices.Portable.Constants;
using Client.ContentServices.Portable.Enums;
using Client.ContentServices.Portable.Exceptions;
using Client.ContentServices.Portable.Extensions;
using Client.ContentServices.Portable.Interfaces;
using Xunit;

namespace Reading.Tests
{
    public class ContentHelpersTests
    {
        private class Paginal : IPaginal
        {
            public int PagesCount { get; set; }
            public int[] PageNumbers { get; set; }
            public bool WithCoverPage { get; set; }
            public bool WithDoublePage { get; set; }
            public event EventHandler PagesChanged;
        }

        [Fact]
        public void ViewIndexesMapToPagesWithACoverInDoubleView()
        {
            // Four pages with a cover in double view: view 0 is cover page 1, view 1 is the spread
            // 2 and 3, and view 2 is page 4. The strong helper keeps the last spread to existing
            // pages, while the soft one gives 4 and 5; its string for pages 4 and 5 is just "4".
            var state = new Paginal { PagesCount = 4, WithCoverPage = true, WithDoublePage = true };
            var strong = new PageNumberConverter(new StrongPageHelper());

            Assert.Equal(new[] { 1 }, strong.FromViewIndex(state, 0));
            Assert.Equal(new[] { 2, 3 }, strong.FromViewIndex(state, 1));
            Assert.Equal(new[] { 4 }, strong.FromViewIndex(state, 2));
            Assert.Equal(new[] { 4, 5 }, new PageNumberConverter(new SoftPageHelper()).FromViewIndex(state, 2));
            Assert.Equal(2, strong.ToViewIndex(state, 4));
            // Mapping back, page 4 is in view 2 and page 3 in view 1; the pages before page 4 are
            // 2 and 3.
            Assert.Equal(1, strong.ToViewIndex(state, 3));
            Assert.Equal(new[] { 2, 3 }, new StrongPageHelper().GetPreviousPages(state, 4));
            Assert.Equal("4", new SoftPageHelper().GetPagesAsString(state, 4, 5));
        }

        [Fact]
        public void ViewStateConvertsStoredValuesAndFallsBackToTheDefault()
        {
            IContentViewState state = new ContentViewState();
            // Stored as a long; Get<int> converts it to 7. A missing key returns the supplied
            // default, and so does a value that cannot be converted.
            state.Set(PaginalContentViewStateConstants.PageNumbersKey, 7L);

            Assert.Equal(7, state.Get<int>(PaginalContentViewStateConstants.PageNumbersKey));
            Assert.Equal(3, state.Get("missing", 3));
            state.Set(PaginalContentViewStateConstants.PageNumbersKey, new object());
            Assert.Equal(5, state.Get(PaginalContentViewStateConstants.PageNumbersKey, 5));
        }

        [Fact]
        public void ByteRangeIsClampedAndAnEmptyStreamIsRefused()
        {
            var stream = new MemoryStream(new byte[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 });

            // The end of 100 is clamped to the 10-byte length, giving bytes 2 to 9. A start past
            // the end throws, and an empty stream is refused even with default arguments.
            Assert.Equal(new byte[] { 2, 3, 4, 5, 6, 7, 8, 9 }, stream.GetBytesRange(2, 100));
            Assert.Throws<InvalidStreamRangeException>(() => stream.GetBytesRange(5, 4));
            Assert.Throws<EmptyStreamException>(() => new MemoryStream().GetBytesRange());
        }

        // A player whose position runs with the clock while it plays.
        private class ClockPlayer : IAudioPlayer
        {
            private readonly Stopwatch _watch = new Stopwatch();
            private TimeSpan _offset;
            public string Uri;
            public AudioPlayerState State { get; private set; }
            public event EventHandler Completed;
            public Task LoadUriAsync(string uri) { Uri = uri; State = AudioPlayerState.Loaded; return Task.FromResult(0); }
            /// <summary>
            /// Seek restarts the watch from the new offset; Pause and Stop keep the elapsed time,
            /// and only Reset clears it.
            /// </summary>
            public void Seek(TimeSpan startAt) { _offset = startAt; _watch.Reset(); }
            public TimeSpan GetCurrentTime() { return _offset + _watch.Elapsed; }
            public void Play() { _watch.Start(); State = AudioPlayerState.Playing; }
            public void Pause() { _watch.Stop(); State = AudioPlayerState.Paused; }
            public void Stop() { _watch.Stop(); State = AudioPlayerState.Stopped; }
            public void Reset() { _watch.Reset(); _offset = TimeSpan.Zero; State = AudioPlayerState.None; }
        }

        [Fact]
        public async Task PlayerStopsAtTheFragmentEnd()
        {
            var player = new ClockPlayer();
            var manager = new AudioPlayerManager(player);
            var completed = new SemaphoreSlim(0);
            manager.Completed += (s, e) => completed.Release();

            await manager.LoadUriAsync("epub://book/OEBPS/audio/c1.mp3");
            // MoveToFragment starts playback at once, as the next check shows. The manager must
            // stop the player at EndAt, 0.3 s later, and raise Completed, which the test waits up
            // to 5 s for.
            manager.MoveToFragment(new AudioFragment { StartAt = TimeSpan.FromSeconds(10), EndAt = TimeSpan.FromSeconds(10.3) });

            Assert.Equal(AudioPlayerState.Playing, manager.State);
            Assert.True(await completed.WaitAsync(TimeSpan.FromSeconds(5)));
            Assert.Equal(AudioPlayerState.Stopped, manager.State);
            Assert.Equal(AudioPlayerState.Stopped, player.State);
            // The player's position is at or past EndAt, so the stop did not come early.
            Assert.True(player.GetCurrentTime() >= TimeSpan.FromSeconds(10.3));
        }
    }
}
