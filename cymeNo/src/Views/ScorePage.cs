#define IMPORT_ALOHAKIT

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using Camera.MAUI;
using CommunityToolkit.Maui.Core.Primitives;
using CommunityToolkit.Maui.Views;
using MemoryStream = System.IO.MemoryStream;


using AlohaKit.Models;
#if IMPORT_ALOHAKIT
  using MultiBarChart = AlohaKit.Controls.MultiBarChart;
#endif

using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;

using MediaStream;
using cymeNo.Helper;
using cymeNo.Models;
using cymeNo.ViewModels;

using PitchDSP;

using Plugin.Maui.Audio;


namespace cymeNo.Views;

[QueryProperty(nameof(ScoreItem), "ScoreItem")]
[QueryProperty(nameof(MissionItem), "MissionItem")]
[QueryProperty(nameof(UserVideoItem), "UserVideoItem")]
public partial class ScorePage : ContentPage
{
    private Score score;
    private Mission mission;
    private UserVideo uv;
    private Dictionary<int, Grid> dicVideoForward;

    public Score ScoreItem
    {
        set
        {
            score = value;
            OnPropertyChanged(nameof(ScoreItem));
            OnScoreChanged();
        }

        get => score;
    }

    public Mission MissionItem
    {
        set
        {
            mission = value;
            // 自动配置Score
            Score s = new Score();
            s.FileName = mission.ScoreFileName;
            s.Id = mission.ScoreId;
            s.Title = mission.Name;
            ScoreItem = s;

            OnPropertyChanged(nameof(MissionItem));
        }
        get => mission;
    }

    public UserVideo UserVideoItem
    {
        set
        {
            uv = value;
            OnPropertyChanged(nameof(UserVideoItem));

            // 视频控件视频变更后,开启视频按钮,刷新视频快进控台
            OnUserVideoChanged();
        }

        get => uv;
    }

    private void OnUserVideoChanged()
    {
        if(UserVideoItem == null)
        {
            return;
        }

        // 点击视频按钮启动视频播放
        imgBtnVideo.IsVisible = true;

        // 视频控件视频变更后,开启视频按钮,刷新视频快进控台
        mediaElement.Source = UserVideoItem.FullVideoUrl;
        // 刷新视频快进控台
        dicVideoForward = new Dictionary<int, Grid>();

        if(UserVideoItem.MeasuresPosition != "")
        {
            string[] items = UserVideoItem.MeasuresPosition.Split('|');

            foreach (string item in items)
            {
                string[] ss = item.Split("@");
                if (!dicVideoForward.ContainsKey(Convert.ToInt32(ss[0])))
                {
                    Grid g = new Grid();
                    g.VerticalOptions = LayoutOptions.Start;
                    dicVideoForward.Add(Convert.ToInt32(ss[0]), g);
                }
                ColumnDefinition col = new ColumnDefinition();
                col.Width = new GridLength(1, GridUnitType.Star);
                dicVideoForward[Convert.ToInt32(ss[0])].ColumnDefinitions.Add(col);

                ImageButton imgBtnForwardBtn = new ImageButton();
                imgBtnForwardBtn.Source = ImageSource.FromFile("forward.png");
                imgBtnForwardBtn.HeightRequest = 23;
                imgBtnForwardBtn.WidthRequest = 23;
                imgBtnForwardBtn.HorizontalOptions = LayoutOptions.Start;
                imgBtnForwardBtn.VerticalOptions = LayoutOptions.Center;
                imgBtnForwardBtn.StyleId = Convert.ToInt32(new TimeSpan(Convert.ToDateTime(ss[1]).Ticks - UserVideoItem.RecordTime.Ticks).TotalSeconds).ToString();
                imgBtnForwardBtn.Clicked += ImgFrowardButton_Clicked;
                imgBtnForwardBtn.Pressed += ImgFrowardButton_Pressed;
                imgBtnForwardBtn.Released += ImgFrowardButton_Released;
                dicVideoForward[Convert.ToInt32(ss[0])].Add(imgBtnForwardBtn, dicVideoForward[Convert.ToInt32(ss[0])].ColumnDefinitions.Count - 1, 0);
            }
        }
    }

