/*
 * Loads a user's records for a week, a month or a year through RecordItemService and turns them
 * into chart data for binding. GetUserRecords hands the fetched list to weekRecords, monthRecords
 * or yearRecords, and that setter rebuilds two shared collections. ChartCollection gets one bar
 * per period from SpendMin. MultiSeriesChartCollection gets two groups of running totals, Notes in
 * group 1 and Suspends in group 2. All three periods write into the same two collections, so the
 * most recent load decides what is shown, and todayRecord is derived from the week data.
 */
using System;
using System.Collections.Generic;
using cymeNo.Models;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using cymeNo.Services;
using AlohaKit.Models;
using Microsoft.Maui.Graphics;

namespace cymeNo.ViewModels
{
    /// <summary>
    /// Change notifications come from explicit OnPropertyChanged calls in the record setters; the
    /// chart collection property setters themselves raise nothing.
    /// </summary>
    public class UserRecordsViewModel : INotifyPropertyChanged
    {
        // 多系列 
        public ObservableCollection<ChartItem> MultiSeriesChartCollection { get { return _multiSeriesCollection; } set { _multiSeriesCollection = value; } }
        /// <summary>
        /// 列名
        /// </summary>
        public ObservableCollection<string> ColumnNames { get { return _columnNames; } set { _columnNames = value; } }

        /// <summary>
        /// 多系列样式
        /// </summary>
        public ObservableCollection<ChartGroupStyle> MultiSeriesChartStyles { get { return _groupsStyles; } set { _groupsStyles = value; } }

        // 多系列 ——结束
        public ObservableCollection<ChartItem> ChartCollection { get { return _chartCollection; } set { _chartCollection = value; } }

        /// <summary>
        /// Sample data shown before any records load: seven group 1 items followed by seven group 2
        /// items, the same group-after-group layout the record setters produce. The first week,
        /// month or year assignment clears it.
        /// </summary>
        private ObservableCollection<ChartItem> _multiSeriesCollection = new ObservableCollection<ChartItem>
        {
            new ChartItem{ Value = 200, GroupId= 1,IsLabelBold=true},
            new ChartItem{ Value = 190, GroupId= 1},
            new ChartItem{ Value = 200, GroupId= 1},

            new ChartItem{ Value = 400, GroupId= 1},
            new ChartItem{ Value = 600, GroupId= 1},
            new ChartItem{ Value = 400, GroupId= 1},
            new ChartItem{ Value = 600, GroupId= 1},

            new ChartItem{ Value = 300, GroupId= 2},
            new ChartItem{ Value = 150, GroupId= 2},
            new ChartItem{ Value = 400, GroupId= 2},
            new ChartItem{ Value = 100, GroupId= 2},
            new ChartItem{ Value = 700, GroupId= 2},
            new ChartItem{ Value = 100, GroupId= 2},
            new ChartItem{ Value = 700, GroupId= 2}
        };

        /// <summary>
        /// Seven day names starting on Sunday, the same order as the week multi-series items, keyed
        /// 0 for Sunday through 6 for Saturday. Nothing in this class changes the list for month or
        /// year data.
        /// </summary>
        private ObservableCollection<string> _columnNames = new ObservableCollection<string>
        {
            "星期日",
            "星期一",
            "星期二",
            "星期三",
            "星期四",
            "星期五",
            "星期六",
        };

        /// <summary>
        /// The Ids 1 and 2 are the GroupId values the record setters assign: 1 for the Notes series
        /// and 2 for the Suspends series.
        /// </summary>
        private ObservableCollection<ChartGroupStyle> _groupsStyles = new ObservableCollection<ChartGroupStyle>
        {
            new ChartGroupStyle
            {
                Id = 1,
                BackgroundColor = Colors.Red,
                Color = Colors.Blue,
            },

            new ChartGroupStyle
            {
                Id = 2,
                BackgroundColor = Colors.Blue,
                Color = Colors.Red,
            },
        };

