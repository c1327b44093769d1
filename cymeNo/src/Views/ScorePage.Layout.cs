/*
 * Builds the score page's whole interface in code. A white grid with two auto-sized rows above a
 * filling row layers the chart, gauge, video playback, camera and overlay views, and groups the
 * practice buttons and progress display. The chart data and the blind-practice switch are bound to
 * page properties, and control events are hooked to handlers elsewhere in the class.
 */
using AlohaKit.Controls;
using Camera.MAUI;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace cymeNo.Views;

public partial class ScorePage : ContentPage
{
    #region 界面控件
    private ScorePage thisView;
    private Grid grid;
    private MultiBarChart multiBarBlindPractic;
    private LinearGauge linearGaugeFollowPractice;
    private MediaElement mediaElement;
    private CameraView cameraView;
    private GraphicsView gvNotice;
    private Label labTime;
    private Grid gridScoreHead;
    private HorizontalStackLayout AutoCameraRecord;
    private Image imgcamerarecording;
    private CheckBox chkboxCameraRecord;
    private Label labCameraRecord;
    private HorizontalStackLayout toprightBtn;
    private ImageButton imgBtnVideo;
    private ImageButton imgBtnPrivate;
    private Grid gridVideoControl;
    private Slider sliderVideo;
    private ImageButton imgBtnVideoPlayOrPause;
    private Grid gridBtn;
    private Grid gridButton;
    /// <summary>
    /// Tempo slider accepts values from 1 to 210.
    /// </summary>
    private Slider sliderTemple;
    private ImageButton imgBtnTempo;
    private ImageButton imgBtnStart;
    private ImageButton imgBtnCamera;
    private ImageButton imageButtonPlay;
    private Switch switchBlindPractice;
    private Grid gridProMis;
    private ProgressBar proBarMission;
    private Label labMissionPercent;
    private Label labScorePercent;
    private ActivityIndicator acIndicator;
    private ImageButton imgBtnBack;
    private Grid gridScore;
    private GraphicsView gvPractiseSummary;
    private TapGestureRecognizer gvPractiseSummaryTapped;
    #endregion

