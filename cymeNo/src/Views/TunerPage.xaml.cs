/*
 * Captures microphone audio, passes each buffer to a pitch analyzer, keeps only the loudness peak
 * of each pluck, and shows the detected note on a dial with advice on whether to tighten or loosen
 * the string. Instruments from TunerService become image buttons. Choosing one lays out its
 * strings as tappable labels, and tapping a string locks the advice to that string's note. The two
 * selections are held in tunerIndex and SelectedTimeLableIndex, where -1 means none, and UpdateUI
 * reads both on the main thread. Capture opens on Appearing and on the app's "Resumed" message and
 * closes on Disappearing, Unloaded and "Stoppped", and an optional instruction video has its own
 * slider and play/pause controls.
 */
using CommunityToolkit.Maui.Core.Extensions;
using CommunityToolkit.Maui.Core.Primitives;
using CommunityToolkit.Maui.Views;
using MediaStream;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics.Text;
using cymeNo.Models;
using cymeNo.Services;
using PitchDSP;

namespace cymeNo.Views;

public partial class TunerPage : ContentPage
{

    /// <summary>
    /// Raises SoundDataDetected with raw capture buffers. It is started and stopped only through
    /// AudioStreamOpen and AudioStreamClose.
    /// </summary>
    private SoundStream soundStream;
    PitchAnalysis pitchAnalysis;
    /// <summary>
    /// The capture format and analysis range. sampleRate and bufferMilliSeconds reach PitchAnalysis
    /// once, in the constructor, but reach SoundStream.Init each time capture opens, so the two
    /// must stay equal.
    /// </summary>
    int bufferMilliSeconds = 100;
    int sampleRate = 44100;
    int minFreq = 20;
    int maxFreq = 5000;
    int bitPerSample = 16;
    int micChannels = 1;
    /// <summary>
    /// The starting reference pitch, which also seeds the A4Freq slider. Later slider moves go
    /// straight to pitchAnalysis and leave this field unchanged.
    /// </summary>
    double dA4Freq = 440;
    /// <summary>
    /// dGetFreq, dIsFreq, iCents and dNote hold the last displayed tone. The tone handler writes
    /// them, and UpdateUI reads them later on the main thread.
    /// </summary>
    double dGetFreq = 440;
    double dIsFreq = 440;
    /// <summary>
    /// True while capture runs, so open and close can each be called repeatedly without starting or
    /// stopping twice.
    /// </summary>
    bool bIsWaveIn = false;
    int iCents;
    double dNote;
    TunerService tunerService;
    /// <summary>
    /// Null until the awaited call in LoadTuners returns.
    /// </summary>
    List<Tuner>? tunerList;
    /// <summary>
    /// Labels of the selected instrument's strings, in the same order as its TimeLabelInfos, so a
    /// label index is also a string index.
    /// </summary>
    List<Label>? labelList;
    List<ImageButton>? imageBtnList;
    /// <summary>
    /// -1 when no instrument is selected. Otherwise it indexes both tunerList and imageBtnList,
    /// which LoadTuners fills in the same order.
    /// </summary>
    private int tunerIndex = -1;
    /// <summary>
    /// A frame counts as a rising pluck only when it is more than 2 dB above this level. The level
    /// is moved to each decaying frame once a peak has been shown.
    /// </summary>
    double volumeBaseline = noiseThreshold;

    /// <summary>
    /// Set on Unloaded so that a later "Resumed" message does not reopen capture for a page that is
    /// gone.
    /// </summary>
    bool isUnloaded = false;
    ToneDetectedEventArg peakTone;
    /// <summary>
    /// The previous frame that passed the noise and zero-frequency checks.
    /// </summary>
    ToneDetectedEventArg lastTone;
    /// <summary>
    /// True once the peak of the current pluck has been shown. It lets volumeBaseline follow the
    /// decay until a louder frame clears it.
    /// </summary>
    bool getTopTone = false;
    /// <summary>
    /// -1 lets UpdateUI match any string automatically. Otherwise it is the index of the one string
    /// being tuned.
    /// </summary>
    private int SelectedTimeLableIndex = -1;

    /// <summary>
    /// This field is read by volumeBaseline's initializer, which works only because the field is static. An
    /// instance field could not be read there.
    /// </summary>
    private static double noiseThreshold = 50;

