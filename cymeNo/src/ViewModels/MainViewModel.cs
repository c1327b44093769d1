/*
 * View model for the home page, shared by students and teachers, with chart data inherited from
 * UserRecordsViewModel. Each loader returns early when nobody is logged in, calls one service, and
 * on success swaps in a new collection and raises PropertyChanged by name. On failure, or when a
 * reply is null, the loader leaves the bound collection as it was. GetUserMissions makes a second
 * call for practice records and marks each mission's progress through
 * ClassesViewModel.LoadMissionDone before publishing the list. LogOut resets every collection and
 * chart, and item commands raise an event, share text, or navigate with the chosen mission.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Controls;
using cymeNo.Helper;
using cymeNo.Models;
using cymeNo.Services;

namespace cymeNo.ViewModels
{
    /// <summary>
    /// 首页。学生：今日练琴、周月年图表（继承自 UserRecordsViewModel）和待完成任务；
    /// 老师：待检查任务和待审核的入班申请。加载失败时保留原来的数据。
    /// </summary>
    public class MainViewModel : UserRecordsViewModel
    {
        /// <summary>
        /// Collections are replaced rather than changed in place, so each replacement needs a
        /// PropertyChanged with the exact property name, including this lowercase one.
        /// </summary>
        public ObservableCollection<Mission> userMissions { get; set; }
        public ObservableCollection<Mission> TeacherMissions { get; set; }
        public ObservableCollection<JoinClassItem> TeacherJoinClassItems { get; set; }

        Mission selectedteachermission;
        public Mission SelectedTeacherMission
        {
            get { return selectedteachermission; }
            set
            {
                selectedteachermission = value;
                // The name is a plain string, so renaming the property means changing this text
                // too.
                OnPropertyChanged("SelectedTeacherMission");
            }
        }

        #region Data
        public JoinClassService joinClassService;
        public MissionService missionService;
        RecordItemService recordService;
        #endregion
        public UserViewModel user;

        public MainViewModel(UserViewModel u)
        {
            user = u;
            joinClassService = new JoinClassService();
            missionService = new MissionService();
            recordService = new RecordItemService();
        }

        /// <summary>
        /// Every loader checks this first, so calling them before login does nothing and returns a
        /// completed task.
        /// </summary>
        bool IsLoggedIn => user != null && user.localUser != null;

        // 老师：所带班级中等待审核的入班申请
        public async Task GetTeacherJoinClass()
        {
            if (!IsLoggedIn) return;
            // Only TeacherId is set on the filter item; any other filtering happens on the client.
            var datas = await joinClassService.GetJoinClassesByTeacher(new JoinClassItem { TeacherId = user.localUser.Id });
            // Both a null result and a failed responseInfo keep the previous list on screen.
            if (datas != null && joinClassService.responseInfo.IsSuccess)
            {
                // Keeps only pending requests, by exact string match; approved and rejected ones
                // are dropped.
                TeacherJoinClassItems = new ObservableCollection<JoinClassItem>(datas.Where(j => j.ReviewStatus == "等待审核"));
                OnPropertyChanged("TeacherJoinClassItems");
            }
        }

        // 老师：布置的任务
        public async Task GetTeacherMissions()
        {
            if (!IsLoggedIn) return;
            var datas = await missionService.GetMissionsByTeacher(user.localUser.Id);
            if (datas != null && missionService.responseInfo.IsSuccess)
            {
                TeacherMissions = new ObservableCollection<Mission>(datas);
                OnPropertyChanged("TeacherMissions");
            }
        }

        // 学生：任务及按练琴记录算出的完成情况
        public async Task GetUserMissions()
        {
            if (!IsLoggedIn) return;
            var datas = await missionService.GetUserMissions(user.localUser.Id);
            // A failed mission call returns before records are fetched, leaving the old
            // userMissions in place.
            if (datas == null || !missionService.responseInfo.IsSuccess) return;
            // Records are fetched once and shared by all missions, rather than one call per
            // mission.
            var records = await recordService.GetUserMissionsRecords(user.localUser.Id);
            if (records != null && recordService.responseInfo.IsSuccess)
            {
                // A bars mission whose bars can't be read keeps no progress.
                foreach (Mission mission in datas.Where(m => m.NeedNotes != "" || m.NeedScores != 0 || m.DicNeedMeasures != null))
                    ClassesViewModel.LoadMissionDone(mission, records);
            }
            // If the records call failed, the missions are still published, just without their
            // progress filled in.
            userMissions = new ObservableCollection<Mission>(datas);
            OnPropertyChanged("userMissions");
        }

        // 学生：week、month 或 year 的练琴统计
        public void GetUserRecords(string type)
        {
            if (!IsLoggedIn) return;
            // Delegates to the base class overload with the logged-in user.
            GetUserRecords(user.localUser, type);
        }

        // 退出登录后清空首页数据
        public void LogOut()
        {
            userMissions = null;
            TeacherMissions = null;
            TeacherJoinClassItems = null;
            SelectedTeacherMission = null;
            // The chart collections are cleared in place because bound views hold them, while the
            // lists above are set to null and announced.
            _weekRecords = null;
            ChartCollection.Clear();
            MultiSeriesChartCollection.Clear();
            OnPropertyChanged("userMissions");
            OnPropertyChanged("TeacherMissions");
            OnPropertyChanged("TeacherJoinClassItems");
            // todayRecord is announced so bound views read it again after _weekRecords is cleared.
            OnPropertyChanged("todayRecord");
        }

        public event EventHandler<Mission> MissionDetailTappedEvent;
        public ICommand LabDetailCommand
        {
            get
            {
                // A new Command is created on every get; it takes the tapped Mission as its
                // parameter.
                return new Command<Mission>(LabDetailTapped);
            }
        }

        void LabDetailTapped(Mission obj)
        {
            // The view model only raises the event; the subscribing page decides what to show.
            MissionDetailTappedEvent?.Invoke(this, obj);
        }

        // 把任务分享给学生（微信）
        public ICommand ImgBtnWeChatCommand
        {
            get
            {
                return new Command<Mission>(ImgBtnWeChatTapped);
            }
        }

        async void ImgBtnWeChatTapped(Mission obj)
        {
            if (obj == null) return;
            // The text embeds the teacher, class, mission name and end time in yyyy/M/d HH:mm
            // form, and links to the install package under FileUrl.
            await Share.Default.RequestAsync(new ShareTextRequest
            {
                Text = $"{obj.TeacherName}老师布置了[{obj.ClassName}]班的任务《{obj.Name}》，截止时间{obj.EndTime:yyyy/M/d HH:mm}，快来卡卡练琴完成吧。",
                Uri = FtpConstant.FileUrl + "/apk/kk.apk",
                Title = $"任务《{obj.Name}》",
            });
        }

        // 查看这个任务的学生视频
        public ICommand ImgBtnCheckCommand
        {
            get
            {
                return new Command<Mission>(ImgBtnCheckTapped);
            }
        }

        async void ImgBtnCheckTapped(Mission obj)
        {
            if (obj == null) return;
            // The target route reads the mission from the "SelectedMission" key, so the key and
            // the route name must match what the page registers.
            await Shell.Current.GoToAsync("usersVideosPage", true, new Dictionary<string, object> { { "SelectedMission", obj } });
        }
    }
}
