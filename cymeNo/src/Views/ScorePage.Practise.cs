/*
 * Runs the practice session of the score page. Starting a measure or whole-score session resets
 * the note cursor, starts optional camera recording and counts down one beat per number. It then
 * opens the microphone stream, and its pitch events pass a peak filter before going to the
 * measure, score or blind practice handlers. Measure practice has two paths that share
 * indexMeasure, indexNote, indexduration and isMatch: the pitch handler marks the current note
 * matched and starts the timer, and the tick method fills one progress column per tick and moves
 * the cursor once the note's ticks have run out. Stopping a session ends recording, closes the
 * microphone, fades in a summary and saves the record locally and to the server. InitNoteProgress
 * must build each note's image grid before the reset and tick code index into it.
 */
using cymeNo.Drawables;
using cymeNo.Helper;
using cymeNo.ViewModels;
using PitchDSP;
using CommunityToolkit.Maui.Views;
using Camera.MAUI;
using AlohaKit.Animations;
using AlohaKit.Animations.Base;
using AlohaKit.Animations.Types;
using CommunityToolkit.Maui.Core;

namespace cymeNo.Views;

public partial class ScorePage : ContentPage
{
    /// <summary>
    /// Works as a toggle on isStartMeasurePractise: a call while stopped sets up and starts a
    /// session, and the next call ends it.
    /// </summary>
    private async void GoMeasurePractise()
    {
        if (!isStartMeasurePractise)
        {
            // Each session gets a new record, so counts from an earlier run are not carried over;
            // CameraRecord reads this record's recordItem id when it starts a video.
            recordModel = new RecordViewModel(score.Id, jpView.scoreHeadInfo.scoreTempo, UserId);
            IsEnabledGridButton(false);
            if (!IsBlindPractice)
            {
                // Clears all note colours and labels, then puts the cursor on the first note of
                // the first selected measure.
                ClearNoteBorder();
                indexduration = 0;
                indexNote = 0;
                // Children[0] is the first progress column from InitNoteProgress. selectedMeasures
                // must hold at least one measure here.
                indexMeasure = 0;
                ((Image)((Grid)selectedMeasures[indexMeasure].noteItems[indexNote].border.Content).Children[0]).BackgroundColor = noteWaitColor;
            }
            // Recording starts before the countdown, so the video covers the count-in. The
            // snapshot is taken right after recording begins.
            await CameraRecord(true);
            TakeVideoSnap();
            // One number per beat, using integer milliseconds: tempo 120 gives 60000 / 120 = 500
            // ms, so five numbers take 2.5 s. The tempo must be nonzero.
            await CountDownStart(5, 60000 / jpView.scoreHeadInfo.scoreTempo);
            // The microphone opens only after the countdown, so nothing played during the count-in
            // reaches the pitch handler.
            AudioStreamOpen();
            ShowPractiseTime(true);
            // The flag is set last, so both measure-practice paths ignore events until setup has
            // finished.
            isStartMeasurePractise = true;
        }
        else
        {
            // The spent time is captured first, before the camera stop is awaited.
            recordModel.SpendSec = totalSec;
            // Clearing the flag before any await stops the tick method and the pitch handler from
            // moving the cursor while the video is finalized.
            isStartMeasurePractise = false;
            // This status text stays up while the camera stop is awaited and is cleared right
            // after it.
            labTime.Text = "正在压缩视频";
            await CameraRecord(false);
            labTime.Text = "";
            AudioStreamClose();
            // ShowPractiseSummary is async void and is not awaited. It builds its text from
            // recordModel straight away, before the record is saved below.
            ShowPractiseSummary();
            if (!IsBlindPractice)
            {
                // Stops the timer and resets the cursor; indexduration is reset at the next start
                // instead.
                timer.Stop();
                timerState = false;
                indexNote = 0;
                indexMeasure = 0;
            }
            recordModel.EndTime = DateTime.Now;
            if (MissionItem != null)
                recordModel.MissionId = MissionItem.Id;
            // The mission id is set before both saves, so the local and server copies both carry
            // it.
            recordModel.WtireToLocalDB();
            recordModel.WriteToServerDB();
        }
    }