        /// <summary>
        /// Placeholder bars until the first record load clears this collection and refills it with
        /// one bar per day, week or month.
        /// </summary>
        private ObservableCollection<ChartItem> _chartCollection = new ObservableCollection<ChartItem>
        {
            new ChartItem { Value = 1000000, Label = "Value 1",IsLabelBold=false },
            new ChartItem { Value = 1500000, Label = "Value 2" },
            new ChartItem { Value = 2000000, Label = "Value 3" },
            new ChartItem { Value = 3000000, Label = "Value 4" },
            new ChartItem { Value = 6000000, Label = "Value 5" },
        };
        /// <summary>
        /// GetUserRecords reads both the list this service returns and its responseInfo after each
        /// call, so the status it checks is the one from the latest request.
        /// </summary>
        private RecordItemService recordItemService;
        public UserRecordsViewModel()
        {
            // 构造函数中实例化RecordItemService
            recordItemService = new RecordItemService();               
        }
        /// <summary>
        /// Fetches records for type "week", "month" or "year" and routes the list to the matching
        /// property, whose setter rebuilds the charts. Any other type, a null list or an
        /// unsuccessful response leaves every chart as it was. Because the method is async void,
        /// callers cannot await it, and the charts change whenever the service call completes.
        /// </summary>
        public async void GetUserRecords(User user, string type)
        {
            // A null user, or an Id equal to the empty string, returns before any request is made.
            if (user == null || user.Id == "")
            {
                return;
            }
            var list = await recordItemService.GetUserRecords(user.Id,type);
            // Both a non-null list and the success flag are required. The list is then copied into
            // a new ObservableCollection that is handed to the setter.
            if (list != null && recordItemService.responseInfo.IsSuccess)
            {
                if (type== "week")
                {
                    weekRecords = new ObservableCollection<RecordItem>(list);
                    OnPropertyChanged("weekRecords");

                    // todayRecord has no backing field and is computed from weekRecords, so it is
                    // announced again here. Month and year loads do not affect it.
                    OnPropertyChanged("todayRecord");
                }
                else if (type == "month")
                {
                    monthRecords = new ObservableCollection<RecordItem>(list);
                    OnPropertyChanged("monthRecords");
                }
                else if (type == "year")
                {
                    yearRecords = new ObservableCollection<RecordItem>(list);
                    OnPropertyChanged("yearRecords");
                }
            }
        }
        /// <summary>
        /// Computed on each read from weekRecords. It returns the first record whose day matches
        /// today, otherwise a new empty RecordItem, so bindings never receive null.
        /// </summary>
        public RecordItem todayRecord
        {
            get
            {
                RecordItem record = new RecordItem();
                //DayOfWeek 的值包括 Sunday, Monday, Tuesday, Wednesday, Thursday, Friday, 和 Saturday。
                //数据库中tempo的值是从1到7，Sunday对应1，Monday对应2，以此类推，Saturday对应7
                if (weekRecords != null)
                {
                    foreach (var r in weekRecords)
                    {
                        // Example: on a Tuesday, DayOfWeek converts to 2, so only a record with
                        // Tempo 3 matches. If two records share that Tempo, the earlier one in the
                        // list wins.
                        if (r.Tempo - 1==Convert.ToInt32(DateTime.Now.DayOfWeek))
                        {
                            return r;
                        }
                    }
                }
                

                return record;
            }

        }


