/*
 * Replays a recorded practice session. The page receives a UserVideo through a navigation query
 * and loads its score through JPScoreViewModel. Once the score is ready, it fills in the video
 * source and the saved practice summary. When the video reports its duration, the page fixes the
 * recording's start time, turns the stored measure and note-match strings into forward buttons and
 * a list of MINFO/NINFO entries, and starts playback. A timer then fills each note's small
 * progress images tick by tick, starting from video position updates, and the play, seek and tempo
 * controls stop and reset that replay cursor before jumping.
 */
using CommunityToolkit.Maui.Core.Primitives;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Layouts;
using cymeNo.Models;
using cymeNo.Services;
using cymeNo.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Xml.Serialization;

namespace cymeNo.Views;

[QueryProperty(nameof(UserVideoItem), nameof(UserVideoItem))]
public partial class UserVideoReviewPage : ContentPage
{

    private UserVideo uv;
    public UserVideo UserVideoItem
    {
        get => uv;
        set
        {
            // Stored before OnUserVideoChanged runs, since that method reads
            // UserVideoItem.ScoreFileName; assigning the item is what starts loading the page.
            uv = value;
            OnPropertyChanged(nameof(UserVideoItem));
            OnUserVideoChanged();
        }
    }

    private XmlSerializer serializer;
    private UserViewModel user;
    private JPScoreViewModel jpView;

    /// <summary>
    /// Measure index to the grid holding that measure's forward buttons, one column per recorded
    /// entry of that measure.
    /// </summary>
    private Dictionary<int, Grid> dicVideoForward;
    /// <summary>
    /// Number of progress images per score division unit; it is used both to build the images and
    /// to divide the timer interval, so the two stay in step.
    /// </summary>
    private const int noteProgressTicks = 4;
    private RecordItem? recordItem;

    private RecordItemService recordService;
    private UserVideoService userVideoService;

    /// <summary>
    /// Kept in a field so the confirm and cancel handlers can close the popup that
    /// toolAddComment_Clicked opened.
    /// </summary>
    private Popup popup;

    private System.Timers.Timer timerForReview;
    private System.Timers.Timer timerForVideo;
    /// <summary>
    /// One MINFO per run of consecutive note-match entries in the same measure, in recorded order;
    /// empty until LoadUserVideoReviewInfo fills it, which the stop and position handlers check.
    /// </summary>
    private List<MINFO> listReviewMeasure;

    /// <summary>
    /// Replay cursor: ticks counted in the current note, position in listReviewMeasure and note
    /// within that measure. The timer advances it on its own thread while the UI handlers read and
    /// reset it.
    /// </summary>
    private int indexduration;
    private int indexmeasure;
    private int indexnote;

    /// <summary>
    /// The match colour fills a whole note border; the wait colour fills progress images and
    /// outlines suspended notes. The wait colour with alpha zero is used to clear both.
    /// </summary>
    private static Color noteMatchColor = Colors.GreenYellow.WithAlpha(0.8f);
    private static Color noteWaitColor = Colors.LightSeaGreen.WithAlpha(0.5f);

    public UserVideoReviewPage(XmlSerializer ser, UserViewModel u)
    {
        InitializeComponent();
        serializer = ser;
        user = u;
        // Only teachers get an active comment button; the click handler checks the same flag
        // again.
        if (user.localUser.IsTeacher)
        {
            toolAddComment.Text = "点评";
            toolAddComment.IsEnabled = true;
        }
        else
        {
            toolAddComment.Text = "";
            toolAddComment.IsEnabled = false;
        }

        Unloaded += UserVideoReviewPage_Unloaded;

        recordService = new RecordItemService();
        userVideoService = new UserVideoService();

        // Created disabled; its interval is set once the score head supplies the division, and it
        // is started only from a video position update or the play button.
        timerForReview = new System.Timers.Timer();
        timerForReview.Enabled = false;
        timerForReview.Elapsed += TimerForReview_Elapsed;
        mediaElement.ShouldKeepScreenOn = true;

        listReviewMeasure = new List<MINFO>();
    }

