/*
 * Turns a class's time records into a bar chart and a top-three ranking of its pupils.
 * LoaddicChartUser must run first, because it builds one chart item and one user entry per pupil
 * id; until then, assigning usersRecord only stores the records. Each assignment, made directly or
 * through GetClassUsersRecords, zeroes every chart item and writes each pupil's SpendMin into it.
 * It then refills ChartCollection and ranks the pupils by that value into No1User to No3User.
 */
using AlohaKit.Models;
using cymeNo.Models;
using cymeNo.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace cymeNo.ViewModels
{
    public class ClassRecordsViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Has the same keys as dicChartUsers, since LoaddicChartUser fills both in one loop, so
        /// every ranked key finds its User here.
        /// </summary>
        public Dictionary<string, User> dicClassUsers;
        User no1user;
        /// <summary>
        /// No1User to No3User hold the pupils with the highest chart values; each stays null when
        /// the class has fewer pupils than its rank.
        /// </summary>
        public User No1User
        {
            get
            {
                return no1user;
            }
            set
            {
                no1user = value;
                OnPropertyChanged("No1User");
            }
        }
        User no2user;
        public User No2User
        {
            get
            {
                return no2user;
            }
            set
            {
                no2user = value;
                OnPropertyChanged("No2User");
            }
        }

        User no3user;
        public User No3User
        {
            get
            {
                return no3user;
            }
            set
            {
                no3user = value;
                OnPropertyChanged("No3User");
            }
        }

        /// <summary>
        /// Holds one ChartItem per pupil id, kept across updates. Values are reset to 0 and
        /// rewritten rather than recreated, so ChartCollection is refilled with the same objects
        /// each time.
        /// </summary>
        public Dictionary<string, ChartItem> dicChartUsers;
        public Dictionary<string, ChartItem> dicSortedChartUsers;
        /// <summary>
        /// These five items are shown until records are first applied after LoaddicChartUser; the
        /// usersRecord setter clears them.
        /// </summary>
        private ObservableCollection<ChartItem> _chartCollection = new ObservableCollection<ChartItem>
        {
            new ChartItem { Value = 1000000f, Label = "Value 1",IsLabelBold=false },
            new ChartItem { Value = 1500000f, Label = "Value 2" },
            new ChartItem { Value = 2000000f, Label = "Value 3" },
            new ChartItem { Value = 3000000f, Label = "Value 4" },
            new ChartItem { Value = 6000000f, Label = "Value 5" }
        };
        public ObservableCollection<ChartItem> ChartCollection
        {
            get{return _chartCollection;}
            // Assigning here raises no change event; the usersRecord setter clears and refills the
            // collection in place and then raises ChartCollection by name.
            set{_chartCollection=value;}
        }
        public ObservableCollection<RecordItem> _usersRecord { get; set; }
        public ObservableCollection<RecordItem> usersRecord
        {
            get { return _usersRecord; }
            set
            {
                _usersRecord = value;
                // Without LoaddicChartUser the records are stored, but the chart and ranking stay
                // as they were.
                if (dicChartUsers == null) return;
                ChartCollection.Clear();
                ResetDicChartUser();
                foreach (RecordItem record in _usersRecord)
                {
                    // Records for ids outside the class are skipped. A pupil with several records
                    // gets the SpendMin of the last one, because values are assigned, not added.
                    if (dicChartUsers.ContainsKey(record.UserId))
                    {
                        dicChartUsers[record.UserId].Value = record.SpendMin;
                    }
                }

                foreach (ChartItem item in dicChartUsers.Values)
                {
                    ChartCollection.Add(item);
                }
                OnPropertyChanged("ChartCollection");

                // Sorted from highest to lowest value; OrderByDescending is stable, so equal
                // values keep the order of dicChartUsers. Example: A=30, B=50, C=10 gives No1User
                // B, No2User A, No3User C.
                dicSortedChartUsers = dicChartUsers.OrderByDescending(o => o.Value.Value).ToDictionary(p => p.Key, o => o.Value);

                if (dicClassUsers == null || dicSortedChartUsers == null) return;
                // ResetDicChartUser returns before clearing these when the class has no pupils, so
                // they are cleared here as well.
                No1User = null;
                No2User = null;
                No3User = null;

                if (dicSortedChartUsers.Count > 0)
                {
                    string[] strs = dicSortedChartUsers.Keys.ToArray();
                    // Only the first three keys are used; with two pupils No3User stays null.
                    for (int i = 0; i < 3; i++)
                    {
                        if (i < strs.Length)
                        {
                            if (i == 0)
                                No1User = dicClassUsers[strs[i]];
                            else if (i == 1)
                                No2User = dicClassUsers[strs[i]];
                            else
                                No3User = dicClassUsers[strs[i]];
                        }
                    }
                }
            }
        }
        RecordItemService recordItemService;

        public ClassRecordsViewModel()
        {
            recordItemService = new RecordItemService();
        }

        /// <summary>
        /// Rebuilds both dictionaries from the given pupils, with every chart value starting at 0.
        /// A repeated Id makes Dictionary.Add throw, and items from an earlier call are no longer
        /// updated by later records.
        /// </summary>
        public void LoaddicChartUser(ObservableCollection<User> users)
        {
            dicChartUsers = new Dictionary<string, ChartItem>();
            dicClassUsers = new Dictionary<string, User>();
            foreach (User user in users)
            {
                ChartItem item = new ChartItem();
                item.Label = user.Name;
                item.Value = 0;
                dicChartUsers.Add(user.Id, item);
                dicClassUsers.Add(user.Id, user);
            }
        }

        /// <summary>
        /// Zeroes every chart item and clears the ranking; with no pupils loaded it returns without
        /// touching either.
        /// </summary>
        void ResetDicChartUser()
        {
            if (dicChartUsers == null || dicChartUsers.Count == 0) return;
            foreach (ChartItem item in dicChartUsers.Values)
            {
                item.Value = 0;
            }
            No1User = null;
            No2User = null;
            No3User = null;
        }

        /// <summary>
        /// Loads one class's records for the given type and applies them through the usersRecord
        /// setter. An empty id or type, a null result or a failed response leaves the chart and
        /// ranking unchanged. Being async void, it cannot be awaited by callers.
        /// </summary>
        public async void GetClassUsersRecords(string classid, string type)
        {
            if (classid == "" || type == "") return;
            List<RecordItem> datas = await recordItemService.GetClassUsersRecords(classid, type);
            if (datas == null || !recordItemService.responseInfo.IsSuccess) return;
            usersRecord = new ObservableCollection<RecordItem>(datas);
            OnPropertyChanged("usersRecord");
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Call sites pass the name explicitly; CallerMemberName only fills it when the argument is
        /// omitted.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
