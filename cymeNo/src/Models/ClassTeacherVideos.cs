/*
 * Links a class to a user video by their two ids, one object per demonstration video.
 */
namespace cymeNo.Models
{
    /// <summary>
    /// 班级的老师示范视频
    /// </summary>
    public class ClassTeacherVideos
    {
        public string Id { get; set; }  //唯一id
        public string ClassId { get; set; } //班级id
        public string UserVideoId { get; set; } //视频id
    }
}
