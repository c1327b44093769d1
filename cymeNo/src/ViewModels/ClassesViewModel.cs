/*
 * Drives the class screens by loading the classes of the logged-in teacher or pupil, then a chosen
 * class's pupils and missions. It writes per-pupil figures for today's play time, stars and
 * progress on the selected mission straight into the shared User objects in ClassUsers. Each
 * service call is followed by a check of that service's responseInfo; a failure either nulls the
 * collection or leaves earlier figures in place. ClassUsers must be loaded before the star, time
 * and progress loaders do anything. The commands either raise MissionDetailTappedEvent or gather
 * the user's progress on a mission and open the score page.
 */
using AlohaKit.Animations;
using AlohaKit.Controls;
using CommunityToolkit.Maui.Core.Extensions;
using CommunityToolkit.Maui.Views;
using cymeNo.Models;
using cymeNo.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;

namespace cymeNo.ViewModels
{
    public class ClassesViewModel : INotifyPropertyChanged
    {
        public ObservableCollection<ClassItem> ClassItems { get; set; }
        ClassItem selectedclassitem = null;
        /// <summary>
        /// The setter raises a change even when the same item is assigned again.
        /// </summary>
        public ClassItem selectedClassItem
        {
            get { return selectedclassitem; }
            set
            {
                selectedclassitem = value;
                OnPropertyChanged("selectedClassItem");
            }
        }
        public ObservableCollection<User> ClassUsers { get; set; }
        public ObservableCollection<Mission> ClassMissions { get; set; }
        Mission selectedmission;
        public Mission selectedMission
        {
            get { return selectedmission; }
            set
            {
                selectedmission = value;
                OnPropertyChanged("selectedMission");
            }
        }

        /// <summary>
        /// Busy flag, set only while LabDoMissionTapped navigates to the score page.
        /// </summary>
        bool isactind;

        public bool IsActInd
        {
            get { return isactind; }
            set
            {
                isactind = value;
                OnPropertyChanged("IsActInd");
            }
        }

        public string ClassString
        {
            get { return "ABC"; }
        }

        #region Data
        public ClassService classService;
        UserService userService;
        MissionService missionService;
        RecordItemService recordService;
        #endregion
        /// <summary>
        /// Supplies localUser and isLogin, which GetUserClasses and LabDoMissionTapped read.
        /// </summary>
        public UserViewModel user;


        public ClassesViewModel(UserViewModel u)
        {

            user = u;
            classService = new ClassService();
            userService = new UserService();
            missionService = new MissionService();
            recordService = new RecordItemService();
        }

        /// <summary>
        /// Does nothing unless a user is logged in. Teachers get the classes they teach and others
        /// the classes they belong to, and either way the first class is selected. When no class
        /// comes back, the pupil and mission lists are emptied in place, so their views see the
        /// removal through collection events rather than a property change.
        /// </summary>
        public async Task GetUserClasses()
        {
            if (user == null ||  user.localUser == null || !user.isLogin) return;

            if (user.localUser.IsTeacher)
                await GetClassesByTeacher(user.localUser.Id);
            else
                await GetClassesByUser(user.localUser.Id);
            
            if (ClassItems == null || ClassItems.Count == 0)
            {
                if (ClassUsers != null) ClassUsers.Clear();
                if (ClassMissions != null) ClassMissions.Clear();
            }
        }