    private void ImgFrowardButton_Released(object sender, EventArgs e)
    {
        ImageButton img = (ImageButton)sender;
        img.Scale = 1;
    }

    private void ImgFrowardButton_Pressed(object sender, EventArgs e)
    {
        ImageButton img = (ImageButton)sender;
        img.Scale = 1.5;
    }

    private void ImgFrowardButton_Clicked(object sender, EventArgs e)
    {
        // 视频快进
        ImageButton img = (ImageButton)sender;
        int seconds = Convert.ToInt32(img.StyleId);
        mediaElement.SeekTo(TimeSpan.FromSeconds(Convert.ToDouble(seconds)));
        if (mediaElement.CurrentState != MediaElementState.Playing)
        {
            mediaElement.Play();
        }
    }

    public ObservableCollection<ChartItem> MultiSeriesChartCollection
    {
        get
        {
            return _multiSeriesCollection;
        }
        set
        {
            _multiSeriesCollection = value;
        }
    }

    public ObservableCollection<string> ColumnNames
    {
        get
        {
            return _columnNames;
        }
        set
        {
            _columnNames = value;
        }
    }

    public ObservableCollection<ChartGroupStyle> MultiSeriesChartStyles
    {
        get { return _groupsStyles; }
        set { _groupsStyles = value; }
    }

    public bool IsBlindPractice
    {
        get
        {
            return isblindpractice;
        }
        set
        {
            isblindpractice = value; 
            if (isblindpractice)
            {
                multiBarBlindPractic.IsVisible = true;
                linearGaugeFollowPractice.IsVisible = false;
            }
            else 
            {
                multiBarBlindPractic.IsVisible = false;
                linearGaugeFollowPractice.IsVisible = true;
            }
        }
    }

    // Explicitly define multiple groups/charts each with 1 bar as unique colors:
    private ObservableCollection<ChartItem> _multiSeriesCollection = new ObservableCollection<ChartItem>
    {
        new ChartItem() { Value = 10.0f, GroupId = 1, StyleId = 1, Label = "1"},
        new ChartItem() { Value = 0f, GroupId = 1, StyleId = 2, Label = "1"},

        new ChartItem() { Value = 10.0f, GroupId = 2, StyleId = 3, Label = "2"},
        new ChartItem() { Value = 0f, GroupId = 2, StyleId = 4, Label = "2"},

        new ChartItem() { Value = 10.0f, GroupId = 3, StyleId = 5, Label = "3"},
        new ChartItem() { Value = 0f, GroupId = 3, StyleId = 6, Label = "3"},

        new ChartItem() { Value = 10.0f, GroupId = 4, StyleId = 7, Label = "4"},
        new ChartItem() { Value = 0f, GroupId = 4, StyleId = 8, Label = "4"},

        new ChartItem() { Value = 10.0f, GroupId = 5, StyleId = 9, Label = "5"},
        new ChartItem() { Value = 0f, GroupId = 5, StyleId = 10, Label = "5"},

        new ChartItem() { Value = 10.0f, GroupId = 6, StyleId = 11, Label = "6"},
        new ChartItem() { Value = 0f, GroupId = 6, StyleId = 12, Label = "6"},


        new ChartItem() { Value = 10.0f, GroupId = 7, StyleId = 13, Label = "7"},
        new ChartItem() { Value = 0f, GroupId = 7, StyleId = 14, Label = "7"},

    };
    private ObservableCollection<string> _columnNames = new ObservableCollection<string>() { "1", "2", "3", "4", "5", "6", "7" };
    private ObservableCollection<ChartGroupStyle> _groupsStyles = new ObservableCollection<ChartGroupStyle>
    {
        new ChartGroupStyle { Id = 1, BackgroundColor = Colors.Red.WithAlpha(0.3f) },
        new ChartGroupStyle { Id = 2, BackgroundColor = Colors.Red.WithAlpha(0.6f) },

        new ChartGroupStyle { Id = 3, BackgroundColor = Colors.Orange.WithAlpha(0.3f) },
        new ChartGroupStyle { Id = 4, BackgroundColor = Colors.Orange.WithAlpha(0.6f) },

        new ChartGroupStyle { Id = 5, BackgroundColor = Colors.Yellow.WithAlpha(0.3f) },
        new ChartGroupStyle { Id = 6, BackgroundColor = Colors.Yellow.WithAlpha(0.6f) },

        new ChartGroupStyle { Id = 7, BackgroundColor = Colors.Green.WithAlpha(0.3f) },
        new ChartGroupStyle { Id = 8, BackgroundColor = Colors.Green.WithAlpha(0.6f) },

        new ChartGroupStyle { Id = 9, BackgroundColor = Colors.Blue.WithAlpha(0.3f) },
        new ChartGroupStyle { Id = 10, BackgroundColor = Colors.Blue.WithAlpha(0.6f) },

        new ChartGroupStyle { Id = 11, BackgroundColor = Colors.Indigo.WithAlpha(0.3f) },
        new ChartGroupStyle { Id = 12, BackgroundColor = Colors.Indigo.WithAlpha(0.6f) },

        new ChartGroupStyle { Id = 13, BackgroundColor =  Colors.Purple.WithAlpha(0.3f) },
        new ChartGroupStyle { Id = 14, BackgroundColor = Colors.Purple.WithAlpha(0.6f) },
    };
    private int bufferMilliSeconds = 50;
    private int sampleRate = 24000;
    private int minFreq = 20;
    private int maxFreq = 5_000;
    private int bitPerSample = 16;
    private int micChannels = 1;
    private double dA4Freq = 440.0;

