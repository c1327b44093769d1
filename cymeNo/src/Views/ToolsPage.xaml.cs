/*
 * Runs a pitch tuner, a metronome and an instrument video player on one page. Microphone bytes
 * from SoundStream go to PitchAnalysis. Its ToneDetected results pass a volume gate and a repeat
 * check before UpdateUI shows the note on clockView through the main thread. A System.Timers.Timer
 * drives the metronome glyph and its click sound. Capture opens after the permission check and on
 * Appearing, and closes on Disappearing and Unloaded. bIsWaveIn keeps repeated open or close calls
 * harmless, and the noise threshold is kept in step with userViewModel.localUser.
 */
using Java.Lang;

using cymeNo.Helper;

using MediaStream;

using PitchDSP;

using System.ComponentModel;

using CommunityToolkit.Maui.Core.Primitives;
using CommunityToolkit.Maui.Views;

using Exception = System.Exception;
using System.Timers;
using Microsoft.Maui.Controls;
using cymeNo.ViewModels;
using Plugin.Maui.Audio;
using System.Net.Mail;
using Microsoft.Maui.Storage;
using Microsoft.Maui.ApplicationModel;

namespace cymeNo.Views;

public partial class ToolsPage : ContentPage
{
    /// <summary>
    /// Both SoundStream.Init and PitchAnalysis receive this buffer length, so capture chunks and
    /// analysis windows cover the same time.
    /// </summary>
    int bufferMilliSeconds = 100;
    /// <summary>
    /// Capture and analysis share this rate; if they differed, detected frequencies would be scaled
    /// wrongly.
    /// </summary>
    int sampleRate = 24000;
    int minFreq = 20;
    int maxFreq = 5000;
    int bitPerSample = 16;

    int micChannels = 1;
    double dA4Freq = 440.0f;
    /// <summary>
    /// These fields hold the last stable detection; the tone handler writes them and UpdateUI later
    /// reads them on the main thread.
    /// </summary>
    double dGetFreq = 440.0f;
    double dIsFreq = 440.0f;
    int iCents = 0;
    int iOctave = 0;
    double dNote = 0;
    string strNoteString = "";
    string strNoteOctaveStr = "";

    /// <summary>
    /// Counts consecutive detections of the same note; isUpdateUI turns true once it reaches 2.
    /// </summary>
    int countDuration = 0;
    bool isUpdateUI = false;


    SoundStream soundStream = null;
    PitchAnalysis pitchAnalysis = null;

    bool bIsWaveIn = false;

    private System.Timers.Timer timerTempo;
    FontImageSource fontImageTempo;

    IAudioPlayer audioPlayer;
    UserViewModel userViewModel;

    leftorright lr = leftorright.right;
    /// <summary>
    /// Index into tLetter, moved between 0 and 2 by TempoGo, with lr giving the direction of
    /// travel.
    /// </summary>
    int curp = 0;
    int curTempo;

    /// <summary>
    /// Threshold in dB; tones whose VolumeDB is below it are ignored, and the stepper handler
    /// pushes values under 50 back up to 50.
    /// </summary>
    double noiseThreshold= 50;


    double NoiseThreshold
    {
        get
        {
            return noiseThreshold;
        }
        set
        {
            noiseThreshold = value;
        }
    }

    /// <summary>
    /// Counts UpdateNoise calls so the label refreshes only on every fifth reading.
    /// </summary>
    int noiseindex = 0;