        /// <summary>
        /// Public backing property: assigning it directly skips the chart rebuild and raises no
        /// notification, so go through weekRecords for that.
        /// </summary>
        public ObservableCollection<RecordItem> _weekRecords { get; set; }
        public ObservableCollection<RecordItem> weekRecords
        {
            get { return _weekRecords; }
            // Each assignment rebuilds both chart collections from the new list and replaces any
            // month or year data they held. The value must be non-null because it is enumerated
            // twice.
            set
            {
                _weekRecords = value;

                // Cleared and refilled in place rather than replaced, so views bound to the
                // existing collection instance see the new items.
                ChartCollection.Clear();
                Dictionary<int, ChartItem> datas = new Dictionary<int, ChartItem>();
                // 这个block中，需要给ChartCollection-个7天的列，
                #region 给一周的列
                ChartItem chartItem = new ChartItem { Label = "星期一", Value = 0 };
                // Keys are Tempo - 1, so Monday is 1 and Sunday is 0. Sunday is added last so
                // that, when enumerated in insertion order, the bars run Monday to Sunday.
                datas.Add(1, chartItem);
                chartItem = new ChartItem { Label = "星期二", Value = 0 };
                datas.Add(2, chartItem);
                chartItem = new ChartItem { Label = "星期三", Value = 0 };
                datas.Add(3, chartItem);
                chartItem = new ChartItem { Label = "星期四", Value = 0 };
                datas.Add(4, chartItem);
                chartItem = new ChartItem { Label = "星期五", Value = 0 };
                datas.Add(5, chartItem);
                chartItem = new ChartItem { Label = "星期六", Value = 0 };
                datas.Add(6, chartItem);
                chartItem = new ChartItem { Label = "星期日", Value = 0 };
                datas.Add(0, chartItem);
                #endregion
                // 遍历RecordItems,按照RecordItems中的tempo从1到7进行赋值，并将ChartItem添加到ChartCollection中
                foreach (RecordItem r in _weekRecords)
                {
                    // Records with a Tempo outside 1..7 are skipped. If two records share a day,
                    // the later one overwrites the earlier value.
                    if (datas.ContainsKey(r.Tempo - 1))
                    {
                        datas[r.Tempo - 1].Value = (float)r.SpendMin;
                    }
                }

                // Each of the seven days gets a bar, with 0 where no record exists.
                foreach (var item in datas.Values)
                {
                    ChartCollection.Add(item);
                }
                OnPropertyChanged("ChartCollection");

                // The multi-series uses its own Sunday-first order (keys 0..6 added in sequence),
                // which matches ColumnNames rather than the Monday-first bars above.
                MultiSeriesChartCollection.Clear();
                Dictionary<int, ChartItem> datasSingle = new Dictionary<int, ChartItem>();
                Dictionary<int, ChartItem> datasSuspends = new Dictionary<int, ChartItem>();
                #region 给一周的列
                ChartItem chartItem2 = new ChartItem { GroupId = 1, Value = 0,Label= "星期日" };
                datasSingle.Add(0, chartItem2);
                chartItem2 = new ChartItem { GroupId = 1, Value = 0,Label= "星期一" };
                datasSingle.Add(1, chartItem2);
                chartItem2 = new ChartItem { GroupId = 1, Value = 0, Label = "星期二" };
                datasSingle.Add(2, chartItem2);
                chartItem2 = new ChartItem { GroupId = 1, Value = 0, Label = "星期三" };
                datasSingle.Add(3, chartItem2);
                chartItem2 = new ChartItem { GroupId = 1, Value = 0, Label = "星期四" };
                datasSingle.Add(4, chartItem2);
                chartItem2 = new ChartItem { GroupId = 1, Value = 0, Label = "星期五" };
                datasSingle.Add(5, chartItem2);
                chartItem2 = new ChartItem { GroupId = 1, Value = 0, Label = "星期六" };
                datasSingle.Add(6, chartItem2);


                // Group 2 items carry no Label and line up with group 1 only through their shared
                // key.
                ChartItem chartItem3 = new ChartItem { GroupId = 2, Value = 0 };
                datasSuspends.Add(0, chartItem3);
                chartItem3 = new ChartItem { GroupId = 2, Value = 0 };
                datasSuspends.Add(1, chartItem3);
                chartItem3 = new ChartItem { GroupId = 2, Value = 0 };
                datasSuspends.Add(2, chartItem3);
                chartItem3 = new ChartItem { GroupId = 2, Value = 0 };
                datasSuspends.Add(3, chartItem3);
                chartItem3 = new ChartItem { GroupId = 2, Value = 0 };
                datasSuspends.Add(4, chartItem3);
                chartItem3 = new ChartItem { GroupId = 2, Value = 0 };
                datasSuspends.Add(5, chartItem3);
                chartItem3 = new ChartItem { GroupId = 2, Value = 0 };
                datasSuspends.Add(6, chartItem3);
                #endregion
                // Notes fill group 1 and Suspends fill group 2, both indexed by Tempo - 1; for a
                // repeated day the last record wins.
                foreach (RecordItem r in _weekRecords)
                {
                    if (datasSingle.ContainsKey(r.Tempo - 1))
                    {
                        datasSingle[r.Tempo - 1].Value = (float)r.Notes;
                    }
                    if (datasSuspends.ContainsKey(r.Tempo - 1))
                    {
                        datasSuspends[r.Tempo - 1].Value = (float)r.Suspends;
                    }
                }
                // Turns daily values into running totals in place, starting from Sunday. Example:
                // Notes of 2, 3 and 0 on Sunday, Monday and Tuesday become 2, 5 and 5. Each step
                // reads the already-accumulated previous day, so the loop has to run upward from
                // 1.
                for (var i = 1; i < 7; i += 1)
                {
                    datasSingle[i].Value = datasSingle[i].Value + datasSingle[i - 1].Value;
                    datasSuspends[i].Value = datasSuspends[i].Value + datasSuspends[i - 1].Value;
                }
                // All seven group 1 items are appended before all seven group 2 items, giving 14
                // entries in the same layout as the initial sample data.
                foreach (var item in datasSingle.Values)
                {
                    MultiSeriesChartCollection.Add(item);
                }
                foreach (var item in datasSuspends.Values)
                {
                    MultiSeriesChartCollection.Add(item);
                }
                OnPropertyChanged("MultiSeriesChartCollection");
            }

        }

       

