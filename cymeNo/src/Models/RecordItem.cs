using SQLite;

namespace cymeNo.Models;

/// <summary>
/// 练琴记录（同时是本地SQLite表）
/// </summary>
public class RecordItem
{
    /// <summary>
    /// 主键。新记录在创建时就有自己的id，同一次练琴反复保存时更新同一行；
    /// 查询时也用来带班级id或记录id
    /// </summary>
    [PrimaryKey]
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string UserId { get; set; }
    public string ScoreId { get; set; }
    public string MissionId { get; set; }
    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }
    /// <summary>
    /// 速度；统计结果里是时间段序号（周几、第几周、几月）
    /// </summary>
    public int Tempo { get; set; }
    /// <summary>
    /// 整谱评价次数
    /// </summary>
    public int Scores { get; set; }
    /// <summary>
    /// 完成小节数
    /// </summary>
    public int Measures { get; set; }
    /// <summary>
    /// 演奏音符数（统计星星时是星星数）
    /// </summary>
    public int Notes { get; set; }
    /// <summary>
    /// 停顿次数
    /// </summary>
    public int Suspends { get; set; }
    /// <summary>
    /// 有效练琴秒数
    /// </summary>
    public double SpendSec { get; set; }
    /// <summary>
    /// 练琴分钟数（服务器统计）
    /// </summary>
    public int SpendMin { get; set; }
    /// <summary>
    /// 小节完成情况 小节:次数|小节:次数；查询时带时间段 week/month/year/day
    /// </summary>
    public string MeasureDone { get; set; } = "";
    /// <summary>
    /// 停顿情况 小节:音符:次数|...
    /// </summary>
    public string NoteSuspend { get; set; } = "";
    /// <summary>
    /// 音符完成情况 音:次数|...
    /// </summary>
    public string NoteDone { get; set; } = "";
    /// <summary>
    /// 是否已上传到服务器
    /// </summary>
    public bool IsUploaded { get; set; }
}
