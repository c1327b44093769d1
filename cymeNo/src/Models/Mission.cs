/*
 * Holds one assignment's settings and turns its compact text fields into lookups and display
 * strings for data binding. NeedNotes and NeedMeasures are '|'-separated "key:count" lists, and
 * DicNeedNotes and DicNeedMeasures re-parse them on every read. DicDoneNotes, DicRemainMeasures
 * and RemainScores hold progress values that are set from outside. MissionProgress compares that
 * progress against the targets, choosing one of three ways by whether NeedNotes is empty and
 * NeedScores is zero. As a side effect it writes MissionTimes, whose setter raises
 * PropertyChanged, and MissionPercent, TimeTip, StringMeasures and MissionState are likewise
 * computed from current values and the clock on each read.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace cymeNo.Models;
/// <summary>
/// 任务
/// </summary>
public class Mission:INotifyPropertyChanged
{
    /// <summary>
    /// 任务ID
    /// </summary>
    public string Id { get; set; }
    /// <summary>
    /// 任务名称
    /// </summary>
    public string Name { get; set; }
    /// <summary>
    /// 任务描述
    /// </summary>
    public string Description { get; set; }
    /// <summary>
    /// 布置者
    /// </summary>
    public string TeacherId { get; set; }
    /// <summary>
    /// 接受任务的班级ID
    /// </summary>
    public string ClassId { get; set; }
    /// <summary>
    /// 曲谱ID
    /// </summary>
    public string ScoreId { get; set; }
    /// <summary>
    /// 需要达标的人数
    /// </summary>
    public string NeedUsers { get; set; }
    /// <summary>
    /// 速度
    /// </summary>
    public int Tempo { get; set; }
    /// <summary>
    /// 需要达标的小节
    /// </summary>
    public string NeedMeasures { get; set; }
    /// <summary>
    /// 是否需要演奏个人视频
    /// </summary>
    public bool NeedVideo { get; set; }
    /// <summary>
    /// 任务创建时间
    /// </summary>
    public DateTime CreateTime { get; set; }
    /// <summary>
    /// 任务结束时间
    /// </summary>
    public DateTime EndTime { get; set; }
    /// <summary>
    /// 当作业是简谱演唱任务时，参考视频ID
    /// </summary>
    public string TeacherVideoId { get; set; }

    /// <summary>
    /// 需要评价的次数
    /// </summary>
    public int NeedScores { get; set; }
    /// <summary>
    /// 需要达标的音符 用|分隔的形如PianoNote:33这种
    /// </summary>
    public string NeedNotes { get; set; }
    /// <summary>
    /// 字典形式的需要达标的音符
    /// </summary>
    public Dictionary<int, int> DicNeedNotes
    {
        // Rebuilds the map on every read, so a change to NeedNotes shows at once. Keys are parsed
        // as integers and repeated keys add up: "3:2|5:1|3:4" gives {3: 6, 5: 1}. A null or empty
        // string yields null, and any entry that fails to parse makes the whole result null
        // through the catch.
        get
        {
            try
            {
                if (NeedNotes == null || NeedNotes == "")
                {
                    return null;
                }
                else
                {
                    var lstMeasure = NeedNotes.Split('|');
                    Dictionary<int, int> dicNeedNotes = new Dictionary<int, int>();
                    foreach (var item in lstMeasure)
                    {
                        var possi = item.Split(':');
                        if (dicNeedNotes.ContainsKey(Convert.ToInt32(possi[0])))
                        {
                            dicNeedNotes[Convert.ToInt32(possi[0])] += int.Parse(possi[1]);
                        }
                        else
                        {
                            dicNeedNotes.Add(Convert.ToInt32(possi[0]), Convert.ToInt32(possi[1]));
                        }
                    }
                    return dicNeedNotes;
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// 记录每个音已经完成几次了
    /// </summary>
    public Dictionary<int,int> DicDoneNotes { get; set; }
    /// <summary>
    /// 剩余评价次数
    /// </summary>
    public int RemainScores { get; set; }

    /// <summary>
    /// 字典形式的需要达标的小节
    /// </summary>
    public Dictionary<string, int> DicNeedMeasures
    {
        // Same parsing as DicNeedNotes, but keys stay as text, so "02" and "2" are different keys;
        // "0:3|0:1" gives {"0": 4}. Null, empty or malformed input returns null.
        get
        {
            try
            {
                if (NeedMeasures == null || NeedMeasures == "")
                {
                    return null;
                }
                else
                {
                    var lstMeasure = NeedMeasures.Split('|');
                    Dictionary<string, int> dicNeedMeasures = new Dictionary<string, int>();
                    foreach (var item in lstMeasure)
                    {
                        var possi = item.Split(':');
                        if (dicNeedMeasures.ContainsKey(possi[0]))
                        {
                            dicNeedMeasures[possi[0]] += int.Parse(possi[1]);
                        }
                        else
                        {
                            dicNeedMeasures.Add(possi[0], int.Parse(possi[1]));
                        }
                    }
                    return dicNeedMeasures;
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }
    }


    /// <summary>
    /// Remaining plays per measure key, filled in from outside; MissionProgress compares it against
    /// DicNeedMeasures.
    /// </summary>
    public Dictionary<string, int> DicRemainMeasures;
    /// <summary>
    /// Backing store for MissionTimes; writing this field directly skips the change notification.
    /// </summary>
    public string missiontimes;

    public string MissionTimes
    {
        get
        {
            return missiontimes;
        }
        set
        {
            missiontimes = value;
            // Raised on every set, so bound views refresh whenever MissionProgress recomputes the
            // count.
            OnPropertyChanged(nameof(MissionTimes));
        }
    }
    /// <summary>
    /// Reading this property has side effects, because each branch writes MissionTimes and so
    /// raises PropertyChanged. Any exception, such as a null NeedMeasures in the note branch, makes
    /// the result 0.
    /// </summary>
    public double MissionProgress
    {
        get
        {
            double dRes = 0;
            try
            {
                // Only an exact empty string takes the measure or score path; a null NeedNotes
                // goes to the note path, where DicNeedNotes is null and the result is 0.
                if (NeedNotes == "")
                {
                    if (NeedScores == 0)//若是演奏曲谱
                    {
                        if (DicNeedMeasures == null || DicRemainMeasures == null)
                        {
                            dRes = 0;
                        }
                        else
                        {
                            // The lowest over all needed measures; one not played yet counts as 0.
                            double dMin = double.MaxValue;
                            // Measures missing from DicRemainMeasures are skipped. Example: need
                            // {"0": 4, "1": 2} with remain {"0": 1, "1": 2} gives 3/4 = 0.75 and
                            // 0/2 = 0, so the result is 0 and MissionTimes is "0/2".
                            foreach (var item in DicNeedMeasures)
                            {
                                if (DicRemainMeasures.ContainsKey(item.Key))
                                {
                                    double dItem = (double)(item.Value - DicRemainMeasures[item.Key])
                                            / (double)item.Value;
                                    if (dMin == double.MaxValue)
                                    {
                                        dMin = dItem;
                                        MissionTimes = (item.Value - DicRemainMeasures[item.Key]).ToString() + '/' + item.Value.ToString();
                                    }
                                    else if (dItem < dMin)
                                    {
                                        dMin = dItem;
                                        MissionTimes = (item.Value - DicRemainMeasures[item.Key]).ToString() + '/' + item.Value.ToString();
                                    }
                                }
                            }
                            dRes = dMin;
                        }
                    }
                    else//若是演唱曲谱
                    {
                        // Singing progress is the share of evaluations already used: NeedScores 5
                        // and RemainScores 2 give 0.6 and "3/5". NeedScores is nonzero on this
                        // path, so the division is defined.
                        double dItem = (double)(NeedScores - RemainScores) / (double)NeedScores;
                        MissionTimes = (NeedScores - RemainScores).ToString() + '/' + NeedScores.ToString();
                        dRes = dItem;
                    }
                }
                else
                {
                    if (DicNeedNotes == null || DicDoneNotes == null)
                    {
                        dRes = 0;
                        return 0;
                    }
                    int iNote;
                    // iNote becomes the denominator shown in MissionTimes. It is the count of the
                    // first NeedMeasures entry when NeedScores is 0, and NeedScores otherwise.
                    if (NeedScores == 0)//是否演奏键盘曲谱
                    {
                        iNote = Convert.ToInt32(NeedMeasures.Split('|')[0].Split(':')[1]);
                    }
                    else
                    {
                        iNote = NeedScores;
                    }

                    double dMin = double.MaxValue;
                    double dItem = 0;
                    // Progress is the lowest done/needed ratio over all needed notes, with a note
                    // never played counting as 0, and MissionTimes shows that ratio scaled to
                    // iNote and rounded down. Example: need {60: 4, 62: 2}, done {60: 2, 62: 2}
                    // and iNote 3 give ratios 0.5 and 1, so the result is 0.5 and MissionTimes is
                    // "1/3".
                    foreach (var item in DicNeedNotes.Keys)
                    {
                        if (DicDoneNotes.ContainsKey(item))
                        {
                            dItem = (double)DicDoneNotes[item]
                                / (double)DicNeedNotes[item];
                            if (dMin == double.MaxValue)
                            {
                                dMin = dItem;
                                MissionTimes = Math.Floor(dItem * iNote).ToString() + "/" + iNote.ToString();
                            }
                        }
                        else
                        {
                            dItem = 0;
                            MissionTimes = Math.Floor(dItem * iNote).ToString() + "/" + iNote.ToString();

                        }


                        if (dItem < dMin)
                        {
                            dMin = dItem;
                            MissionTimes = Math.Floor(dItem * iNote).ToString() + "/" + iNote.ToString();

                        }

                    }
                    dRes = dMin;
                }

            }
            catch (Exception ex)
            {
                dRes = 0;
            }
            return dRes;
        }
    }

    public string MissionPercent
    {
        get
        {
            // Truncates rather than rounds, so 0.756 shows as "75%"; each read also recomputes
            // MissionProgress and so rewrites MissionTimes.
            return ((int)(MissionProgress * 100)).ToString() + '%';
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Callers in this class pass the property name explicitly with nameof.
    /// </summary>
    private void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }


    public string TeacherName { get; set; }
    public string ClassName { get; set; }
    /// <summary>
    /// 任务需要演奏的曲谱的名称
    /// </summary>
    public string ScoreFileName { get; set; }
    public string TimeTip
    {
        get
        {
            // Days left until EndTime by the local clock, formatted as a whole number: 2.6 days
            // shows "3", and the value turns negative once EndTime has passed.
            var ts = new TimeSpan(EndTime.Ticks - DateTime.Now.Ticks);
            return ts.TotalDays.ToString("#0");
        }
    }
    /// <summary>
    /// 需要演奏的小节
    /// </summary>
    public string StringMeasures
    {
        // Stored measure indexes are zero-based and shown one higher, joined by two spaces:
        // "0:3|4:2" becomes "小节[1]×3  小节[5]×2". An empty NeedMeasures fails the integer parse and,
        // like any malformed entry, returns an empty string.
        get
        {
            try
            {
                if (NeedMeasures == null)
                {
                    return "";
                }
                string strNeedMeasures = "";
                var lstMeasure = NeedMeasures.Split('|');
                if (lstMeasure != null && lstMeasure.Length > 0)
                {
                    foreach (var item in lstMeasure)
                    {
                        var lstDetail = item.Split(":");
                        var iMeasure = Convert.ToInt32(lstDetail[0]);
                        iMeasure++;
                        if (strNeedMeasures == "")
                        {
                            strNeedMeasures += "小节[" + iMeasure.ToString() + "]×" + lstDetail[1];
                        }
                        else
                        {
                            strNeedMeasures += "  小节[" + iMeasure.ToString() + "]×" + lstDetail[1];
                        }
                    }
                }
                else
                {
                    return "";
                }
                return strNeedMeasures;
            }
            catch (Exception ex)
            {
                return "";
            }
        }
    }   
    /// <summary>
    /// 本任务是否可交
    /// </summary>
    public string MissionState { get {
            // Each comparison reads DateTime.Now again. A time exactly equal to CreateTime or
            // EndTime matches no branch and yields an empty string.
            if(DateTime.Now < this.CreateTime)
            {
                return "未开始";
            }
            else if (DateTime.Now > this.CreateTime && DateTime.Now < this.EndTime)
            {
                return "进行中";
            }
            else if(DateTime.Now > this.EndTime)
            {
                return "已结束";
            }
            return "";
        } }

}