    /// <summary>
    /// Builds a summary text and fades it in over one second. In guided mode it also writes each
    /// note's stop count on that note's label and names the measure with the most stops; blind mode
    /// lists only time and notes.
    /// </summary>
    private async void ShowPractiseSummary()
    {
        int maxmindex = 0, maxnoteinmeasure = 0;
        float nsize;
        string summaryInfo = "";

        if (!IsBlindPractice)
        {
            // Guided mode builds a summary only when at least one measure was done. Otherwise
            // summaryInfo stays empty and the fallback text below is used.
            if (recordModel != null && recordModel.MeasureDone.Count > 0)
            {
                summaryInfo = "练习小结";
                // Minutes are truncated: SpendSec 150 shows as 2.
                summaryInfo += "\r\n\r\n" + ((int)(recordModel.SpendSec / 60)).ToString() + "分钟、" + recordModel.Measures.ToString() + "小节、" + recordModel.Notes.ToString() + "音符";
                foreach (int mindex in recordModel.MeasureDone.Keys)
                {
                    int thismindexnotes = 0;
                    // Sums SuspendTimes over the measure's notes. The record's measure keys are
                    // indices into jpView.measureList, so the labels are written on the score's
                    // own measures.
                    foreach (int nindex in recordModel.MeasureDone[mindex].NoteSuspend.Keys)
                    {
                        thismindexnotes += recordModel.MeasureDone[mindex].NoteSuspend[nindex].SuspendTimes;
                        jpView.measureList[mindex].noteItems[nindex].labNote.Text = recordModel.MeasureDone[mindex].NoteSuspend[nindex].SuspendTimes.ToString();
                    }
                    // The comparison is strict, so on a tie the measure enumerated first keeps the
                    // lead.
                    if (thismindexnotes > maxnoteinmeasure)
                    {
                        maxnoteinmeasure = thismindexnotes;
                        maxmindex = mindex;
                    }
                }
                // With no stops anywhere the praise line is shown. Otherwise the measure is named
                // 1-based, so index 3 appears as 4.
                if (maxnoteinmeasure == 0)
                    summaryInfo += "\r\n\r\n👍一个都没错";
                else
                    summaryInfo += string.Format("\r\n\r\n{0}小节停顿最多", maxmindex + 1);
                summaryInfo = summaryInfo + "\r\n\r\n收获" + recordModel.Notes.ToString() + "颗音符星⭐";
                summaryInfo += "\r\n\r\n点击结束";
            }
        }
        else
        {
            // Blind practice keeps no measure data, so only minutes and note counts are listed.
            summaryInfo = "练习小结";
            summaryInfo += "\r\n\r\n" + ((int)(recordModel.SpendSec / 60)).ToString() + "分钟、" + recordModel.Notes.ToString() + "音符";
            summaryInfo = summaryInfo + "\r\n\r\n收获" + recordModel.Notes.ToString() + "颗音符星⭐";
            summaryInfo += "\r\n\r\n点击结束";
        }
        // Used when guided mode had no completed measure.
        if (summaryInfo == "") summaryInfo = "多练练\r\n\r\n点击结束";
        // The font size is a twelfth of the score view's shorter side: a 600×900 view gives 50.
        nsize = (float)(Math.Min(jpView.svScoreBody.Width, jpView.svScoreBody.Height) / 12);
        gvPractiseSummary.IsVisible = true;
        gvPractiseSummary.Drawable = new FadeNoticeDrawable(summaryInfo, nsize, Colors.DarkGoldenrod, Microsoft.Maui.Graphics.Font.Default);
        // Opacity is reset to 0 so that FadeTo animates from invisible to fully shown.
        gvPractiseSummary.Opacity = 0;
        await gvPractiseSummary.FadeTo(1, 1000);
    }

    /// <summary>
    /// Shows a large notice whose font is half the score view's shorter side, fading out over ms
    /// milliseconds.
    /// </summary>
    private void TextNotice(string str, uint ms)
    {
        float nsize = (float)(Math.Min(jpView.svScoreBody.Width, jpView.svScoreBody.Height) / 2);
        FadeNotice(str, ms, nsize, Colors.LightSkyBlue, Microsoft.Maui.Graphics.Font.Default);
    }

    /// <summary>
    /// Replaces the notice drawing and starts it at full opacity. The fade is not awaited, so the
    /// caller carries on at once.
    /// </summary>
    private void FadeNotice(string s, uint ms, float fz, Color c, Microsoft.Maui.Graphics.Font f)
    {
        gvNotice.Drawable = new FadeNoticeDrawable(s, fz, c, f);
        gvNotice.Opacity = 1;
        gvNotice.FadeTo(0, ms);
    }

