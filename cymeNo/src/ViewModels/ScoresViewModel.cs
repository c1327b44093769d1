/*
 * Fetches every score from ScoreService into a private source list, optionally narrowed to a given
 * set of favourite ids, and shows filtered views of it through Scores. Each search builds a new
 * collection from source and raises PropertyChanged, so the bound list is swapped as a whole.
 * Searches made before the first fetch finishes do nothing. A tapped score either goes back to the
 * calling page or opens the score page, depending on isForCreateMission.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using cymeNo.Models;
using cymeNo.Services;

namespace cymeNo.ViewModels
{
    /// <summary>
    /// 曲谱列表。Scores 是 source 按书或曲名筛出的结果；privateScoresID 不为空时只列出收藏的曲谱。
    /// </summary>
    public class ScoresViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Null until the first fetch has run; this class only ever replaces it and never edits it
        /// in place.
        /// </summary>
        public ObservableCollection<Score> Scores { get; private set; }

        List<Score> source;

        List<string> privateScoresID;

        ScoreService scoreService;

        // 为布置任务选曲时为true，点击曲谱后带着曲谱返回
        public bool isForCreateMission { get; set; }

        public ScoresViewModel()
        {
            scoreService = new ScoreService();
        }

        // 收藏的曲谱：只保留这些id，创建时即开始请求
        public ScoresViewModel(List<string> ids) : this()
        {
            privateScoresID = ids;
            RequestScores();
        }

        // 请求所有的曲谱
        public async Task RequestScores()
        {
            var list = await scoreService.GetAllAsync();
            if (privateScoresID != null)
            {
                // An empty id list leaves no scores, while a null list skips this filter and keeps
                // them all.
                list = list.Where(score => privateScoresID.Contains(score.Id)).ToList();
            }
            source = list;
            Show(source);
        }

        // 只显示某本书的曲谱
        public void SearchBookId(string bookId)
        {
            if (source == null) return;
            // Ids are compared exactly and are case-sensitive; a null bookId selects only scores
            // whose BookId is null.
            Show(source.Where(score => score.BookId == bookId));
        }

        // 按曲名搜索，空字符串显示全部
        public void SearchTitle(string title)
        {
            if (source == null) return;
            // Both sides are lowercased and null titles count as empty, so "Moon" matches the
            // search "mOO"; an empty search matches every score.
            string text = (title ?? "").ToLower();
            Show(source.Where(score => (score.Title ?? "").ToLower().Contains(text)));
        }

        void Show(IEnumerable<Score> scores)
        {
            Scores = new ObservableCollection<Score>(scores);
            OnPropertyChanged(nameof(Scores));
        }

        public ICommand TappedCommand
        {
            get
            {
                // A new Command is built each time the property is read.
                return new Command<Score>(ScoreTapped);
            }
        }

        // 选曲时带着曲谱返回上一页，否则打开曲谱页
        async void ScoreTapped(Score score)
        {
            if (score == null) return;
            if (isForCreateMission)
            {
                // ".." pops back to the page that opened this list and hands the score over under
                // the key SelectedScore, which CreateMissionPage takes in through its
                // SelectedScore query property.
                await Shell.Current.GoToAsync("..", true, new Dictionary<string, object> { { "SelectedScore", score } });
            }
            else
            {
                await Shell.Current.GoToAsync("scorePage", true, new Dictionary<string, object> { { "ScoreItem", score } });
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