        /// <summary>
        /// Replaces ClassUsers with the class's pupils, or with null when the call returns nothing.
        /// With pupils present it starts the today-time and star loaders; these are async void and
        /// are not awaited, so they may finish after this method. It also picks the first mission
        /// if GetClassMissions has already filled ClassMissions.
        /// </summary>
        public async Task GetClassUser(string classid)
        {
            List<User> datas = await userService.GetClassUser(classid);
            if (datas != null && datas.Count > 0)
            {
                ClassUsers = new ObservableCollection<User>(datas);
                OnPropertyChanged("ClassUsers");
            }
            else
            {
                ClassUsers = null;
                OnPropertyChanged("ClassUsers");
            }

            if (ClassUsers != null && ClassUsers.Count > 0)
            {
                LoadClassUserTodaySpendSec();
                LoadClassUsersStars();
                if (ClassMissions != null && ClassMissions.Count > 0)
                {
                    selectedMission = ClassMissions.First();
                }
            }
        }
        /// <summary>
        /// On failure ClassItems becomes null, but selectedClassItem keeps its previous value.
        /// </summary>
        public async Task GetClassesByTeacher(string teacherid)
        {
            List<ClassItem> datas = await classService.GetClassesByTeacher(teacherid);
            if (datas != null && classService.responseInfo.IsSuccess)
            {
                ClassItems = new ObservableCollection<ClassItem>(datas);
                OnPropertyChanged("ClassItems");
                if (ClassItems != null && ClassItems.Count > 0)
                    selectedClassItem = ClassItems.First();
            }
            else
            {
                ClassItems = null;
                OnPropertyChanged("ClassItems");
            }
        }

        public async Task GetClassesByUser(string userid)
        {
            List<ClassItem> datas = await classService.GetClassesByUser(userid);
            if (datas != null && classService.responseInfo.IsSuccess)
            {
                ClassItems = new ObservableCollection<ClassItem>(datas);
                OnPropertyChanged("ClassItems");
                if (ClassItems!=null && ClassItems.Count > 0)
                    selectedClassItem = ClassItems.First();
            }
            else
            {
                ClassItems = null;
                OnPropertyChanged("ClassItems");
            }
        }


        /// <summary>
        /// Mirrors the check in GetClassUser: the first mission is selected here only if pupils are
        /// already loaded, so whichever of the two loads ends second makes the choice.
        /// </summary>
        public async void GetClassMissions(string classid)
        {
            List<Mission> datas = await missionService.GetMissionsByClass(classid);
            if (datas != null && missionService.responseInfo.IsSuccess)
            {
                ClassMissions = new ObservableCollection<Mission>(datas);
            }
            else
            {
                ClassMissions = null;
            }
            OnPropertyChanged("ClassMissions");
            if (ClassMissions != null && ClassMissions.Count > 0 && ClassUsers != null && ClassUsers.Count > 0)
            {
                selectedMission = ClassMissions.First();
            }
        }

        /// <summary>
        /// Needs a selected class and loaded pupils. Without a selected mission it falls back to
        /// the first loaded one before delegating.
        /// </summary>
        public void LoadClassUserMissionProgress()
        {
            if (selectedClassItem == null) return;
            if (ClassUsers == null || ClassUsers.Count == 0) return;
            if (selectedMission == null)
            {
                if (ClassMissions == null || ClassMissions.Count == 0) return;
                selectedMission = ClassMissions[0];
            }
            LoadClassUserMissionProgress(selectedMission);
        }

