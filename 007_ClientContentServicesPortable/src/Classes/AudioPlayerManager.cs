/*
 * Plays a time-bounded fragment of audio on a wrapped IAudioPlayer. MoveToFragment seeks to the
 * fragment start, plays, and starts a polling loop that stops the player and raises Completed once
 * the player's current time reaches the fragment end. One CancellationTokenSource is shared by
 * that loop, Stop, Reset and each new fragment, so cancelling it ends any running loop. State
 * changes raise PropertyChanged and then StateChanged, but only when the value actually differs.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Client.ContentServices.Portable.Enums;
using Client.ContentServices.Portable.Interfaces;

namespace Client.ContentServices.Portable.Classes
{
    /// <summary>
    /// Provides methods for managing audio player based on AudioFragment.
    /// </summary>
    public class AudioPlayerManager : IAudioPlayerManager, INotifyPropertyChanged
    {
        #region Fields

        private readonly IAudioPlayer _player;

        /// <summary>
        /// Replaced on each fragment; Stop and Reset cancel it without replacing it, so it stays
        /// cancelled until the next fragment.
        /// </summary>
        private CancellationTokenSource _tokenSource;

        private AudioPlayerState _state;

        private bool _loaded;

        /// <summary>
        /// Poll period of the end-tracking loop, so playback can run up to about 500 ms past a
        /// fragment's end.
        /// </summary>
        private static readonly TimeSpan CheckingInterval = TimeSpan.FromMilliseconds(500);

        /// <summary>
        /// Minimum fragment length: StartAt 10.00 s and EndAt 10.05 s give 50 ms, which is under
        /// 100 ms, so the fragment is skipped and Completed is raised.
        /// </summary>
        private static readonly TimeSpan EpsilonInterval = TimeSpan.FromMilliseconds(100);

        #endregion

        public AudioPlayerManager(IAudioPlayer audioPlayer)
        {
            _tokenSource = new CancellationTokenSource();
            _player = audioPlayer;
        }
        #region Private methods

        /// <summary>
        /// A null start leaves the playback position where it is.
        /// </summary>
        private void SeekToFragmentIfNeed(TimeSpan? startAt)
        {
            if (startAt.HasValue)
            {
                _player.Seek(startAt.Value);
            }
        }

        /// <summary>
        /// Not awaited by its caller. It reads the current time every CheckingInterval until it
        /// reaches endAt; if the time is already at or past endAt, it stops at once without
        /// waiting.
        /// </summary>
        private async void StartTimer(TimeSpan endAt, CancellationToken token)
        {
            AudioLogger.Log("Start timer for audio tracking.");
            try
            {
                // A token cancelled before the first read ends the loop without touching the
                // player.
                token.ThrowIfCancellationRequested();

                var currentTime = _player.GetCurrentTime();

                while (currentTime < endAt)
                {
                    token.ThrowIfCancellationRequested();

                    AudioLogger.Log(LoggingLevels.Debug, "CurrentTime: {0}, EndAt: {1}", currentTime, endAt);

                    await Task.Delay(CheckingInterval, token);

                    currentTime = _player.GetCurrentTime();

                    AudioLogger.Log(LoggingLevels.Debug, "Continue waiting.");
                }

                // A cancellation that arrives during the last read still prevents the Stop call
                // and the Completed event.
                token.ThrowIfCancellationRequested();

                Stop();

                OnCompleted();

                AudioLogger.Log("End of fragment exceeded.");
            }
            catch (OperationCanceledException)
            {
                AudioLogger.Log("Timer canceled.");
            }
            catch (AggregateException ex)
            {
                // Marks every inner exception as handled, so none of them escapes the loop.
                ex.Handle(e => true);
            }
        }

        private void SetEndFragmentIfNeed(TimeSpan? endAt)
        {
            // Cancels the previous loop first, so at most one loop tracked through this field is
            // running, even when endAt is null.
            _tokenSource.Cancel();
            _tokenSource = new CancellationTokenSource();
            if (endAt.HasValue)
            {
                StartTimer(endAt.Value, _tokenSource.Token);
            }
        }

        #endregion

        /// <summary>
        /// Moving current player to new audio fragment.
        /// </summary>
        public virtual void MoveToFragment(AudioFragment fragment)
        {
            State = AudioPlayerState.Loading;

            AudioLogger.Log("Moving to next fragment.");

            // With a null StartAt or EndAt, both checks are false, so playback goes on; for
            // example, a null start with a 30 s end plays from the current position to 30 s.
            if (fragment.StartAt > fragment.EndAt ||
                fragment.EndAt - fragment.StartAt < EpsilonInterval)
            {
                // State stays Loading here, because the early return skips the Loaded and Playing
                // updates.
                OnCompleted();
                return;
            }

            SeekToFragmentIfNeed(fragment.StartAt);

            State = AudioPlayerState.Loaded;

            AudioLogger.Log("Fragment loaded.");

            Play();

            SetEndFragmentIfNeed(fragment.EndAt);
        }

        public virtual void MoveToBegin()
        {
            MoveToFragment(AudioFragment.Empty);
        }

        public async virtual Task LoadUriAsync(string uri)
        {
            if (_player.State != AudioPlayerState.None)
            {
                // Cancels tracking and returns the state to None before the new source is loaded.
                Reset();
            }

            await _player.LoadUriAsync(uri);

            State = AudioPlayerState.Loaded;
        }

        public virtual void Play()
        {
            AudioLogger.Log("Play player.");

            _player.Play();

            State = AudioPlayerState.Playing;
        }

        public virtual void Pause()
        {
            AudioLogger.Log("Pause player.");

            _player.Pause();

            State = AudioPlayerState.Paused;
        }

        public virtual void Stop()
        {
            AudioLogger.Log("Stop player.");

            // Cancelling first keeps a running loop from later stopping the player or raising
            // Completed.
            _tokenSource.Cancel();

            _player.Stop();

            State = AudioPlayerState.Stopped;
        }

        public virtual AudioPlayerState State
        {
            get
            {
                return _state;
            }
            set
            {
                // Equal values raise no events, which avoids duplicate notifications.
                if (_state != value)
                {
                    _state = value;
                    OnPropertyChanged();
                    OnStateChanged();
                }
            }
        }

        public virtual void Reset()
        {
            AudioLogger.Log("Reset player.");

            _tokenSource.Cancel();

            _player.Reset();

            // Passing through Stopped lets listeners see both transitions; if the state is already
            // Stopped, only the change to None raises events.
            State = AudioPlayerState.Stopped;

            State = AudioPlayerState.None;
        }

        public bool Loaded
        {
            get
            {
                return _loaded;
            }
            set
            {
                // Unlike State, this raises PropertyChanged on every set, even when the value is
                // the same.
                _loaded = value;
                OnPropertyChanged();
            }
        }

        #region Protected methods

        protected void OnStateChanged()
        {
            AudioLogger.Log("State changed.");

            if (StateChanged != null)
            {
                StateChanged(this, new EventArgs());
            }
        }

        protected void OnCompleted()
        {
            AudioLogger.Log("Completed.");

            if (Completed != null)
            {
                Completed(this, new EventArgs());
            }
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the name of the calling property, such as "State" or "Loaded".
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Event raised when player state changed.
        /// </summary>
        public event EventHandler StateChanged;

        /// <summary>
        /// Event raised when playing completed.
        /// </summary>
        public event EventHandler Completed;

        #endregion
    }
}
