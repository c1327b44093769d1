/*
 * Lets a user pick an MP4 video, a score and a tempo, then turns the video into a processed copy
 * in the cache directory and plays it in the page's media element. Choosing a score goes through
 * Shell navigation: the select button clears SelectedScore and navigates away, and a score
 * delivered back through the query attribute fills the score entry. Picking a video already writes
 * a resolution-changed copy to the fixed cache file tvideo.mp4. Importing requires a video, a
 * score and a nonzero tempo, shows a screen capture while it works, and overwrites that same file
 * with a compressed version.
 */
using CommunityToolkit.Maui.Views;
using cymeNo.Models;
using cymeNo.Platforms.Android;
using cymeNo.ViewModels;

namespace cymeNo.Views;

[QueryPropertyAttribute(nameof(SelectedScore), nameof(SelectedScore))]
[QueryPropertyAttribute(nameof(userViewModel), "UserViewModel")]
[QueryPropertyAttribute(nameof(userVideoViewModel), "UserVideoViewModel")]
public partial class TeacherPickVideoPage : ContentPage
{
    /// <summary>
    /// Set through the "UserViewModel" query parameter; the setter assigns only when the reference
    /// differs.
    /// </summary>
    UserViewModel uvm;
    public UserViewModel userViewModel
    {
        get => uvm;
        set
        {
            if (uvm != value)
            {
                uvm = value;
            }
        }
    }

    UserVideoViewModel uvvm;
    public UserVideoViewModel userVideoViewModel
    {
        get => uvvm;
        set
        {
            if (uvvm != value)
            {
                uvvm = value;
            }
        }
    }

    Score selectedscore;
    public Score SelectedScore
    {
        get => selectedscore;
        set
        {
            // Assigning the same score again does nothing; assigning null clears the field but
            // leaves the entry text as it was, because the callback is skipped.
            if(selectedscore!=value)
            {
                selectedscore = value;
                if (selectedscore == null)
                    return;
                OnSelectedScore();
            }
        }
    }

    void OnSelectedScore()
    {
        if (SelectedScore == null)
            return;
        entrySelectedScore.Text = SelectedScore.Title;
    }

    public TeacherPickVideoPage()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Holds the last pick result; a cancelled or rejected pick sets it back to null, so import
    /// stays blocked until a valid video is picked.
    /// </summary>
    FileResult videofile;

    private async void btnImport_Clicked(object sender, EventArgs e)
    {

        if (videofile == null)
        {
            await DisplayAlert("提示", "请先选择视频", "确定");
            return;
        }
        if (SelectedScore == null)
        {
            await DisplayAlert("提示", "请选择对应琴谱", "确定");
            return;
        }
        // The cast truncates, so any slider value below 1, such as 0.6, counts as no tempo set.
        if ((int)(sliderTempo.Value) == 0)
        {
            await DisplayAlert("提示", "请设置弹奏速度", "确定");
            return;
        }
        labTip.Text = "正在处理";
        acInd.IsVisible = true;
        acInd.IsRunning=true;

        // The capture is shown in imgPickVideo while processing runs.
        var screenshot=await Screenshot.Default.CaptureAsync();
        var sst=await screenshot.OpenReadAsync();
        imgPickVideo.Source = ImageSource.FromStream(()=>sst);
        
        // Same path as in btnSelectVideo_Clicked, so the compressed output replaces the
        // resolution-changed copy; deleting first means the compressor starts from no existing
        // file.
        var filepath=Path.Combine(Microsoft.Maui.Storage.FileSystem.Current.CacheDirectory, "tvideo.mp4");
        if (File.Exists(filepath))
            File.Delete(filepath);

        var vc = new VideoCompressor(videofile.FullPath, filepath);
        vc.Compress();

        // The player and entry are pointed at the output only after Compress returns.
        mePickVideo.IsVisible = true;
        mePickVideo.Source = filepath;
        entrySelectedVideo.Text = filepath;
        labTip.Text = string.Empty;
        acInd.IsVisible = false;
        acInd.IsRunning = false;
    }

    /// <summary>
    /// Decodes the screenshot and writes it as a PNG under a new GUID name in the cache; the path
    /// is returned even when decoding gives null, in which case no file is created.
    /// </summary>
    async Task<string> CompressPhoto(IScreenshotResult result)
    {
        using var st = await result.OpenReadAsync();

        var _fileExtension = ".png";
        var _fileName = Guid.NewGuid().ToString() + _fileExtension;
        var _filePath = Path.Combine(FileSystem.Current.CacheDirectory, _fileName);

        var photo = Microsoft.Maui.Graphics.Platform.PlatformImage.FromStream(st);

        if (photo is not null)
        {
            using var mst = new MemoryStream();
            // The stream was read to its end by the decoding above: the decoded image is written.
            photo.Save(mst);

            using (FileStream outputFileStream = System.IO.File.Create(_filePath))
            {
                var arr = mst.ToArray();
                outputFileStream.Write(arr, 0, arr.Length);
            }
        }

        return _filePath;
    }

    private void btnSelectScore_Clicked(object sender, EventArgs e)
    {
        // Clearing first makes a later return of the same score instance count as a change, so the
        // entry is refilled.
        SelectedScore = null;
        Dictionary<string, object> ddic = new() { { "SelectedScore", SelectedScore } };
        Shell.Current.GoToAsync("scoresPage", animate: true, ddic);
    }
    async Task<FileResult> PickVideo()
    {
        var result = await MediaPicker.PickVideoAsync(new MediaPickerOptions() { Title = "请选择视频" });
        // A cancelled pick returns null with no alert.
        if (result != null)
        {
            // 检查所选文件是否是视频文件
            if (result.ContentType == "video/mp4" || result.ContentType == "mp4")
                return result;
            else
            {
                await DisplayAlert("视频类型错误", "请选择新的视频", "确定");
                return null;
            }
        }
        return null;
    }

    private void sliderTempo_ValueChanged(object sender, ValueChangedEventArgs e)
    {
        // The value is truncated for display, so 119.7 shows as "119".
        entryTempo.Text = ((int)e.NewValue).ToString();
    }

    private async void btnSelectVideo_Clicked(object sender, EventArgs e)
    {
        videofile = await PickVideo();
        if (videofile != null)
        {
            var filePath = Path.Combine(Microsoft.Maui.Storage.FileSystem.Current.CacheDirectory, "tvideo.mp4");
            if (File.Exists(filePath))
                File.Delete(filePath);

            // Reads the picked file's full path and writes to the cache path, which the player and
            // entry then use.
            var changer = new MediaCodecHelper.VideoResolutionChanger(videofile.FullPath, filePath);
            changer.PrepareChangeResolution();

            mePickVideo.IsVisible = true;
            mePickVideo.Source = filePath;
            entrySelectedVideo.Text = filePath;
        }
    }
}