        /// <summary>
        /// Fetches every pupil's records for one mission and sets each pupil's Progress, a ratio of
        /// done to needed, and the MissionTimes text. The query reuses RecordItem fields: Id
        /// carries the class id, and the time range runs from the mission's CreateTime to its
        /// EndTime. The branch depends on the mission: notes when NeedNotes is set, else measures
        /// when NeedScores is 0, else scores.
        /// </summary>
        public async void LoadClassUserMissionProgress(Mission selectedMission)
        {
            if (ClassUsers == null || ClassUsers.Count == 0) return;

            RecordItem record = new RecordItem();
            record.ScoreId = selectedMission.ScoreId;
            record.StartTime = selectedMission.CreateTime;
            record.EndTime = selectedMission.EndTime;
            record.Id = selectedMission.ClassId;
            record.MissionId = selectedMission.Id;

            List<RecordItem> records = await recordService.GetClassMissionUserRecords(record);
            // Every pupil is reset to 0 before the results are checked, and a failed response counts
            // as no records, so a failed or empty response shows the whole class at 0 of the target.
            foreach(User user in ClassUsers)
            {
                user.Progress = 0;
            }
            if (records == null || !recordService.responseInfo.IsSuccess) records = new List<RecordItem>();

            if (selectedMission.NeedNotes == "")
            {
                if (selectedMission.NeedScores == 0)
                {
                    Dictionary<string,int> DicNeedMeasures = new Dictionary<string,int>();

                    // NeedMeasures holds name:count pairs joined by '|', for example A:4|B:2. A
                    // repeated name makes Add throw, and a count that is not a number makes
                    // Convert throw.
                    foreach (string measure in selectedMission.NeedMeasures.Split('|'))
                    {
                        string[] strs = measure.Split(':');
                        DicNeedMeasures.Add(strs[0],Convert.ToInt32(strs[1]));
                    }

                    // Each pupil with at least one record gets every needed measure set to 0;
                    // copying DicNeedMeasures keeps the same keys.
                    Dictionary<string, Dictionary<string, int>> DicUsersMeasuresDone = new Dictionary<string, Dictionary<string, int>>();
                    foreach (RecordItem record2 in records)
                    {
                        if (!DicUsersMeasuresDone.Keys.Contains(record2.UserId))
                        {
                            Dictionary<string, int> DicMeasures = new Dictionary<string, int>(DicNeedMeasures);
                            foreach (string measure in DicMeasures.Keys)
                                DicMeasures[measure] = 0;

                            DicUsersMeasuresDone.Add(record2.UserId, DicMeasures);
                        }
                    }

                    // Counts from a pupil's records are added per measure, and measures the
                    // mission does not need are skipped. Example: A:2|B:1 and then A:1 give A:3
                    // and B:1.
                    foreach (RecordItem record1 in records)
                    {
                        foreach (string measure in record1.MeasureDone.Split('|'))
                        {
                            string[] strs = measure.Split(':');
                            if (DicUsersMeasuresDone[record1.UserId].ContainsKey(strs[0]))
                                DicUsersMeasuresDone[record1.UserId][strs[0]] = DicUsersMeasuresDone[record1.UserId][strs[0]] + Convert.ToInt32(strs[1]);
                        }
                    }

                    // Pupils without records show "0/" plus the first needed count. Otherwise the
                    // lowest ratio over all needed measures is taken, one not played counting as 0.
                    // Example: need A:4 and B:2, done A:2 and B:2 gives 0.5 and 1.0,
                    // so Progress is 0.5 and the text is "2/4".
                    foreach (User user in ClassUsers)
                    {
                        user.MissionTimes = "0/" + DicNeedMeasures[DicNeedMeasures.Keys.First()];
                        if (DicUsersMeasuresDone.ContainsKey(user.Id))
                        {
                            bool bFirst = true;
                            foreach (var doneMeasures in DicUsersMeasuresDone[user.Id])
                            {
                                if (DicNeedMeasures.ContainsKey(doneMeasures.Key))
                                {
                                    double Progress = (double)doneMeasures.Value / (double)DicNeedMeasures[doneMeasures.Key];
                                    if (bFirst)
                                    {
                                        bFirst = false;
                                        user.Progress = Progress;
                                        user.MissionTimes = doneMeasures.Value + "/" + DicNeedMeasures[doneMeasures.Key];
                                    }
                                    else if (Progress < user.Progress)
                                    {
                                        user.Progress = Progress;
                                        user.MissionTimes = doneMeasures.Value + "/" + DicNeedMeasures[doneMeasures.Key];
                                    }
                                }
                            }

                        }
                    }

                }
                else
                {
                    // Scores mission: each pupil's Scores are summed over all their records.
                    // Example: records of 30 and 50 against NeedScores 100 give Progress 0.8 and
                    // "80/100". The ratio is not capped, so 120 gives 1.2.
                    Dictionary<string, int> DicUsersDone = new Dictionary<string, int>();
                    foreach (RecordItem record2 in records)
                    {
                        if (!DicUsersDone.Keys.Contains(record2.UserId))
                        {
                            DicUsersDone.Add(record2.UserId, 0);
                        }
                    }

                    foreach (RecordItem record1 in records)
                    {
                        if (DicUsersDone.ContainsKey(record1.UserId))
                        {
                            DicUsersDone[record1.UserId] = DicUsersDone[record1.UserId] + record1.Scores;
                        }
                    }

                    foreach (User user in ClassUsers)
                    {
                        user.MissionTimes = "0/" + selectedMission.NeedScores;
                        if (DicUsersDone.ContainsKey(user.Id))
                        {
                            double Progress = (double)DicUsersDone[user.Id] / (double)selectedMission.NeedScores;
                            user.Progress = Progress;
                            user.MissionTimes = DicUsersDone[user.Id] + "/" + selectedMission.NeedScores;
                        }
                    }
                }
            }
            else
            {
                // The target shown in MissionTimes is NeedScores, or, when that is 0, the count of
                // the first pair in NeedMeasures; for A:6|B:2 it is 6.
                int MissionTimes = 0;
                if (selectedMission.NeedScores == 0)
                    MissionTimes = Convert.ToInt32(selectedMission.NeedMeasures.Split('|')[0].Split(':')[1]);
                else
                    MissionTimes = selectedMission.NeedScores;

                foreach (User user1 in ClassUsers)
                {
                    // Sums this pupil's NoteDone pairs of index:count over every record, skipping
                    // empty entries; the whole records list is scanned again for each pupil.
                    Dictionary<int, int> DicDoneNotes = new Dictionary<int, int>();
                    foreach (RecordItem record3 in records)
                    {
                        if (record3.UserId == user1.Id && record3.NoteDone != null && record3.NoteDone != "")
                        {
                            foreach (string notedone in record3.NoteDone.Split('|'))
                            {
                                if (notedone != "")
                                {
                                    string[] strs = notedone.Split(':');
                                    if (DicDoneNotes.ContainsKey(int.Parse(strs[0])))
                                        DicDoneNotes[int.Parse(strs[0])] = DicDoneNotes[int.Parse(strs[0])] + Convert.ToInt32(strs[1]);
                                    else
                                        DicDoneNotes.Add(int.Parse(strs[0]), Convert.ToInt32(strs[1]));
                                }
                            }
                        }
                    }

                    // The lowest ratio over all needed notes is taken; a needed note with no
                    // records counts as 0. The text shows the ratio scaled to the target and
                    // floored. Example: need 4, done 2, target 6 gives 0.5 and "3/6".
                    double latestProgress = double.MaxValue, Progress = 0;
                    foreach(int NoteIndex in selectedMission.DicNeedNotes.Keys)
                    {
                        if (DicDoneNotes.ContainsKey(NoteIndex))
                        {
                            Progress = (double)DicDoneNotes[NoteIndex] / (double)selectedMission.DicNeedNotes[NoteIndex];
                            if (latestProgress == double.MaxValue)
                            {
                                latestProgress = Progress;
                                user1.MissionTimes = $"{Math.Floor(Progress * MissionTimes)}/{MissionTimes}";
                            }
                        }
                        else
                        {
                            Progress = 0;
                            user1.MissionTimes = $"{Math.Floor(Progress * MissionTimes)}/{MissionTimes}";
                        }

                        if (Progress < latestProgress)
                        {
                            latestProgress = Progress;
                            user1.MissionTimes = $"{Math.Floor(Progress * MissionTimes)}/{MissionTimes}";
                        }
                    }

                    // If DicNeedNotes is empty the loop never runs, so Progress becomes
                    // double.MaxValue and MissionTimes keeps its earlier text.
                    user1.Progress = latestProgress;
                }
            }
        }