        /// <summary>
        /// Setting this directly skips the rebuild that monthRecords performs.
        /// </summary>
        public ObservableCollection<RecordItem> _monthRecords { get; set; }
        public ObservableCollection<RecordItem> monthRecords
        {
            get { return _monthRecords; }
            // Here Tempo is a week number within the month, 1 to 6. The two charts decide
            // differently how many weeks appear: the bars depend on which Tempo values occur, and
            // the multi-series depends on whether Notes for weeks 5 and 6 are zero.
            set
            {
                _monthRecords = value;

                ChartCollection.Clear();
                Dictionary<int, ChartItem> datas = new Dictionary<int, ChartItem>();
                #region 给每周的列
                //自然月从第一周不是周一开始写的，而是从周日开始写的
                ChartItem chartItem = new ChartItem { Label = "第一周", Value = 0 };
                // Weeks 1 to 4 always get a bar, keyed directly by Tempo with no - 1 offset.
                datas.Add(1, chartItem);
                chartItem = new ChartItem { Label = "第二周", Value = 0 };
                datas.Add(2, chartItem);
                chartItem = new ChartItem { Label = "第三周", Value = 0 };
                datas.Add(3, chartItem);
                chartItem = new ChartItem { Label = "第四周", Value = 0 };
                datas.Add(4, chartItem);
                // 5，6数据中有周5和周6时才添加柱子，否则不添加
               
                #endregion
                foreach (RecordItem r in _monthRecords)
                {
                    // Week 5 is added the first time a Tempo 5 record appears, unless a Tempo 6
                    // record has already added it.
                    if (r.Tempo == 5)
                    {
                        if (datas.Count == 4)
                        {
                            chartItem = new ChartItem { Label = "第五周", Value = 0 };
                            datas.Add(5, chartItem);
                        }
                    }
                    else if (r.Tempo == 6)
                    {
                        // A Tempo 6 record also forces a week 5 bar so the weeks stay contiguous,
                        // and Count shows which of weeks 5 and 6 already exist. Once both exist,
                        // Count is 6 and no branch adds again, so these Add calls never hit a
                        // duplicate key.
                        if (datas.Count == 4)
                        {
                            chartItem = new ChartItem { Label = "第五周", Value = 0 };
                            datas.Add(5, chartItem);
                            chartItem = new ChartItem { Label = "第六周", Value = 0 };
                            datas.Add(6, chartItem);
                        }
                        else if (datas.Count == 5)
                        {
                            chartItem = new ChartItem { Label = "第六周", Value = 0 };
                            datas.Add(6, chartItem);
                        }
                        
                    }
                    // Tempo values outside 1..6 find no key and are ignored. Later records for the
                    // same week overwrite earlier ones.
                    if (datas.ContainsKey(r.Tempo))
                    {
                        datas[r.Tempo].Value = (float)r.SpendMin;
                    }
                }

                foreach (var item in datas.Values)
                {
                    ChartCollection.Add(item);
                }
                OnPropertyChanged("ChartCollection");


                MultiSeriesChartCollection.Clear();
                Dictionary<int, ChartItem> datasSingle = new Dictionary<int, ChartItem>();
                Dictionary<int, ChartItem> datasSuspends = new Dictionary<int, ChartItem>();
                #region 给每周的列
                // The multi-series always starts with six weeks, keyed 0..5 by Tempo - 1, and
                // trims empty trailing weeks after filling.
                ChartItem chartItem2 = new ChartItem { GroupId = 1, Value = 0, Label = "第一周" };
                datasSingle.Add(0, chartItem2);
                chartItem2 = new ChartItem { GroupId = 1, Value = 0, Label = "第二周" };
                datasSingle.Add(1, chartItem2);
                chartItem2 = new ChartItem { GroupId = 1, Value = 0, Label = "第三周" };
                datasSingle.Add(2, chartItem2);
                chartItem2 = new ChartItem { GroupId = 1, Value = 0, Label = "第四周" };
                datasSingle.Add(3, chartItem2);
                chartItem2 = new ChartItem { GroupId = 1, Value = 0, Label = "第五周" };
                datasSingle.Add(4, chartItem2);
                chartItem2 = new ChartItem { GroupId = 1, Value = 0, Label = "第六周" };
                datasSingle.Add(5, chartItem2);


                ChartItem chartItem3 = new ChartItem { GroupId = 2, Value = 0 };
                datasSuspends.Add(0, chartItem3);
                chartItem3 = new ChartItem { GroupId = 2, Value = 0 };
                datasSuspends.Add(1, chartItem3);
                chartItem3 = new ChartItem { GroupId = 2, Value = 0 };
                datasSuspends.Add(2, chartItem3);
                chartItem3 = new ChartItem { GroupId = 2, Value = 0 };
                datasSuspends.Add(3, chartItem3);
                chartItem3 = new ChartItem { GroupId = 2, Value = 0 };
                datasSuspends.Add(4, chartItem3);
                chartItem3 = new ChartItem { GroupId = 2, Value = 0 };
                datasSuspends.Add(5, chartItem3);
                #endregion
                foreach (RecordItem r in _monthRecords)
                {
                    if (datasSingle.ContainsKey(r.Tempo - 1))
                    {
                        datasSingle[r.Tempo - 1].Value = (float)r.Notes;
                    }
                    if (datasSuspends.ContainsKey(r.Tempo - 1))
                    {
                        datasSuspends[r.Tempo - 1].Value = (float)r.Suspends;
                    }
                }
                // Week 5 is read before any removal, so its value is still available after week 6
                // is dropped.
                ChartItem chartItem5 = datasSingle[4];
                // Trimming looks only at Notes. If week 6 has zero Notes, it is dropped from both
                // groups, and if week 5 also has zero Notes, week 5 is dropped too. A week 6 that
                // has Notes keeps week 5 even when week 5 is zero. Suspends for a dropped week are
                // discarded whatever their value.
                if (datasSingle[5].Value==0)
                {
                    datasSingle.Remove(5);
                    datasSuspends.Remove(5);
                    if (chartItem5.Value == 0)
                    {
                        datasSingle.Remove(4);
                        datasSuspends.Remove(4);
                    }
                }

                // Only trailing keys are removed, so the keys stay 0..Count-1 and Count can bound
                // the loop, with both groups sharing the same keys. Example: weekly Notes of 4, 0,
                // 1 and 2 with weeks 5 and 6 trimmed become 4, 4, 5 and 7.
                for (var i = 1; i < datasSingle.Count; i += 1)
                {
                    datasSingle[i].Value = datasSingle[i].Value + datasSingle[i - 1].Value;
                    datasSuspends[i].Value = datasSuspends[i].Value + datasSuspends[i - 1].Value;
                }
               
                // Group 1, with 4 to 6 items, is appended before group 2, which has the same
                // count.
                foreach (var item in datasSingle.Values)
                {
                    MultiSeriesChartCollection.Add(item);
                }
                foreach (var item in datasSuspends.Values)
                {
                    MultiSeriesChartCollection.Add(item);
                }
                OnPropertyChanged("MultiSeriesChartCollection");
            }
        }
        
