/*
 * Model for a book of scores, which keeps its cover path relative to the file server.
 */
using cymeNo.Helper;

namespace cymeNo.Models
{
    /// <summary>
    /// 曲谱集
    /// </summary>
    public class Book
    {
        public string Id { get; set; }  //唯一id
        public string BookName { get; set; } = ""; //书名
        public string Author { get; set; }  //作者
        public string ImageUrl { get; set; } = ""; //封面
        //封面的路径
        public string FullPathImageUrl
        {
            get
            {
                // The relative ImageUrl is appended to the FtpConstant.FileUrl prefix; with the
                // default empty ImageUrl the result is the bare prefix.
                return FtpConstant.FileUrl + ImageUrl;
            }
        }
    }
}