        /// <summary>
        /// Requires loaded pupils and a selected class.
        /// </summary>
        public void LoadClassUsersStars()
        {
            if (ClassUsers == null || ClassUsers.Count == 0) return;
            if (selectedClassItem == null) return;
            LoadClassUsersStars(selectedClassItem.Id);
        }

        /// <summary>
        /// A failed call or an empty list leaves existing stars as they are. Otherwise every pupil
        /// is reset to 0 and given the Notes value of their record. With several records the last
        /// one wins, and records of other pupils are ignored.
        /// </summary>
        public async void LoadClassUsersStars(string classid)
        {
            List<RecordItem> records = await recordService.GetClassUsersStars(classid);

            if (records == null || !recordService.responseInfo.IsSuccess) return;
            if (records.Count == 0) return;

            // Keyed by pupil id; if ClassUsers repeats an id, only the first User object receives
            // stars, though all are reset.
            Dictionary<string, User> dicClassUsers = new Dictionary<string, User>();
            foreach (User user in ClassUsers)
            {
                if (!dicClassUsers.ContainsKey(user.Id))
                {
                    dicClassUsers.Add(user.Id, user);
                }
                user.Stars = 0;
            }

            foreach (RecordItem record in records)
            {
                if (dicClassUsers.ContainsKey(record.UserId))
                {
                    dicClassUsers[record.UserId].Stars = record.Notes;
                }
            }
        }

