/*
 * Collects and validates the settings of a practice mission for a class, then sends it to
 * MissionService. Bound properties raise change events for the form, and LoadClassUsers fills the
 * student list with every student selected by default. The create command checks inputs in a fixed
 * order and stops at the first gap, leaving a message in Tips. It then turns the chosen students
 * and the highlighted bars of JPViewModel's score into pipe-separated strings. For blind practice,
 * GetNeedNotes counts each pitch over the bars to be played, unfolding repeats when no bars are
 * chosen, and multiplies the counts by the practice times. JPViewModel and localUser must be
 * assigned from outside before creating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Maui.Graphics.Platform;
using Microsoft.Maui.Graphics;
using System.Threading.Tasks;
using Microsoft.Maui.Media;
using AlohaKit.Animations;
using Camera.MAUI;

using MusicXmlSchema;

using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using cymeNo.Models;
using cymeNo.Services;

using cymeNo.Helper;

using System.Collections.ObjectModel;

namespace cymeNo.ViewModels
{
    public class CreateMissionViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Supplies measureList, the bars of the chosen score with their border, label and notes;
        /// createCommand will not build a mission until this is set.
        /// </summary>
        public JPScoreViewModel JPViewModel;
        public User localUser;

        private readonly MissionService missionService;
        private readonly UserService userService;

        //曲谱信息
        private static Color measureBorderColor = Colors.LightSkyBlue.WithAlpha(0.2f);

        //任务参数
        private int speed;
        /// <summary>
        /// Serves as NeedScores when no bars are chosen and as the multiplier for every note count
        /// in GetNeedNotes.
        /// </summary>
        private int practicetimes;
        private DateTime enddate;
        private TimeSpan endtime;
        private DateTime startdate;
        private TimeSpan starttime;
        private string tips;
        private string description;
        private bool isblindpractice;
        private ClassItem selectedclass;
        public Score selectedscore;
        private ClassItem selectedclassitem;
        public ObservableCollection<User> classusers;
        /// <summary>
        /// Typed as Object to suit a multi-select control; createCommand casts each item back to
        /// User, so any other item type throws InvalidCastException.
        /// </summary>
        public ObservableCollection<Object> selectedclassusers;
        private UserVideo selecteduservideo;

        public int Speed
        {
            get => speed;
            set
            {
                speed = value;
                OnPropertyChanged("Speed");
            }

        }

        public int PracticeTimes
        {
            get => practicetimes;
            set
            {
                practicetimes = value;
                OnPropertyChanged("PracticeTimes");
            }

        }

        public DateTime EndDate
        {
            get => enddate;
            set
            {
                enddate = value;
                OnPropertyChanged("EndDate");
            }
        }

        public TimeSpan EndTime
        {
            get => endtime;
            set
            {
                endtime = value;
                OnPropertyChanged("EndTime");
            }
        }

        public DateTime StartDate
        {
            get => startdate;
            set
            {
                startdate = value;
                OnPropertyChanged("StartDate");
            }
        }
        public TimeSpan StartTime
        {
            get => starttime;
            set
            {
                starttime = value;
                OnPropertyChanged("StartTime");
            }
        }
        public string Tips
        {
            get => tips;
            set
            {
                tips = value;
                OnPropertyChanged("Tips");
            }

        }
        public string Description
        {
            get => description;
            set
            {
                description = value;
                OnPropertyChanged("Description");
            }

        }
        public bool IsBlindPractice
        {
            get => isblindpractice;
            set
            {
                isblindpractice = value;
                OnPropertyChanged("IsBlindPractice");
            }

        }

        /// <summary>
        /// DateTime plus TimeSpan: for example, a date at midnight plus 18:30 gives 18:30 that day,
        /// while a date that already carries a time is pushed later still.
        /// </summary>
        public DateTime EndDateTime
        {
            get => EndDate + EndTime;
        }
        public DateTime StartDateTime
        {
            get => StartDate + StartTime;
        }



        public Score SelectedScore
        {
            get => selectedscore;
            set
            {
                selectedscore = value;
                OnPropertyChanged("SelectedScore");
            }
        }

        public ObservableCollection<ClassItem> ClassItems { get; set; }

        public ClassItem SelectedClassItem
        {
            get => selectedclassitem;
            set
            {
                selectedclassitem = value;
                OnPropertyChanged(nameof(SelectedClassItem));
            }
        }


        public ObservableCollection<User> ClassUsers
        {
            get => classusers;
            set
            {
                classusers = value;
                OnPropertyChanged(nameof(ClassUsers));
            }
        }

        public ObservableCollection<Object> SelectedClassUsers
        {
            get => selectedclassusers;
            set
            {
                selectedclassusers = value;
                OnPropertyChanged(nameof(SelectedClassUsers));
            }
        }

        public UserVideo SelectedUserVideo
        {
            get => selecteduservideo;
            set
            {
                selecteduservideo = value;
                OnPropertyChanged(nameof(SelectedUserVideo));
            }
        }

        public CreateMissionViewModel()
        {
            CreateCommand = new Command(createCommand);
            missionService = new();
            userService = new();
        }

        //加载班级用户
        public async Task LoadClassUsers(string classid)
        {
            // Both lists are built from the same fetched users, so every student starts out
            // selected; they are separate collections, so deselecting a student leaves ClassUsers
            // whole.
            List<User> users = await userService.GetClassUser(classid);
            if (users != null && users.Count > 0)
            {
                ClassUsers = new(users);
                OnPropertyChanged(nameof(ClassUsers));
                SelectedClassUsers = new(users);
                OnPropertyChanged(nameof(SelectedClassUsers));
            }
            else
            {
                // With no users, existing collections are emptied in place instead of being
                // replaced, so bound controls keep the same instance; a null collection stays
                // null.
                if (ClassUsers != null)
                {
                    ClassUsers.Clear();
                }
                OnPropertyChanged(nameof(ClassUsers));
                if (SelectedClassUsers != null)
                {
                    SelectedClassUsers.Clear();
                }
                OnPropertyChanged(nameof(SelectedClassUsers));
            }
        }

        public ICommand CreateCommand { get; set; }

        /// <summary>
        /// Checks run in this order, and only the first failure shows: class, students, score,
        /// speed, then after the bars are gathered practice times, start before end, and end in the
        /// future.
        /// </summary>
        private async void createCommand()
        {
            string needmeasures = "";
            //检查参数
            if (SelectedClassItem == null)
            {
                Tips = "请选择任务班级！";
                return;
            }

            if (SelectedClassUsers == null || SelectedClassUsers.Count == 0)
            {
                Tips = "请选择完成任务学员！";
                return;
            }
            string needusers = "";
            // Student Ids joined by "|", so three selected students give "a|b|c".
            foreach (User user in SelectedClassUsers)
            {
                if (needusers == "")
                {
                    needusers = user.Id;
                }
                else
                {
                    needusers += "|" + user.Id;
                }
            }

            if (JPViewModel == null)
            {
                Tips = "请选择琴谱";
                return;
            }

            if (Speed == 0)
            {
                Tips = "请设置练习速度！";
                return;
            }

            // A bar counts as selected only when its border background equals measureBorderColor
            // exactly, so the colour used to mark a selection must match it. Each entry is
            // index:count, the count written on the bar's label when it was selected, joined by
            // "|", e.g. "3:4|4:5".
            foreach (var measure in JPViewModel.measureList)
            {
                if (measure.border.BackgroundColor.Equals(measureBorderColor))
                {
                    if (needmeasures == "")
                    {
                        // IndexOf gives the bar's zero-based position in measureList, so the
                        // score's first bar is 0.
                        needmeasures = JPViewModel.measureList.IndexOf(measure) + ":" + measure.labMeasure.Text;
                    }
                    else
                    {
                        needmeasures += "|" + JPViewModel.measureList.IndexOf(measure) + ":" + measure.labMeasure.Text;
                    }
                }
            }

            if (PracticeTimes == 0)
            {
                Tips = "请设置练习次数！";
                return;
            }

            // A start equal to the end is rejected as well.
            if (StartDateTime >= EndDateTime)
            {
                Tips = "结束时间不能早于开始时间！";
                return;
            }
            // Checked against the device clock at the moment of creation.
            if (EndDateTime <= DateTime.Now)
            {
                Tips = "结束时间不能早于当前时间！";
                return;
            }

            Mission m = new();
            m.Name = SelectedScore.Title;
            m.Description = Description;
            m.TeacherId = localUser.Id;
            m.ClassId = SelectedClassItem.Id;
            m.ScoreId = SelectedScore.Id;
            m.Tempo = Speed;
            m.NeedUsers = needusers;
            m.NeedMeasures = needmeasures;
            // NeedScores takes PracticeTimes only when no bars are chosen; with bars chosen it is
            // 0.
            if (needmeasures == "")
            {
                m.NeedScores = practicetimes;
            }
            else
            {
                m.NeedScores = 0;
            }
            m.NeedVideo = false;
            // The chosen start is stored as the mission's CreateTime.
            m.CreateTime = StartDateTime;
            m.EndTime = EndDateTime;
            // GetNeedNotes reads NeedMeasures, so NeedMeasures must be set before this call.
            m.NeedNotes = GetNeedNotes(m);
            if (SelectedUserVideo != null)
            {
                m.TeacherVideoId = SelectedUserVideo.Id;
            }

            Mission mission = await missionService.CreateMission(m);

            // A null result counts as failure, and the service's response text is then shown in
            // Tips.
            if (mission != null)
            {
                Tips = "创建成功";
                await Shell.Current.GoToAsync("..", true);
            }
            else
            {
                Tips = missionService.responseInfo.ContentString;
            }
        }

        /// <summary>
        /// Returns "" unless blind practice is on; with no bars chosen it walks the whole score and
        /// unfolds repeats, otherwise it uses only the highlighted bars as they stand.
        /// </summary>
        private string GetNeedNotes(Mission mission)
        {
            if (!IsBlindPractice)
            {
                return "";
            }
            List<MeasureItem> measures = new List<MeasureItem>();
            List<MeasureItem> specialMeasures = new List<MeasureItem>();

            if (mission.NeedMeasures == "")
            {
                // start and end hold the bar indices of the latest forward and backward repeat;
                // startre and endre hold those of the first ending's start and stop.
                int i = 0;
                int start = 0;
                int end = 0;
                int startre = 0;
                int endre = 0;
                for (i = 0; i < JPViewModel.measureList.Count; i++)
                {
                    measures.Add(JPViewModel.measureList[i]);
                    // Each bar is added once in reading order; the checks below add a repeated
                    // section a second time once its backward repeat has been seen.
                    foreach (var bar in JPViewModel.measureList[i].measure.Barline)
                    {
                        if (bar.Repeat != null)
                        {
                            // A forward repeat marks where the repeated section begins; any other
                            // direction is taken as its end.
                            if (bar.Repeat.Direction == BackwardForward.Forward)
                            {
                                start = i;
                            }
                            else
                            {
                                end = i;
                            }
                        }
                        // Only the first ending, numbered "1", is tracked, because its bars are
                        // the ones left out of the second pass.
                        if (bar.Ending != null && bar.Ending.Number == "1")
                        {
                            if (bar.Ending.Type == StartStopDiscontinue.Start)
                            {
                                startre = i;
                            }
                            else if (bar.Ending.Type == StartStopDiscontinue.Stop)
                            {
                                endre = i;
                            }
                        }
                        // end stays 0 until a backward repeat turns up in a bar after the first
                        // one. Afterwards all four indices are reset so the next repeat is
                        // measured on its own.
                        if (end != 0)
                        {
                            if (endre != 0)
                            {
                                // Example: forward repeat at bar 1, and a first ending that starts
                                // and stops at bar 3 on the same barline as the backward repeat.
                                // Bars 0 to 3 are added once, then 1 and 2 again, so the
                                // first-ending bar is counted once. If the ending indices do not
                                // fall inside the repeat like this, nothing is re-added.
                                if (endre <= end && startre >= start)
                                {
                                    for (int j = start; j < startre; j++)
                                    {
                                        measures.Add(JPViewModel.measureList[j]);
                                    }

                                    for (int j = endre + 1; j <= end; j++)
                                    {
                                        measures.Add(JPViewModel.measureList[j]);
                                    }
                                }
                            }
                            else
                            {
                                // Without a first ending the whole span is added again; with no
                                // forward repeat start is 0, so a backward repeat at bar 4 re-adds
                                // bars 0 to 4.
                                for (int j = start; j <= end; j++)
                                {
                                    measures.Add(JPViewModel.measureList[j]);
                                }
                            }
                            start = 0;
                            end = 0;
                            startre = 0;
                            endre = 0;
                        }

                    }
                }
            }
            else
            {
                foreach (var measure in JPViewModel.measureList)
                {
                    if (measure.border.BackgroundColor.Equals(measureBorderColor))
                    {
                        specialMeasures.Add(measure);
                    }
                }
            }

            // Maps MIDI note number to how many times it occurs across the collected bars; notes
            // with no Pitch are skipped.
            Dictionary<int, int> notes = new Dictionary<int, int>();

            if (measures.Count > 0)
            {
                foreach (var measure in measures)
                {
                    foreach (var note in measure.noteItems)
                    {
                        foreach (var n in note.notes)
                        {
                            if (n.Pitch != null)
                            {
                                // Converting to a MIDI number makes the same pitch in different
                                // bars share one entry.
                                int mid = NoteMIDIConvert.NoteInfoToMidi(new NoteInfo(n));

                                if (notes.Keys.Contains(mid))
                                {
                                    notes[mid]++;
                                }
                                else
                                {
                                    notes.Add(mid, 1);
                                }

                            }

                        }
                    }
                }
            }
            else
            {
                // Also reached when the whole-score walk collected nothing; specialMeasures is
                // then empty as well, and the method returns "".
                foreach (var measure in specialMeasures)
                {
                    foreach (var note in measure.noteItems)
                    {
                        foreach (var n in note.notes)
                        {

                            if (n.Pitch != null)
                            {
                                int mid = NoteMIDIConvert.NoteInfoToMidi(new NoteInfo(n));

                                if (notes.Keys.Contains(mid))
                                {
                                    notes[mid]++;
                                }
                                else
                                {
                                    notes.Add(mid, 1);
                                }

                            }
                        }
                    }
                }
            }

            if (notes.Count == 0)
            {
                return "";
            }
            // Each entry joins the MIDI number and its count times PracticeTimes with ":", and
            // entries are joined by "|"; pitch 60 found 4 times with PracticeTimes 3 gives 60:12.
            string needNotes = "";
            foreach (var note in notes.Keys)
            {
                //pitch:times
                //60:4
                if (needNotes == "")
                {
                    needNotes = note.ToString() + ":" + (notes[note] * PracticeTimes).ToString();
                }
                else
                {

                    needNotes = needNotes + "|" + note.ToString() + ":" + (notes[note] * PracticeTimes).ToString();

                }

            }

            return needNotes;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
