/*
 * Model for a class, with teacher details and an invite code; the teacher avatar is stored
 * relative to the file server.
 */
using cymeNo.Helper;

namespace cymeNo.Models
{
    /// <summary>
    /// 班级
    /// </summary>
    public class ClassItem
    {
        public string Id { get; set; }  //唯一id
        public string Name { get; set; }    //班级名称
        public string Description { get; set; } //班级说明
        public DateTime CreateTime { get; set; }    //创建时间
        public string InviteCode { get; set; }  //邀请码
        public string TeacherId { get; set; }   //老师id
        public string TeacherName { get; set; } //老师姓名
        public string TeacherImageUrl { get; set; } = "";  //老师头像
        //老师头像的路径
        public string TeacherFullPathImgUrl
        {
            get
            {
                // The FileUrl prefix plus the relative avatar path; the default empty
                // TeacherImageUrl yields just the prefix, never a null-based string.
                return FtpConstant.FileUrl + TeacherImageUrl;
            }
        }
    }
}