        public void LoadClassUserTodaySpendSec()
        {
            if (ClassUsers == null || ClassUsers.Count == 0) return;
            if (selectedClassItem == null) return;
            LoadClassUserTodaySpendSec(selectedClassItem.Id);
        }

        /// <summary>
        /// Sums today's records per pupil into spendsec, Measures and Scores. StartTime is local
        /// midnight of the current day, and Id carries the class id. A failed or empty result
        /// leaves the previous figures. Otherwise all three are reset before summing, so pupils
        /// without records show 0.
        /// </summary>
        public async void LoadClassUserTodaySpendSec(string classid)
        {
            if (ClassUsers == null || ClassUsers.Count == 0) return;

            RecordItem record = new RecordItem 
            { 
                StartTime = DateTime.Now.Date, 
                Id = classid 
            };

            List<RecordItem> records = await recordService.GetClassTodayRecords(record);

            if (records == null || !recordService.responseInfo.IsSuccess) return;
            if (records.Count == 0) return;

            Dictionary<string, User> classUsers = new Dictionary<string, User>();
            foreach (User user in ClassUsers)
            {
                if (!classUsers.ContainsKey(user.Id))
                {
                    classUsers.Add(user.Id, user);
                }
                user.spendsec = 0;
                user.Measures = 0;
                user.Scores = 0;
            }

            foreach (RecordItem record1 in records)
            {
                if (classUsers.ContainsKey(record1.UserId))
                {
                    classUsers[record1.UserId].spendsec += record1.SpendSec;
                    classUsers[record1.UserId].Measures += record1.Measures;
                    classUsers[record1.UserId].Scores += record1.Scores;
                }
            }

            // Whole minutes, rounded down: 150 seconds gives 2.
            foreach (User user in ClassUsers)
                user.SpendMin = (int)(user.spendsec / 60);
        }

        /// <summary>
        /// Raised by LabDetailCommand with the tapped mission; the subscriber decides what to show.
        /// </summary>
        public event EventHandler<Mission> MissionDetailTappedEvent;
        /// <summary>
        /// A new Command is created on every read of this property.
        /// </summary>
        public ICommand LabDetailCommand
        {
            get
            {
                return new Command<Mission>(LabDetailTapped);
            }
        }

        void LabDetailTapped(Mission obj)
        {
            MissionDetailTappedEvent?.Invoke(this, obj);
        }

        public ICommand LabDoMissionCommand
        {
            get
            {
                return new Command<Mission>(LabDoMissionTapped);
            }
        }