    public TunerPage()
    {
        InitializeComponent();


        tunerService = new TunerService();
        // LoadTuners is async void, so the constructor goes on before the instrument list arrives.
        LoadTuners();

        var tapGestureRecognizer = new TapGestureRecognizer();
        tapGestureRecognizer.Tapped += LabVideotapRecognizer_Tapped;
        labVideo.GestureRecognizers.Add(tapGestureRecognizer);

        this.Appearing += TunerPage_Appearing;
        this.Disappearing += TunerPage_Disappearing;
        this.Unloaded += TunerPage_Unloaded;

        soundStream = new SoundStream();
        soundStream.SoundDataDetected += SoundCapture_SoundDataDetected;
        // The analyzer is built once, with the fixed format fields, and forwards results through
        // ToneDetected.
        pitchAnalysis = new PitchAnalysis(sampleRate,
            minFreq, maxFreq, dA4Freq, bufferMilliSeconds);
        pitchAnalysis.ToneDetected += pitchAnalysis_ToneDetected;

        A4Freq.Value = dA4Freq;
        A4Freq.Maximum = 500;

        labSuggest.Text = $"选择乐器，可自动识别弦";             
        labSuggest.TextColor = Colors.Blue.WithAlpha(.5f);
        
        // When the app posts "Stoppped", capture closes and the screen may sleep again.
        MessagingCenter.Subscribe<App>(this, "Stoppped", (sender) =>
        {
            DeviceDisplay.Current.KeepScreenOn = false;
            AudioStreamClose();
        });
        isUnloaded = false;
        // "Resumed" keeps the screen on, but reopens capture only if the page has not been
        // unloaded.
        MessagingCenter.Subscribe<App>(this, "Resumed", (sender) =>
        {
            DeviceDisplay.Current.KeepScreenOn = true;
            if (!isUnloaded)
                AudioStreamOpen();
        });
    }

    /// <summary>
    /// Shows one reading per pluck, at its loudness peak. For example, with a baseline of 50 and
    /// same-note frames at 58, 66, 72 and 70 dB: 58 is stored and the handler returns, 66 and 72
    /// only become lastTone, and 70, the first quieter frame, is displayed and moves the baseline
    /// to 70.
    /// </summary>
    private void pitchAnalysis_ToneDetected(object? sender, PitchDSP.ToneDetectedEventArg e)
    {
        // Frames reported with frequency -1 or 0 are dropped before they can change lastTone or
        // the baseline.
        if (e.PitchFrequence == -1 || e.PitchFrequence == 0)
        {
            return;
        }

        // Quiet frames return here too, leaving lastTone and volumeBaseline as they were.
        if (e.VolumeDB < noiseThreshold)
        {
            return;
        }
        // Only a frame loud enough above the baseline can start or end a rise. Clearing getTopTone
        // stops the baseline from following the decay until this new pluck peaks.
        if (e.VolumeDB > volumeBaseline + 2)
        {
            getTopTone = false;
            // A note change restarts the peak search. Returning right away means one frame cannot
            // both start a rise and be taken as its peak.
            if (lastTone == null || lastTone.Note != e.Note)
            {
                lastTone = e;
                return;
            }
            else
            {
                if (lastTone.Note == e.Note && e.VolumeDB < lastTone.VolumeDB)
                {
                    peakTone = lastTone;
                    getTopTone = true;

                    // The displayed values come from the current, already quieter frame, not from
                    // the peak frame saved in peakTone.
                    dGetFreq = e.PitchFrequence;
                    dIsFreq = e.NoteFrequence;
                    iCents = e.Cents;
                    dNote = e.Note;

                    // UI controls must be changed on the main thread. UpdateUI reads the fields
                    // when it runs, so a later frame may already have replaced them.
                    MainThread.BeginInvokeOnMainThread(UpdateUI);
                }
            }
        }


        // Once a peak has been shown, the baseline follows the decay downward. For example, after
        // a peak shown at 70 dB a next frame at 64 dB sets volumeBaseline to 64, so a new pluck must pass
        // 66 dB to count as loud.
        if (lastTone != null
        && e.VolumeDB < lastTone.VolumeDB
        && getTopTone)
        {
            volumeBaseline = e.VolumeDB;
        }

        lastTone = e;

    }

