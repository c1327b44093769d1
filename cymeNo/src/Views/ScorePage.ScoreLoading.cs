/*
 * Loads a score when one is assigned, then lays out the page once the view model reports back.
 * OnScoreChanged starts the load and, for a logged-in user, looks up favourites.
 * JpView_ScoreLoaded then adds the head and body views and builds the full-score practice order.
 * It also applies any mission's tempo, measures and mode, fills the blind-practice counts and only
 * then wires the measure taps. Page lifecycle handlers all go through ClosePractise, so the
 * metronome and any running practice stop whenever the page is hidden or unloaded.
 */
using cymeNo.ViewModels;
using MusicXmlSchema;
using Plugin.Maui.Audio;

namespace cymeNo.Views;

/// <summary>
/// 练琴页面：加载曲谱并初始化练习状态，收藏，“咚”音频，小节选择，页面显示和关闭。
/// </summary>
public partial class ScorePage : ContentPage
{
    // 每个小节的点击选择手势
    private Dictionary<MeasureItem, TapGestureRecognizer> dicMeasureTaps = new Dictionary<MeasureItem, TapGestureRecognizer>();

    // 当前用户Id，未登录为null
    private string UserId => userViewModel?.localUser?.Id;

    // 曲谱是否已收藏，收藏按钮随之变化
    private bool IsPrivate
    {
        get => isprivate;
        set
        {
            isprivate = value;
            // The image is reassigned on every set, even when the value does not change.
            imgBtnPrivate.Source = ImageSource.FromFile(isprivate ? "scyes.png" : "scno.png");
        }
    }

    /// <summary>
    /// 曲谱变更：加载曲谱（本地缓存或ftp下载），读取用户收藏。
    /// </summary>
    private async void OnScoreChanged()
    {
        if (score == null)
            return;
        acIndicator.IsRunning = true;
        acIndicator.IsVisible = true;
        // The handler is subscribed before LoadScore, so a completion raised during the call is
        // not missed.
        jpView = new JPScoreViewModel(score.FileName, serializer);
        jpView.ScoreLoaded += JpView_ScoreLoaded;
        jpView.LoadScore();

        // Guests stop here, but the score load already started continues, and IsPrivate keeps its
        // previous value.
        if (userViewModel == null || userViewModel.localUser == null)
            return;
        privateScoresViewModel = new PrivateScoresViewModel(userViewModel.localUser.Id);
        await privateScoresViewModel.LoadPrivateScoresID();
        IsPrivate = privateScoresViewModel.privateScoresID.Contains(score.Id);
    }

    /// <summary>
    /// 曲谱加载完成：显示曲谱，初始化练习进度、速度、任务小节和练习方式。
    /// </summary>
    private void JpView_ScoreLoaded(object sender, string e)
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            acIndicator.IsRunning = false;
            acIndicator.IsVisible = false;
            // ScoreLoaded passes an empty string on success and an error message otherwise; on
            // error no views are added.
            if (e != "")
            {
                await DisplayAlert("错误", e, "OK");
                return;
            }
            gridScoreHead.Add(jpView.gvScoreHead, 0, 0);
            gridScore.Add(jpView.svScoreBody);
            // InitScoreMeasures must run before InitBlindPracticeNotes further down, which reads
            // scoreMeasures when no measure is selected.
            InitNoteProgress();
            InitScoreMeasures();

            bool blind = false;
            int tempo = jpView.scoreHeadInfo.scoreTempo;
            if (MissionItem != null)
            {
                // 任务：按任务的速度、小节和练习方式，显示任务进度
                if (MissionItem.Tempo > 0)
                    tempo = MissionItem.Tempo;
                blind = !string.IsNullOrEmpty(MissionItem.NeedNotes);
                if (MissionItem.DicNeedMeasures != null)
                {
                    foreach (var item in MissionItem.DicNeedMeasures)
                    {
                        // Mission keys are measure indexes into measureList; a key outside its
                        // range throws.
                        MeasureItem measure = jpView.measureList[Convert.ToInt32(item.Key)];
                        selectedMeasures.Add(measure);
                        measure.border.BackgroundColor = measureBorderColor;
                        // The remaining count replaces the measure label only when it is above
                        // zero.
                        if (MissionItem.DicRemainMeasures != null && MissionItem.DicRemainMeasures.TryGetValue(item.Key, out int remain) && remain > 0)
                            measure.labMeasure.Text = remain.ToString();
                    }
                }
                isSelectedMeasures = selectedMeasures.Count > 0;
                gridProMis.IsVisible = true;
                proBarMission.Progress = MissionItem.MissionProgress;
                labMissionPercent.Text = MissionItem.MissionPercent;
                labScorePercent.Text = MissionItem.MissionTimes;
            }
            IsBlindPractice = blind;
            switchBlindPractice.IsToggled = blind;
            InitBlindPracticeNotes();

            // 速度滑块重画曲头，并设置跟练和节拍器计时
            sliderTemple.Value = tempo;
            // Calling the drag handler directly applies the tempo as if the user had released the
            // slider.
            sliderTemple_DragCompleted(sliderTemple, EventArgs.Empty);