    /// <summary>
    /// Counts num down to 1. Each number is shown in bold with the audioPlayerDa sound and fades
    /// over ms milliseconds, the same time as the wait before the next number, so the whole run
    /// takes num × ms.
    /// </summary>
    private async Task CountDownStart(int num, int ms)
    {
        double bodysize=Math.Min(jpView.svScoreBody.Width, jpView.svScoreBody.Height);
        float nsize = (float)(bodysize / 2);
        for (int i = num; i > 0; i--)
        {
            FadeNotice(i.ToString(), (uint)ms, nsize, Colors.LightSkyBlue, Microsoft.Maui.Graphics.Font.DefaultBold);
            audioPlayerDa.Play();
            await Task.Delay(ms);
        }
    }

    /// <summary>
    /// The same toggle for whole-score practice, keyed on isStartScorePractise, with the cursor
    /// placed on scoreMeasures instead of selectedMeasures.
    /// </summary>
    private async void GoScorePractise()
    {
        if (isStartScorePractise)
        {
            // The stop branch matches measure practice: capture the time, clear the flag, finish
            // the video, close audio, show the summary, reset the cursor and save.
            recordModel.SpendSec = totalSec;
            isStartScorePractise = false;
            labTime.Text = "正在压缩视频";
            await CameraRecord(false);
            labTime.Text = "";
            AudioStreamClose();
            ShowPractiseSummary();
            if (!IsBlindPractice)
            {
                timer.Stop();
                timerState = false;
                indexNote = 0;
                indexMeasure = 0;
            }
            recordModel.EndTime = DateTime.Now;
            if (MissionItem != null)
                recordModel.MissionId = MissionItem.Id;
            recordModel.WtireToLocalDB();
            recordModel.WriteToServerDB();
        }
        else
        {
            recordModel = new RecordViewModel(score.Id, jpView.scoreHeadInfo.scoreTempo, UserId);
            IsEnabledGridButton(false);
            // Here the flag is set before the camera and countdown, but pitch events still arrive
            // only after AudioStreamOpen further down.
            isStartScorePractise = true;
            if (!IsBlindPractice)
            {
                ClearNoteBorder();
                indexduration = 0;
                indexNote = 0;
                indexMeasure = 0;
                ((Image)((Grid)scoreMeasures[indexMeasure].noteItems[indexNote].border.Content).Children[0]).BackgroundColor = noteWaitColor;
            }
            await CameraRecord(true);
            TakeVideoSnap();
            await CountDownStart(5, 60000 / jpView.scoreHeadInfo.scoreTempo);
            AudioStreamOpen();
            ShowPractiseTime(true);
        }
    }


    private void InitNoteProgress()//曲谱所有音符初始化进度条
    {
        Grid mgrid;
        int ticks;
        foreach (var item in jpView.measureList)
        {
            foreach (var item1 in item.noteItems)
            {
                // Duration is cast to int before the multiply, so fractions are dropped: with 4
                // ticks per unit, 1.5 gives 4 columns and 0.5 gives 0.
                ticks = (int)item1.notes[0].Duration * noteProgressTicks;
                mgrid = new Grid();
                for (int i = 0; i < ticks; i++)
                {
                    // Each tick gets an equal star-width column holding an empty Image, whose
                    // background the tick method later paints as progress.
                    mgrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                    mgrid.Add(new Image(), mgrid.ColumnDefinitions.Count - 1, 0);
                }
                // The new grid replaces the border's earlier content, so any progress colouring
                // from before is lost.
                item1.border.Content = mgrid;
            }
        }
    }

    /// <summary>
    /// Saves a JPEG frame named after the video file with a .jpeg extension. It returns without
    /// saving when no video record exists, the camera is closed or the video name is empty.
    /// </summary>
    private async void TakeVideoSnap()
    {
        if (userVideoViewModel == null || userVideoViewModel.recordVideo == null) return;
        if (cameraView == null || cameraView.StyleId == "close") return;
        if (userVideoViewModel.recordVideo.VideoUrl == "") return;
        string snapfile = Path.GetFileNameWithoutExtension(userVideoViewModel.recordVideo.FullVideoUrl) + ".jpeg";
        // The snapshot name is set before saving so that FullVideoSnapUrl refers to it.
        userVideoViewModel.recordVideo.VideoSnapUrl = snapfile;
        await cameraView.SaveSnapShot(Camera.MAUI.ImageFormat.JPEG, userVideoViewModel.recordVideo.FullVideoSnapUrl);
    }