    #region 页面布局
    /// <summary>
    /// Grid children are added in draw order, so later ones render on top; the practice-summary
    /// view spans all three rows and is added last, so it covers the whole page when visible.
    /// </summary>
    private void InitializeComponent()
    {
        Color accentColor = new Color(0f, 0.5921569f, 0.654902f, 1f);

        this.thisView = this;
        this.Title = "练琴";
        Shell.SetNavBarIsVisible(this, false);

        this.grid = new Grid { BackgroundColor = Colors.White };
        this.grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        this.grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        this.grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

        //练琴分数棒状图
        this.multiBarBlindPractic = new MultiBarChart
        {
            IsVisible = false,
            Margin = new Thickness(5, 0, 5, 0),
            AxisLinesColor = Colors.LightGray,
            HeightRequest = 300,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.Center,
        };
        Grid.SetRow(this.multiBarBlindPractic, 2);
        this.multiBarBlindPractic.SetValue(BaseChart.AxisLinesFontSizeProperty, 16f);
        this.multiBarBlindPractic.SetValue(BaseChart.AxisLinesStrokeSizeProperty, 0.9f);
        this.multiBarBlindPractic.SetValue(BaseChart.ChartMarginProperty, 8f);
        this.multiBarBlindPractic.SetBinding(MultiBarChart.ColumnNamesProperty, new Binding("ColumnNames", source: this));
        this.multiBarBlindPractic.SetValue(BaseChart.DisplayHorizontalAxisLinesProperty, true);
        this.multiBarBlindPractic.SetValue(BaseChart.DisplayVerticalAxisLinesProperty, false);
        this.multiBarBlindPractic.SetValue(BaseChart.EnableEntryAnimationsProperty, true);
        this.multiBarBlindPractic.SetBinding(MultiBarChart.EntriesProperty, new Binding("MultiSeriesChartCollection", source: this));
        this.multiBarBlindPractic.SetValue(BaseChart.FooterLabelsMarginProperty, 5f);
        this.multiBarBlindPractic.SetValue(BaseChart.FooterLabelsTextSizeProperty, 16f);
        this.multiBarBlindPractic.SetValue(BaseChart.FooterLabelsFontColorProperty, Colors.Blue);
        this.multiBarBlindPractic.SetValue(BaseChart.FontColorProperty, Colors.Blue);
        this.multiBarBlindPractic.SetValue(BaseChart.FontSizeProperty, 16f);
        this.multiBarBlindPractic.SetBinding(MultiBarChart.GroupStylesProperty, new Binding("MultiSeriesChartStyles", source: this));
        this.multiBarBlindPractic.SetValue(BaseChart.HeaderValuesMarginProperty, 0f);
        this.multiBarBlindPractic.SetValue(BaseChart.IsLabelTextTruncationEnabledProperty, true);
        this.multiBarBlindPractic.SetValue(BaseChart.PathsColorOpacityProperty, 0.3f);
        this.multiBarBlindPractic.SetValue(BaseChart.ReanimateOnPropertyChangedProperty, true);
        this.grid.Children.Add(this.multiBarBlindPractic);

        //跟练进度
        this.linearGaugeFollowPractice = new LinearGauge { IsVisible = false };
        Grid.SetRow(this.linearGaugeFollowPractice, 2);
        this.linearGaugeFollowPractice.SetValue(LinearGauge.RangeStartProperty, 0);
        this.linearGaugeFollowPractice.SetValue(LinearGauge.RangeEndProperty, 10);
        this.linearGaugeFollowPractice.SetValue(LinearGauge.ValueProperty, 0);
        this.grid.Children.Add(this.linearGaugeFollowPractice);

        //视频回放
        this.mediaElement = new MediaElement
        {
            ShouldShowPlaybackControls = false,
            IsVisible = false,
            Aspect = Aspect.AspectFill,
        };
        Grid.SetRowSpan(this.mediaElement, 3);
        this.mediaElement.PropertyChanged += this.mediaElement_PropertyChanged;
        this.mediaElement.PositionChanged += this.mediaElement_PositionChanged;
        this.mediaElement.StateChanged += this.mediaElement_StateChanged;
        this.grid.Children.Add(this.mediaElement);

        //摄像头
        this.cameraView = new CameraView
        {
            IsVisible = false,
            StyleId = "close",
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill,
        };
        Grid.SetRowSpan(this.cameraView, 3);
        this.grid.Children.Add(this.cameraView);

        this.gvNotice = new GraphicsView
        {
            IsVisible = true,
            VerticalOptions = LayoutOptions.Fill,
            HorizontalOptions = LayoutOptions.Fill,
        };
        Grid.SetRowSpan(this.gvNotice, 3);
        Grid.SetColumn(this.gvNotice, 0);
        this.grid.Children.Add(this.gvNotice);

        this.labTime = new Label
        {
            Text = "00:00",
            IsVisible = false,
            TextColor = Colors.Blue,
            VerticalOptions = LayoutOptions.End,
            HorizontalOptions = LayoutOptions.Center,
            Opacity = 0.8,
        };
        Grid.SetRow(this.labTime, 0);
        this.grid.Children.Add(this.labTime);

        this.gridScoreHead = new Grid { Margin = new Thickness(5, 0, 5, 0) };
        Grid.SetRow(this.gridScoreHead, 0);
        this.grid.Children.Add(this.gridScoreHead);

        //自动录制练习
        this.AutoCameraRecord = new HorizontalStackLayout
        {
            IsVisible = false,
            VerticalOptions = LayoutOptions.Start,
            HorizontalOptions = LayoutOptions.End,
            Margin = new Thickness(0, 0, 5, 0),
        };
        this.imgcamerarecording = new Image
        {
            Source = ImageSource.FromFile("camerarecording.png"),
            HeightRequest = 18,
            WidthRequest = 18,
            IsVisible = false,
        };
        this.AutoCameraRecord.Children.Add(this.imgcamerarecording);
        this.chkboxCameraRecord = new CheckBox { VerticalOptions = LayoutOptions.Center };
        this.AutoCameraRecord.Children.Add(this.chkboxCameraRecord);
        this.labCameraRecord = new Label
        {
            Text = "自动录制练习",
            TextColor = Colors.Blue,
            VerticalOptions = LayoutOptions.Center,
        };
        this.AutoCameraRecord.Children.Add(this.labCameraRecord);
        this.grid.Children.Add(this.AutoCameraRecord);

        //右上角按钮和视频控制条
        Grid gridTop = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto)),
            VerticalOptions = LayoutOptions.Start,
        };

        this.toprightBtn = new HorizontalStackLayout
        {
            IsVisible = false,
            VerticalOptions = LayoutOptions.Center,
            Margin = new Thickness(0, 0, 5, 0),
        };
        Grid.SetColumn(this.toprightBtn, 1);

        this.imgBtnVideo = new ImageButton
        {
            IsVisible = false,
            Source = ImageSource.FromFile("video.png"),
            HeightRequest = 30,
            WidthRequest = 30,
        };
        Grid.SetColumn(this.imgBtnVideo, 5);
        this.imgBtnVideo.Clicked += this.imgBtnVideo_Clicked;
        this.imgBtnVideo.Pressed += this.imgBtnVideo_Pressed;
        this.imgBtnVideo.Released += this.imgBtnVideo_Released;
        this.toprightBtn.Children.Add(this.imgBtnVideo);

        this.imgBtnPrivate = new ImageButton
        {
            Source = ImageSource.FromFile("scno.png"),
            HeightRequest = 30,
            WidthRequest = 30,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
        };
        Grid.SetColumn(this.imgBtnPrivate, 6);
        this.imgBtnPrivate.Clicked += this.imgBtnPrivate_Clicked;
        this.imgBtnPrivate.Pressed += this.imgBtnPrivate_Pressed;
        this.imgBtnPrivate.Released += this.imgBtnPrivate_Released;
        this.toprightBtn.Children.Add(this.imgBtnPrivate);
        gridTop.Children.Add(this.toprightBtn);

        this.gridVideoControl = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto)),
            VerticalOptions = LayoutOptions.Center,
            IsVisible = false,
        };
        this.sliderVideo = new Slider
        {
            Maximum = 100,
            Value = 50,
            Opacity = 0.6,
        };
        this.sliderVideo.DragCompleted += this.sliderVideo_DragCompleted;
        this.sliderVideo.DragStarted += this.sliderVideo_DragStarted;
        this.gridVideoControl.Children.Add(this.sliderVideo);

        this.imgBtnVideoPlayOrPause = new ImageButton
        {
            Source = ImageSource.FromFile("videopause.png"),
            HeightRequest = 30,
            WidthRequest = 30,
            Margin = new Thickness(5, 0, 5, 0),
        };
        Grid.SetColumn(this.imgBtnVideoPlayOrPause, 1);
        this.imgBtnVideoPlayOrPause.Clicked += this.imgBtnVideoPlayOrPause_Clicked;
        this.imgBtnVideoPlayOrPause.Pressed += this.imgBtnVideoPlayOrPause_Pressed;
        this.imgBtnVideoPlayOrPause.Released += this.imgBtnVideoPlayOrPause_Released;
        this.gridVideoControl.Children.Add(this.imgBtnVideoPlayOrPause);
        gridTop.Children.Add(this.gridVideoControl);
        this.grid.Children.Add(gridTop);

        //按钮面板
        this.gridBtn = new Grid { Margin = new Thickness(5, 5, 5, 5) };
        Grid.SetRow(this.gridBtn, 1);
        this.gridBtn.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        this.gridBtn.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        this.gridButton = new Grid
        {
            Margin = new Thickness(0, 0, 5, 0),
            IsVisible = false,
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(new GridLength(120)),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Auto)),
        };
        Grid.SetRow(this.gridButton, 0);

        //节拍器速度
        this.sliderTemple = new Slider
        {
            Maximum = 210,
            Minimum = 1,
            MaximumTrackColor = Colors.LightGray,
            MinimumTrackColor = Colors.LightGray,
            ThumbColor = accentColor,
        };
        Grid.SetColumn(this.sliderTemple, 0);
        this.sliderTemple.ValueChanged += this.sliderTemple_ValueChanged;
        this.sliderTemple.DragCompleted += this.sliderTemple_DragCompleted;
        this.gridButton.Children.Add(this.sliderTemple);

        this.imgBtnTempo = new ImageButton
        {
            HorizontalOptions = LayoutOptions.Center,
            Source = ImageSource.FromFile("metronome.png"),
            HeightRequest = 30,
            WidthRequest = 30,
            StyleId = "0",
        };
        Grid.SetColumn(this.imgBtnTempo, 1);
        this.imgBtnTempo.Clicked += this.imgBtnTempo_Clicked;
        this.imgBtnTempo.Pressed += this.imgBtnTempo_Pressed;
        this.imgBtnTempo.Released += this.imgBtnTempo_Released;
        this.gridButton.Children.Add(this.imgBtnTempo);

        this.imgBtnStart = new ImageButton
        {
            HorizontalOptions = LayoutOptions.Center,
            Source = ImageSource.FromFile("starthand.png"),
            HeightRequest = 30,
            WidthRequest = 30,
        };
        Grid.SetColumn(this.imgBtnStart, 2);
        this.imgBtnStart.Clicked += this.imgBtnStart_Clicked;
        this.imgBtnStart.Pressed += this.imgBtnStart_Pressed;
        this.imgBtnStart.Released += this.imgBtnStart_Released;
        this.gridButton.Children.Add(this.imgBtnStart);

        this.imgBtnCamera = new ImageButton
        {
            HorizontalOptions = LayoutOptions.Center,
            Source = ImageSource.FromFile("camera.png"),
            HeightRequest = 30,
            WidthRequest = 30,
        };
        Grid.SetColumn(this.imgBtnCamera, 3);
        this.imgBtnCamera.Clicked += this.imgBtnCamera_Clicked;
        this.imgBtnCamera.Pressed += this.imgBtnCamera_Pressed;
        this.imgBtnCamera.Released += this.imgBtnCamera_Released;
        this.gridButton.Children.Add(this.imgBtnCamera);

        this.imageButtonPlay = new ImageButton
        {
            IsVisible = false,
            HorizontalOptions = LayoutOptions.Center,
            Source = ImageSource.FromFile("play.png"),
            WidthRequest = 30,
            HeightRequest = 30,
            StyleId = "0",
            Aspect = Aspect.AspectFit,
        };
        Grid.SetColumn(this.imageButtonPlay, 4);
        this.imageButtonPlay.Clicked += this.imageButtonPlay_Clicked;
        this.imageButtonPlay.Pressed += this.imageButtonPlay_Pressed;
        this.imageButtonPlay.Released += this.imageButtonPlay_Released;
        this.gridButton.Children.Add(this.imageButtonPlay);

        Label labFollow = new Label
        {
            Text = "跟练",
            TextColor = Colors.Black,
            VerticalOptions = LayoutOptions.Center,
        };
        Grid.SetColumn(labFollow, 4);
        this.gridButton.Children.Add(labFollow);

        //盲练开关
        this.switchBlindPractice = new Switch
        {
            IsVisible = true,
            VerticalOptions = LayoutOptions.Center,
            ThumbColor = Colors.Blue,
        };
        Grid.SetColumn(this.switchBlindPractice, 5);
        this.switchBlindPractice.SetBinding(Switch.IsToggledProperty, new Binding("IsBlindPractice", source: this));
        this.gridButton.Children.Add(this.switchBlindPractice);

        Label labBlind = new Label
        {
            Text = "盲练",
            TextColor = Colors.Black,
            VerticalOptions = LayoutOptions.Center,
        };
        Grid.SetColumn(labBlind, 6);
        this.gridButton.Children.Add(labBlind);
        this.gridBtn.Children.Add(this.gridButton);

        //练习进度
        this.gridProMis = new Grid
        {
            IsVisible = false,
            ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Auto)),
        };
        Grid.SetRow(this.gridProMis, 1);
        this.proBarMission = new ProgressBar
        {
            Progress = 0,
            ProgressColor = accentColor,
        };
        this.gridProMis.Children.Add(this.proBarMission);
        this.labMissionPercent = new Label
        {
            Padding = new Thickness(5, 0, 5, 0),
            TextColor = accentColor,
        };
        Grid.SetColumn(this.labMissionPercent, 1);
        this.gridProMis.Children.Add(this.labMissionPercent);
        this.labScorePercent = new Label
        {
            Padding = new Thickness(0, 0, 5, 0),
            TextColor = accentColor,
        };
        Grid.SetColumn(this.labScorePercent, 2);
        this.gridProMis.Children.Add(this.labScorePercent);
        this.gridBtn.Children.Add(this.gridProMis);
        this.grid.Children.Add(this.gridBtn);

        this.acIndicator = new ActivityIndicator
        {
            IsVisible = false,
            IsRunning = false,
            Color = Colors.Gray,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
        };
        Grid.SetRow(this.acIndicator, 2);
        this.grid.Children.Add(this.acIndicator);

        //返回按钮
        this.imgBtnBack = new ImageButton
        {
            Source = ImageSource.FromFile("back.png"),
            Padding = new Thickness(0),
            HeightRequest = 30,
            WidthRequest = 30,
            VerticalOptions = LayoutOptions.Start,
            HorizontalOptions = LayoutOptions.Start,
        };
        Grid.SetRow(this.imgBtnBack, 0);
        this.imgBtnBack.Pressed += this.imgBtnBack_Pressed;
        this.imgBtnBack.Released += this.imgBtnBack_Released;
        this.imgBtnBack.Clicked += this.imgBtnBack_Clicked;
        this.grid.Children.Add(this.imgBtnBack);

        this.gridScore = new Grid { VerticalOptions = LayoutOptions.Fill };
        Grid.SetRow(this.gridScore, 2);
        this.grid.Children.Add(this.gridScore);

        //练习总结
        this.gvPractiseSummary = new GraphicsView
        {
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill,
            IsVisible = false,
        };
        Grid.SetRowSpan(this.gvPractiseSummary, 3);
        this.gvPractiseSummaryTapped = new TapGestureRecognizer();
        this.gvPractiseSummaryTapped.Tapped += this.gvPractiseSummaryTapped_Tapped;
        this.gvPractiseSummary.GestureRecognizers.Add(this.gvPractiseSummaryTapped);
        this.grid.Children.Add(this.gvPractiseSummary);

        this.Content = this.grid;
    }
    #endregion
}
