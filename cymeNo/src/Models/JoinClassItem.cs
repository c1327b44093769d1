/*
 * Model for a request to join a class, holding both applicant and teacher details with relative
 * avatar paths.
 */
using cymeNo.Helper;

namespace cymeNo.Models
{
    /// <summary>
    /// 加入班级的申请，ReviewStatus 为 等待审核、同意 或 拒绝
    /// </summary>
    public class JoinClassItem
    {
        public string Id { get; set; }  //唯一id
        public string UserId { get; set; }  //申请人id
        public string UserName { get; set; }    //申请人姓名
        public string UserImageUrl { get; set; } = ""; //申请人头像
        public string ClassId { get; set; } //班级id
        public string ClassName { get; set; }   //班级名称
        public string TeacherId { get; set; }   //老师id
        public string TeacherName { get; set; } //老师姓名
        public string TeacherImageUrl { get; set; } = "";  //老师头像
        public DateTime JoinTime { get; set; }  //申请时间
        /// <summary>
        /// MainViewModel keeps only the items whose value is exactly "等待审核", so the spelling must
        /// match what the server sends.
        /// </summary>
        public string ReviewStatus { get; set; }    //审核状态
        public DateTime ReviewTime { get; set; }    //审核时间

        //申请人头像的路径
        public string UserFullPathImageUrl
        {
            get
            {
                // The FileUrl prefix plus the relative applicant avatar path; an empty path gives
                // the bare prefix.
                return FtpConstant.FileUrl + UserImageUrl;
            }
        }
        //老师头像的路径
        public string TeacherFullPathImgUrl
        {
            get
            {
                // The same rule applied to the teacher avatar.
                return FtpConstant.FileUrl + TeacherImageUrl;
            }
        }
    }
}