    /// <summary>
    /// 当时间变化时的处理
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void TimerForReview_Elapsed(object? sender, ElapsedEventArgs e)
    {
        // Runs on a timer thread, so every view change is queued to the main thread. Each tick is
        // a quarter of a division unit: with noteduration 8, ticks 1 to 8 fill images 0 to 7.
        indexduration++;
        if (indexduration <= listReviewMeasure[indexmeasure].listN[indexnote].noteduration)
        {
            // Indices are copied into locals so the queued lambda colours this tick's note even if
            // later ticks move the cursor first.
            int mi = listReviewMeasure[indexmeasure].mindex;
            int ni = listReviewMeasure[indexmeasure].listN[indexnote].nindex;
            int d = indexduration;
            MainThread.BeginInvokeOnMainThread(() =>
            {
                (((jpView.measureList[mi].noteItems[ni].border.Content as Grid).Children[d - 1] as Image)).BackgroundColor = noteWaitColor;
            });
        }
        // matchduration is the tick at which the note was matched in practice; the whole border
        // then takes the match colour.
        if (indexduration == listReviewMeasure[indexmeasure].listN[indexnote].matchduration)
        {
            int mi = listReviewMeasure[indexmeasure].mindex;
            int ni = listReviewMeasure[indexmeasure].listN[indexnote].nindex;
            MainThread.BeginInvokeOnMainThread(() =>
            {
                jpView.measureList[mi].noteItems[ni].border.BackgroundColor = noteMatchColor;
            });
        }

        // fullduration is the number of ticks the note really took and can be larger than
        // noteduration; images stop filling at noteduration, but the note stays current until this
        // tick.
        if (indexduration >= listReviewMeasure[indexmeasure].listN[indexnote].fullduration)
        {
            int mi = listReviewMeasure[indexmeasure].mindex;
            int ni = listReviewMeasure[indexmeasure].listN[indexnote].nindex;
            // Advance the cursor to the next note, then to the next measure, wrapping to the first
            // entry after the last.
            indexduration = 0;
            indexnote++;
            if (indexnote >= listReviewMeasure[indexmeasure].listN.Count)
            {
                indexnote = 0;
                indexmeasure++;
            }
            if (indexmeasure >= listReviewMeasure.Count)
            {
                indexmeasure = 0;
            }
            // Landing back on (0, 0) means the replay has passed its last note, so the timer stops
            // and a later position update can start it again.
            if (indexmeasure == 0 && indexnote == 0)
            {
                timerForReview.Stop();
                timerForReview.Enabled = false;
            }
            // mi and ni still name the finished note, which is cleared; the scroll reads
            // indexmeasure when the lambda runs, so it follows the new current measure.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                jpView.measureList[mi].noteItems[ni].border.BackgroundColor = noteWaitColor.WithAlpha(0);
                foreach (var img in (jpView.measureList[mi].noteItems[ni].border.Content as Grid).Children)
                {
                    ((img as Image)).BackgroundColor = noteWaitColor.WithAlpha(0);
                }
                jpView.ScrollToMeasure(listReviewMeasure[indexmeasure].mindex);
            });
        }
    }

    /// <summary>
    /// 视频改变时处理
    /// </summary>
    private void OnUserVideoChanged()
    {
        // The busy indicator stays on until JpView_ScoreLoaded hides it; each item gets a new view
        // model, and the rest of the setup waits for its ScoreLoaded event.
        acIndicator.IsRunning = true;
        acIndicator.IsVisible = true;
        jpView = new JPScoreViewModel(UserVideoItem.ScoreFileName, serializer);
        jpView.ScoreLoaded += JpView_ScoreLoaded;
        jpView.LoadScore();
    }

    /// <summary>
    /// 离开当页面时处理
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void UserVideoReviewPage_Unloaded(object? sender, EventArgs e)
    {
        // mediaElement is set to null below, so a second unload does nothing.
        if (mediaElement != null)
        {
            mediaElement.ShouldKeepScreenOn = false;
            // The replay stops with the page; nothing is left to show it on.
            timerForReview.Stop();
            mediaElement.Stop();
            mediaElement.Handler?.DisconnectHandler();
            mediaElement = null;
        }
    }

    /// <summary>
    /// 乐曲加载完成计算加载出错误
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private async void JpView_ScoreLoaded(object? sender, string e)
    {
        // A non-empty string is the load error; the indicator keeps running and nothing else is
        // set up.
        if (e != "")
        {
            await DisplayAlert("错误", e, "OK");
            return;
        }
        acIndicator.IsRunning = false;
        acIndicator.IsVisible = false;
        gridScoreHead.Add(jpView.gvScoreHead, 0, 0);
        gridScore.Add(jpView.svScoreBody);
        // Progress images are built before the video source is set, because the duration change
        // that follows calls LoadUserVideoReviewInfo, which colours the first of them.
        InitNoteProgress();
        LoadUserVideo();
        // LoadUserRecord is async void and is not awaited, so the interval and tempo slider below
        // are set while it may still be fetching.
        LoadUserRecord();
        // Milliseconds per tick: 60000 / tempo is one beat, / division is one division unit, /
        // noteProgressTicks is one image. Tempo 75 and division 2 give 800, then 400, then 100 ms.
        timerForReview.Interval = 60000 / UserVideoItem.Tempo / jpView.scoreHeadInfo.scoreDivision / noteProgressTicks;
        // A changed value raises sliderTemple_ValueChanged, which redraws the score head with this
        // tempo.
        sliderTemple.Value = UserVideoItem.Tempo;
    }

    /// <summary>
    /// 初始化练习过程显示
    /// </summary>
    private void InitNoteProgress()
    {
        // noteProgressTicks表示每个最小刻度插入几个图标
        foreach (var m in jpView.measureList)
        {
            foreach (var n in m.noteItems)
            {
                // Image count per note is the first note's duration, cast to int, times
                // noteProgressTicks, so duration 2 gives 8 columns. The timer fills these by
                // index, so the count must match NINFO.noteduration, which uses the same formula.
                int dur = (int)n.notes[0].Duration * noteProgressTicks;
                Grid grid = new Grid();
                for (int j = 0; j < dur; j++)
                {
                    ColumnDefinition c = new ColumnDefinition();
                    c.Width = new GridLength(1, GridUnitType.Star);
                    grid.ColumnDefinitions.Add(c);
                    Image img = new Image();
                    // Each image goes into the column just added, so image k sits in column k.
                    grid.Add(img, grid.ColumnDefinitions.Count - 1);
                }
                // Replaces whatever the border held; the timer later colours this grid's images
                // and the border itself.
                n.border.Content = grid;
            }
        }
    }

    /// <summary>
    /// 加载用户练习数据，拖动进度条进度条，可以看到练习过程
    /// </summary>
    private async void LoadUserRecord()
    {
        // Any parse or index failure on the stored strings reaches the catch below and is shown in
        // an alert; labels already set stay as they are.
        try
        {
            // Each early return leaves the summary label unchanged.
            if (UserVideoItem == null)
            {
                return;
            }
            labTeacherComment.Text = UserVideoItem.TeacherComment;
            if (jpView == null)
            {
                return;
            }
            if (UserVideoItem.RecordItemId == null || UserVideoItem.RecordItemId == "")
            {
                return;
            }

            // A null result from the lookup means no summary is shown.
            recordItem = await recordService.GetUserRecordById(UserVideoItem.RecordItemId);
            if (recordItem == null)
            {
                return;
            }
            string measuredone = recordItem.MeasureDone;
            string notesuspend = recordItem.NoteSuspend;
            // 练习完成小节图标和背景颜色，练习暂停小节图标和背景颜色; an empty string draws nothing.
            foreach (string sd in measuredone.Split('|', StringSplitOptions.RemoveEmptyEntries))
            {
                // MeasureDone entries have the form measure:text; the text goes on the label of
                // that zero-based measure.
                var fsd = sd.Split(":");
                jpView.measureList[Convert.ToInt32(fsd[0])].labMeasure.Text = fsd[1];
            }

            // NoteSuspend entries have the form measure:note:count; each one sets the note's label
            // to the count, outlines it in the wait colour and adds the count to its measure's
            // total in msd.
            var fns = notesuspend.Split("|", StringSplitOptions.RemoveEmptyEntries);
            // 每个小节停顿数
            var msd = new Dictionary<int, int>();
            foreach (string ns in fns)
            {
                var fns1 = ns.Split(":");
                jpView.measureList[Convert.ToInt32(fns1[0])].noteItems[Convert.ToInt32(fns1[1])].labNote.Text = fns1[2];
                jpView.measureList[Convert.ToInt32(fns1[0])].noteItems[Convert.ToInt32(fns1[1])].border.Stroke = noteWaitColor;
                if (msd.ContainsKey(Convert.ToInt32(fns1[0])))
                {
                    msd[Convert.ToInt32(fns1[0])] += Convert.ToInt32(fns1[2]);
                }
                else
                {
                    msd.Add(Convert.ToInt32(fns1[0]), Convert.ToInt32(fns1[2]));
                }
            }
            // 最大停顿数
            int mm = msd.Count > 0 ? msd.Values.Max() : 0;
            // 最大停顿数对应的小节
            string mmms = "";
            // Collects every measure whose total equals the maximum, as one-based numbers joined
            // by 、. Example: 0:1:2|0:3:1|2:0:3 gives totals {0: 3, 2: 3}, maximum 3 and text 1、3.
            foreach (var k in msd)
            {
                if (k.Value == mm)
                {
                    if (mmms == "")
                    {
                        mmms = (k.Key + 1).ToString();
                    }
                    else
                    {
                        mmms += "、" + (k.Key + 1).ToString();
                    }
                }
            }
            labRecordSummary.Text = "练琴时间：" + recordItem.StartTime.ToString("yyyy/MM/dd HH:mm");
            labRecordSummary.Text += "\n有效练琴时长：" + ((int)recordItem.SpendSec).ToString() + "秒";
            labRecordSummary.Text += "\n练习小节：" + recordItem.Measures.ToString() + "个";
            labRecordSummary.Text += "\n练习音符：" + recordItem.Notes.ToString() + "个";
            labRecordSummary.Text += "\n练习停顿：" + recordItem.Suspends.ToString() + "次";
            // Share of notes without a pause, as a percentage rounded to one decimal: 40 notes and
            // 3 suspends give 37 / 40 * 100 = 92.5.
            var accurate = Math.Round((double)(recordItem.Notes - recordItem.Suspends) / (double)recordItem.Notes * 100, 1);
            labRecordSummary.Text += "\n练习准确率：" + accurate.ToString() + "%";
            // With no pauses no measure is named.
            if (mmms != "")
                labRecordSummary.Text += "\n其中第" + mmms + "小节停顿最多" + mm.ToString() + "次";
        }
        catch (Exception ex) { await DisplayAlert("错误", ex.Message, "OK"); }
    }

    /// <summary>
    /// 加载录像
    /// </summary>
    private void LoadUserVideo()
    {
        if (UserVideoItem == null)
        {
            return;
        }
        // Both branches use FullVideoUrl; the page continues from the duration change handler once
        // the media reports its length.
        if (UserVideoItem.IsUpload)
        {
            mediaElement.Source = UserVideoItem.FullVideoUrl;
        }
        else
        {
            mediaElement.Source = UserVideoItem.FullVideoUrl;
        }
    }

    /// <summary>
    /// 加载练习录像数据
    /// </summary>
    private void LoadUserVideoReviewInfo()
    {
        // Called from the duration change handler after RecordTime has been set, because every
        // offset below is measured from it.
        gridVideoControl.IsVisible = true;
        mediaElement.IsVisible = true;
        // 视频前跳按钮定位
        dicVideoForward = new Dictionary<int, Grid>();
        // MeasuresPosition entries have the form measure@time. A measure entered several times
        // gets several buttons, one column each, in entry order.
        if (UserVideoItem.MeasuresPosition != "")
        {
            var fmp = UserVideoItem.MeasuresPosition.Split('|');
            foreach (string fs in fmp)
            {
                var p = fs.Split("@");
                if (!dicVideoForward.ContainsKey(Convert.ToInt32(p[0])))
                {
                    Grid grid = new Grid();
                    grid.VerticalOptions = LayoutOptions.Start;
                    dicVideoForward.Add(Convert.ToInt32(p[0]), grid);
                }
                ColumnDefinition c = new ColumnDefinition();
                c.Width = new GridLength(1, GridUnitType.Star);
                dicVideoForward[Convert.ToInt32(p[0])].ColumnDefinitions.Add(c);
                ImageButton imgbtn = new ImageButton();
                imgbtn.Source = ImageSource.FromFile("forward.png");
                imgbtn.HeightRequest = 23;
                imgbtn.WidthRequest = 23;
                imgbtn.HorizontalOptions = LayoutOptions.Start;
                imgbtn.VerticalOptions = LayoutOptions.Center;
                // The button keeps its seek target in StyleId as whole milliseconds since
                // RecordTime, so an entry 5.5 s after RecordTime gives 5500.
                imgbtn.StyleId = Convert.ToInt32(new TimeSpan(Convert.ToDateTime(p[1]).Ticks - UserVideoItem.RecordTime.Ticks).TotalMilliseconds).ToString();
                imgbtn.Clicked += ImgFrowardButton_Clicked;
                imgbtn.Pressed += ImgFrowardButton_Pressed;
                imgbtn.Released += ImgFrowardButton_Released;
                dicVideoForward[Convert.ToInt32(p[0])].Add(imgbtn, dicVideoForward[Convert.ToInt32(p[0])].ColumnDefinitions.Count - 1);
            }
        }
        // Each button grid spans all note columns of its measure and is added on top of them.
        foreach (var kv in dicVideoForward)
        {
            kv.Value.SetColumnSpan(kv.Value, jpView.measureList[kv.Key].gridNotes.ColumnDefinitions.Count);
            jpView.measureList[kv.Key].gridNotes.Add(kv.Value);
            jpView.measureList[kv.Key].border.InputTransparent = true;
        }

        // NoteMatchPosition entries have the form measure:note@matchTicks:fullTicks. Consecutive
        // entries of the same measure share one MINFO; a later return to an earlier measure starts
        // a new one.
        if (UserVideoItem.NoteMatchPosition != "")
        {
            // 根据NoteMatch数据创建ReviewMeasure列表，辅助播放过程的练习时间同步
            MINFO? measureInfo = null;
            var fnp = UserVideoItem.NoteMatchPosition.Split('|');
            foreach (string fn in fnp)
            {
                var nnm = fn.Split("@");
                var mn = nnm[0].Split(":");
                var dur = nnm[1].Split(":");
                if (measureInfo == null || measureInfo.mindex != Convert.ToInt32(mn[0])) // 创建新的小节
                {
                    measureInfo = new MINFO();
                    measureInfo.mindex = Convert.ToInt32(mn[0]);
                    measureInfo.listN = new List<NINFO>();
                    listReviewMeasure.Add(measureInfo);
                }
                // 创建新的音符练习情况
                NINFO nInfo = new NINFO();
                nInfo.nindex = Convert.ToInt32(mn[1]);
                nInfo.matchduration = Convert.ToInt32(dur[0]);
                nInfo.fullduration = Convert.ToInt32(dur[1]);
                // Same formula as InitNoteProgress, so noteduration equals the number of images
                // the timer can fill.
                nInfo.noteduration = (int)jpView.measureList[measureInfo.mindex].noteItems[nInfo.nindex].notes[0].Duration * noteProgressTicks;
                measureInfo.listN.Add(nInfo);
            }
            // 计算小节和具体音符发生的时间
            var fm = UserVideoItem.MeasuresPosition.Split('|');
            // The j-th MINFO takes its start time from the j-th MeasuresPosition entry, so both
            // strings must list the same measure visits in the same order, with at least as many
            // measure entries.
            for (int j = 0; j < listReviewMeasure.Count; j++)
            {
                var p = fm[j].Split("@");
                listReviewMeasure[j].entertime = Convert.ToDateTime(p[1]);
                listReviewMeasure[j].startms = Convert.ToInt32(new TimeSpan(Convert.ToDateTime(p[1]).Ticks - UserVideoItem.RecordTime.Ticks).TotalMilliseconds);
            }
            // 开始练习，将第一个音符背景颜色设置为wait
            ((((jpView.measureList[listReviewMeasure[0].mindex].noteItems[listReviewMeasure[0].listN[0].nindex].border.Content as Grid).Children[0]) as Image)).BackgroundColor = noteWaitColor;
        }
    }

    /// <summary>
    /// 鼠标指针释放时处理
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ImgFrowardButton_Released(object sender, EventArgs e)
    {
        var img = (ImageButton)sender;
        img.Scale = 1;
    }

    /// <summary>
    /// 鼠标指针点击时处理
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ImgFrowardButton_Pressed(object sender, EventArgs e)
    {
        var img = (ImageButton)sender;
        // Pressed enlarges the button to 1.5 and Released restores it to 1, as press feedback.
        img.Scale = 1.5;
    }

    /// <summary>
    /// 停止练习时间
    /// </summary>
    private void StopTimerForReview()
    {
        // Returns if LoadUserVideoReviewInfo has built nothing, which also keeps the index lookups
        // below in range.
        if (listReviewMeasure == null || listReviewMeasure.Count == 0)
        {
            return;
        }
        timerForReview.Stop();
        timerForReview.Enabled = false;
        // Clears the colours of the note that was current when the timer stopped, then resets the
        // counters so the next position update restarts the replay at the start of a note.
        int mi = listReviewMeasure[indexmeasure].mindex;
        int ni = listReviewMeasure[indexmeasure].listN[indexnote].nindex;
        jpView.measureList[mi].noteItems[ni].border.BackgroundColor = noteWaitColor.WithAlpha(0);
        foreach (var img in (jpView.measureList[mi].noteItems[ni].border.Content as Grid).Children)
        {
            ((img as Image)).BackgroundColor = noteWaitColor.WithAlpha(0);
        }
        indexmeasure = 0;
        indexnote = 0;
        indexduration = 0;
    }

    /// <summary>
    /// 点击前跳按钮时处理
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ImgFrowardButton_Clicked(object sender, EventArgs e)
    {
        ImageButton btnsender = (ImageButton)sender;
        // The replay is reset first; after the seek, the position handler restarts it when the
        // position falls within the target measure's first second.
        StopTimerForReview();
        double pos = Convert.ToDouble(btnsender.StyleId);
        // When the video is not playing, it is stopped, seeked and played again.
        if (mediaElement.CurrentState == MediaElementState.Playing)
        {
            mediaElement.SeekTo(TimeSpan.FromMilliseconds(pos));
        }
        else
        {
            mediaElement.Stop();
            mediaElement.SeekTo(TimeSpan.FromMilliseconds(pos));
            mediaElement.Play();
        }
    }

    /// <summary>
    /// 视频长度属性发送改变时处理
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void mediaElement_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Duration is known only after the media has loaded, so this is where the review data is
        // built and playback starts.
        if (e.PropertyName == MediaElement.DurationProperty.PropertyName) 
        {
            // 视频播放长度发送变化
            sliderVideo.Maximum = mediaElement.Duration.TotalMilliseconds;
            sliderVideo.Value = 0;
            DateTime dt = UserVideoItem.EndTime;
            // The recording is taken to end at EndTime, so its start is EndTime minus the video
            // length; a 90 s video gives a RecordTime 90 s before EndTime.
            UserVideoItem.RecordTime = dt.AddMilliseconds(-mediaElement.Duration.TotalMilliseconds);
            LoadUserVideoReviewInfo();
            mediaElement.Play();
        }
    }

    /// <summary>
    /// 视频位置发送改变时处理
    /// 播放视频同时也播放练习过程
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void mediaElement_PositionChanged(object sender, MediaPositionChangedEventArgs e)
    {
        sliderVideo.Value = e.Position.TotalMilliseconds;
        // Only an idle timer is synchronised; once running, it moves through the following
        // measures without looking at the video position.
        if (listReviewMeasure != null && listReviewMeasure.Count > 0 && !timerForReview.Enabled)
        {
            // A measure matches while the position is within 1000 ms after its startms; with
            // startms 4000, positions 4000 to 4999 start the replay there. The loop runs from last
            // to first, so if several windows match, the lowest index is kept.
            for (int j = listReviewMeasure.Count - 1; j >= 0; j--)
            {
                if (e.Position.TotalMilliseconds >= listReviewMeasure[j].startms || 
                    e.Position.TotalMilliseconds >= listReviewMeasure[j].startms + 50)
                {
                    if (e.Position.TotalMilliseconds < listReviewMeasure[j].startms + 1000)
                    {
                        indexmeasure = j;
                        indexnote = 0;
                        timerForReview.Enabled = true;
                        timerForReview.Start();
                    }
                }
            }
        }
    }

    /// <summary>
    /// 视频播放状态改变时处理
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void mediaElement_StateChanged(object sender, MediaStateChangedEventArgs e)
    {
        // Keeps the play/pause icon in step with state changes from any source, including the
        // video reaching its end.
        if (e.NewState == MediaElementState.Playing)
        {
            imgBtnVideoPlayOrPause.Source = ImageSource.FromFile("videopause.png");
        }
        else if (e.NewState == MediaElementState.Paused )
        {
            imgBtnVideoPlayOrPause.Source = ImageSource.FromFile("videoplay.png");
        }
        else if (e.NewState == MediaElementState.Stopped)
        {
            imgBtnVideoPlayOrPause.Source = ImageSource.FromFile("videoplay.png");
        }
    }

    /// <summary>
    /// 视频播放暂停按钮按下时处理
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void imgBtnVideoPlayOrPause_Pressed(object sender, EventArgs e)
    {
        imgBtnVideoPlayOrPause.Scale = 1.5;
    }

    /// <summary>
    /// 视频播放暂停按钮释放时处理
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void imgBtnVideoPlayOrPause_Released(object sender, EventArgs e)
    {
        imgBtnVideoPlayOrPause.Scale = 1;
    }

    /// <summary>
    /// 视频播放暂停按钮点击时处理
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void imgBtnVideoPlayOrPause_Clicked(object sender, EventArgs e)
    {
        if (mediaElement.CurrentState == MediaElementState.Paused)
        {
            mediaElement.Play();
            imgBtnVideoPlayOrPause.Source = ImageSource.FromFile("videopause.png");
            // (0, 0, 0) is the idle state left by StopTimerForReview or by a finished replay, so in
            // that state the timer is left alone; on the first note it has ticks counted.
            if (indexmeasure != 0 || indexnote != 0 || indexduration != 0)
            {
                timerForReview.Start();
            }
        }
        else if (mediaElement.CurrentState == MediaElementState.Playing)
        {
            mediaElement.Pause();
            imgBtnVideoPlayOrPause.Source = ImageSource.FromFile("videoplay.png");
            // Pausing stops a replay in progress, so the replay resumes from the same tick
            // together with the video.
            if (indexmeasure != 0 || indexnote != 0 || indexduration != 0)
            {
                timerForReview.Stop();
            }
        }
        else if (mediaElement.CurrentState == MediaElementState.Stopped)
        {
            // Once the video has stopped, the button replays it from zero with the replay cursor
            // reset.
            StopTimerForReview();
            mediaElement.Stop();
            mediaElement.SeekTo(TimeSpan.FromSeconds(0));
            mediaElement.Play();
            imgBtnVideoPlayOrPause.Source = ImageSource.FromFile("videopause.png");
        }
    }

    /// <summary>
    /// 视频进度条滑动完成时处理
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void sliderVideo_DragCompleted(object sender, EventArgs e)
    {
        double d = ((Slider)sender).Value;
        // Clears the replay before seeking; playback then resumes, and the position handler picks
        // the replay up at the next measure start.
        StopTimerForReview();
        mediaElement.SeekTo(TimeSpan.FromMilliseconds(d));
        mediaElement.Play();
    }

    /// <summary>
    /// 视频进度条开始滑动时处理器
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void sliderVideo_DragStarted(object sender, EventArgs e)
    {
        // Pausing stops position updates from moving the slider while it is being dragged.
        mediaElement.Pause();
    }

    /// <summary>
    /// 改变速度进度条值改变时处理
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void sliderTemple_ValueChanged(object sender, ValueChangedEventArgs e)
    {
        // Fires on every value change, including the one set in JpView_ScoreLoaded; only the score
        // head is redrawn here, and timing waits for DragCompleted.
        jpView.scoreHeadInfo.scoreTempo = (int)e.NewValue;
        gridScoreHead.Children.Remove(jpView.gvScoreHead);
        jpView.gvScoreHead = jpView.DrawScoreHead(jpView.scoreHeadInfo);
        gridScoreHead.Add(jpView.gvScoreHead, 0, 0);
    }

    /// <summary>
    /// 改变速度进度条滑动完成处理
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void sliderTemple_DragCompleted(object sender, EventArgs e)
    {
        // Same formula as in JpView_ScoreLoaded, using the slider's tempo.
        timerForReview.Interval = 60000 / jpView.scoreHeadInfo.scoreTempo / jpView.scoreHeadInfo.scoreDivision / noteProgressTicks;
        // Playback speed is the ratio to the recorded tempo: recorded 60 and slider 90 give 1.5,
        // and the tick interval shortens by the same factor.
        mediaElement.Speed = sliderTemple.Value / (double)UserVideoItem.Tempo;
    }

    /// <summary>
    /// 改变速度进度条滑动开始处理
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void sliderTemple_DragStarted(object sender, EventArgs e)
    {
        // Stops and rewinds both the replay and the video; playback resumes only from the play
        // button, which treats the Stopped state as a restart from zero.
        StopTimerForReview();
        mediaElement.SeekTo(TimeSpan.FromSeconds(0));
        mediaElement.Stop();
    }

    /// <summary>
    /// 老师点评按钮点击时处理
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private async void toolAddComment_Clicked(object sender, EventArgs e)
    {
        // Requires an item and a teacher, matching the button state set in the constructor.
        if (UserVideoItem == null)
        {
            return;
        }
        if (user == null || !user.localUser.IsTeacher)
        {
            return;
        }

        popup = new CommunityToolkit.Maui.Views.Popup();
        // 80% of the display in device-independent units: 1080 px at density 2.75 is about 393
        // wide, which gives about 314.
        popup.Size = new Microsoft.Maui.Graphics.Size(
            DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density * 0.8,
            DeviceDisplay.Current.MainDisplayInfo.Height / DeviceDisplay.MainDisplayInfo.Density * 0.8);
        // Outside taps do not close it; the cancel and confirm buttons close it with false and
        // true, the result read below.
        popup.CanBeDismissedByTappingOutsideOfPopup = false;

        Grid gp = new Grid();
        gp.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
        gp.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
        gp.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

        Label txttitle = new Label();
        txttitle.HorizontalOptions = LayoutOptions.Center;
        txttitle.Text = "输入评语";
        gp.Add(txttitle, 0, 0);

        Editor edit = new Editor();
        edit.HorizontalOptions = LayoutOptions.Center;
        edit.Text = labTeacherComment.Text;
        edit.HorizontalOptions = LayoutOptions.Fill;
        edit.VerticalOptions = LayoutOptions.Fill;
        Border border = new Border();
        border.Stroke = Brush.Gold;
        border.Content = edit;
        gp.Add(border, 0, 1);

        Grid gp11 = new Grid();
        gp11.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
        gp11.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
        Button btncancel = new Button();
        btncancel.BackgroundColor = Color.FromRgb(0.0, 0.592, 0.655);
        btncancel.Text = "取消";
        btncancel.Clicked += BtnCancel_Clicked;
        gp11.Add(btncancel, 0, 0);

        Button btnconfirm = new Button();
        btnconfirm.BackgroundColor = Color.FromRgb(0.0, 0.592, 0.655);
        btnconfirm.Text = "确认";
        btnconfirm.Clicked += BtnConfirm_Clicked;
        gp11.Add(btnconfirm, 1, 0);

        gp.Add(gp11, 0, 2);
        popup.Content = gp;
        var result = await this.ShowPopupAsync(popup);
        // True comes from confirm; the edited text is then shown, stored on the item and sent
        // through UpdateUserVideo.
        if ((bool)result)
        {
            labTeacherComment.Text = edit.Text;
            UserVideoItem.TeacherComment = labTeacherComment.Text;
            await userVideoService.UpdateUserVideo(UserVideoItem);
        }
    }

    /// <summary>
    /// 关闭点评界面按钮点击时关闭popup窗口
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void BtnCancel_Clicked(object? sender, EventArgs e)
    {
        if (popup != null)
        {
            // Closing with false makes the awaited result in toolAddComment_Clicked skip saving.
            popup.Close(false);
        }
    }

    /// <summary>
    /// 乐谱显示不显示按钮点击时处理
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void toolDisplayScore_Clicked(object sender, EventArgs e)
    {
        // Score head and body are shown or hidden together.
        if (gridScore.IsVisible)
        {
            gridScore.IsVisible = false;
            gridScoreHead.IsVisible = false;
        }
        else
        {
            gridScore.IsVisible = true;
            gridScoreHead.IsVisible = true;
        }
    }

    /// <summary>
    /// 小结显示不显示按钮点击时处理
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void toolDisplaySummary_Clicked(object sender, EventArgs e)
    {
        if (gridSummary.IsVisible)
        {
            gridSummary.IsVisible = false;
        }
        else
        {
            gridSummary.IsVisible = true;
        }
    }

    /// <summary>
    /// 确认点评按钮点击时关闭popup窗口
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void BtnConfirm_Clicked(object? sender, EventArgs e)
    {
        if (popup != null)
        {
            // Closing with true makes toolAddComment_Clicked save the edited comment.
            popup.Close(true);
        }
    }
}