    /// <summary>
    /// Chooses among three displays: no instrument (raw note), an instrument in automatic mode
    /// (find the matching string), or a locked string (compare against its target).
    /// </summary>
    private void UpdateUI()
    {
        // The names of the notes on either side of the detected one are passed to the dial lower
        // first, then higher.
        string strNoteOctave = Notes.NoteOctaveString(dNote);
        string strNoteNeibor0 = Notes.NoteOctaveString(dNote + 1);
        string strNoteNeibor1 = Notes.NoteOctaveString(dNote - 1);


        if (tunerIndex != -1)
        {
            // Automatic mode first clears every highlight and shows the "not on any string" text.
            // These stay, and the dial is not updated, when no string matches.
            if (SelectedTimeLableIndex == -1)
            {
                foreach (var label in labelList)
                {
                    label.Background = Color.FromArgb("#6666");
                }
                labTip.Text = "";
                labSuggest.Text = $"未在任何弦";
                labSuggest.TextColor = Colors.Red.WithAlpha(.5f);


                for (int i = 0; i < tunerList[tunerIndex].TimeLabelInfos.Count; i++)
                {
                    // The note is truncated before comparing. For example, 44.7 becomes 44, so it
                    // matches a string whose MidiNote is 44.
                    if (tunerList[tunerIndex].TimeLabelInfos[i].MidiNote == (int)dNote)
                    {
                        clockView.ResetNote(dGetFreq, strNoteOctave, dIsFreq, iCents, strNoteNeibor1, strNoteNeibor0);
                        labelList[i].Background = Colors.DarkGreen.WithAlpha(.5f);

                        labTip.Text = tunerList[tunerIndex].TimeLabelInfos[i].Description;
                        labTip.TextColor = Colors.Blue.WithAlpha(.5f);
                        
                        // Within ±10 cents counts as in tune. Below -10 asks to tighten and above
                        // +10 asks to loosen, so -14 cents gives the tighten message.
                        if (iCents >= -10 && iCents <= 10)
                        {
                            labSuggest.Text = $"正好";
                            labSuggest.TextColor = Colors.DarkGreen.WithAlpha(1f);
                        }
                        if (iCents < -10)
                        {
                            labSuggest.Text = $"马上好\n再紧一点点";
                            labSuggest.TextColor = Colors.ForestGreen.WithAlpha(1f);
                        }
                        if (iCents > 10)
                        {
                            labSuggest.Text = $"马上好\n再松一点点";
                            labSuggest.TextColor = Colors.ForestGreen.WithAlpha(1f);
                        }
                    }
                }
            }
            else
            {
                // Locked mode: the dial is centred on the target string's note and frequency, not
                // on the detected note.
                string labStrOctave = Notes.NoteOctaveString(tunerList[tunerIndex].TimeLabelInfos[SelectedTimeLableIndex].MidiNote);
                string strOctave0 = Notes.NoteOctaveString(tunerList[tunerIndex].TimeLabelInfos[SelectedTimeLableIndex].MidiNote + 1);
                string strOctave1 = Notes.NoteOctaveString(tunerList[tunerIndex].TimeLabelInfos[SelectedTimeLableIndex].MidiNote - 1);
                double labFreq = Notes.FrequencyFromNote(tunerList[tunerIndex].TimeLabelInfos[SelectedTimeLableIndex].MidiNote);

                // Target above the detected note means the string is low. For example, a target of
                // 52 against a detected 50.3 (truncated to 50) pins the dial at -50 cents and puts
                // the red frequency bubble at the end.
                if (tunerList[tunerIndex].TimeLabelInfos[SelectedTimeLableIndex].MidiNote > (int)dNote)
                {
                    clockView.ResetNote(dGetFreq, labStrOctave, labFreq, -50, strOctave1, strOctave0);
                    labSuggest.Text = $"音低了\n弦太松，多紧点\n也可能调错弦了\n现在调" + tunerList[tunerIndex].TimeLabelInfos[SelectedTimeLableIndex].Title;
                    labSuggest.TextColor = Colors.Red.WithAlpha(.8f);
                    labTip0.Text = $" "+dGetFreq.ToString("f2")+"Hz  ";
                    labTip0.IsVisible = true;
                    labTip0.BackgroundColor = Colors.Red.WithAlpha(.5f);
                    labTip0.HorizontalOptions = LayoutOptions.End;
                }
                else if (tunerList[tunerIndex].TimeLabelInfos[SelectedTimeLableIndex].MidiNote < (int)dNote)
                {
                    clockView.ResetNote(dGetFreq, labStrOctave, labFreq, 50, strOctave1, strOctave0);
                    labSuggest.Text = $"音高了\n弦太紧，多松点\n也可能调错弦了\n现在调" + tunerList[tunerIndex].TimeLabelInfos[SelectedTimeLableIndex].Title;
                    labSuggest.TextColor = Colors.Red.WithAlpha(.8f);
                    labTip0.Text =  $" "+dGetFreq.ToString("f2")+"Hz  ";
                    labTip0.IsVisible = true;
                    labTip0.BackgroundColor = Colors.Red.WithAlpha(.5f);
                    labTip0.HorizontalOptions = LayoutOptions.Start;
                }
                else
                {
                    // Same note as the target: the real cents are shown, with the bubble centred
                    // and green.
                    labTip0.Text = $" "+dGetFreq.ToString("f2")+"Hz  " + iCents.ToString()+"Cents";
                    labTip0.IsVisible = true;
                    labTip0.BackgroundColor = Colors.DarkGreen.WithAlpha(.5f);
                    labTip0.HorizontalOptions = LayoutOptions.Center;
                    clockView.ResetNote(dGetFreq, strNoteOctave, dIsFreq, iCents, strNoteNeibor1, strNoteNeibor0);

                    if (iCents >= -10 && iCents <= 10)
                    {
                        labSuggest.Text = $"正好";
                        labSuggest.TextColor = Colors.DarkGreen.WithAlpha(1f);
                    }
                    if (iCents < -10)
                    {
                        labSuggest.Text = $"马上好\n再紧一点点";
                        labSuggest.TextColor = Colors.ForestGreen.WithAlpha(1f);
                    }
                    if (iCents > 10)
                    {
                        labSuggest.Text = $"马上好\n再松一点点";
                        labSuggest.TextColor = Colors.ForestGreen.WithAlpha(1f);
                    }
                }

            }
        }
        else
        {
            // With no instrument selected, every displayed tone goes to the dial unfiltered.
            clockView.ResetNote(dGetFreq, strNoteOctave, dIsFreq, iCents, strNoteNeibor1, strNoteNeibor0);
        }
    }