    private List<MeasureItem> selectedMeasures = new List<MeasureItem>();
    private List<MeasureItem> scoreMeasures = new List<MeasureItem>();

    private string prize = "👍";
    // 盲视奏各种音素相应的播放行数
    Dictionary<int,int> dicBlindPracticNotes = new Dictionary<int, int>();

    private int noteProgressTicks = 4;

    private RecordViewModel recordModel;
    private IAudioPlayer audioPlayerDa;
    private UserViewModel userViewModel;
    private PrivateScoresViewModel privateScoresViewModel;
    private UserVideoViewModel userVideoViewModel;
    private System.Xml.Serialization.XmlSerializer serializer;
    private bool isblindpractice;
    private bool isUnloaded;
    private bool isprivate;
    private ToneDetectedEventArg peakTone;
    private ToneDetectedEventArg lastTone;
    private bool getTopTone;
    private int indexduration;

    public ScorePage(UserViewModel u, System.Xml.Serialization.XmlSerializer xmlSerializer)
    {
        InitializeComponent();
        userViewModel = u;
        serializer = xmlSerializer;
        userVideoViewModel = new UserVideoViewModel();

        timer = new System.Timers.Timer();
        timerState = false;
        timer.Elapsed += Timer_Elapsed;
        timerTempo = new System.Timers.Timer();
        timerTempo.Elapsed += TimerTempo_Elapsed;

        timerForPra = new System.Timers.Timer();
        timerForPra.Interval = 1000;
        timerForPra.Elapsed += TimerForPra_Elapsed;
        Unloaded += ScorePage_Unloaded;

        Disappearing += ScorePage_Disappearing;
        Appearing += ScorePage_Appearing;

        // 检测摄像头和麦克风是否加载成功的方法
        cameraView.CamerasLoaded += CameraView_CamerasLoaded;
        cameraView.MicrophonesLoaded += CameraView_MicrophonesLoaded;

        TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
        tapGestureRecognizer.Tapped += TapLabCameraRecord_Tapped;
        labCameraRecord.GestureRecognizers.Add(tapGestureRecognizer);

        linearGaugeFollowPractice.Background = new LinearGradientBrush
        {
            StartPoint = new Point(0, 1),
            EndPoint = new Point(0, 0),
            GradientStops = new GradientStopCollection
            {
                new GradientStop{Color = ColorHelper.GetColorFromString("#DD5E89").WithAlpha(0.3f),Offset = 0f },
                new GradientStop{Color = ColorHelper.GetColorFromString("#F7BB97").WithAlpha(0.3f),Offset = 1f}
            }
        };

        multiBarBlindPractic.FontColor = Colors.Blue.WithAlpha(0.3f);
        multiBarBlindPractic.FooterLabelsFontColor = Colors.Blue.WithAlpha(0.3f);

        // 读取用户本地设置的噪声分贝门限值
        if (userViewModel != null && userViewModel.localUser != null)
        {
            thresholdDB = userViewModel.localUser.NoiseThreshold;
        }

        // 读取“咚”音频文件
        LoadAudioPlayerDa();

        MessagingCenter.Subscribe<App>(this, "Stoppped", (sender) =>
        {
            DeviceDisplay.Current.KeepScreenOn = false;
            // 页面最前端切换，关闭练习
            ClosePractise();
        });

        this.isUnloaded = false;
        MessagingCenter.Subscribe<App>(this, "Resumed", (sender) =>
        {
            if (!isUnloaded)
            {
                DeviceDisplay.Current.KeepScreenOn = true;
            }
        });
    }

