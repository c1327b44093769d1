/*
 * A practice video that is both a SQLite row and a bindable UI item. IsUpload decides how the
 * stored relative paths resolve: uploaded videos point to the file server, local ones to the app
 * data folder. Derived properties compute duration and display size from the stored times and byte
 * count. Properties marked [Ignore] hold UI-only state such as progress and the upload spinner, so
 * they never become columns. Setters raise PropertyChanged so bound list items refresh in place.
 */
using cymeNo.Helper;
using SQLite;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace cymeNo.Models;

/// <summary>
/// 练琴视频（本地未上传的保存在SQLite表里）
/// </summary>
public class UserVideo : INotifyPropertyChanged
{
    /// <summary>
    /// 主键
    /// </summary>
    [PrimaryKey]
    public string Id { get; set; }
    public string UserId { get; set; }
    /// <summary>
    /// 学生姓名（服务器填写）
    /// </summary>
    public string UserName { get; set; }
    public string ScoreId { get; set; }
    public string ScoreName { get; set; }
    public string ScoreFileName { get; set; }
    public int Tempo { get; set; }
    /// <summary>
    /// 对应的练琴记录id
    /// </summary>
    public string RecordItemId { get; set; }
    /// <summary>
    /// 小节位置 小节@yyyy-MM-dd HH:mm:ss.fff|...
    /// </summary>
    public string MeasuresPosition { get; set; } = "";
    /// <summary>
    /// 音符匹配 小节:音符@匹配时长:全长|...
    /// </summary>
    public string NoteMatchPosition { get; set; } = "";
    /// <summary>
    /// 本地时是文件名，上传后是 /video/{UserId}/文件名
    /// </summary>
    public string VideoUrl { get; set; } = "";
    /// <summary>
    /// 截图，规则同 VideoUrl
    /// </summary>
    public string VideoSnapUrl { get; set; } = "";
    public DateTime RecordTime { get; set; }
    public DateTime EndTime { get; set; }
    /// <summary>
    /// 文件大小（字节）
    /// </summary>
    public long VideoLength { get; set; }

    /// <summary>
    /// The backing field of IsUpload; FullPath reads the property, which returns this field.
    /// </summary>
    private bool isUpload;
    /// <summary>
    /// 是否已上传
    /// </summary>
    public bool IsUpload
    {
        get
        {
            return isUpload;
        }
        set
        {
            isUpload = value;
            OnPropertyChanged(nameof(IsUpload));
            // imgBtnUploadSource is computed from IsUpload, so a change must be announced for it
            // too, or the upload icon would not switch.
            OnPropertyChanged(nameof(imgBtnUploadSource));
        }
    }
    /// <summary>
    /// 老师点评
    /// </summary>
    public string TeacherComment { get; set; }

    /// <summary>
    /// 视频的完整路径：已上传的是服务器地址，未上传的是本机 AppData 里的文件
    /// </summary>
    public string FullVideoUrl
    {
        get
        {
            return FullPath(VideoUrl);
        }
    }
    public string FullVideoSnapUrl
    {
        get
        {
            return FullPath(VideoSnapUrl);
        }
    }
    /// <summary>
    /// For example, with IsUpload true, "/video/u1/a.mp4" becomes FileUrl + "/video/u1/a.mp4"; with
    /// it false, "a.mp4" becomes AppDataDirectory/a.mp4.
    /// </summary>
    private string FullPath(string url)
    {
        if (IsUpload)
            return FtpConstant.FileUrl + url;
        return Path.Combine(FileSystem.Current.AppDataDirectory, url);
    }

    /// <summary>
    /// 视频时长（秒）
    /// </summary>
    public int FileDuration
    {
        get
        {
            // When EndTime comes before RecordTime, for instance when EndTime was never set, the
            // duration is 0 rather than negative.
            if (EndTime < RecordTime)
                return 0;
            // The cast truncates: 90.9 seconds between the two times gives 90.
            return (int)(EndTime - RecordTime).TotalSeconds;
        }
    }
    /// <summary>
    /// 文件大小 如 12.3M
    /// </summary>
    public string FileLength
    {
        get
        {
            // For example, 12900000 bytes / 1024 / 1024 = 12.30..., shown as "12.3M".
            return (VideoLength / 1024.0 / 1024.0).ToString("0.0") + "M";
        }
    }

    #region 界面状态 不保存在数据库里的
    private int progress;
    /// <summary>
    /// 上传或下载进度 0-100
    /// </summary>
    [Ignore]
    public int Progress
    {
        get
        {
            return progress;
        }
        set
        {
            progress = value;
            OnPropertyChanged(nameof(Progress));
        }
    }
    private bool aciuploadisrunning;
    /// <summary>
    /// A bindable flag for the upload activity indicator; it is not persisted.
    /// </summary>
    [Ignore]
    public bool aciUploadIsRunning
    {
        get
        {
            return aciuploadisrunning;
        }
        set
        {
            aciuploadisrunning = value;
            OnPropertyChanged(nameof(aciUploadIsRunning));
        }
    }
    private bool imgbtnuploadisvisiable = true;
    /// <summary>
    /// Starts true, so the upload button shows until code hides it.
    /// </summary>
    [Ignore]
    public bool imgBtnUploadIsVisiable
    {
        get
        {
            return imgbtnuploadisvisiable;
        }
        set
        {
            imgbtnuploadisvisiable = value;
            OnPropertyChanged(nameof(imgBtnUploadIsVisiable));
        }
    }
    /// <summary>
    /// 上传按钮的图标：已上传和未上传不同
    /// </summary>
    public string imgBtnUploadSource
    {
        get
        {
            // Returns image resource names; swapping them needs matching image files.
            return IsUpload ? "uploaded.png" : "upload.png";
        }
    }
    #endregion

    #region 数据绑定
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Every setter here passes an explicit nameof, so the CallerMemberName default only applies to
    /// a call without an argument.
    /// </summary>
    private void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
    #endregion
}