    /// <summary>
    /// Glyphs of the zSign004 font; index 1 is the centre position, and the click plays whenever
    /// the pendulum reaches it.
    /// </summary>
    string[] tLetter = new string[] { "M", "L", "K" };
    /// <summary>
    /// Capture is opened here, once the microphone permission is answered, and again on
    /// Appearing. bIsWaveIn makes the second call a no-op.
    /// </summary>
    public ToolsPage(UserViewModel uv)
    {
        InitializeComponent();

        fontImageTempo = new FontImageSource();
        fontImageTempo.FontFamily = "zSign004";
        fontImageTempo.Glyph = "L";
        fontImageTempo.Color = Colors.Gray;
        fontImageTempo.Size = 200;
        imageTempo.Source = fontImageTempo;

        sliderTempo.DragCompleted += SliderTempo_DragCompleted;
        sliderTempo.ValueChanged += OnValueChanged;
        stepperNoise.ValueChanged += StepperNoise_ValueChanged;
        // The handler is already attached, so this assignment may run it; userViewModel is still
        // unset at this point, so only the label and field change.
        stepperNoise.Value = NoiseThreshold;
        labNoiseThreshold.Text = NoiseThreshold.ToString();


        userViewModel = uv;
        Unloaded += ToolsPage_Unloaded;
        Appearing += ToolsPage_Appearing;
        Disappearing += ToolsPage_Disappearing;

        timerTempo = new System.Timers.Timer();
        timerTempo.Elapsed += TimerTempo_Elapsed;

        // Not awaited, so the constructor continues while the click sound loads.
        LoadMauiAssetStream("da.wav");


        soundStream = new SoundStream();
        soundStream.SoundDataDetected += SoundCapture_SoundDataDetected;

        pitchAnalysis = new PitchAnalysis(sampleRate, minFreq, maxFreq, dA4Freq, bufferMilliSeconds);
        pitchAnalysis.ToneDetected += pitchAnalysis_ToneDetected;


        // A threshold saved on the user replaces the default of 50.
        if (userViewModel != null && userViewModel.localUser != null)
        {
            NoiseThreshold = userViewModel.localUser.NoiseThreshold;
            stepperNoise.Value = NoiseThreshold;
        }

        TapGestureRecognizer tapRecognizer = new TapGestureRecognizer// 创建一个TapGestureRecognizer对象
        {
            NumberOfTapsRequired = 1// 设置要求的点击次数为1次
        };
        tapRecognizer.Tapped += TapRecognizer_Tapped;// 注册Tapped处理程序
        mediaElement.GestureRecognizers.Add(tapRecognizer);// 将TapGestureRecognizer对象添加到mediaElement的GestureRecognizers集合中

        // Capture opens once the microphone permission has been answered.
        CheckAndRequestMicrophonePermission().ContinueWith(t => MainThread.BeginInvokeOnMainThread(AudioStreamOpen));
    }

