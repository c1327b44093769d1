/*
 * Model for one score, which belongs to a Book through BookId and keeps its cover path relative to
 * the file server.
 */
using cymeNo.Helper;

namespace cymeNo.Models
{
    /// <summary>
    /// 曲谱，FileName 是 ftp score 目录下的 MusicXML 文件名
    /// </summary>
    public class Score
    {
        public string Id { get; set; }  //唯一id
        public string Title { get; set; }   //曲名
        public string Creator { get; set; } //作者
        public string FileName { get; set; }    //曲谱文件名
        public string BookId { get; set; }  //所属曲谱集id
        public string ImageUrl { get; set; } = ""; //封面
        //封面的路径
        public string FullPathImageUrl
        {
            get
            {
                // The FileUrl prefix plus the relative cover path; the default empty ImageUrl
                // gives the bare prefix.
                return FtpConstant.FileUrl + ImageUrl;
            }
        }
    }
}