    /// <summary>
    /// Starts or stops camera recording. It returns false only when the camera view is marked
    /// closed through StyleId "close", and true otherwise.
    /// </summary>
    private async Task<bool> CameraRecord(bool rec)
    {
        if (cameraView.StyleId == "close") return false;
        if (rec)
        {
            // A video is recorded only when the checkbox is ticked. Either way the checkbox is
            // disabled for the rest of the session.
            if (chkboxCameraRecord.IsChecked)
            {
                userVideoViewModel.InitRecordVideo(UserId, score.Id, jpView.scoreHeadInfo.scoreTempo, score.Title, score.FileName, recordModel.recordItem.Id);
                // A new GUID name in the app data folder keeps each recording's file distinct.
                // Only the file name is stored on the video record.
                string file = Path.Combine(FileSystem.Current.AppDataDirectory, Guid.NewGuid().ToString() + ".mp4");
                await cameraView.StartRecordingAsync(file, new Size(1280, 720));
                userVideoViewModel.recordVideo.VideoUrl = Path.GetFileName(file);
                userVideoViewModel.recordVideo.RecordTime = DateTime.Now;
                imgcamerarecording.IsVisible = true;
            }
            chkboxCameraRecord.IsEnabled = false;
        }
        else
        {
            // Stopping is requested even when the checkbox was not ticked.
            await cameraView.StopRecordingAsync();
            if (chkboxCameraRecord.IsChecked)
            {
                userVideoViewModel.recordVideo.EndTime = DateTime.Now;
                FileInfo fileInfo = new FileInfo(userVideoViewModel.recordVideo.FullVideoUrl);
                // The video row is written to the local database only if the file exists, with its
                // size in bytes stored as VideoLength.
                if (fileInfo.Exists)
                {
                    userVideoViewModel.recordVideo.VideoLength = fileInfo.Length;
                    userVideoViewModel.WriteToLocalDB(userVideoViewModel.recordVideo);
                }
                imgcamerarecording.IsVisible = false;
                userVideoViewModel.recordVideo = null;
            }
            chkboxCameraRecord.IsEnabled = true;
            // After a stop the camera is marked closed and hidden and the checkbox is unticked.
            // Until the camera is reopened, later CameraRecord and TakeVideoSnap calls return at
            // once.
            cameraView.StyleId = "close";
            cameraView.IsVisible = false;
            toprightBtn.IsVisible = true;
            AutoCameraRecord.IsVisible = false;
            chkboxCameraRecord.IsChecked = false;
        }
        return true;
    }

    /// <summary>
    /// Makes each note's fill, stroke and progress columns transparent and clears its stop-count
    /// label. Measure labels are cleared only without a mission; with a mission they show remaining
    /// counts.
    /// </summary>
    private void ClearNoteBorder()
    {
        Grid mgrid;
        foreach (var item in jpView.measureList)
        {
            foreach (var item1 in item.noteItems)
            {
                item1.border.BackgroundColor = noteWaitColor.WithAlpha(0);
                item1.border.Stroke = noteWaitColor.WithAlpha(0);
                // The content must be the Grid built by InitNoteProgress.
                mgrid = item1.border.Content as Grid;
                foreach (var item2 in mgrid.Children)
                {
                    (item2 as Image).BackgroundColor = noteWaitColor.WithAlpha(0);
                }
                item1.labNote.Text = "";
            }
            if (MissionItem == null)
                item.labMeasure.Text = "";
        }
    }

