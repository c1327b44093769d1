/*
 * Describes one published app release for a platform, with its download file path, store address
 * and a flag that keeps unavailable releases admin-only.
 */
using System;

namespace cymeNo.Models
{
    public class VersionItem
    {
        public string Id { get; set; } //唯一id
        public string Platform { get; set; }
        public string Version { get; set; }
        public DateTime PublishTime { get; set; }   //发版日期
        public string FilePath { get; set; }   //文件存放路径
        public string StorePath { get; set; } //安卓商店地址
        public bool IsAvailable { get; set; } //是否可用，为false时前端不显示，仅供管理员下载
        public string Description { get; set; } //备注
    }
}