    private void TapLabCameraRecord_Tapped(object sender, TappedEventArgs e)
    {
        if (chkboxCameraRecord.IsChecked)
        {
            chkboxCameraRecord.IsChecked = false;
        }
        else
        {
            chkboxCameraRecord.IsChecked = true;
        }
    }

    private void InitBlindPracticeNotes()
    {
        dicBlindPracticNotes.Clear();

        // 清空各音级的统计值
        foreach (var item in _multiSeriesCollection)
        {
            item.Value = 0f;
        }

        if (!isSelectedMeasures)
        {
            if(scoreMeasures.Count ==0)
            {
                return;
            }

            foreach (var m in scoreMeasures)
            {
                foreach (var n in m.noteItems)
                {
                    if(n.notes.Count > 0)
                    {
                        // 和弦情况下，以和弦的最高音作为记录
                        int highestPitch = -1;
                        foreach (var item in n.notes)
                        {
                            if (item.Pitch == null)
                            {
                                continue;
                            }
                            if (highestPitch == -1)
                            {
                                highestPitch = NoteMIDIConvert.NoteInfoToMidi(new NoteInfo(item));
                            }
                            else if(NoteMIDIConvert.NoteInfoToMidi(new NoteInfo(item)) > highestPitch)
                            {
                                highestPitch = NoteMIDIConvert.NoteInfoToMidi(new NoteInfo(item));
                            }
                        }
                        if(highestPitch>=0)
                        {
                            if (dicBlindPracticNotes.Keys.Contains(highestPitch))
                            {
                                dicBlindPracticNotes[highestPitch]++;
                            }
                            else
                            {
                                dicBlindPracticNotes.Add(highestPitch, 1);
                            }
                        }
                    }
                    
                }

            }
        }
        else
        {
            if (selectedMeasures.Count == 0)
            {
                return;
            }

            foreach (var m in selectedMeasures)
            {
                foreach (var n in m.noteItems)
                {
                    foreach (var item in n.notes)
                    {
                        if (item.Pitch == null)
                        {
                            continue;
                        }
                        int pitchEvent = NoteMIDIConvert.NoteInfoToMidi(new NoteInfo(item));
                        if (dicBlindPracticNotes.Keys.Contains(pitchEvent))
                        {
                            dicBlindPracticNotes[pitchEvent]++;
                        }
                        else
                        {
                            dicBlindPracticNotes.Add(pitchEvent, 1);
                        }
                    }
                }

            }
        }
        if(dicBlindPracticNotes.Count > 0)
        {
            foreach (var n in dicBlindPracticNotes.Keys)
            {
                string sStep =  NoteMIDIConvert.GetJPCKeyStep(NoteMIDIConvert.GetJPCKeyNote(n,jpView.GetKeyFromFifths(jpView.scoreHeadInfo.scoreKeyFifths)).Step);
                
                if (sStep == "1")
                {
                    MultiSeriesChartCollection[0].Value += dicBlindPracticNotes[n];
                }
                else if (sStep == "2")
                {
                    MultiSeriesChartCollection[2].Value += dicBlindPracticNotes[n];
                }
                else if (sStep == "3")
                {
                    MultiSeriesChartCollection[4].Value += dicBlindPracticNotes[n];
                }
                else if (sStep == "4")
                {
                    MultiSeriesChartCollection[6].Value += dicBlindPracticNotes[n];
                }
                else if (sStep == "5")
                {
                    MultiSeriesChartCollection[8].Value += dicBlindPracticNotes[n];
                }
                else if (sStep == "6")
                {
                    MultiSeriesChartCollection[10].Value += dicBlindPracticNotes[n];
                }
                else if (sStep == "7")
                {
                    MultiSeriesChartCollection[12].Value += dicBlindPracticNotes[n];
                }
            }
        }
    }