        /// <summary>
        /// Fills what MissionProgress reads from the user's records of this mission: remaining
        /// measures, remaining scores, or notes done. The home page's missions are filled the same way.
        /// </summary>
        internal static void LoadMissionDone(Mission obj, IEnumerable<RecordItem> records)
        {
            if (obj.NeedNotes == "")
            {
                if (obj.NeedScores == 0)
                {
                    // Starts from a copy of the needed counts and subtracts each matching record,
                    // so remaining values can fall below 0. Example: need A:4 with records A:3 and
                    // A:2 leaves A at -1.
                    obj.DicRemainMeasures = new Dictionary<string, int>(obj.DicNeedMeasures);

                    foreach (RecordItem record in records)
                    {
                        if (obj.Id == record.MissionId)
                        {
                            foreach (string measure in record.MeasureDone.Split('|'))
                            {
                                string[] strs = measure.Split(':');
                                if (obj.DicRemainMeasures.ContainsKey(strs[0]))
                                    obj.DicRemainMeasures[strs[0]] = obj.DicRemainMeasures[strs[0]] - Convert.ToInt32(strs[1]);
                            }
                        }
                    }
                }
                else
                {
                    // Subtracts the Scores of every record for this mission from NeedScores.
                    obj.RemainScores = obj.NeedScores;
                    foreach (RecordItem record in records)
                    {
                        if (obj.Id == record.MissionId)
                        {
                            obj.RemainScores = obj.RemainScores - record.Scores;
                        }
                    }
                }
            }
            else
            {
                // Sums index:count pairs from NoteDone per note index, skipping empty entries;
                // only records whose MissionId matches are counted.
                obj.DicDoneNotes = new Dictionary<int, int>();
                foreach (RecordItem record in records)
                {
                    if (obj.Id == record.MissionId)
                    {
                        foreach (string DicNoteString in record.NoteDone.Split('|'))
                        {
                            if (DicNoteString != "")
                            {
                                string[] strs = DicNoteString.Split(':');
                                if (obj.DicDoneNotes.ContainsKey(int.Parse(strs[0])))
                                    obj.DicDoneNotes[int.Parse(strs[0])] = obj.DicDoneNotes[int.Parse(strs[0])] + Convert.ToInt32(strs[1]);
                                else
                                    obj.DicDoneNotes.Add(int.Parse(strs[0]), Convert.ToInt32(strs[1]));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes the tapped mission's done figures from the user's own records. It then opens
        /// the score page with the mission under MissionItem and, when one is found, its teacher
        /// video under UserVideoItem. A failed record call still navigates, with the mission's
        /// earlier figures. IsActInd is set only around the navigation, not during the two fetches.
        /// </summary>
        async void LabDoMissionTapped(Mission obj)
        {

            List<RecordItem> records = await recordService.GetUserMissionRecords(user.localUser.Id, obj.Id);
            if (records != null && recordService.responseInfo.IsSuccess)
            {
                LoadMissionDone(obj, records);
            }

            var param = new Dictionary<string, object>
            {
                { "MissionItem", obj }
            };
            // The mission's demo video goes to the score page with it.
            UserVideo video = await new UserVideoService().GetMissionTeacherVideo(obj);
            if (video != null)
                param.Add("UserVideoItem", video);

            IsActInd = true;
            await Shell.Current.GoToAsync($"scorePage", true, param);
            IsActInd = false;
        }

        public ICommand ClassTapedCommand
        {
            get
            {
                return new Command<ClassItem>(ClassItemTapped);
            }
        }
        /// <summary>
        /// Tapping the already selected class assigns null and then the item again, so listeners
        /// get two changes and end on the same class.
        /// </summary>
        private void ClassItemTapped(ClassItem obj)
        {
            if (selectedClassItem == obj)
            {
                selectedClassItem = null;
                selectedClassItem = obj;
            }
            else
                selectedClassItem = obj;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Call sites pass property names explicitly; CallerMemberName only fills the name when it
        /// is omitted.
        /// </summary>
        void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