    /// <summary>
    /// Returns the status unchanged when permission is already granted. After an iOS denial, or
    /// when a rationale should be shown, it only shows an alert pointing to the settings. Otherwise
    /// it shows an explanation popup during the system request and closes it afterwards.
    /// </summary>
    public async Task<PermissionStatus> CheckAndRequestMicrophonePermission()
    {
        PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.Microphone>();

        if (status == PermissionStatus.Granted)
            return status;

        if (status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
        {// Prompt the user to turn on in settings
            //// On iOS once a permission has been denied it may not be requested again from the application
            await this.DisplayAlert("通知", "没有麦克风权限，请在[设置>隐私与安全>麦克风]添加使用权限", "确认");
            return status;
        }

        if (Permissions.ShouldShowRationale<Permissions.Microphone>())
        {// Prompt the user with additional information as to why the permission is needed

            await this.DisplayAlert("通知", "没有麦克风权限，请在[设置>应用>权限管理>麦克风]添加使用权限", "确认");
            return status;
        }

        // The popup takes 90% of the screen width and 20% of its height in device-independent
        // units: 1080×2400 pixels at density 3 gives 324×160.
        var popup = new Popup
        {
            Size = new Size(DeviceDisplay.MainDisplayInfo.Width/DeviceDisplay.MainDisplayInfo.Density * 0.9, DeviceDisplay.MainDisplayInfo.Height/ DeviceDisplay.MainDisplayInfo.Density * 0.2),
            Color = Colors.White,
            VerticalOptions = LayoutAlignment.Center
        };
        var vstackcontent = new VerticalStackLayout();
        var lab = new Label { Margin = new Thickness(20), Text = "麦克风权限的使用说明", FontAttributes = FontAttributes.Bold };
        var lab1 = new Label { Margin = new Thickness(20,0,20,0), Text = "调音器使用过程中将调取设备麦克风权限，通过麦克风获取乐器琴音以进行频率分析。应用并不收集和录制用户隐私信息。如用户第一次拒绝了权限的申请，后续可在设置中手动开启。" };
        vstackcontent.Children.Add(lab);
        vstackcontent.Children.Add(lab1);
        popup.Content = vstackcontent;
        // ShowPopupAsync is not awaited, so the permission request below runs while the popup is
        // open.
        this.ShowPopupAsync(popup);

        status = await Permissions.RequestAsync<Permissions.Microphone>();

        popup.Close();

        return status;
    }

    /// <summary>
    /// bIsWaveIn stops repeated calls from opening a second stream. The capture stream and the
    /// pitch analyser share sample rate and buffer length, and each captured buffer is fed to the
    /// analyser.
    /// </summary>
    private void AudioStreamOpen()
    {
        if(!bIsWaveIn)
        {
            soundStream = new MediaStream.SoundStream();
            soundStream.Init(sampleRate, bitPerSample, micChannels, bufferMilliSeconds);
            soundStream.SoundDataDetected += SoundCapture_SoundDataDetected;
            pitchAnalysis = new PitchAnalysis(sampleRate, minFreq, maxFreq, dA4Freq, bufferMilliSeconds);
            pitchAnalysis.ToneDetected += pitchAnalysis_ToneDetected;
            // Both handlers are attached before capture starts, so the first buffer already
            // reaches them.
            soundStream.StartWaveIn();
            bIsWaveIn = true;
        }
    }

    private void AudioStreamClose()
    {
        if(bIsWaveIn)
        {
            // Stops and disposes the stream and drops the analyser. The data handler skips any
            // buffer that arrives after pitchAnalysis is null.
            soundStream.StopWaveIn();
            soundStream.Dispose();
            soundStream = null;
            pitchAnalysis = null;
            bIsWaveIn = false;
        }
    }

    private void SoundCapture_SoundDataDetected(object sender, MediaStream.SoundByteDataEventArgs e)
    {
        // Passes each captured buffer with its timestamp to the analyser, which raises
        // ToneDetected.
        if (pitchAnalysis != null)
            pitchAnalysis.ProcessData(e.Data, e.DataDateTime);
    }

    /// <summary>
    /// Reduces pitch frames to one event per note onset. Quiet frames and frames without a pitch (0
    /// or -1) are dropped, and a note counts when a frame repeats the candidate's note at a lower
    /// volume, which means just after its peak.
    /// </summary>
    private void pitchAnalysis_ToneDetected(object sender, PitchDSP.ToneDetectedEventArg e)
    {
        if (e.VolumeDB < thresholdDB) return;
        if (e.PitchFrequence == 0 || e.PitchFrequence == -1) return;
        //区间内的音量变化，如果获取波峰
        if (e.VolumeDB > this.volumeBaseline+2)
        {
            this.getTopTone = false;

            // A new note above the volume floor is stored as a candidate, and volumeBaseline drops back to
            // the threshold; the note is only accepted on a later frame that keeps the same note
            // with falling volume.
            if (this.lastTone == null || this.lastTone.Note != e.Note)
            {
                this.lastTone = e;
                this.volumeBaseline = thresholdDB;
                return;
            }

            if (this.lastTone.Note == e.Note && e.VolumeDB < this.lastTone.VolumeDB)
            {
                // peakTone keeps the louder previous frame, while the handlers below receive the
                // current frame e, which has the same Note.
                this.peakTone = this.lastTone;
                this.getTopTone = true;
                if (!IsBlindPractice)//非盲练
                {
                    // Measure practice is used when measures are selected, and score practice
                    // otherwise.
                    if (isSelectedMeasures && isStartMeasurePractise)
                        MeasurePractise(e);
                    if (isStartScorePractise && !isSelectedMeasures)
                        ScorePractise(e);
                }
                else//盲练有错误音部分功能
                {
                    BlindPractice(e);
                }
            }
        }
        // After a peak, volumeBaseline follows the decaying volume, so the same note must rise more than 2
        // dB above its decay before it counts again. With a decay at 60 dB, a re-strike must
        // exceed 62 dB.
        if (this.lastTone != null && e.VolumeDB < this.lastTone.VolumeDB && this.getTopTone == true)
        {
            this.volumeBaseline = e.VolumeDB;
        }
        // Each frame that passes the filters becomes the reference for the next one.
        this.lastTone = e;
    }
    /// <summary>
    /// Counts a detected note only if its MIDI number is a key of dicBlindPracticNotes. It then
    /// raises the chart bar for the note's scale degree, adds the note to the record and updates
    /// mission counts.
    /// </summary>
    private void BlindPractice(PitchDSP.ToneDetectedEventArg e)
    {
        if (dicBlindPracticNotes.Count == 0)
            return;
        // e.Note becomes the MIDI number used as the key in each dictionary below.
        int thisNote = Convert.ToInt32(e.Note);
        if (dicBlindPracticNotes.Keys.Contains(thisNote))
        {
            // Maps the note to a scale step in the score's key, found from its fifths. Steps "1"
            // to "7" go to the odd chart entries 1 to 13, so "5" goes to entry 9; any other step
            // string is ignored.
            var keyNote = NoteMIDIConvert.GetJPCKeyNote(thisNote, jpView.GetKeyFromFifths(jpView.scoreHeadInfo.scoreKeyFifths));
            string jpckey=NoteMIDIConvert.GetJPCKeyStep(keyNote.Step);
            // The chart change is posted to the main thread.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                switch (jpckey)
                {
                    case "1":
                        MultiSeriesChartCollection[1].Value += 1;
                        break;
                    case "2":
                        MultiSeriesChartCollection[3].Value += 1;
                        break;
                    case "3":
                        MultiSeriesChartCollection[5].Value += 1;
                        break;
                    case "4":
                        MultiSeriesChartCollection[7].Value += 1;
                        break;
                    case "5":
                        MultiSeriesChartCollection[9].Value += 1;
                        break;
                    case "6":
                        MultiSeriesChartCollection[11].Value += 1;
                        break;
                    case "7":
                        MultiSeriesChartCollection[13].Value += 1;
                        break;
                    default: break;
                }           
            });
            // The record is updated on the calling thread, possibly before the posted chart change
            // has run.
            recordModel.AddNoteDone(thisNote);
            if (MissionItem != null)
            {
                // A note's mission count starts at 1 on its first hit and rises by one on each
                // later hit.
                if (MissionItem.DicDoneNotes == null) MissionItem.DicDoneNotes = new Dictionary<int, int>();
                if (MissionItem.DicDoneNotes.ContainsKey(thisNote))
                    MissionItem.DicDoneNotes[thisNote] += 1;
                else
                    MissionItem.DicDoneNotes.Add(thisNote, 1);
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    proBarMission.Progress = MissionItem.MissionProgress;
                    labMissionPercent.Text = MissionItem.MissionPercent;
                    labScorePercent.Text = MissionItem.MissionTimes;
                });
            }
        }
    }

    /// <summary>
    /// Timer tick for measure practice. Each note lasts Duration * noteProgressTicks ticks, one
    /// tick per image column built in InitNoteProgress, the duration cut to a whole number as
    /// there. For example, Duration 2 with 4 ticks per unit gives 8 columns filled one per tick.
    /// </summary>
    private void MeasurePractise()
    {
        if (!isStartMeasurePractise) return;
        if (selectedMeasures.Count == 0) return;
        // The counter is 1 after the first increment, so the first column painted is Children[0].
        indexduration += 1;
        int lastindexN, lastindexM;
        //正在进行一个音
        if (indexduration <= (int)selectedMeasures[indexMeasure].noteItems[indexNote].notes[0].Duration * noteProgressTicks)
        {
            // matchduration keeps the tick at which the note was first matched; -1 means no match
            // yet.
            if (isMatch && matchduration == -1)
                matchduration = indexduration;
            // Copies for the posted lambda, because the cursor may move before the UI thread runs
            // it.
            var mindex = indexMeasure;
            var nindex = indexNote;
            var dindex = indexduration;
            MainThread.BeginInvokeOnMainThread(() =>
                        {
                            ((Image)((Grid)selectedMeasures[mindex].noteItems[nindex].border.Content).Children[dindex - 1]).BackgroundColor = noteWaitColor;
                        });
        }
        //当前音符完成
        if (indexduration >= (int)selectedMeasures[indexMeasure].noteItems[indexNote].notes[0].Duration * noteProgressTicks)
        {
            //没有匹配到当前音符的音高
            if (!isMatch&& selectedMeasures[indexMeasure].noteItems[indexNote].notes[0].Pitch != null)
            {
                // A missed pitched note is counted only while its stroke differs from
                // noteWaitColorBrush. After the stroke is set to the wait colour, later ticks skip
                // this, and notes with a null Pitch are never counted.
                if(!selectedMeasures[indexMeasure].noteItems[indexNote].border.Stroke.Equals(noteWaitColorBrush))
                {
                    // Copies of the cursor: a match and the next tick may move it on before the UI
                    // thread runs this.
                    var sindex = indexMeasure;
                    var nindex = indexNote;
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        // Record keys and score labels use the measure's index in
                        // jpView.measureList, not its index in selectedMeasures.
                        int mindex = jpView.measureList.IndexOf(selectedMeasures[sindex]);
                        recordModel.AddNoteSuspend(mindex, nindex);
                        jpView.measureList[mindex].noteItems[nindex].border.Stroke = noteWaitColor;
                    });
                }
                // The cursor stays on this note and indexduration keeps growing past its ticks, so
                // the note stays current until a match arrives.
                return;
            }
            if (isMatch && matchduration == -1)
                matchduration = indexduration;
            // Logs where in the note the match came: an 8-tick note matched at tick 3 logs 3 and
            // 8.
            userVideoViewModel.AddNoteMatchPosition(jpView.measureList.IndexOf(selectedMeasures[indexMeasure]),indexNote,matchduration,indexduration);
            lastindexN = indexNote;
            lastindexM = indexMeasure;
            // The next position is worked out in locals, and the shared cursor is only written at
            // the end of this tick.
            int iNote = indexNote;
            int iMeasure = indexMeasure;
            iNote++;
            recordModel.Notes += 1;
            if (iNote == selectedMeasures[iMeasure].noteItems.Count)//小节遍历到最后一个音，下一小节，只要开始下一小节
            {
                int mindex = jpView.measureList.IndexOf(selectedMeasures[iMeasure]);
                // Finishing a measure's last note counts the measure once. With a mission, that
                // measure's remaining count also drops by one.
                recordModel.AddMeasureDone(mindex);
                if (MissionItem != null)
                {
                    if (MissionItem.DicRemainMeasures.ContainsKey(mindex.ToString()))
                        MissionItem.DicRemainMeasures[mindex.ToString()] -= 1;
                }
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    if (MissionItem != null)
                    {
                        if (MissionItem.DicRemainMeasures.ContainsKey(mindex.ToString()))
                        {
                            if (MissionItem.DicRemainMeasures[mindex.ToString()] > 0)
                            {
                                jpView.measureList[mindex].labMeasure.Text = MissionItem.DicRemainMeasures[mindex.ToString()].ToString();
                            }
                            else
                                jpView.measureList[mindex].labMeasure.Text = "";
                        }
                        proBarMission.Progress = MissionItem.MissionProgress;
                        labMissionPercent.Text = MissionItem.MissionPercent;
                        labScorePercent.Text = MissionItem.MissionTimes;
                    }
                    else
                    {
                        // Without a mission, the measure label shows how often it has been
                        // practised, in pale blue.
                        jpView.measureList[mindex].labMeasure.TextColor = Colors.Blue.WithAlpha(0.2f);
                        jpView.measureList[mindex].labMeasure.Text = recordModel.MeasureDone[mindex].PractiseTimes.ToString();
                    }
                });
                iMeasure++;
                iNote = 0;
                // The next measure's start is logged only if another selected measure follows.
                if(iMeasure < selectedMeasures.Count)
                    userVideoViewModel.AddMeasurePosition(jpView.measureList.IndexOf(selectedMeasures[iMeasure]), DateTime.Now);
            }
            if (iMeasure == selectedMeasures.Count) //最后一小节，练完本轮指定小节
            {
                iNote = 0;
                iMeasure = 0;

                // The timer stops at the end of each round. The next match in the pitch handler
                // restarts it, so rounds repeat while the session runs.
                timer.Stop();
                timerState = false;
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    ((Image)((Grid)selectedMeasures[iMeasure].noteItems[iNote].border.Content).Children[0]).BackgroundColor = noteWaitColor;
                    // The gauge counts rounds, and its range doubles when the value passes it: end
                    // 10 becomes 20 when the value reaches 11.
                    linearGaugeFollowPractice.Value++;
                    if (linearGaugeFollowPractice.Value > linearGaugeFollowPractice.RangeEnd)
                        linearGaugeFollowPractice.RangeEnd = linearGaugeFollowPractice.RangeEnd * 2;
                    // The round-end handling runs on the main thread after the cursor reset above.
                    MeasurePractiseDone();//完成小节跟练后的处理
                });
            }
            //将翻译页对齐翻译出的小节
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // Clears the finished note's fill and progress columns, then scrolls to the
                // measure of the new cursor, both taken from this tick's locals.
                selectedMeasures[lastindexM].noteItems[lastindexN].border.BackgroundColor = noteWaitColor.WithAlpha(0);
                var noteGrid = selectedMeasures[lastindexM].noteItems[lastindexN].border.Content as Grid;
                foreach (var item in noteGrid.Children)
                {
                    (item as Image).BackgroundColor = noteWaitColor.WithAlpha(0);
                }
                jpView.ScrollToMeasure(jpView.measureList.IndexOf(selectedMeasures[iMeasure]));
            });
            // The cursor state is written last, so the new note starts with a fresh tick count and
            // no match.
            indexduration = 0;
            matchduration = -1;
            indexNote = iNote;
            indexMeasure = iMeasure;
            isMatch = false;
        }
    }
    /// <summary>
    /// Compares the detected MIDI note with each note of the current chord. A hit marks that chord
    /// note, starts the timer if it is stopped, and fills the note with the match colour once.
    /// </summary>
    private void MeasurePractise(PitchDSP.ToneDetectedEventArg e)
    {
        if (!isStartMeasurePractise) return;
        if (selectedMeasures.Count == 0) return;
        // Guards keep the indexing below in range and ignore notes that have no pitch.
        if (indexMeasure >= selectedMeasures.Count) return;
        if (indexNote >= selectedMeasures[indexMeasure].noteItems.Count) return;
        if (selectedMeasures[indexMeasure].noteItems[indexNote].notes[0].Pitch == null) return;
        bool ifMatch =false;
        for (int i = 0; i < selectedMeasures[indexMeasure].noteItems[indexNote].notes.Count; i++)//和弦
        {
            // Each chord note is converted to a MIDI number before it is compared with e.Note.
            var pitch = NoteMIDIConvert.NoteInfoToMidi(new NoteInfo(selectedMeasures[indexMeasure].noteItems[indexNote].notes[i]));
            if (e.Note == pitch)
            {
                selectedMeasures[indexMeasure].noteItems[indexNote].noteismatch[i] = true;
                ifMatch = true;
            }
        }
        if (ifMatch)//跟练音符音高匹配
        {
            // A stopped timer starts on the first correct note, so each round's tick count begins
            // when the player does.
            if(!timerState && isStartMeasurePractise)
            {
                timer.Start();
                timerState=true;
                userVideoViewModel.AddMeasurePosition(jpView.measureList.IndexOf(selectedMeasures[indexMeasure]), DateTime.Now);
            }
            if (!isMatch)
            {
                // The note matched now: the timer may move the cursor on before the UI thread runs this.
                var mindex = indexMeasure;
                var nindex = indexNote;
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    selectedMeasures[mindex].noteItems[nindex].border.BackgroundColor = noteMatchColor;
                });
                isMatch = true;
                // Once the note counts as matched, its chord flags are set back to false, and
                // later detections only set flags again without repeating the colour change.
                for (int i = 0; i < selectedMeasures[indexMeasure].noteItems[indexNote].noteismatch.Count; i++)
                    selectedMeasures[indexMeasure].noteItems[indexNote].noteismatch[i] = false;
            }
        }
    }
    /// <summary>
    /// Runs on the main thread at the end of each round. It then shows the prize text, which fades
    /// out over 2 seconds.
    /// </summary>
    private void MeasurePractiseDone()
    {
        foreach (var item in selectedMeasures)//练完指定小节，还错音符变色为等待色
        {
            foreach (var item1 in item.noteItems)
            {
                if (item1.border.Stroke.Equals(noteWaitColorBrush))
                    item1.border.Stroke = noteWaitColor.WithAlpha(0);
            }
        }
        TextNotice(prize, 2000);
    }
}