    private void CameraView_MicrophonesLoaded(object sender, EventArgs e)
    {
        if (cameraView.NumMicrophonesDetected > 0)
        {
            cameraView.Microphone = cameraView.Microphones[0];
        }
    }

    private void CameraView_CamerasLoaded(object sender, EventArgs e)
    {
        if (cameraView.Cameras.Count > 0)
		{
			if (cameraView.Cameras.Count > 1)
			{
				foreach (var camera in cameraView.Cameras)
				{
                    if(camera.Position == CameraPosition.Front)
                    {
                        cameraView.Camera = camera;
                    }
                }
			}
			else
			{
				cameraView.Camera = cameraView.Cameras.First();
			}

            cameraView.MirroredImage = true;
        }
    }

    #region 练习时长

    private int totalSec;

    private void TimerForPra_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
        totalSec++;
        int totalSeconds = totalSec;
        int h = totalSeconds % 3600;
        int m = h / 60;
        int s = h % 60;

        MainThread.BeginInvokeOnMainThread(() =>
        {
            if (labTime.Text.Contains("正在压缩视频"))
            {
                if (labTime.Text.Length < 12)
                {
                    labTime.Text += ".";
                }
                else
                {
                    labTime.Text = "正在压缩视频";
                }
            }
            else
            {
                labTime.Text = string.Format("{0:00}:{1:00}:{2:00}", totalSeconds / 3600,m, s);
            }

        });
    }

    private void ShowPractiseTime(bool isShow)
    {
        if (isShow)
        {
            totalSec = 0;
            labTime.Text = "";
            labTime.IsVisible = true;
            timerForPra.Enabled = true;
        }
        else
        {
            timerForPra.Enabled = false;
            labTime.IsVisible = false;
            totalSec = 0;
            labTime.Text = "";
        }
    }

    #endregion



    private void TimerTempo_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
        audioPlayerDa.Play();
    }

    #region 练习波谱图构造

    private int indexNote = 0;
    private int indexMeasure = 0; // 曲谱小节下标

    private System.Timers.Timer timer;
    private bool timerState;
    private PitchAnalysis? pitchAnalysis;

    private bool bIsWaveIn = false;
    private SoundStream? soundStream;

    private bool isStartMeasurePractise = false;
    private bool isSelectedMeasures = false;

    private System.Timers.Timer? timerTempo;
    private System.Timers.Timer? timerForPra;

    private double volumeBaseline = thresholdDB;

    private bool isStartScorePractise = false;
    private bool isMatch = false;
    private int matchduration = -1;

    private JPScoreViewModel jpView;
    private IAudioPlayer audioPlayer;

    #endregion

}
