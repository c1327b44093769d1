/*
 * Keeps the ids of one user's favourite scores. The constructor stores the user id and creates its
 * own PrivateScoreService, and LoadPrivateScoresID fetches that user's entries and keeps only
 * their ScoreId values.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using cymeNo.Services;

namespace cymeNo.ViewModels
{
    /// <summary>
    /// 用户收藏的曲谱。privateScoresID 在 LoadPrivateScoresID 之后才有值。
    /// </summary>
    public class PrivateScoresViewModel
    {
        public List<string> privateScoresID;

        string userId;

        PrivateScoreService privateScoreService;

        public PrivateScoresViewModel(string userid)
        {
            userId = userid;
            privateScoreService = new PrivateScoreService();
        }

        // 读取收藏曲谱的id
        public async Task LoadPrivateScoresID()
        {
            var list = await privateScoreService.GetAllAsync(userId);
            // Replaces the whole list on each call, keeping the service's order and any repeated
            // ids.
            privateScoresID = list.Select(p => p.ScoreId).ToList();
        }

        // 收藏或取消收藏，成功后服务发出"PrivateChange"
        public void SetPrivate(string userid, string scoreid, bool isprivate)
        {
            // Uses the userid passed in, not the one stored by the constructor.
            privateScoreService.SetPrivate(userid, scoreid, isprivate);
        }
    }
}
