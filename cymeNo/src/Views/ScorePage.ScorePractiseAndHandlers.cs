/*
 * Runs score-following practice and the page's button, slider, camera and video handlers. Each
 * call of the parameterless ScorePractise is one progress tick that moves a shared cursor
 * (indexMeasure, indexNote, indexduration) through scoreMeasures, colouring each note's progress
 * and holding on a pitched note until the tone-detection overload sets isMatch. That overload
 * starts the timer when a note matches and the timer is stopped. imgBtnVideo_Clicked reads the
 * same cursor to seek the video. UI work from the practice methods is posted to the main thread
 * with copies of the cursor taken at that moment. When the last measure ends the timer stops,
 * counters and mission labels update, and ScorePractiseDone clears the waiting marks.
 */
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Layouts;
using cymeNo.Helper;
using cymeNo.ViewModels;

namespace cymeNo.Views;

public partial class ScorePage
{
    /// <summary>
    /// Each call is one tick. A note lasts (int)Duration × noteProgressTicks ticks; for example,
    /// Duration 2 with noteProgressTicks 4 gives 8 ticks, colouring cells 1 to 8, and the note ends
    /// on tick 8. A pitched note with no match by then holds the cursor: indexduration keeps
    /// growing past the limit, and every later tick re-enters the end branch until isMatch is set.
    /// A rest (null Pitch) advances without a match.
    /// </summary>
    private void ScorePractise()
    {
        try
        {
            if (scoreMeasures.Count == 0)
                return;
            indexduration++;

            // Up to the note's full length, each tick colours one more child image of the note's
            // grid. The grid holds duration × noteProgressTicks images, the duration cut to a
            // whole number as InitNoteProgress does.
            if (indexduration <=
                (int)scoreMeasures[indexMeasure].noteItems[indexNote].notes[0].Duration * noteProgressTicks)
            {
                // matchduration keeps the first tick on which isMatch was seen, with -1 meaning
                // not yet; it is later logged together with the final tick count.
                if (isMatch && matchduration == -1)
                    matchduration = indexduration;
                // Copies for the UI-thread lambda, which may run after the cursor has moved on;
                // Children[d - 1] turns the 1-based tick into the 0-based cell index.
                int m = indexMeasure;
                int n = indexNote;
                int d = indexduration;
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    ((scoreMeasures[m].noteItems[n].border.Content as Grid).Children[d - 1] as Image).BackgroundColor =
                        noteWaitColor;
                });
            }

            // This check uses >= and is separate from the block above, so the last tick both
            // colours its cell and ends the note, at the same count of cells.
            if (indexduration >= (int)scoreMeasures[indexMeasure].noteItems[indexNote].notes[0].Duration *
                                 noteProgressTicks)
            {
                // An unmatched pitched note returns here without advancing, so this branch runs
                // again on each tick until the tone handler sets isMatch.
                if (!isMatch && scoreMeasures[indexMeasure].noteItems[indexNote].notes[0].Pitch != null)
                {
                    // The wait-colour stroke marks a note already recorded as suspended, so
                    // AddNoteSuspend is not logged again on each waiting tick.
                    if (!scoreMeasures[indexMeasure].noteItems[indexNote].border.Stroke.Equals(noteWaitColorBrush))
                    {
                        // Copies of the cursor: a match and the next tick may move it on before
                        // the UI thread runs this.
                        int m = indexMeasure;
                        int n = indexNote;
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            // recordModel gets the measure's position in the displayed
                            // jpView.measureList, not in scoreMeasures; IndexOf gives the first
                            // occurrence when one measure object appears more than once.
                            int mindex = jpView.measureList.IndexOf(scoreMeasures[m]);
                            recordModel.AddNoteSuspend(mindex, n);
                            scoreMeasures[m].noteItems[n].border.Stroke = noteWaitColor;
                        });
                    }

