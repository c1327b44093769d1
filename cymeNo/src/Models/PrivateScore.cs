/*
 * Records that one user saved one score and when, linking the two by id.
 */
namespace cymeNo.Models
{
    /// <summary>
    /// 用户收藏的曲谱
    /// </summary>
    public class PrivateScore
    {
        public string UserId { get; set; }  //用户id
        public string ScoreId { get; set; } //曲谱id
        public DateTime PrivateTime { get; set; }   //收藏时间
    }
}
