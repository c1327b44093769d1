namespace cymeNo.Models
{
    /// <summary>
    /// 名言（GetTop10 的查询条件和结果；调用方不读任何字段）
    /// </summary>
    public class Proverb
    {
    }
}