    private void TapRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        if(mediaElement.CurrentState ==CommunityToolkit.Maui.Core.Primitives.MediaElementState.Playing)
        {
            mediaElement.Pause();
        }
        else
        {
            mediaElement.Play();
        }
    }

    private void StepperNoise_ValueChanged(object sender, ValueChangedEventArgs e)
    {
        // Assigning 50 raises ValueChanged again with 50, and that second call takes the normal
        // path below.
        if(e.NewValue<50)
        {
            stepperNoise.Value = 50;
            return;
        }
        labNoiseThreshold.Text = e.NewValue.ToString();
        NoiseThreshold = e.NewValue;
        if (userViewModel != null && userViewModel.localUser != null)
        {
            userViewModel.localUser.NoiseThreshold= NoiseThreshold;
        }
    }

    /// <summary>
    /// Only updates the label while dragging; the tempo itself is applied once, in DragCompleted.
    /// </summary>
    private void OnValueChanged(object sender, ValueChangedEventArgs e)
    {
        int newValue = (int)e.NewValue;
        labT.Text = newValue.ToString();
    }


    private void SliderTempo_DragCompleted(object sender, EventArgs e)
    {
        int newval = (int)sliderTempo.Value;
        CurTempo = newval;
        labT.Text = newval.ToString();
    }

    async void LoadMauiAssetStream(string path)
    {
        var stream = await FileSystem.OpenAppPackageFileAsync(path);

        audioPlayer = AudioManager.Current.CreatePlayer(stream);
    }

    /// <summary>
    /// Elapsed fires on a thread-pool thread, which is why TempoGo posts the glyph change to the
    /// main thread.
    /// </summary>
    private void TimerTempo_Elapsed(object sender, ElapsedEventArgs e)
    {
        TempoGo(tempogostatus.con);

    }

    enum leftorright
    {
        left,
        right
    }

    enum tempogostatus
    {
        stop,
        start,
        con
    }

    /// <summary>
    /// From start (curp 0, moving right), successive ticks give 1, 2, 1, 0, 1, 2 and so on. The
    /// click sounds on every 1, which is every second tick. stop parks the pendulum at the centre
    /// without sound.
    /// </summary>
    void TempoGo(tempogostatus status)
    {
        if (status == tempogostatus.stop)
        {
            curp = 1;
        }
        else if (status == tempogostatus.con)
        {
            if (lr == leftorright.right)
            {
                curp++;
                if (curp == 2) lr = leftorright.left;
            }
            else
            {
                curp--;
                if (curp == 0) lr = leftorright.right;
            }

            // audioPlayer is assigned asynchronously in LoadMauiAssetStream. A tick that arrives
            // before the asset has finished loading finds it unset and plays nothing.
            if (tLetter[curp] == "L")
            {
                audioPlayer?.Play();
            }
        }
        else if (status == tempogostatus.start)
        {
            lr = leftorright.right;
            curp = 0;
        }


        MainThread.BeginInvokeOnMainThread(() =>
        {
            fontImageTempo.Glyph = tLetter[curp];
        });
    }


    public int CurTempo
    {
        get { return curTempo; }
        // Zero stops the timer and centres the glyph. A change from zero restarts at position 0. A
        // change between two nonzero values only retunes the interval.
        set
        {
            int oldvalue = curTempo;

            curTempo = value;
            if (curTempo == 0)
            {
                // Resetting the slider raises its ValueChanged, which shows 0 in labT.
                sliderTempo.Value = 0;
                timerTempo.Stop();
                TempoGo(tempogostatus.stop);
            }
            else
            {
                // There are two ticks per beat, and the division is integer division: tempo 120
                // gives 60000/120 = 500, then /2 = 250 ms, so one click every 500 ms.
                timerTempo.Interval = 60 * 1000 / curTempo / 2;
                if (oldvalue == 0)
                {
                    TempoGo(tempogostatus.start);
                    timerTempo.Start();
                }
            }
        }
    }

    private void ToolsPage_Disappearing(object sender, EventArgs e)
    {
        CurTempo = 0;
        AudioStreamClose();
    }

    private void ToolsPage_Appearing(object sender, EventArgs e)
    {
        AudioStreamOpen();
    }

    private void ToolsPage_Unloaded(object sender, EventArgs e)
    {
        CurTempo = 0;
        AudioStreamClose();

        // Releases the native media player when the page leaves the visual tree.
        mediaElement?.Handler?.DisconnectHandler();
    }

    /// <summary>
    /// Returns at once if permission is already granted. In the iOS-denied case and the rationale
    /// case it shows an alert and returns the current status without asking again.
    /// </summary>
    public async Task<PermissionStatus> CheckAndRequestMicrophonePermission()
    {
        PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.Microphone>();

        if (status == PermissionStatus.Granted)
            return status;

        if (status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
        {
            // Prompt the user to turn on in settings
            // On iOS once a permission has been denied it may not be requested again from the application
            await DisplayAlert("通知", "[设置>应用>权限管理>麦克风]添加使用权限", "OK");
            return status;
        }

        if (Permissions.ShouldShowRationale<Permissions.Microphone>())
        {
            // Prompt the user with additional information as to why the permission is needed
            await DisplayAlert("通知", "[设置>隐私与安全>麦克风]添加使用权限", "OK");
            return status;
        }
        status = await Permissions.RequestAsync<Permissions.Microphone>();

        return status;
    }

    /// <summary>
    /// 打开音频流
    /// </summary>
    async void AudioStreamOpen()
    {
        if (bIsWaveIn)
            return;
        // Without the microphone permission nothing opens, so a later call can open it once granted.
        if (await Permissions.CheckStatusAsync<Permissions.Microphone>() != PermissionStatus.Granted)
            return;
        // Init must run before StartWaveIn, with the same settings that PitchAnalysis was built
        // with.
        soundStream.Init(sampleRate, bitPerSample, micChannels, bufferMilliSeconds);
        soundStream.StartWaveIn();
        bIsWaveIn = true;
    }

    private void pitchAnalysis_ToneDetected(object sender, ToneDetectedEventArg e)
    {
        // A frequency of -1 or 0 means no pitch was found.
        if (e.PitchFrequence == -1) return;
        if (e.PitchFrequence == 0) return;

        if (noiseThreshold > e.VolumeDB) return;

        // Keeps the counter bounded; resetting it does not clear isUpdateUI.
        if (countDuration > 30000) countDuration = 0;
        //判断当前音是否和上一个一致.
        if (strNoteOctaveStr == Notes.NoteOctaveString(e.Note))
        {
            countDuration++;
            if (countDuration == 2)
            {

                //一致.更新UI显示

                isUpdateUI = true;
            }
        }
        else
        {
            //不一致.从新统计.不更新UI,频率很低时会收到Double,0均可能性.
            isUpdateUI = false;
            countDuration = 0;
        }

        strNoteString = e.NoteString;
        strNoteOctaveStr = Notes.NoteOctaveString(e.Note);

        if (isUpdateUI)
        {

            // The values are copied before posting because UpdateUI runs later and reads the
            // fields, not the event args.
            dGetFreq = e.PitchFrequence;
            dIsFreq = e.NoteFrequence;
            iCents = e.Cents;
            iOctave = e.Octave;
            dNote = e.Note;

            MainThread.BeginInvokeOnMainThread(UpdateUI);
        }
    }

    void UpdateNoise(double db)
    {
        try
        {
            // Readings outside 0–200 dB are dropped.
            if (db < 0 || db > 200) return;
            noiseindex++;
            if (noiseindex >= 5)
            {
                noiseindex = 0;
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    labNoise.Text = ((int)(db)).ToString();
                    // Scale grows with level: 50 dB gives 1 and 100 dB gives 2. Colour goes red
                    // above the threshold, blue from 30 up to the threshold, and green below 30.
                    labNoise.Scale = db / 50;
                    if (db > noiseThreshold)
                    {
                        labNoise.TextColor = Colors.Red;
                    }
                    if (db <= noiseThreshold && db >= 30)
                    {
                        labNoise.TextColor = Colors.Blue;
                    }
                    if (db < 30)
                    {
                        labNoise.TextColor = Colors.Green;
                    }
                });
            }                
        }
        catch
        { }
    }

    void UpdateUI()
    {
        string getstr = Notes.NoteOctaveString(dNote);

        // dNote ± 1 gives the neighbouring note names; the lower one (n02str) is passed before the
        // higher one.
        string n01str = Notes.NoteOctaveString(dNote + 1);
        string n02str = Notes.NoteOctaveString(dNote - 1);

        clockView.ResetNote(dGetFreq, getstr, dIsFreq, iCents, n02str, n01str);
    }

    private void SoundCapture_SoundDataDetected(object sender, MediaStream.SoundByteDataEventArgs e)
    {
        if (pitchAnalysis != null)
        {
            // Raw capture bytes are passed on together with their timestamp; analysis results come
            // back through ToneDetected.
            pitchAnalysis.ProcessData(e.Data, e.DataDateTime);
        }
    }

    void AudioStreamClose()
    {
        // Returns when capture is not running, so Disappearing followed by Unloaded stops it only
        // once.
        if (!bIsWaveIn)
            return;

        soundStream.StopWaveIn();
        bIsWaveIn = false;
    }

    void mediaElement_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == MediaElement.DurationProperty.PropertyName)
        {
            // The slider counts in seconds and restarts at 0 whenever a new duration is reported.
            sliderVideo.Maximum = mediaElement.Duration.TotalSeconds;
            sliderVideo.Value = 0;
        }
    }

    void mediaElement_PositionChanged(object sender, MediaPositionChangedEventArgs e)
    {
        sliderVideo.Value = e.Position.TotalSeconds;
    }

    private async void ImageButtonYQ_Clicked(object sender, EventArgs e)
    {
        var button = sender as ImageButton;
        string murl = FtpConstant.FileUrl + "/video/";

        // Unknown StyleId values fall back to the pipa video.
        switch (button.StyleId)
        {
            case "pipa":
                murl += "pipa.mp4";
                break;
            case "erhu":
                murl += "erhu.mp4";
                break;
            case "guzheng":
                murl += "guzheng.mp4";
                break;
            case "ruan":
                murl += "ruan.mp4";
                break;
            default:
                murl += "pipa.mp4";
                break;
        }

        // Source is set only when the URL differs, so tapping the same instrument again does not
        // reload it.
        if (mediaElement.Source == null || mediaElement.Source.ToString() != murl)
        {
            mediaElement.Source = murl;
        }



        // Any instrument button toggles the player: a visible player is paused and shrunk away, a
        // hidden one grows in and starts playing.
        if (mediaElement.IsVisible)
        {
            mediaElement.Pause();
            await mediaElement.ScaleTo(0, 300);
            mediaElement.IsVisible = false;
            sliderVideo.IsVisible = false;
        }
        else
        {

            mediaElement.IsVisible = true;
            mediaElement.Scale = 0;
            await mediaElement.ScaleTo(1, 300);
            mediaElement.Play();
            sliderVideo.IsVisible = true;
        }
    }

    private void sliderVideo_DragCompleted(object sender, EventArgs e)
    {
        double val = ((Slider)sender).Value;
        // Playback is stopped when the drag starts, so here it seeks to the released position and
        // resumes.
        mediaElement.SeekTo(TimeSpan.FromSeconds(val));
        mediaElement.Play();
    }

    private void sliderVideo_DragStarted(object sender, EventArgs e)
    {
        mediaElement.Stop();
    }
}
