/*
 * Static colours and an audio threshold shared by the score page; the waiting-note brush is built
 * from the waiting colour.
 */
using CommunityToolkit.Maui.Views;

namespace cymeNo.Views;

/// <summary>
/// 练习乐谱的视图类，用于显示练习乐谱，并处理音频录制。
/// </summary>
public partial class ScorePage : ContentPage
{
    // 音频阈值
    private static double thresholdDB = 50.0;
    private static Color measureBorderColor = Colors.LightSkyBlue.WithAlpha(0.3f);
    private static Color noteMatchColor = Colors.GreenYellow.WithAlpha(0.8f);
    /// <summary>
    /// Static initializers run in textual order within this file, so this colour must stay above
    /// the brush that copies it.
    /// </summary>
    private static Color noteWaitColor = Colors.LightSeaGreen.WithAlpha(0.5f);

    // 待匹配的音符的画刷
    private static Brush noteWaitColorBrush = noteWaitColor;
}
