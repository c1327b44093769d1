/*
 * Manages a user's recorded practice videos for the UI. It builds the record for a new recording
 * and appends timing marks to it, loads lists merged from the local SQLite store and the remote
 * service, and exposes commands to preview, pick, delete, upload and save videos to the album.
 * Uploaded videos live on an FTP server with a metadata record on the service, while local ones
 * live in the database and on disk. The remote byte total in iRemoteVideoSpace is rebuilt on each
 * full load and adjusted after each upload or remote delete. That total feeds both the displayed
 * quota text and the quota check before upload.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.IO;

using Microsoft.Maui;
using Microsoft.Maui.Controls;

using cymeNo.Models;
using cymeNo.Services;
using cymeNo.Data;
using cymeNo.Platforms.Android;
using cymeNo.Helper;

namespace cymeNo.ViewModels
{
    /// <summary>
    /// Raises PropertyChanged itself so bound views refresh when sTip, ItemHeight, the space text
    /// or userVideos change.
    /// </summary>
    public class UserVideoViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Video being recorded. InitRecordVideo creates it, and the two Add methods do nothing
        /// while it is null.
        /// </summary>
        public UserVideo recordVideo;
        /// <summary>
        /// Working list behind userVideos. Each load clears or replaces it, and the score filter
        /// reads it after the full load.
        /// </summary>
        public List<UserVideo> videoList;
        private UserVideoService userVideoService;
        /// <summary>
        /// Signed-in user state, assigned from outside this class. When it is null, the VIP and
        /// quota checks before upload are skipped.
        /// </summary>
        public UserViewModel user;
        /// <summary>
        /// Backing field for sTip, which holds the last message set by the upload checks.
        /// </summary>
        public string stip;
        public string sTip
        {
            set
            {
                stip = value;
                OnPropertyChanged("sTip");
            }
            get
            {
                return stip;
            }
        }
        public double itemheight;
        /// <summary>
        /// Row height exposed for binding; setting it raises a change notice.
        /// </summary>
        public double ItemHeight
        {
            set
            {
                itemheight = value;
                OnPropertyChanged("ItemHeight");
            }
            get
            {
                return itemheight;
            }
        }

        public long iremotevideospace;
        /// <summary>
        /// Bytes used on the server. Setting it also rebuilds sRemoteVideoSpace using integer
        /// division, so units round down: 3,500,000 is at least 1024² (1,048,576) and below 1024³,
        /// so it gives 3,500,000/1024/1024 = 3 and the text "3MB/5GB".
        /// </summary>
        public long iRemoteVideoSpace
        {
            set
            {
                iremotevideospace = value;
                if (iremotevideospace < 1024)
                {
                    sRemoteVideoSpace = iremotevideospace.ToString()+"B";
                }
                else if (iremotevideospace >= 1024 && iremotevideospace < Math.Pow(1024, 2))
                {                    
                    sRemoteVideoSpace = (iremotevideospace / 1024).ToString()+"KB";
                }
                else if (iremotevideospace >= Math.Pow(1024, 2) && iremotevideospace < Math.Pow(1024, 3))
                {                    
                    sRemoteVideoSpace = (iremotevideospace / 1024 / 1024).ToString() + "MB";
                }
                else
                {                    
                    sRemoteVideoSpace = (iremotevideospace / 1024/1024/1024).ToString() + "GB";
                }
                // Every branch gets the same fixed "/5GB" suffix, which matches the 5 GiB limit
                // checked in ImgBtnUploadClicked.
                sRemoteVideoSpace += "/5GB";
                OnPropertyChanged("sRemoteVideoSpace");
            }
            get
            {
                return iremotevideospace;
            }
        }
        public string sremotevideospace;
        /// <summary>
        /// Display text such as "3MB/5GB", normally written through the iRemoteVideoSpace setter.
        /// </summary>
        public string sRemoteVideoSpace
        {
            set
            {
                sremotevideospace = value;
                OnPropertyChanged("sRemoteVideoSpace");
            }
            get
            {
                return sremotevideospace;
            }
        }

        /// <summary>
        /// Bound list. Loads replace the whole collection instead of editing it, and the setter
        /// raises no notice, so each loader raises "userVideos" itself.
        /// </summary>
        public ObservableCollection<UserVideo> userVideos
        {
            get;
            set;
        }
        SqliteDatabase sqliteDatabase;
        /// <summary>
        /// Each view model owns its own database and service helpers. videoList starts empty, so
        /// the Clear calls in the loaders never see null.
        /// </summary>
        public UserVideoViewModel()
        {
            sqliteDatabase = new SqliteDatabase();
            userVideoService = new UserVideoService();
            videoList = new System.Collections.Generic.List<UserVideo>();
        }
        /// <summary>
        /// Starts a new recording record with a fresh GUID id. The measure and note-match logs are
        /// appended to it afterwards, so this must run first or those entries are dropped.
        /// </summary>
        public void InitRecordVideo(string uid, string sid,int tempo, string sname, string sfname, string recid)
        {
            recordVideo = new UserVideo();
            recordVideo.Id = Guid.NewGuid().ToString();
            recordVideo.UserId = uid;
            recordVideo.ScoreId = sid;
            recordVideo.Tempo = tempo;
            recordVideo.ScoreName = sname;
            recordVideo.ScoreFileName = sfname;
            recordVideo.RecordItemId = recid;
        }
        /// <summary>
        /// Persists an item through the local SQLite helper. LoadUserVideos later reads such rows
        /// back and keeps only those of the requested user.
        /// </summary>
        public void WriteToLocalDB(UserVideo userVideo)
        {
            sqliteDatabase.SaveUserVideoAsync(userVideo);
        }
        /// <summary>
        /// Appends "index@timestamp" to MeasuresPosition, with timestamps to the millisecond;
        /// indexes 0 then 1 give "0@&lt;time0&gt;|1@&lt;time1&gt;". An empty string means no entry
        /// yet, so no leading separator is written.
        /// </summary>
        public void AddMeasurePosition(int mindex, DateTime pos)
        {
            if (recordVideo == null) return;
            if (recordVideo.MeasuresPosition == "")
            {
                recordVideo.MeasuresPosition = mindex.ToString() + "@" + pos.ToString("yyyy-MM-dd HH:mm:ss.fff");
            }
            else
            {
                recordVideo.MeasuresPosition += "|" + mindex.ToString() + "@" + pos.ToString("yyyy-MM-dd HH:mm:ss.fff");
            }
        }
        /// <summary>
        /// Appends "measure:note@matched:full"; measure 2, note 5 with durations 120 of 480 gives
        /// "2:5@120:480", and later entries follow a "|".
        /// </summary>
        public void AddNoteMatchPosition(int mindex,int nindex, int matchduration, int fullduration)
        {
            if (recordVideo == null) return;
            if (recordVideo.NoteMatchPosition == "")
            {
                recordVideo.NoteMatchPosition = mindex.ToString() + ":"+nindex.ToString()+"@" + matchduration.ToString() +":"+fullduration.ToString();
            }
            else
            {
                recordVideo.NoteMatchPosition += "|" + mindex.ToString() + ":" + nindex.ToString() + "@" + matchduration.ToString() + ":" + fullduration.ToString();
            }
        } 
        
        /// <summary>
        /// Clears the list, reads all local rows and keeps this user's, then fetches the user's
        /// remote videos. Only the remote items count toward iRemoteVideoSpace, and a null remote
        /// result counts as zero.
        /// </summary>
        public async Task LoadUserVideos(string userid)
        {
            videoList.Clear();

            List<UserVideo> localuvlist = await sqliteDatabase.GetUserVideoAsync();
            // The whole local table is read and then filtered in memory by user id.
            List<UserVideo> localUserVideos = (from userVideo in localuvlist where userVideo.UserId == userid select userVideo).ToList();

            List<UserVideo> uvlist = await userVideoService.GetUserVideosByUser(userid);
            long videospace = 0;
            if (uvlist!=null)            
            {
                foreach (UserVideo uv in uvlist)
                {
                    videospace += uv.VideoLength;
                }
            }
            iRemoteVideoSpace = videospace;

            if (uvlist != null)
            {
                // Remote items go in first and local items are appended, so the merged list holds
                // both before sorting. If the service returns null, only the local rows remain.
                videoList = new System.Collections.Generic.List<UserVideo>(uvlist);
            }

            if (localUserVideos != null)
            {
                foreach(UserVideo uv in localUserVideos)
                {
                    
                    videoList.Add(uv);
                }
            }

            // Newest recordings come first.
            List<UserVideo> list = (from uservideo in videoList orderby uservideo.RecordTime descending select uservideo).ToList();
            userVideos = new ObservableCollection<UserVideo>(list);
            OnPropertyChanged("userVideos");
        }

        public async void LoadUserVideosByScore(Score s,string userid)
        {
            // Reuses the full load so the remote space and merged list are refreshed. It then
            // narrows userVideos to this score and user, replacing the unfiltered collection that
            // LoadUserVideos just published.
            await LoadUserVideos(userid);

            if (videoList == null) 
                return;

            List<UserVideo> l = (from uv in videoList where uv.ScoreId == s.Id && uv.UserId == userid select uv).ToList();
            List<UserVideo> l1 = (from uservideo in l orderby uservideo.RecordTime descending select uservideo).ToList();
            userVideos = new ObservableCollection<UserVideo>(l1); 
            OnPropertyChanged("userVideos");
        }
        
        /// <summary>
        /// Shows only remote videos for the mission: local rows are not merged and the space total
        /// is left unchanged. A null result leaves an empty list.
        /// </summary>
        public async void LoadUserVideosByMission(string missionid)
        {
            videoList.Clear();
            List<UserVideo> uvlist = await userVideoService.GetUserVideosByMission(missionid);
            if (uvlist != null)
            {
                videoList = new System.Collections.Generic.List<UserVideo>(uvlist);
            }

            List<UserVideo> list = (from uservideo in videoList orderby uservideo.RecordTime descending select uservideo).ToList();
            userVideos = new ObservableCollection<UserVideo>(list);
            OnPropertyChanged("userVideos");
        }
        /// <summary>
        /// Same flow as the mission load, keyed by class id.
        /// </summary>
        public async void LoadUserVideosByClass(string classid)
        {
            videoList.Clear();
            List<UserVideo> uvlist = await userVideoService.GetUserVideosByClass(classid);
            if (uvlist != null)
            {
                videoList = new System.Collections.Generic.List<UserVideo>(uvlist);
            }

            List<UserVideo> list = (from uservideo in videoList orderby uservideo.RecordTime descending select uservideo).ToList();
            userVideos = new ObservableCollection<UserVideo>(list);
            OnPropertyChanged("userVideos");
        }
        /// <summary>
        /// tapped event:preview video file
        /// </summary>
        public ICommand TappedCommand
        {
            // A new Command is built on every read. VideoTapped ignores null parameters.
            get { return new Command<UserVideo>(VideoTapped); }
        }
        void VideoTapped(UserVideo uv)
        {
            if (uv == null)
                return;
            // The review page receives the item under the key "UserVideoItem".
            Dictionary<string, object> p = new Dictionary<string, object> { { "UserVideoItem", uv } };
            Shell.Current.GoToAsync("userVideoReviewPage", true, p);
        }
        public ICommand SelectUserVideoTapCmd
        {
            get { return new Command<UserVideo>(SelectUserVideoTapped); }
        }
        /// <summary>
        /// Used when a page picks a video: it navigates back one level and hands the item to the
        /// previous page under "SelectedUserVideo".
        /// </summary>
        void SelectUserVideoTapped(UserVideo uv)
        {
            if (uv == null)
                return;
            Dictionary<string, object> p = new Dictionary<string, object> { { "SelectedUserVideo", uv } };            
            Shell.Current.GoToAsync("..", true, p);
        }
        /// <summary>
        /// delete video(local & remote)
        /// </summary>
        public ICommand DeleteCommand
        {
            get { return new Command<UserVideo>(DeleteVideo); }
        }
        /// <summary>
        /// For uploaded videos, the server record is deleted only when both FTP deletes succeed;
        /// the remote usage is then reduced by VideoLength, and otherwise the item stays in
        /// userVideos. For local videos, the database row is removed before the files. Any
        /// exception is swallowed, which leaves the item in userVideos.
        /// </summary>
        private async void DeleteVideo(UserVideo obj)
        {
            try
            {
                if (obj == null)
                {
                    return;
                }

                if (obj.IsUpload == true)
                {
                    // The server folder comes from the directory part of VideoUrl, while the file
                    // names come from the full URLs.
                    string vpath = Path.GetDirectoryName(obj.VideoUrl);
                    string vfile = Path.GetFileName(obj.FullVideoUrl);
                    string vsnap = Path.GetFileName(obj.FullVideoSnapUrl);
                    string sret = FtpDeleteVideo(vpath, vfile, vsnap);
                    if (sret == "")
                    {
                        await userVideoService.DeleteUserVideo(obj);
                        // The quota text updates through the iRemoteVideoSpace setter.
                        iRemoteVideoSpace = iRemoteVideoSpace - obj.VideoLength;
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    // Removes the database row first, then the video file and, if a snapshot path
                    // is set, the snapshot file. Missing files are skipped.
                    await sqliteDatabase.DeleteUserVideoItemAsync(obj);
                    FileInfo f = new FileInfo(obj.FullVideoUrl);
                    if (f.Exists)
                    {
                        f.Delete();
                    }
                    if (obj.FullVideoSnapUrl != null && obj.FullVideoSnapUrl != "")
                    {
                        FileInfo fs = new FileInfo(obj.FullVideoSnapUrl);
                        if (fs.Exists)
                        {
                            fs.Delete();
                        }
                    }

                }
                userVideos.Remove(obj);                              
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Uploads the snapshot with a plain Put, then the video with progress reporting. It
        /// returns an empty string on success or the exception message, so callers test for ""
        /// rather than catching. If the snapshot Put throws, the video is not sent.
        /// </summary>
        public async Task<string> FtpUploadVideoWithProgress(string videofile,string snapfile, string remotepath, Action<float> progressCallback)
        {
            try
            {                
                FTPClient f = new FTPClient(FtpConstant.FtpIP, remotepath,
                    FtpConstant.FtpUserName, FtpConstant.FtpPassword, FtpConstant.FtpPort);
                f.Put(snapfile);
                await f.PutWithProgress(videofile, Path.GetFileName(videofile), 
                    progressCallback);   
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// DataUpload.(sync;local)
        /// </summary>
        private async void UploadVideoAsyncWithProgress(UserVideo obj)
        {
            try
            {
                // An already uploaded item returns at once without touching its button state.
                if (obj.IsUpload == true)
                {
                    return;
                }
                FileInfo fi = new FileInfo(obj.FullVideoUrl);
                FileInfo fis = new FileInfo(obj.FullVideoSnapUrl);
                if (fi.Exists)
                {
                    UserVideoService uvs = new UserVideoService();
                    obj.VideoUrl = "/video/" + obj.UserId + "/" + fi.Name;
                    obj.VideoSnapUrl = "/video/" + obj.UserId + "/" + fis.Name;
                    // The metadata record is created first. A null result means no FTP upload is
                    // tried.
                    var r = await uvs.SaveUserVideo(obj);
                    if (r != null)
                    {
                        string sret = await FtpUploadVideoWithProgress(fi.FullName, fis.FullName, 
                            "video/" + obj.UserId, 
                            (progress) => {
                                // Progress arrives as a fraction and is stored as a percentage, so
                                // 0.425 becomes 42 after truncation.
                                obj.Progress = (int)(progress * 100);
                            });
                        if (sret == "")
                        {
                            // On success the item switches to remote: its local row and files are
                            // removed, and its length is added to the used space.
                            obj.IsUpload = true;
                            SqliteDatabase sqlitedb = new SqliteDatabase();
                            await sqlitedb.DeleteUserVideoItemAsync(obj);
                            if (fi.Exists)
                            {
                                fi.Delete();
                            }
                            if (fis.Exists)
                            {
                                fis.Delete();
                            }

                            iRemoteVideoSpace = iRemoteVideoSpace + obj.VideoLength;
                        }
                        else
                        {
                            // If the FTP upload failed, the server record just created is removed,
                            // so no record remains for files that were not sent.
                            await uvs.DeleteUserVideo(obj);
                        }
                    }
                }
                // Restores the upload button and clears the percentage whether the upload
                // succeeded, failed or the local file was missing.
                obj.aciUploadIsRunning = false;
                obj.imgBtnUploadIsVisiable = true;
                obj.Progress = 0;
            }
            catch (Exception)
            {
                // On an exception the spinner and button are restored, but Progress keeps its last
                // value.
                obj.aciUploadIsRunning = false;
                obj.imgBtnUploadIsVisiable = true;
            }
        }
        /// <summary>
        /// Same flow as the progress version, but it sends both files with the blocking
        /// FtpUploadVideo and reports no progress.
        /// </summary>
        private async void UploadVideoAsync(UserVideo obj)
        {
            try
            {
                if (obj.IsUpload == true)
                {
                    return;
                }
                FileInfo fi = new FileInfo(obj.FullVideoUrl);
                FileInfo fis = new FileInfo(obj.FullVideoSnapUrl);
                if (fi.Exists)
                {
                    UserVideoService uvs = new UserVideoService();
                    obj.VideoUrl = "/video/" + obj.UserId + "/" + fi.Name;
                    obj.VideoSnapUrl = "/video/" + obj.UserId + "/" + fis.Name;
                    var r = await uvs.SaveUserVideo(obj);
                    if (r != null)
                    {
                        string sret = FtpUploadVideo(fi.FullName, fis.FullName, "video/" + obj.UserId);
                        if (sret == "")
                        {
                            obj.IsUpload = true;
                            SqliteDatabase sqlitedb = new SqliteDatabase();
                            await sqlitedb.DeleteUserVideoItemAsync(obj);
                            if (fi.Exists)
                            {
                                fi.Delete();
                            }
                            if (fis.Exists)
                            {
                                fis.Delete();
                            }

                            iRemoteVideoSpace = iRemoteVideoSpace + obj.VideoLength;
                        }
                        else
                        {

                            await uvs.DeleteUserVideo(obj);
                        }
                    }
                }
                obj.aciUploadIsRunning = false;
                obj.imgBtnUploadIsVisiable = true;
            }
            catch (Exception)
            {
                obj.aciUploadIsRunning = false;
                obj.imgBtnUploadIsVisiable = true;
            }
        }
        /// <summary>
        /// Awaitable form of the upload, with no progress or button handling. On FTP failure it
        /// puts VideoUrl and VideoSnapUrl back to bare file names and sets IsUpload to false before
        /// removing the server record. If the record could not be created, it also restores the
        /// bare names. A missing local file leaves the item unchanged, and exceptions are
        /// swallowed.
        /// </summary>
        public async Task UploadVideo(UserVideo obj)
        {

            try
            {
                if (obj.IsUpload == true)
                {
                    return;
                }
                FileInfo fi = new FileInfo(obj.FullVideoUrl);
                FileInfo fis = new FileInfo(obj.FullVideoSnapUrl);
                if (fi.Exists)
                {
                    UserVideoService uvs = new UserVideoService();

                    obj.VideoUrl = "/video/" + obj.UserId + "/" + fi.Name;
                    obj.VideoSnapUrl = "/video/" + obj.UserId + "/" + fis.Name;
                    var r = await uvs.SaveUserVideo(obj);
                    if (r != null)
                    {
                        string sret = FtpUploadVideo(fi.FullName, fis.FullName, "video/" + obj.UserId);
                        if (sret == "")
                        {
                            obj.IsUpload = true;
                            SqliteDatabase sqlitedb = new SqliteDatabase();
                            await sqlitedb.DeleteUserVideoItemAsync(obj);
                            if (fi.Exists)
                            {
                                fi.Delete();
                            }
                            if (fis.Exists)
                            {
                                fis.Delete();
                            }

                            iRemoteVideoSpace = iRemoteVideoSpace + obj.VideoLength;
                            return;
                        }
                        else
                        {
                            obj.VideoUrl = Path.GetFileName(fi.FullName);
                            obj.VideoSnapUrl = Path.GetFileName(fis.FullName);
                            obj.IsUpload = false;
                            await uvs.DeleteUserVideo(obj);                            
                            return;
                        }                                
                    }
                    else
                    {
                        obj.VideoUrl = Path.GetFileName(fi.FullName);
                        obj.VideoSnapUrl = Path.GetFileName(fis.FullName);
                        return;
                    }
                }
            }
            catch (Exception)
            {
            
            }
        }

        /// <summary>
        /// FTP upload
        /// </summary>
        /// <param name="videofile">video file path</param>
        /// <param name="snapfile">snap file path</param>
        /// <param name="remotepath">remote repository</param>
        /// <returns></returns>
        public string FtpUploadVideo(string videofile,string snapfile, string remotepath)
        {
            // Sends the video and then the snapshot into remotepath. The return follows the same
            // empty-string-or-message rule as the progress version.
            try
            {
                FTPClient f = new FTPClient(FtpConstant.FtpIP, remotepath,
                    FtpConstant.FtpUserName, FtpConstant.FtpPassword, FtpConstant.FtpPort);
                f.Put(videofile);
                f.Put(snapfile);
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        /// <summary>
        /// FTP delete
        /// </summary>
        /// <param name="path">path</param>
        /// <param name="videofile">video file name</param>
        /// <param name="snapfile">snap file name</param>
        /// <returns></returns>
        public string FtpDeleteVideo(string path, string videofile, string snapfile)
        {
            try
            {
                // The connection is opened on the given directory, and the video is deleted before
                // the snapshot. If the first delete throws, the second is not attempted and the
                // message is returned.
                FTPClient f = new FTPClient(FtpConstant.FtpIP, path,
                    FtpConstant.FtpUserName, FtpConstant.FtpPassword, FtpConstant.FtpPort);

                f.Delete(videofile);
                f.Delete(snapfile);
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// click the save button:save video file with progress(copy to album)
        /// </summary>
        public ICommand SaveCommand
        {
            // Bound to the save button: it copies a video into the device album, downloading it
            // first when it lives on the server.
            get { return new Command<UserVideo>(SaveVideoAsyncWithProgress); }
        }

        private async void SaveVideoAsyncWithProgress(UserVideo obj)
        {
            try
            {
                // The spinner and button flags are shared with the upload command, so a save shows
                // the same busy state.
                obj.aciUploadIsRunning = true;
                obj.imgBtnUploadIsVisiable = false;

                string fullVideoPath;
                if (obj.IsUpload == true)
                {
                    // Downloads into the cache directory under the server file name, reporting the
                    // fraction as a percentage.
                    FTPClient ftpclient = new FTPClient(FtpConstant.FtpIP, Path.GetDirectoryName(obj.VideoUrl),
                   FtpConstant.FtpUserName, FtpConstant.FtpPassword, FtpConstant.FtpPort);

                    string localfolder = Microsoft.Maui.Storage.FileSystem.CacheDirectory;
                    string filename = Path.GetFileName(obj.VideoUrl);
                    await ftpclient.GetWithProgress(
                        filename,
                        localfolder,
                        filename,
                        (progress) =>
                        {
                            obj.Progress = (int)(progress * 100);
                        });
                    fullVideoPath = Path.Combine(localfolder, filename);
                }
                else
                {
                    fullVideoPath = obj.FullVideoUrl;
                } 
                // For uploaded items the cached copy is deleted after the album save, so only
                // local videos keep a file on disk.
                SaveToAlbumService.SaveVideo(fullVideoPath);
                if (obj.IsUpload == true)
                {
                    if (File.Exists(fullVideoPath))
                    {
                        File.Delete(fullVideoPath);
                    }
                }
                obj.aciUploadIsRunning = false;
                obj.imgBtnUploadIsVisiable = true;
                obj.Progress = 0;
            }
            catch (Exception)
            {
                obj.aciUploadIsRunning = false;
                obj.imgBtnUploadIsVisiable = true;
            }            
        }
        /// <summary>
        /// Runs the blocking SaveVideoAsync on a thread-pool thread and clears the busy flags on
        /// that thread after it returns.
        /// </summary>
        private void SaveVideo(UserVideo obj)
        {
            obj.aciUploadIsRunning = true;
            obj.imgBtnUploadIsVisiable = false;
            Task.Run(()=>
            {
                SaveVideoAsync(obj);
                obj.aciUploadIsRunning = false;
                obj.imgBtnUploadIsVisiable = true;
            });            
        }
        /// <summary>
        /// Blocking counterpart of the progress save. It does a plain FTP Get into the cache
        /// directory, saves to the album, then removes the downloaded copy, and swallows all
        /// exceptions.
        /// </summary>
        private void SaveVideoAsync(UserVideo obj)
        {
            try
            {
                string fullVideoPath;
                if (obj.IsUpload == true)
                {
                    FTPClient ftpclient = new FTPClient(FtpConstant.FtpIP, Path.GetDirectoryName(obj.VideoUrl),
                    FtpConstant.FtpUserName, FtpConstant.FtpPassword, FtpConstant.FtpPort);

                    string localfolder = Microsoft.Maui.Storage.FileSystem.CacheDirectory;
                    string filename = Path.GetFileName(obj.VideoUrl);
                    ftpclient.Get(filename, localfolder, filename);
                    fullVideoPath = Path.Combine(localfolder, filename);
                }
                else
                {
                    fullVideoPath = obj.FullVideoUrl;
                }
             
             SaveToAlbumService.SaveVideo(fullVideoPath);
                if (obj.IsUpload == true)
                {
                    if (File.Exists(fullVideoPath))
                    {
                        File.Delete(fullVideoPath);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public ICommand ImgBtnUploadCommand
        {
            get { return new Command<UserVideo>(ImgBtnUploadClicked); }
        }
        /// <summary>
        /// Upload button handler; uploaded items are ignored. The VIP and quota checks apply only
        /// to a logged-in non-teacher user, so teachers, and cases with no user object, upload
        /// without them.
        /// </summary>
        private void ImgBtnUploadClicked(UserVideo obj)
        {
            if (obj.IsUpload == true)
            {
                return;
            }

            if (user != null && user.localUser != null && user.isLogin && user.localUser.IsTeacher == false)
            {
                // A non-positive VipValidDays blocks the upload and sets a tip instead.
                if (user.localUser.VipValidDays <= 0)
                {
                    sTip = "VIP期限无效，购买VIP会员卡可使用此功能。";
                    return;
                }

                // The limit is 5 GiB, or 5,368,709,120 bytes. With 5,000,000,000 bytes used, a
                // 400,000,000-byte video gives 5,400,000,000, which is over the limit, so a tip is
                // shown and nothing is sent.
                if (iRemoteVideoSpace + obj.VideoLength > 1024L * 1024 * 1024 * 5)
                {
                    sTip = "云端空间将超过5G，请先删除部分云端视频。";
                    return;
                }
            }
            // The busy state is set here, before the fire-and-forget upload that clears it when
            // finished.
            obj.aciUploadIsRunning = true;
            obj.imgBtnUploadIsVisiable = false;
            UploadVideoAsyncWithProgress(obj);
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Callers in this class pass property names explicitly; the CallerMemberName default
        /// applies only when a name is left out.
        /// </summary>
        void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