        /// <summary>
        /// Setting this directly skips the rebuild that yearRecords performs.
        /// </summary>
        public ObservableCollection<RecordItem> _yearRecords { get; set; }
        public ObservableCollection<RecordItem> yearRecords
        {
            get { return _yearRecords; }
            // Here Tempo is a month, 1 to 12. All twelve months always appear in both charts, with
            // 0 where no record exists.
            set
            {
                _yearRecords = value;
                ChartCollection.Clear();
                #region
                Dictionary<int, ChartItem> datas = new Dictionary<int, ChartItem>();
                ChartItem chartItem = new ChartItem { Label = "一月", Value = 0 };
                // Bar keys equal Tempo, so January is 1 and Tempo values outside 1..12 are
                // ignored.
                datas.Add(1, chartItem);
                chartItem = new ChartItem { Label = "二月", Value = 0 };
                datas.Add(2, chartItem);
                chartItem = new ChartItem { Label = "三月", Value = 0 };
                datas.Add(3, chartItem);
                chartItem = new ChartItem { Label = "四月", Value = 0 };
                datas.Add(4, chartItem);
                chartItem = new ChartItem { Label = "五月", Value = 0 };
                datas.Add(5, chartItem);
                chartItem = new ChartItem { Label = "六月", Value = 0 };
                datas.Add(6, chartItem);
                chartItem = new ChartItem { Label = "七月", Value = 0 };
                datas.Add(7, chartItem);
                chartItem = new ChartItem { Label = "八月", Value = 0 };
                datas.Add(8, chartItem);
                chartItem = new ChartItem { Label = "九月", Value = 0 };
                datas.Add(9, chartItem);
                chartItem = new ChartItem { Label = "十月", Value = 0 };
                datas.Add(10, chartItem);
                chartItem = new ChartItem { Label = "十一月", Value = 0 };
                datas.Add(11, chartItem);
                chartItem = new ChartItem { Label = "十二月", Value = 0 };
                datas.Add(12, chartItem);
              

                foreach (RecordItem r in _yearRecords)
                {
                    if (datas.ContainsKey(r.Tempo))
                    {
                        datas[r.Tempo].Value = (float)r.SpendMin;
                    }
                }

                foreach (var item in datas.Values)
                {
                    ChartCollection.Add(item);
                }
                OnPropertyChanged("ChartCollection");
                #endregion

                #region 多系列
                MultiSeriesChartCollection.Clear();
                Dictionary<int, ChartItem> datasSingle = new Dictionary<int, ChartItem>();
                Dictionary<int, ChartItem> datasSuspends = new Dictionary<int, ChartItem>();
                // Multi-series keys are Tempo - 1, so January is 0, and each of the two groups
                // holds 12 items.
                ChartItem chartItem2 = new ChartItem { GroupId = 1, Value = 0, Label = "一月" };
                datasSingle.Add(0, chartItem2);
                chartItem2 = new ChartItem { GroupId = 1, Value = 0, Label = "二月" };
                datasSingle.Add(1, chartItem2);
                chartItem2 = new ChartItem { GroupId = 1, Value = 0, Label = "三月" };
                datasSingle.Add(2, chartItem2);
                chartItem2 = new ChartItem { GroupId = 1, Value = 0, Label = "四月" };
                datasSingle.Add(3, chartItem2);
                chartItem2 = new ChartItem { GroupId = 1, Value = 0, Label = "五月" };
                datasSingle.Add(4, chartItem2);
                chartItem2 = new ChartItem { GroupId = 1, Value = 0, Label = "六月" };
                datasSingle.Add(5, chartItem2);
                chartItem2 = new ChartItem { GroupId = 1, Value = 0, Label = "七月" };
                datasSingle.Add(6, chartItem2);
                chartItem2 = new ChartItem { GroupId = 1, Value = 0, Label = "八月" };
                datasSingle.Add(7, chartItem2);
                chartItem2 = new ChartItem { GroupId = 1, Value = 0, Label = "九月" };
                datasSingle.Add(8, chartItem2);
                chartItem2 = new ChartItem { GroupId = 1, Value = 0, Label = "十月" };
                datasSingle.Add(9, chartItem2);
                chartItem2 = new ChartItem { GroupId = 1, Value = 0, Label = "十一" };
                datasSingle.Add(10, chartItem2);
                chartItem2 = new ChartItem { GroupId = 1, Value = 0, Label = "十二" };
                datasSingle.Add(11, chartItem2);


                ChartItem chartItem3 = new ChartItem { GroupId = 2, Value = 0 };
                datasSuspends.Add(0, chartItem3);
                chartItem3 = new ChartItem { GroupId = 2, Value = 0 };
                datasSuspends.Add(1, chartItem3);
                chartItem3 = new ChartItem { GroupId = 2, Value = 0 };
                datasSuspends.Add(2, chartItem3);
                chartItem3 = new ChartItem { GroupId = 2, Value = 0 };
                datasSuspends.Add(3, chartItem3);
                chartItem3 = new ChartItem { GroupId = 2, Value = 0 };
                datasSuspends.Add(4, chartItem3);
                chartItem3 = new ChartItem { GroupId = 2, Value = 0 };
                datasSuspends.Add(5, chartItem3);
                chartItem3 = new ChartItem { GroupId = 2, Value = 0 };
                datasSuspends.Add(6, chartItem3);
                chartItem3 = new ChartItem { GroupId = 2, Value = 0 };
                datasSuspends.Add(7, chartItem3);
                chartItem3 = new ChartItem { GroupId = 2, Value = 0 };
                datasSuspends.Add(8, chartItem3);
                chartItem3 = new ChartItem { GroupId = 2, Value = 0 };
                datasSuspends.Add(9, chartItem3);
                chartItem3 = new ChartItem { GroupId = 2, Value = 0 };
                datasSuspends.Add(10, chartItem3);
                chartItem3 = new ChartItem { GroupId = 2, Value = 0 };
                datasSuspends.Add(11, chartItem3);
                foreach (RecordItem r in _yearRecords)
                {
                    if (datasSingle.ContainsKey(r.Tempo - 1))
                    {
                        datasSingle[r.Tempo - 1].Value = (float)r.Notes;
                    }
                    if (datasSuspends.ContainsKey(r.Tempo - 1))
                    {
                        datasSuspends[r.Tempo - 1].Value = (float)r.Suspends;
                    }
                }
                // Running totals across the year from January to December. Example: monthly Notes
                // of 10, 0 and 5 give 10, 10 and 15 for the first three months.
                for (var i = 1; i < 12; i += 1)
                {
                    datasSingle[i].Value = datasSingle[i].Value + datasSingle[i - 1].Value;
                    datasSuspends[i].Value = datasSuspends[i].Value + datasSuspends[i - 1].Value;
                }
                // All 12 group 1 items come before all 12 group 2 items, 24 entries in all.
                foreach (var item in datasSingle.Values)
                {
                    MultiSeriesChartCollection.Add(item);
                }
                foreach (var item in datasSuspends.Values)
                {
                    MultiSeriesChartCollection.Add(item);
                }
                OnPropertyChanged("MultiSeriesChartCollection");
                #endregion
            }
        }
        /// <summary>
        /// Raised only through OnPropertyChanged. The setters pass names explicitly, including
        /// weekRecords and todayRecord, rather than relying on CallerMemberName.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// With no argument, CallerMemberName supplies the calling member's name. The
        /// null-conditional call skips raising the event when nothing is subscribed.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }



}