    private void SoundCapture_SoundDataDetected(object? sender, MediaStream.SoundByteDataEventArgs e)
    {
        if (pitchAnalysis != null)
        {
            // Each buffer goes on with its capture time. The analyzer raises ToneDetected when it
            // has a result.
            pitchAnalysis.ProcessData(e.Data, e.DataDateTime);
        }
    }

    private void TunerPage_Unloaded(object sender, EventArgs e)
    {
        // The flag is set before capture closes so that a later "Resumed" message cannot reopen
        // it. The media handler is then disconnected.
        isUnloaded = true;
        AudioStreamClose();
        mediaElement.Handler?.DisconnectHandler();
    }
    private void TunerPage_Disappearing(object sender, EventArgs e)
    {
        AudioStreamClose();
    }
    private void TunerPage_Appearing(object sender, EventArgs e)
    {
        AudioStreamOpen();
    }

    private void LabVideotapRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        // Nothing happens before the list has loaded or when the selected instrument has no video.
        if (tunerList == null || tunerList.Count == 0)
        {
            return;
        }
        if (tunerList[tunerIndex].VideoUri == null || tunerList[tunerIndex].VideoUri == "")
        {
            return;
        }

        // A tap toggles the video: stop and hide it, or load it from FtpConstant.FileUrl plus the
        // instrument's VideoUri and play.
        if (mediaElement.IsVisible)
        {
            mediaElement.Stop();
            mediaElement.IsVisible = false;
            gridVideoControl.IsVisible = false;
        }
        else
        {
            mediaElement.Source = cymeNo.Helper.FtpConstant.FileUrl + tunerList[tunerIndex].VideoUri;
            mediaElement.Play();
            mediaElement.IsVisible = true;
            gridVideoControl.IsVisible = true;
        }
    }


    /// <summary>
    /// Builds one overlaid label and image button per instrument. Images also load from
    /// FtpConstant.FileUrl.
    /// </summary>
    private async void LoadTuners()
    {
        // 调用 Service 获取 Tuners 列表
        tunerList = await tunerService.GetAllTuners();
        imageBtnList = new List<ImageButton>();
        // 遍历 Tuners 列表，创建按钮
        foreach (var tuner in tunerList)
        {
            var tunerImg = new ImageButton
            {
                HeightRequest = 80,
                WidthRequest = 80,
                Source = ImageSource.FromUri(new Uri(cymeNo.Helper.FtpConstant.FileUrl + tuner.ImageUri)),
                Background = Colors.LightBlue.WithAlpha(.3f)
            };
            tunerImg.Clicked += ImgBtnInstrument_Clicked;
            // StyleId carries the list index as text, and ImgBtnInstrument_Clicked parses it back
            // to select the instrument.
            tunerImg.StyleId = tunerList.IndexOf(tuner).ToString();
            imageBtnList.Add(tunerImg);

            var labTunerName = new Label
            {
                Text = tuner.Instrument,
            };
            // The grid has no row or column definitions, so the name and the button share one
            // cell.
            var grid = new Grid
            {
                Children = { labTunerName, tunerImg }
            };

            var border = new Border
            {
                Content = grid,
                Background = Colors.LightBlue.WithAlpha(0f)
            };

            instrumentStackLayout.Children.Add(border);

        }
    }
    /// <summary>
    /// Every click first resets the per-instrument UI and string lock and stops any video. Then it
    /// either deselects or switches instruments.
    /// </summary>
    private void ImgBtnInstrument_Clicked(object sender, EventArgs e)
    {
        vstTimeLabel.Children.Clear();
        labTip.Text = "";
        labTip2.Text = "";
        labTip0.IsVisible = false;
        labInstrument.Text = "";

        labVideo.IsVisible = false;

        labSuggest.Text = $"点击选择弦，可仅调此弦";
        labSuggest.TextColor = Colors.Blue.WithAlpha(.5f);
        SelectedTimeLableIndex = -1;

        if (mediaElement.IsVisible)
        {
            mediaElement.Stop();
            mediaElement.IsVisible = false;
            gridVideoControl.IsVisible = false;
        }

        var imgBtn = sender as ImageButton;

        // Tapping the selected instrument again deselects it. It returns with the string labels
        // already cleared, and because tunerIndex is -1, UpdateUI ignores the old labelList.
        if (tunerIndex == Convert.ToInt32(imgBtn.StyleId))
        {
            labSuggest.Text = $"选择乐器，可自动识别弦";
            labSuggest.TextColor = Colors.Blue.WithAlpha(.5f);
            imgBtn.Background = Colors.LightBlue.WithAlpha(.3f);
            tunerIndex = -1;
            return;
        }
        else
        {
            if (tunerIndex != -1)
            {
                // Removes the highlight from the previously selected button.
                imageBtnList[tunerIndex].Background = Colors.LightBlue.WithAlpha(.3f);
            }
            tunerIndex = Convert.ToInt32(imgBtn.StyleId);
            imgBtn.Background = Colors.Blue.WithAlpha(.5f);
        }

        var tuner = tunerList[tunerIndex];
        labelList = new List<Label>();
        int iLabelIndex = 0;
        // Labels are placed in rows of four equal columns. iLabelIndex is the column, and a new
        // row grid is added each time it returns to 0. For example, six strings give one row
        // holding 0–3 and a second holding 4–5.
        var labGridTemp = new Grid();
        for (int i = 0; i < tuner.TimeLabelInfos.Count; i++)
        {
            var time = tuner.TimeLabelInfos[i];
            var label = new Label
            {
                Text = time.Title,
                TextColor = Colors.White,
                FontSize = 16,
                StyleId = i.ToString(),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Background = Color.FromArgb("#6666"),
            };
            var TapRecognizer = new TapGestureRecognizer();
            TapRecognizer.Tapped += TapRecognizer_Tapped;
            label.GestureRecognizers.Add(TapRecognizer);
            var border = new Border
            {
                BackgroundColor = Color.FromArgb("#6666"),
                Content = label,
            };

            labelList.Add(label);
            if (iLabelIndex == 0)
            {
                labGridTemp = new Grid();
                labGridTemp.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                labGridTemp.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                labGridTemp.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                labGridTemp.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                vstTimeLabel.Children.Add(labGridTemp);
                labGridTemp.Add(border, 0, 0);
                iLabelIndex++;
            }
            else
            {
                labGridTemp.Add(border, iLabelIndex, 0);
                iLabelIndex++;
                if (iLabelIndex == 4)
                {
                    iLabelIndex = 0;
                }
            }
        }

        labInstrument.Text = tuner.Instrument;
        // The video link is shown only when the instrument has a non-empty VideoUri.
        if (tuner.VideoUri != null && tuner.VideoUri != "")
        {
            labVideo.IsVisible = true;
        }
        else
        {
            labVideo.IsVisible = false;
        }
    }

    /// <summary>
    /// Toggles the lock on one string. The label's StyleId gives its index into labelList and
    /// TimeLabelInfos.
    /// </summary>
    private void TapRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        var labRecognizer = sender as Label;
        int labIndex = Convert.ToInt32(labRecognizer.StyleId);

        labTip0.IsVisible = false;
        // Tapping the locked string again unlocks it and resets the dial to a fixed note 48 at 0
        // cents.
        if (SelectedTimeLableIndex == labIndex)
        {
            labSuggest.Text = $"点击选择弦，可仅调此弦";
            labSuggest.TextColor = Colors.Blue.WithAlpha(.5f);


            labelList[SelectedTimeLableIndex].Background = Color.FromArgb("#6666");
            labTip.Text = "";
            labTip2.Text = "";
            SelectedTimeLableIndex = -1;


            int Note0 = 48;
            string strNoteOctave = Notes.NoteOctaveString(Note0);
            string strNoteNeibor0 = Notes.NoteOctaveString(Note0 + 1);
            string strNoteNeibor1 = Notes.NoteOctaveString(Note0 - 1);
            double dNoteValue = Notes.FrequencyFromNote(Note0);
            clockView.ResetNote(dNoteValue, strNoteOctave, dNoteValue, 0, strNoteNeibor1, strNoteNeibor0);
            return;
        }
        // All highlights are cleared first, so only the tapped string stays marked.
        foreach (var label in labelList)
        {
            label.Background = Color.FromArgb("#6666");
        }
        labRecognizer.Background = Colors.Blue.WithAlpha(.5f);

        labTip.Text = tunerList[tunerIndex].TimeLabelInfos[labIndex].Description;
        labTip.TextColor = Colors.Blue.WithAlpha(.5f);

        labTip2.Text = $" *仅调试" + tunerList[tunerIndex].TimeLabelInfos[labIndex].Title;
        labTip2.TextColor = Colors.Red.WithAlpha(.8f);
        labSuggest.Text = $"开始调试" + tunerList[tunerIndex].TimeLabelInfos[labIndex].Title;
        labSuggest.TextColor = Colors.Blue.WithAlpha(.5f);
        SelectedTimeLableIndex = labIndex;

        // The dial is preset to the target's own frequency at 0 cents until the next displayed
        // tone replaces it.
        int iNote = tunerList[tunerIndex].TimeLabelInfos[labIndex].MidiNote;
        string strPickedNoteOctave = Notes.NoteOctaveString(iNote);
        string strNoteNeibor00 = Notes.NoteOctaveString(iNote + 1);
        string strNoteNeibor11 = Notes.NoteOctaveString(iNote - 1);
        double dNoteValue00 = Notes.FrequencyFromNote(iNote);
        clockView.ResetNote(dNoteValue00, strPickedNoteOctave, dNoteValue00, 0, strNoteNeibor11, strNoteNeibor00);

    }
    private void mediaElement_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // The slider range is in seconds and is set only once the media reports its duration.
        if (e.PropertyName == MediaElement.DurationProperty.PropertyName)
        {
            // Duration 属性已更改，可以访问 MediaElement.Duration
            sliderVideo.Maximum = mediaElement.Duration.TotalSeconds;
            sliderVideo.Value = 0;
        }
    }
    private void mediaElement_PositionChanged(object sender, MediaPositionChangedEventArgs e)
    {
        // Keeps the slider on the playback position, in seconds.
        sliderVideo.Value = e.Position.TotalSeconds;
    }

    private void AudioStreamClose()
    {
        // Stops capture only if it is running, so repeated closes are harmless.
        if (bIsWaveIn)
        {
            soundStream.StopWaveIn();
            bIsWaveIn = false;
        }
    }
    /// <summary>
    /// async void, so callers do not wait for permission or start-up.
    /// </summary>
    private async void AudioStreamOpen()
    {

        var status = await CheckAndRequestMicrophonePermission();
        // Only Denied stops here. Any other status goes on to start capture.
        if (status == PermissionStatus.Denied)
        {
            labSuggest.Text = "没有麦克风权限，请在[设置>应用>权限管理>麦克风]添加使用权限";
            labSuggest.TextColor = Colors.Red;
            return;
        }

        // The flag keeps Appearing and Resumed from starting capture twice. Init runs before each
        // start with the current format fields.
        if (!bIsWaveIn)
        {
            soundStream.Init(sampleRate, bitPerSample,
                                micChannels, bufferMilliSeconds);

            soundStream.StartWaveIn();

            bIsWaveIn = true;
        }
    }

    /// <summary>
    /// Returns Granted at once. On iOS a Denied status is returned without asking again, and when a
    /// rationale should be shown the current status is returned without a request. Otherwise the
    /// user is asked.
    /// </summary>
    public async Task<PermissionStatus> CheckAndRequestMicrophonePermission()
    {
        PermissionStatus status = await Permissions
            .CheckStatusAsync<Permissions.Microphone>();

        if (status == PermissionStatus.Granted)
            return status;

        if (status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
        {
            // iOS返回调用权限请求
            return status;
        }

        if (Permissions.ShouldShowRationale<Permissions.Microphone>())
        {
            // 提示用户需要权限
            return status;
        }

        status = await Permissions.RequestAsync<Permissions.Microphone>();

        return status;
    }

    /// <summary>
    /// Playback pauses when dragging starts and seeks to the released position before resuming.
    /// </summary>
    private void sliderVideo_DragCompleted(object sender, EventArgs e)
    {
        double value = ((Slider)sender).Value;
        mediaElement.SeekTo(TimeSpan.FromSeconds(value));
        mediaElement.Play();
    }

    private void sliderVideo_DragStarted(object sender, EventArgs e)
    {
        mediaElement.Pause();
    }

    private void imgBtnVideoPlayOrPause_Clicked(object sender, EventArgs e)
    {
        // The play/pause icon is updated together with the state. From Stopped, playback restarts
        // from zero.
        if (mediaElement.CurrentState == MediaElementState.Paused)
        {
            mediaElement.Play();
            imgBtnVideoPlayOrPause.Source = ImageSource.FromFile("videopause.png");
        }
        else if (mediaElement.CurrentState == MediaElementState.Playing)
        {
            mediaElement.Pause();
            imgBtnVideoPlayOrPause.Source = ImageSource.FromFile("videoplay.png");
        }
        else if (mediaElement.CurrentState == MediaElementState.Stopped)
        {
            mediaElement.Stop();
            mediaElement.SeekTo(TimeSpan.FromSeconds(0));
            imgBtnVideoPlayOrPause.Source = ImageSource.FromFile("videopause.png");
            mediaElement.Play();
        }
    }
    private void imgBtnVideoPlayOrPause_Pressed(object sender, EventArgs e)
    {
        // Enlarged while pressed and restored on release.
        imgBtnVideoPlayOrPause.Scale = 1.5;
    }

    private void imgBtnVideoPlayOrPause_Released(object sender, EventArgs e)
    {
        imgBtnVideoPlayOrPause.Scale = 1;
    }
    private void mediaElement_StateChanged(object sender, MediaStateChangedEventArgs e)
    {
        // Keeps the icon in step with state changes that did not come from the button, such as
        // seeking or the end of the video.
        if (e.NewState == MediaElementState.Playing)
        {
            imgBtnVideoPlayOrPause.Source = ImageSource.FromFile("videopause.png");
        }
        else if (e.NewState == MediaElementState.Paused)
        {
            imgBtnVideoPlayOrPause.Source = ImageSource.FromFile("videoplay.png");
        }
        else if (e.NewState == MediaElementState.Stopped)
        {
            imgBtnVideoPlayOrPause.Source = ImageSource.FromFile("videoplay.png");
        }
    }

    private void A4Freq_ValueChanged(object sender, ValueChangedEventArgs e)
    {
        if (pitchAnalysis == null)
        {
            return;
        }
        // The new reference pitch goes straight to the analyzer, so later notes and cents are
        // measured against it.
        pitchAnalysis.AFrequenceValue = e.NewValue;
    }
}