                    return;
                }

                // Covers a match that arrives after all the note's cells were coloured, when the
                // block above no longer runs.
                if (isMatch && matchduration == -1)
                    matchduration = indexduration;
                userVideoViewModel.AddNoteMatchPosition(jpView.measureList.IndexOf(scoreMeasures[indexMeasure]),
                    indexNote, matchduration, indexduration);
                //当前小节已全部匹配到，继续处理下一索引记录
                int lastindexN = indexNote;
                // lastindexM/lastindexN keep the finished note for the clearing lambda below while
                // iMeasure/iNote advance; the shared fields are written only at the end, after
                // everything that reads the old cursor.
                int lastindexM = indexMeasure;
                int iNote = indexNote;
                int iMeasure = indexMeasure;

                iNote++;
                recordModel.Notes++;
                //本小节匹配结束，必须先判断音符指向
                if (iNote == scoreMeasures[iMeasure].noteItems.Count)
                {
                    // Past the last note of the measure, the measure is recorded as done and the
                    // cursor wraps to note 0 of the next measure; that measure's start time is
                    // logged only if it exists.
                    int mindex = jpView.measureList.IndexOf(scoreMeasures[iMeasure]);
                    recordModel.AddMeasureDone(mindex);
                    iMeasure++;
                    iNote = 0;
                    //记录乐谱匹配进度
                    if (iMeasure < scoreMeasures.Count)
                    {
                        userVideoViewModel.AddMeasurePosition(
                            jpView.measureList.IndexOf(scoreMeasures[iMeasure]),
                            DateTime.Now);
                    }
                }

                //此乐谱播放结束
                if (iMeasure == scoreMeasures.Count)
                {
                    // Whole score finished: the cursor returns to the first note and the timer
                    // stops with timerState cleared, so the next matching tone restarts the timer
                    // for another run.
                    iNote = 0;
                    iMeasure = 0;
                    timer.Stop();
                    timerState = false;

                    recordModel.Scores++;
                    // MissionItem is optional; when present, each finished run lowers RemainScores
                    // and refreshes the mission labels below.
                    if (MissionItem != null)
                        MissionItem.RemainScores--;

                    // This lambda and the one below capture the locals iMeasure and iNote, which
                    // are already 0 here, so they colour and scroll to the first measure.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        //显示倒数第一，正数第一个音符匹配完成颜色
                        (((scoreMeasures[iMeasure].noteItems[iNote].border.Content as Grid).Children[0] as Image))
                            .BackgroundColor = noteWaitColor;

                        if (MissionItem != null)
                        {
                            proBarMission.Progress = MissionItem.MissionProgress;
                            labMissionPercent.Text = MissionItem.MissionPercent;
                            labScorePercent.Text = MissionItem.MissionTimes;
                        }

                        //沙漏进度
                        linearGaugeFollowPractice.Value += 1;
                        // The range doubles once the count passes its end. For example, RangeEnd 4
                        // with Value 5 becomes 8.
                        if (linearGaugeFollowPractice.Value > linearGaugeFollowPractice.RangeEnd)
                            linearGaugeFollowPractice.RangeEnd = linearGaugeFollowPractice.RangeEnd * 2;

                        ScorePractiseDone();
                    });
                }

                // Makes the finished note's background and each cell of its grid transparent, then
                // scrolls to the measure the cursor now points to.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    //去掉刚匹配完成的颜色,显示下一小节第一个音符颜色
                    scoreMeasures[lastindexM].noteItems[lastindexN].border.BackgroundColor =
                        noteWaitColor.WithAlpha(0);
                    //文字音符
                    foreach (var item in (scoreMeasures[lastindexM].noteItems[lastindexN].border.Content as Grid)
                             .Children)
                        (item as Image).BackgroundColor = noteWaitColor.WithAlpha(0);
                    //页面跟随滚动
                    jpView.ScrollToMeasure(jpView.measureList.IndexOf(scoreMeasures[iMeasure]));
                });

                // Per-note state restarts for the next note; isMatch is cleared so the new note
                // needs its own match.
                indexduration = 0;
                matchduration = -1;
                indexMeasure = iMeasure;
                indexNote = iNote;
                isMatch = false;
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Handles one detected tone. Its MIDI number is compared with each note of the current chord,
    /// and one equal note counts as a match. Returns early when the cursor is out of range or the
    /// note is a rest, because rests are advanced by the tick method alone.
    /// </summary>
    private void ScorePractise(PitchDSP.ToneDetectedEventArg e)
    {
        try
        {
            //单个乐谱谱子
            if (scoreMeasures.Count == 0)
                return;
            if (indexMeasure >= scoreMeasures.Count)
                return;
            if (indexNote >= scoreMeasures[indexMeasure].noteItems.Count)
                return;
            if (scoreMeasures[indexMeasure].noteItems[indexNote].notes[0].Pitch == null)
                return;

            var ifMatch = false;
            // noteismatch runs parallel to notes, sharing its indexes.
            for (var i = 0; i < scoreMeasures[indexMeasure].noteItems[indexNote].notes.Count; i++)
            {
                var midi = NoteMIDIConvert.NoteInfoToMidi(
                    new NoteInfo(scoreMeasures[indexMeasure].noteItems[indexNote].notes[i]));
                if (e.Note == midi)
                {
                    scoreMeasures[indexMeasure].noteItems[indexNote].noteismatch[i] = true;
                    ifMatch = true;
                }
            }

            if (ifMatch)
            {
                // Only the first match of a note colours it, sets isMatch and clears every
                // noteismatch flag; later tones on the same note leave the colour alone.
                if (!isMatch)
                {
                    //匹配音符显示颜色，用此刻的音符（计时器可能先移到下一个音符）
                    int m = indexMeasure;
                    int n = indexNote;
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        scoreMeasures[m].noteItems[n].border.BackgroundColor = noteMatchColor;
                    });
                    isMatch = true;
                    for (var i = 0; i < scoreMeasures[indexMeasure].noteItems[indexNote].noteismatch.Count; i++)
                        scoreMeasures[indexMeasure].noteItems[indexNote].noteismatch[i] = false;
                }

                // While the timer is stopped in score practice, a match starts it and logs the
                // current measure's start time, so ticks begin with the first correct note.
                if (!timerState && isStartScorePractise)
                {
                    timer.Start();
                    timerState = true;
                    userVideoViewModel.AddMeasurePosition(jpView.measureList.IndexOf(scoreMeasures[indexMeasure]),
                        DateTime.Now);
                }
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Removes the wait-colour stroke from every note marked as suspended during the run, then
    /// shows the prize notice with 2000.
    /// </summary>
    private void ScorePractiseDone()
    {
        foreach (var scoreMeasure in scoreMeasures)
        foreach (var noteItem in scoreMeasure.noteItems)
            if (noteItem.border.Stroke.Equals(noteWaitColorBrush))
                noteItem.border.Stroke = noteWaitColor.WithAlpha(0);

        TextNotice(prize, 2000);
    }

    /// <summary>
    ///     速度滚动只更改文字显示，不触发事件
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void sliderTemple_ValueChanged(object sender, ValueChangedEventArgs e)
    {
        // During the drag only the header follows the slider: the tempo is stored and the header
        // view is rebuilt and swapped into cell (0, 0), while the timers keep their interval until
        // the drag completes.
        jpView.scoreHeadInfo.scoreTempo = (int)e.NewValue;
        gridScoreHead.Children.Remove(jpView.gvScoreHead);
        jpView.gvScoreHead = jpView.DrawScoreHead(jpView.scoreHeadInfo);
        gridScoreHead.Add(jpView.gvScoreHead, 0, 0);
    }

    /// <summary>
    ///     结束拖赖事件
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void sliderTemple_DragCompleted(object sender, EventArgs e)
    {
        jpView.scoreHeadInfo.scoreTempo = (int)sliderTemple.Value;
        // 60000 / tempo is one beat in milliseconds for a tempo in beats per minute; the tick
        // interval splits that beat by scoreDivision and noteProgressTicks. For example, tempo 60,
        // division 1 and 10 ticks give 1000 / 1 / 10 = 100.
        timer.Interval = 60000 / jpView.scoreHeadInfo.scoreTempo / jpView.scoreHeadInfo.scoreDivision / noteProgressTicks;
        // The metronome timer ticks once per beat.
        timerTempo.Interval = 60000 / jpView.scoreHeadInfo.scoreTempo;
    }

    /// <summary>
    /// Toggles audioPlayer between playing and stopped; with no player the tap does nothing.
    /// </summary>
    private void imageButtonPlay_Clicked(object sender, EventArgs e)
    {
        if (audioPlayer == null)
            return;
        if (audioPlayer.IsPlaying)
        {
            audioPlayer.Stop();
            return;
        }

        if (!audioPlayer.IsPlaying)
        {
            audioPlayer.Play();
            return;
        }
    }

    /// <summary>
    /// Stops any playing audio whichever way the play button is set.
    /// </summary>
    private void IsEnabledGridButton(bool isvisiable)
    {
        if (audioPlayer != null)
            audioPlayer.Stop();
        imageButtonPlay.IsEnabled = isvisiable;
    }

    /// <summary>
    /// Each Pressed/Released pair in this class enlarges its button to 1.5 times while held and
    /// restores it on release.
    /// </summary>
    private void imageButtonPlay_Pressed(object sender, EventArgs e)
    {
        imageButtonPlay.Scale = 1.5;
    }

    private void imageButtonPlay_Released(object sender, EventArgs e)
    {
        imageButtonPlay.Scale = 1;
    }

    private async void imgBtnBack_Clicked(object sender, EventArgs e)
    {
        // Navigates back one level in the Shell route stack.
        await Shell.Current.GoToAsync("..");
    }

    [Obsolete]
    private void imgBtnPrivate_Clicked(object sender, EventArgs e)
    {
        // Needs a signed-in local user and a loaded score. The flag is flipped, stored for that
        // user and score, and announced with the PrivateChange message to any subscriber.
        if (userViewModel == null || userViewModel.localUser == null)
            return;
        if (score == null)
            return;

        if (IsPrivate)
            IsPrivate = false;
        else
            IsPrivate = true;

        privateScoresViewModel.SetPrivate(userViewModel.localUser.Id, score.Id, IsPrivate);
        MessagingCenter.Send(this, "PrivateChange");
    }

    private void imgBtnPrivate_Pressed(object sender, EventArgs e)
    {
        imgBtnPrivate.Scale = 1.5;
    }

    private void imgBtnPrivate_Released(object sender, EventArgs e)
    {
        imgBtnPrivate.Scale = 1;
    }

    private void imgBtnBack_Pressed(object sender, EventArgs e)
    {
        imgBtnBack.Scale = 1.5;
    }

    private void imgBtnBack_Released(object sender, EventArgs e)
    {
        imgBtnBack.Scale = 1;
    }

    private void imgBtnTempo_Clicked(object sender, EventArgs e)
    {
        // StyleId holds the metronome's state, "0" off and "1" on; the interval is recomputed from
        // the current tempo on each start.
        if (imgBtnTempo.StyleId == "0")
        {
            imgBtnTempo.StyleId = "1";
            timerTempo.Interval = 60000 / jpView.scoreHeadInfo.scoreTempo;
            timerTempo.Start();
        }
        else
        {
            imgBtnTempo.StyleId = "0";
            timerTempo.Stop();
        }
    }

    private void imgBtnTempo_Pressed(object sender, EventArgs e)
    {
        imgBtnTempo.Scale = 1.5;
    }

    private void imgBtnTempo_Released(object sender, EventArgs e)
    {
        imgBtnTempo.Scale = 1;
    }

    private async void imgBtnVideo_Clicked(object sender, EventArgs e)
    {
        if (UserVideoItem == null)
            return;

        // Hiding shrinks the video over 300 and reopens audio input if practice is running. It
        // takes the jump-button grids out of their measures and re-enables measure taps.
        if (mediaElement.IsVisible)
        {
            mediaElement.Pause();
            await mediaElement.ScaleTo(0, 300);
            mediaElement.IsVisible = false;
            gridVideoControl.IsVisible = false;
            if (isStartMeasurePractise || isStartScorePractise)
            {
                AudioStreamOpen();
            }

            if (dicVideoForward != null && dicVideoForward.Count > 0)
            {
                foreach (var item in dicVideoForward)
                {
                    if (jpView.measureList[item.Key].gridNotes.Contains(item.Value))
                        jpView.measureList[item.Key].gridNotes.Remove(item.Value);
                }
            }

            // The measures can be tapped again only while the video is hidden.
            AddMeasureTapGestureRecognizers(jpView.measureList);
        }
        else
        {
            // Showing grows the video from scale 0 to 1 and disables measure taps. During practice
            // it also closes the audio stream.
            mediaElement.IsVisible = true;
            mediaElement.Scale = 0;
            await mediaElement.ScaleTo(1, 300);
            mediaElement.Play();
            gridVideoControl.IsVisible = true;
            RemoveMeasureTapGestureRecognizers(jpView.measureList);

            if (isStartMeasurePractise || isStartScorePractise)
            {
                //停止读取文件，否则内存将不断增加
                AudioStreamClose();
            }

            if (dicVideoForward != null && dicVideoForward.Count > 0)
            {
                foreach (var item in dicVideoForward)
                {
                    // Each dicVideoForward value is a grid of jump buttons keyed by index in
                    // jpView.measureList, spanning all columns of that measure's note grid.
                    item.Value.SetColumnSpan(item.Value, jpView.measureList[item.Key].gridNotes.ColumnDefinitions.Count);
                    jpView.measureList[item.Key].gridNotes.Add(item.Value);
                }

                if (isStartMeasurePractise || isStartScorePractise)
                {
                    // Seeks the video to the practice position. In score practice, indexOfChildren
                    // counts how often the current measure object occurs in scoreMeasures up to
                    // the cursor, minus one, to pick the button for this repeat. For example, [A,
                    // B, A] with indexMeasure 2 counts 2 and uses button 1. Measure practice uses
                    // button 0.
                    var indexKey = 0;
                    var indexOfChildren = 0;
                    if (isStartScorePractise)
                    {
                        indexKey = jpView.measureList.IndexOf(scoreMeasures[indexMeasure]);
                        var item = jpView.measureList[indexKey];
                        for (var i = 0; i <= indexMeasure; i++)
                            if (scoreMeasures[i] == item)
                                indexOfChildren++;
                        if (indexOfChildren > 0)
                            indexOfChildren--;
                    }
                    else if (isStartMeasurePractise)
                    {
                        indexKey = jpView.measureList.IndexOf(selectedMeasures[indexMeasure]);
                    }

                    if (dicVideoForward.ContainsKey(indexKey) && dicVideoForward[indexKey].Children.Count > indexOfChildren)
                    {
                        // The button's StyleId holds whole seconds to seek to; an empty one leaves
                        // the position unchanged.
                        var strStyleId = (dicVideoForward[indexKey].Children[indexOfChildren] as ImageButton).StyleId;
                        if (!string.IsNullOrEmpty(strStyleId))
                        {
                            var nSeek = Convert.ToInt32(strStyleId);
                            mediaElement.SeekTo(TimeSpan.FromSeconds(nSeek));
                        }
                    }
                }
            }
        }
    }

    private void imgBtnVideo_Pressed(object sender, EventArgs e)
    {
        imgBtnVideo.Scale = 1.5;
    }

    private void imgBtnVideo_Released(object sender, EventArgs e)
    {
        imgBtnVideo.Scale = 1;
    }

    private void mediaElement_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName == CommunityToolkit.Maui.Views.MediaElement.DurationProperty.PropertyName)
        {
            // Once the duration is known, the slider range becomes the length in seconds and the
            // thumb returns to 0.
            sliderVideo.Maximum = mediaElement.Duration.TotalSeconds;
            sliderVideo.Value = 0;
        }
    }

    private void mediaElement_PositionChanged(object sender, CommunityToolkit.Maui.Core.Primitives.MediaPositionChangedEventArgs e)
    {
        // Keeps the slider on the playback position.
        sliderVideo.Value = e.Position.TotalSeconds;
    }

    /// <summary>
    /// Together with DragStarted, playback pauses during a drag and resumes from where the thumb is
    /// dropped.
    /// </summary>
    private void sliderVideo_DragCompleted(object sender, EventArgs e)
    {
        var slider = sender as Slider;
        var value = slider.Value;
        mediaElement.SeekTo(TimeSpan.FromSeconds(value));
        mediaElement.Play();
    }

    private void sliderVideo_DragStarted(object sender, EventArgs e)
    {
        mediaElement.Pause();
    }

    private async void imgBtnStart_Clicked(object sender, EventArgs e)
    {
        // Without microphone permission nothing happens. Otherwise audio and the metronome stop,
        // and measure practice starts when measures are selected, or whole-score practice if not.
        var status = await CheckAndRequestMicrophonePermission();
        if (status != PermissionStatus.Granted)
            return;
        if (audioPlayer != null)
            audioPlayer.Stop();

        timerTempo.Stop();
        imgBtnTempo.StyleId = "0";

        if (isSelectedMeasures)
            GoMeasurePractise();
        else
            GoScorePractise();

        // The flags are read after the Go call. During practice the blind-practice switch is
        // locked, and the camera button is too when auto-record is checked; otherwise both are
        // unlocked.
        if (isStartMeasurePractise || isStartScorePractise)
        {
            switchBlindPractice.IsEnabled = false;
            if (chkboxCameraRecord.IsChecked)
                imgBtnCamera.IsEnabled = false;
        }
        else
        {
            switchBlindPractice.IsEnabled = true;
            imgBtnCamera.IsEnabled = true;
        }
    }

    private void imgBtnStart_Pressed(object sender, EventArgs e)
    {
        imgBtnStart.Scale = 1.5;
    }

    private void imgBtnStart_Released(object sender, EventArgs e)
    {
        imgBtnStart.Scale = 1;
    }

    private async void imgBtnCamera_Clicked(object sender, EventArgs e)
    {
        // cameraView.StyleId stores "open"/"close". Opening requires every permission from
        // RequestCameraPermissions, and the auto-record option appears only when no practice is
        // running. Closing hides that option and unchecks it.
        if (cameraView.StyleId == "close")
        {
            var permission = await RequestCameraPermissions();
            if (!permission) return;
            cameraView.IsVisible = true;
            toprightBtn.IsVisible = false;
            await cameraView.StartCameraAsync();
            cameraView.StyleId = "open";
            if (!(isStartScorePractise || isStartMeasurePractise))
                AutoCameraRecord.IsVisible = true;
        }
        else
        {
            await cameraView.StopCameraAsync();
            cameraView.StyleId = "close";
            cameraView.IsVisible = false;
            toprightBtn.IsVisible = true;
            AutoCameraRecord.IsVisible = false;
            chkboxCameraRecord.IsChecked = false;
        }
    }

    /// <summary>
    /// Checks camera, storage write and microphone in that order. For each one not granted, it
    /// shows an explanation popup and requests the permission. On refusal it alerts with a settings
    /// path and returns false without checking the rest. It returns true only when all three are
    /// granted.
    /// </summary>
    public async Task<bool> RequestCameraPermissions()
    {
        var statusString = "";
        if (await Permissions.CheckStatusAsync<Permissions.Camera>() != PermissionStatus.Granted)
        {
            var popup = new Popup();
            // The size is in device-independent units, pixels divided by density: 90% of width by
            // 20% of height. For example, 1080 × 2400 px at density 3 gives 324 × 160.
            popup.Size = new Microsoft.Maui.Graphics.Size(DeviceDisplay.MainDisplayInfo.Width /
                                                          DeviceDisplay.MainDisplayInfo.Density * 0.9,
                DeviceDisplay.MainDisplayInfo.Height / DeviceDisplay.MainDisplayInfo.Density * 0.2);
            popup.Color = Colors.White;
            popup.VerticalOptions = Microsoft.Maui.Primitives.LayoutAlignment.Center;
            popup.Content = new VerticalStackLayout
            {
                new Label
                {
                    Margin = new Thickness(20),
                    Text = "相机权限的使用说明",
                    FontAttributes = FontAttributes.Bold
                },
                new Label
                {
                    Margin = new Thickness(20, 0, 20, 0),
                    Text =
                        "我们将调用相机权限进行练琴视频录制。如用户第一次拒绝了权限的申请，后续可在设置中手动开启。"
                }
            };
            // Not awaited, because the task completes only when the popup closes; the request runs
            // while it is shown, and popup.Close dismisses it once the user answers.
            this.ShowPopupAsync(popup);
            var status = await Permissions.RequestAsync<Permissions.Camera>();
            popup.Close();
            if (status != PermissionStatus.Granted)
            {
                statusString = "没有照相机权限，请在[设置>应用>权限管理>照相机]添加使用权限";
                await DisplayAlert("通知", statusString, "确认");
                return false;
            }
        }

        // Same popup, request and refusal handling as for the camera, for storage write.
        if (await Permissions.CheckStatusAsync<Permissions.StorageWrite>() != PermissionStatus.Granted)
        {
            var popup = new Popup();
            popup.Size = new Microsoft.Maui.Graphics.Size(DeviceDisplay.MainDisplayInfo.Width /
                                                          DeviceDisplay.MainDisplayInfo.Density * 0.9,
                DeviceDisplay.MainDisplayInfo.Height / DeviceDisplay.MainDisplayInfo.Density * 0.2);
            popup.Color = Colors.White;
            popup.VerticalOptions = Microsoft.Maui.Primitives.LayoutAlignment.Center;
            popup.Content = new VerticalStackLayout
            {
                new Label
                {
                    Margin = new Thickness(20),
                    Text = "写入存储权限使用说明",
                    FontAttributes = FontAttributes.Bold
                },
                new Label
                {
                    Margin = new Thickness(20, 0, 20, 0),
                    Text =
                        "我们将录制视频于本地存储。如用户第一次拒绝了权限的申请，后续可在设置中手动开启。"
                }
            };
            this.ShowPopupAsync(popup);
            var status = await Permissions.RequestAsync<Permissions.StorageWrite>();
            popup.Close();
            if (status != PermissionStatus.Granted)
            {
                statusString = "没有存储写入权限，请在[设置>应用>权限管理>存储写入]添加使用权限";
                await DisplayAlert("通知", statusString, "确认");
                return false;
            }
        }

        // Same sequence again, for the microphone.
        if (await Permissions.CheckStatusAsync<Permissions.Microphone>() != PermissionStatus.Granted)
        {
            var popup = new Popup();
            popup.Size = new Microsoft.Maui.Graphics.Size(DeviceDisplay.MainDisplayInfo.Width /
                                                          DeviceDisplay.MainDisplayInfo.Density * 0.9,
                DeviceDisplay.MainDisplayInfo.Height / DeviceDisplay.MainDisplayInfo.Density * 0.2);
            popup.Color = Colors.White;
            popup.VerticalOptions = Microsoft.Maui.Primitives.LayoutAlignment.Center;
            popup.Content = new VerticalStackLayout
            {
                new Label
                {
                    Margin = new Thickness(20),
                    Text = "麦克风权限的使用说明",
                    FontAttributes = FontAttributes.Bold
                },
                new Label
                {
                    Margin = new Thickness(20, 0, 20, 0),
                    Text =
                        "我们将同步录制音视频文件。如用户第一次拒绝了权限的申请，后续可在设置中手动开启。"
                }
            };
            this.ShowPopupAsync(popup);
            var status = await Permissions.RequestAsync<Permissions.Microphone>();
            popup.Close();
            if (status != PermissionStatus.Granted)
            {
                statusString = "没有麦克风权限，请在[设置>应用>权限管理>麦克风]添加使用权限";
                await DisplayAlert("通知", statusString, "确认");
                return false;
            }
        }

        return true;
    }

    private void imgBtnCamera_Pressed(object sender, EventArgs e)
    {
        imgBtnCamera.Scale = 1.5;
    }

    private void imgBtnCamera_Released(object sender, EventArgs e)
    {
        imgBtnCamera.Scale = 1;
    }

    private void imgBtnVideoPlayOrPause_Clicked(object sender, EventArgs e)
    {
        // Paused resumes, Playing pauses, and Stopped restarts from 0; other states leave the
        // video as it is. The icon shows what the next tap will do.
        if (mediaElement.CurrentState == CommunityToolkit.Maui.Core.Primitives.MediaElementState.Paused)
        {
            mediaElement.Play();
            imgBtnVideoPlayOrPause.Source = ImageSource.FromFile("videopause.png");
        }
        else if (mediaElement.CurrentState == CommunityToolkit.Maui.Core.Primitives.MediaElementState.Playing)
        {
            mediaElement.Pause();
            imgBtnVideoPlayOrPause.Source = ImageSource.FromFile("videoplay.png");
        }
        else if (mediaElement.CurrentState == CommunityToolkit.Maui.Core.Primitives.MediaElementState.Stopped)
        {
            mediaElement.Stop();
            mediaElement.SeekTo(TimeSpan.FromSeconds(0));
            mediaElement.Play();
            imgBtnVideoPlayOrPause.Source = ImageSource.FromFile("videopause.png");
        }
    }

    private void imgBtnVideoPlayOrPause_Pressed(object sender, EventArgs e)
    {
        imgBtnVideoPlayOrPause.Scale = 1.5;
    }

    private void imgBtnVideoPlayOrPause_Released(object sender, EventArgs e)
    {
        imgBtnVideoPlayOrPause.Scale = 1;
    }

    /// <summary>
    /// Keeps the play/pause icon in step with every state change, including ones this button did
    /// not cause.
    /// </summary>
    private void mediaElement_StateChanged(object sender, CommunityToolkit.Maui.Core.Primitives.MediaStateChangedEventArgs e)
    {
        if (e.NewState == CommunityToolkit.Maui.Core.Primitives.MediaElementState.Playing)
        {
            imgBtnVideoPlayOrPause.Source = ImageSource.FromFile("videopause.png");
        }
        else if (e.NewState == CommunityToolkit.Maui.Core.Primitives.MediaElementState.Paused)
        {
            imgBtnVideoPlayOrPause.Source = ImageSource.FromFile("videoplay.png");
        }
        else if (e.NewState == CommunityToolkit.Maui.Core.Primitives.MediaElementState.Stopped)
        {
            imgBtnVideoPlayOrPause.Source = ImageSource.FromFile("videoplay.png");
        }
    }
}
