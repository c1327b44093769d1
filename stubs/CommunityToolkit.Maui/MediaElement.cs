// Stand-in for CommunityToolkit.Maui.MediaElement (CommunityToolkit.Maui.Views.MediaElement, MediaSource and the
// CommunityToolkit.Maui.Core.Primitives state and event types). A plain player without picture or sound: opening a
// source reads the video's length from its MP4 'mvhd' box (local file or http), and the position runs with the clock
// while playing, at Speed, raising PositionChanged and StateChanged as the pages expect.
using System.ComponentModel;
using System.Globalization;
using CommunityToolkit.Maui.Core.Primitives;
using Microsoft.Maui.Controls;

namespace CommunityToolkit.Maui.Views
{
    /// <summary>A media address: a URL or a file path. XAML and code assign plain strings.</summary>
    [TypeConverter(typeof(MediaSourceConverter))]
    public class MediaSource
    {
        readonly string path;

        MediaSource(string path) => this.path = path;

        public static implicit operator MediaSource(string path) => string.IsNullOrEmpty(path) ? null : new MediaSource(path);

        public override string ToString() => path;
    }

    public sealed class MediaSourceConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => sourceType == typeof(string);

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) => (MediaSource)(string)value;
    }

    public class MediaElement : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(MediaSource), typeof(MediaElement),
            propertyChanged: (b, o, n) => ((MediaElement)b).Open());
        public static readonly BindableProperty ShouldAutoPlayProperty = BindableProperty.Create(nameof(ShouldAutoPlay), typeof(bool), typeof(MediaElement), false);
        /// <summary>
        /// These settings are only stored here. No playback controls are shown and the screen is
        /// not kept on, whereas the toolkit's player acts on both.
        /// </summary>
        public static readonly BindableProperty ShouldShowPlaybackControlsProperty = BindableProperty.Create(nameof(ShouldShowPlaybackControls), typeof(bool), typeof(MediaElement), true);
        public static readonly BindableProperty ShouldKeepScreenOnProperty = BindableProperty.Create(nameof(ShouldKeepScreenOn), typeof(bool), typeof(MediaElement), false);
        public static readonly BindableProperty AspectProperty = BindableProperty.Create(nameof(Aspect), typeof(Aspect), typeof(MediaElement), Aspect.AspectFit);
        public static readonly BindableProperty SpeedProperty = BindableProperty.Create(nameof(Speed), typeof(double), typeof(MediaElement), 1.0,
            propertyChanging: (b, o, n) => ((MediaElement)b).Rebase());
        static readonly BindablePropertyKey DurationPropertyKey = BindableProperty.CreateReadOnly(nameof(Duration), typeof(TimeSpan), typeof(MediaElement), TimeSpan.Zero);
        public static readonly BindableProperty DurationProperty = DurationPropertyKey.BindableProperty;
        static readonly BindablePropertyKey CurrentStatePropertyKey = BindableProperty.CreateReadOnly(nameof(CurrentState), typeof(MediaElementState), typeof(MediaElement), MediaElementState.None);
        public static readonly BindableProperty CurrentStateProperty = CurrentStatePropertyKey.BindableProperty;

        public MediaSource Source { get => (MediaSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public bool ShouldAutoPlay { get => (bool)GetValue(ShouldAutoPlayProperty); set => SetValue(ShouldAutoPlayProperty, value); }
        public bool ShouldShowPlaybackControls { get => (bool)GetValue(ShouldShowPlaybackControlsProperty); set => SetValue(ShouldShowPlaybackControlsProperty, value); }
        public bool ShouldKeepScreenOn { get => (bool)GetValue(ShouldKeepScreenOnProperty); set => SetValue(ShouldKeepScreenOnProperty, value); }
        public Aspect Aspect { get => (Aspect)GetValue(AspectProperty); set => SetValue(AspectProperty, value); }
        public double Speed { get => (double)GetValue(SpeedProperty); set => SetValue(SpeedProperty, value); }
        public TimeSpan Duration => (TimeSpan)GetValue(DurationProperty);
        public MediaElementState CurrentState => (MediaElementState)GetValue(CurrentStateProperty);

        /// <summary>
        /// Here Position is a plain property, worked out from the clock on each read. The toolkit
        /// makes it a bindable property, so a XAML binding to Position gets no updates in this
        /// stub; only the PositionChanged event reports progress.
        /// </summary>
        public TimeSpan Position
        {
            get { lock (clock) return PositionNow(); }
        }

        public event EventHandler<MediaPositionChangedEventArgs> PositionChanged;
        public event EventHandler<MediaStateChangedEventArgs> StateChanged;

        readonly object clock = new();
        TimeSpan basePosition;
        DateTime baseTime;
        bool running;
        bool playWhenOpened;
        int openCount;
        Timer ticker;
        IDispatcher dispatcher;

        public void Play()
        {
            dispatcher ??= Microsoft.Maui.Dispatching.Dispatcher.GetForCurrentThread() ?? Application.Current?.Dispatcher;
            if (CurrentState == MediaElementState.Opening) { playWhenOpened = true; return; }
            if (Source == null || CurrentState == MediaElementState.Failed || CurrentState == MediaElementState.Playing) return;
            lock (clock)
            {
                if (basePosition >= Duration) basePosition = TimeSpan.Zero;
                baseTime = DateTime.UtcNow;
                running = true;
            }
            ticker ??= new Timer(_ => OnMain(Tick), null, 250, 250);
            SetState(MediaElementState.Playing);
        }

        public void Pause()
        {
            playWhenOpened = false;
            if (CurrentState != MediaElementState.Playing) return;
            Halt();
            SetState(MediaElementState.Paused);
        }

        public void Stop()
        {
            playWhenOpened = false;
            if (CurrentState is not (MediaElementState.Playing or MediaElementState.Paused)) return;
            Halt();
            lock (clock) basePosition = TimeSpan.Zero;
            SetState(MediaElementState.Stopped);
            PositionChanged?.Invoke(this, new MediaPositionChangedEventArgs(TimeSpan.Zero));
        }

        /// <summary>
        /// The returned task is already complete, and PositionChanged fires before it returns. In
        /// the toolkit, the task finishes only once the platform player has finished seeking.
        /// </summary>
        public Task SeekTo(TimeSpan position)
        {
            TimeSpan at;
            lock (clock)
            {
                at = position < TimeSpan.Zero ? TimeSpan.Zero : position;
                if (Duration > TimeSpan.Zero && at > Duration) at = Duration;
                basePosition = at;
                baseTime = DateTime.UtcNow;
            }
            PositionChanged?.Invoke(this, new MediaPositionChangedEventArgs(at));
            return Task.CompletedTask;
        }

        TimeSpan PositionNow()
        {
            if (!running) return basePosition;
            var now = basePosition + TimeSpan.FromTicks((long)((DateTime.UtcNow - baseTime).Ticks * Speed));
            return Duration > TimeSpan.Zero && now > Duration ? Duration : now;
        }

        void Rebase()
        {
            lock (clock)
            {
                basePosition = PositionNow();
                baseTime = DateTime.UtcNow;
            }
        }

        void Halt()
        {
            ticker?.Dispose();
            ticker = null;
            lock (clock)
            {
                basePosition = PositionNow();
                running = false;
            }
        }

        void Tick()
        {
            if (CurrentState != MediaElementState.Playing) return;
            var at = Position;
            PositionChanged?.Invoke(this, new MediaPositionChangedEventArgs(at));
            if (at >= Duration)
            {
                Halt();
                SetState(MediaElementState.Stopped);
            }
        }

        void SetState(MediaElementState state)
        {
            var old = CurrentState;
            if (old == state) return;
            SetValue(CurrentStatePropertyKey, state);
            StateChanged?.Invoke(this, new MediaStateChangedEventArgs(old, state));
        }

        void OnMain(Action action)
        {
            if (dispatcher != null && dispatcher.IsDispatchRequired) dispatcher.Dispatch(action);
            else action();
        }

        void Open()
        {
            dispatcher ??= Microsoft.Maui.Dispatching.Dispatcher.GetForCurrentThread() ?? Application.Current?.Dispatcher;
            Halt();
            lock (clock) basePosition = TimeSpan.Zero;
            SetValue(DurationPropertyKey, TimeSpan.Zero);
            int opening = ++openCount;
            string path = Source?.ToString();
            if (path == null) { SetState(MediaElementState.None); return; }
            playWhenOpened = ShouldAutoPlay;
            SetState(MediaElementState.Opening);
            Task.Run(async () =>
            {
                TimeSpan? length = null;
                try { length = Mp4Duration(await ReadAsync(path)); }
                catch (Exception e) { Console.WriteLine("MediaElement: cannot open " + path + ": " + e.Message); }
                OnMain(() =>
                {
                    if (opening != openCount) return;
                    if (length == null) { SetState(MediaElementState.Failed); return; }
                    SetValue(DurationPropertyKey, length.Value);
                    SetState(MediaElementState.Stopped);
                    if (playWhenOpened) Play();
                });
            });
        }

        /// <summary>
        /// The whole file is read, or downloaded in full within 30 seconds, before any length is
        /// known, whereas the toolkit's player streams. A source with no MP4 'mvhd' box ends in
        /// Failed here, even in a format the platform player would open.
        /// </summary>
        static async Task<byte[]> ReadAsync(string path)
        {
            if (path.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || path.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
                return await http.GetByteArrayAsync(path);
            }
            if (path.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) path = new Uri(path).LocalPath;
            return await File.ReadAllBytesAsync(path);
        }

        /// <summary>The movie length from the 'mvhd' box (version 0 or 1), or null when the data holds none.</summary>
        static TimeSpan? Mp4Duration(byte[] data)
        {
            for (int i = 4; i + 32 <= data.Length; i++)
            {
                if (data[i] != 'm' || data[i + 1] != 'v' || data[i + 2] != 'h' || data[i + 3] != 'd') continue;
                int p = i + 4;
                bool v1 = data[p] == 1;
                p += 4 + (v1 ? 16 : 8);
                if (p + 4 + (v1 ? 8 : 4) > data.Length) return null;
                ulong scale = BigEndian(data, p, 4);
                ulong units = BigEndian(data, p + 4, v1 ? 8 : 4);
                if (scale == 0) return null;
                return TimeSpan.FromSeconds((double)units / scale);
            }
            return null;
        }

        static ulong BigEndian(byte[] data, int at, int count)
        {
            ulong v = 0;
            for (int k = 0; k < count; k++) v = (v << 8) | data[at + k];
            return v;
        }
    }
}

namespace CommunityToolkit.Maui.Core.Primitives
{
    public enum MediaElementState
    {
        None,
        Opening,
        Playing,
        Paused,
        Stopped,
        Failed,
    }

    public sealed class MediaPositionChangedEventArgs : EventArgs
    {
        public MediaPositionChangedEventArgs(TimeSpan position) => Position = position;

        public TimeSpan Position { get; }
    }

    public sealed class MediaStateChangedEventArgs : EventArgs
    {
        public MediaStateChangedEventArgs(MediaElementState previousState, MediaElementState newState)
        {
            PreviousState = previousState;
            NewState = newState;
        }

        public MediaElementState PreviousState { get; }

        public MediaElementState NewState { get; }
    }
}