            AddMeasureTapGestureRecognizers(jpView.measureList);
            gridButton.IsVisible = true;
            toprightBtn.IsVisible = true;
        });
    }

    /// <summary>
    /// 整谱练习的小节顺序：反复记号内的小节再练一遍，第二遍跳过第一房子。
    /// </summary>
    private void InitScoreMeasures()
    {
        scoreMeasures = new List<MeasureItem>();
        // start is the first measure of the current repeat section, and startre and endre mark the
        // first ending. For example, take measures 0 to 5 with a forward repeat at 1, first ending
        // 3 to 4 and a backward repeat at 4. That yields 0,1,2,3,4,1,2,5.
        int start = 0, startre = -1, endre = -1;
        for (int i = 0; i < jpView.measureList.Count; i++)
        {
            scoreMeasures.Add(jpView.measureList[i]);
            foreach (var bar in jpView.measureList[i].measure.Barline)
            {
                if (bar.Ending != null && bar.Ending.Number == "1")
                {
                    if (bar.Ending.Type == StartStopDiscontinue.Start)
                        startre = i;
                    else
                        endre = i;
                }
                if (bar.Repeat == null)
                    continue;
                if (bar.Repeat.Direction == BackwardForward.Forward)
                {
                    start = i;
                    continue;
                }
                for (int j = start; j <= i; j++)
                {
                    // If no first ending was seen the whole section is replayed; if no stop was
                    // seen, endre stays -1 and nothing is skipped.
                    if (startre < 0 || j < startre || j > endre)
                        scoreMeasures.Add(jpView.measureList[j]);
                }
                // The markers reset after each backward repeat, so the next section begins after
                // it.
                start = i + 1;
                startre = -1;
                endre = -1;
            }
        }
    }

    /// <summary>
    /// 跟练计时：每个刻度推进当前音符的进度
    /// </summary>
    private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
        // Measure practice takes priority when both flags are set.
        if (isStartMeasurePractise)
            MeasurePractise();
        else if (isStartScorePractise)
            ScorePractise();
    }

    // 读取“咚”音频文件，节拍器和开始练习的倒数使用
    private async void LoadAudioPlayerDa()
    {
        // This is async void, so audioPlayerDa stays null until the file has been read.
        var stream = await FileSystem.OpenAppPackageFileAsync("da.wav");
        audioPlayerDa = AudioManager.Current.CreatePlayer(stream);
    }

    /// <summary>
    /// 关闭练习：停止节拍器；练习中则结束练习（停止录像和麦克风，显示小结，保存练习记录），否则关闭摄像头。
    /// </summary>
    private void ClosePractise()
    {
        timerTempo.Stop();
        // A StyleId of "0" marks the metronome button as off.
        imgBtnTempo.StyleId = "0";
        if (isStartMeasurePractise)
            GoMeasurePractise();
        else if (isStartScorePractise)
            GoScorePractise();
        else if (cameraView.StyleId != "close")
            imgBtnCamera_Clicked(imgBtnCamera, EventArgs.Empty);
        // Controls locked during practice are re-enabled on every path through this method.
        switchBlindPractice.IsEnabled = true;
        imgBtnCamera.IsEnabled = true;
    }

    private void ScorePage_Appearing(object sender, EventArgs e)
    {
        isUnloaded = false;
        DeviceDisplay.Current.KeepScreenOn = true;
    }

    private void ScorePage_Disappearing(object sender, EventArgs e)
    {
        DeviceDisplay.Current.KeepScreenOn = false;
        ClosePractise();
    }

    private void ScorePage_Unloaded(object sender, EventArgs e)
    {
        // The Resumed subscription checks isUnloaded, so the screen is not kept on after unload.
        isUnloaded = true;
        ClosePractise();
        timerForPra.Stop();
        mediaElement.Stop();
        // The platform handler is detached after playback stops.
        mediaElement.Handler?.DisconnectHandler();
    }

    /// <summary>
    /// 点击小节选中或取消练习小节；有选中小节时练习选中小节，否则练习整谱。练习中和任务的小节不能更改。
    /// </summary>
    private void AddMeasureTapGestureRecognizers(List<MeasureItem> measures)
    {
        foreach (var measure in measures)
        {
            // Already-wired measures are skipped, so repeated calls never stack handlers on one
            // border.
            if (dicMeasureTaps.ContainsKey(measure))
                continue;
            TapGestureRecognizer tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) =>
            {
                // Selection is locked while a mission is set or any practice is running.
                if (MissionItem != null || isStartMeasurePractise || isStartScorePractise)
                    return;
                // Remove returns true only for a selected measure, which is then deselected by
                // making its border transparent.
                if (selectedMeasures.Remove(measure))
                {
                    measure.border.BackgroundColor = measureBorderColor.WithAlpha(0);
                }
                else
                {
                    selectedMeasures.Add(measure);
                    // The selection is kept in score order; selecting measure 5 and then measure 2
                    // gives [2, 5].
                    selectedMeasures.Sort((a, b) => measures.IndexOf(a) - measures.IndexOf(b));
                    measure.border.BackgroundColor = measureBorderColor;
                }
                isSelectedMeasures = selectedMeasures.Count > 0;
                // The blind-practice counts are rebuilt from the new selection.
                InitBlindPracticeNotes();
            };
            measure.border.GestureRecognizers.Add(tap);
            dicMeasureTaps.Add(measure, tap);
        }
    }

    private void RemoveMeasureTapGestureRecognizers(List<MeasureItem> measures)
    {
        foreach (var measure in measures)
        {
            // Only recognizers this page added and recorded are removed.
            if (dicMeasureTaps.Remove(measure, out TapGestureRecognizer tap))
                measure.border.GestureRecognizers.Remove(tap);
        }
    }
}
