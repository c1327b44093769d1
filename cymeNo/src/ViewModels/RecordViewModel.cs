/*
 * Records one practice session of a score at a given tempo for a user, counting notes done,
 * measures practised and note suspends, and flattens those counts into pipe-delimited strings.
 * During the session callers raise the counters through AddNoteDone, AddMeasureDone and
 * AddNoteSuspend, which keep the totals (Notes, Measures, Suspends) in step with the nested
 * dictionaries. Afterwards WtireToLocalDB or WriteToServerDB copies every session field and the
 * serialized strings onto a RecordItem. It then hands that item to the sqlite database or to the
 * record item service. The constructor sets only the start time, score, tempo and user, so callers
 * must set EndTime, Scores, SpendSec and the rest before writing.
 */
using cymeNo.Data;
using cymeNo.Models;
using cymeNo.Services;
using System;
using System.Collections.Generic;

namespace cymeNo.ViewModels
{
    public class RecordViewModel
    {
        private SqliteDatabase sqliteDatabase;
        public RecordItemService itemServices;
        public string UserId { get; set; }
        public string ScoreId { get; set; }
        public DateTime StartTime { get; set; }
        public int Tempo { get; set; }
        public DateTime EndTime { get; set; }
        public int Scores { get; set; }
        public int Measures { get; set; }
        public int Notes { get; set; }
        public int Suspends { get; set; }
        public double SpendSec { get; set; }
        public bool IsUploaded { get; set; }
        public string MissionId { get; set; }

        public Dictionary<int, int> dicNoteDone = new Dictionary<int, int>();
        /// <summary>
        /// Joins "key:count" pairs with "|" in dictionary enumeration order, and an empty
        /// dictionary gives an empty string; for example, note 3 done twice and note 7 once gives
        /// "3:2|7:1".
        /// </summary>
        public string NoteDoneItem
        {
            get
            {
                string itemstr = "";
                foreach (var item in dicNoteDone)
                {
                    if (itemstr == "")
                        itemstr = item.Key.ToString() + ":" + item.Value.ToString();
                    else
                        itemstr += "|" + item.Key.ToString() + ":" + item.Value.ToString();
                }
                return itemstr;
            }
        }
        /// <summary>
        /// The first call for a key stores 1 and later calls increment it; Notes rises on every
        /// call, so it equals the sum of the dictionary values while only this method changes them.
        /// </summary>
        public void AddNoteDone(int key)
        {
            if (!dicNoteDone.ContainsKey(key))
                dicNoteDone.Add(key, 1);
            else
                dicNoteDone[key]++;
            Notes++;
        }
        /// <summary>
        /// Keyed by measure number; entries are created on demand by AddMeasureDone or
        /// AddNoteSuspend.
        /// </summary>
        public Dictionary<int, MeasureDone> MeasureDone = new Dictionary<int, MeasureDone>();

        public RecordItem recordItem { get; set; }
        /// <summary>
        /// StartTime is captured at construction, so the session clock starts when the view model
        /// is created rather than when writing happens.
        /// </summary>
        public RecordViewModel(string scoreid, int tempo, string userid)
        {
            StartTime = DateTime.Now;
            ScoreId = scoreid;
            Tempo = tempo;
            UserId = userid;
            recordItem = new RecordItem();

            sqliteDatabase = new SqliteDatabase();
            itemServices = new RecordItemService();
        }
        /// <summary>
        /// Measures with PractiseTimes of 0 are skipped, which covers those created only by
        /// AddNoteSuspend; for example, measure 2 practised twice and measure 5 only suspended
        /// gives "2:2".
        /// </summary>
        public string MeasureDoneItem
        {
            get
            {
                string itemstr = "";
                foreach (var item in this.MeasureDone)
                {
                    if (item.Value.PractiseTimes != 0)
                    {
                        if (itemstr == "")
                            itemstr += item.Key.ToString() + ":" + item.Value.PractiseTimes.ToString();
                        else
                            itemstr += "|" + item.Key.ToString() + ":" + item.Value.PractiseTimes.ToString();
                    }
                }
                return itemstr;
            }
        }

        /// <summary>
        /// Emits "measure:note:times" triples across all measures; for example, two suspends on
        /// note 1 of measure 4 give "4:1:2".
        /// </summary>
        public string NoteSuspendItem
        {
            get
            {
                string itemstr = "";
                foreach (var item in this.MeasureDone)
                {
                    foreach (var note in item.Value.NoteSuspend)
                    {
                        if (note.Value.SuspendTimes != 0)
                        {
                            if (itemstr == "")
                                itemstr += item.Key.ToString() + ":" + note.Key.ToString() + ":" + note.Value.SuspendTimes.ToString();
                            else
                                itemstr += "|" + item.Key.ToString() + ":" + note.Key.ToString() + ":" + note.Value.SuspendTimes.ToString();
                        }
                    }
                }
                return itemstr;
            }
        }

        /// <summary>
        /// Creates the measure entry on first use, then counts one practice for it and one toward
        /// the Measures total.
        /// </summary>
        public void AddMeasureDone(int key)
        {
            if (!MeasureDone.ContainsKey(key))
                MeasureDone.Add(key, new MeasureDone());
            MeasureDone[key].PractiseTimes++;
            Measures++;
        }

        /// <summary>
        /// Creates the measure entry without raising its PractiseTimes, so the measure appears in
        /// NoteSuspendItem but stays out of MeasureDoneItem unless it is also practised.
        /// </summary>
        public void AddNoteSuspend(int mkey, int nkey)
        {
            if (!MeasureDone.ContainsKey(mkey))
                MeasureDone.Add(mkey, new MeasureDone());
            if (!MeasureDone[mkey].NoteSuspend.ContainsKey(nkey))
                MeasureDone[mkey].NoteSuspend.Add(nkey, new NoteSuspend());
            MeasureDone[mkey].NoteSuspend[nkey].SuspendTimes++;
            Suspends++;
        }

        public void WtireToLocalDB()
        {
            WtireToLocalDB(this.recordItem);
        }
        /// <summary>
        /// A null record is ignored; otherwise every listed field of the record is overwritten with
        /// this session's current values before saving.
        /// </summary>
        public void WtireToLocalDB(RecordItem record)
        {
            if (record == null)
                return;
            record.UserId = UserId;
            record.ScoreId = ScoreId;
            record.StartTime = StartTime;
            record.EndTime = EndTime;
            record.Tempo = Tempo;
            record.Scores = Scores;
            record.Measures = Measures;
            record.Notes = Notes;
            record.Suspends = Suspends;
            record.SpendSec = SpendSec;
            record.MeasureDone = MeasureDoneItem;
            record.NoteSuspend = NoteSuspendItem;
            record.IsUploaded = IsUploaded;
            record.MissionId = MissionId;
            record.NoteDone = NoteDoneItem;
            sqliteDatabase.SaveRecordItemAsync(record);
        }

        public void UpdateToLocalDB()
        {

        }

        public void WriteToServerDB()
        {
            WriteToServerDB(this.recordItem);
        }
        /// <summary>
        /// Applies the same field mapping as the local write but passes the record to itemServices;
        /// IsUploaded is copied as currently set and is not changed here.
        /// </summary>
        public void WriteToServerDB(RecordItem record)
        {
            if (record == null)
                return;
            record.UserId = UserId;
            record.ScoreId = ScoreId;
            record.StartTime = StartTime;
            record.EndTime = EndTime;
            record.Tempo = Tempo;
            record.Scores = Scores;
            record.Measures = Measures;
            record.Notes = Notes;
            record.Suspends = Suspends;
            record.SpendSec = SpendSec;
            record.MeasureDone = MeasureDoneItem;
            record.NoteSuspend = NoteSuspendItem;
            record.IsUploaded = IsUploaded;
            record.MissionId = MissionId;
            record.NoteDone = NoteDoneItem;
            itemServices.SaveDataAsync(record);
        }
    }

    /// <summary>
    /// Holds per-measure practice counts plus the per-note suspend counts nested under that
    /// measure.
    /// </summary>
    public class MeasureDone
    {
        public long SpendSec { get; set; }
        public int PractiseTimes { get; set; }

        /// <summary>
        /// Keyed by note number within the measure.
        /// </summary>
        public Dictionary<int, NoteSuspend> NoteSuspend = new Dictionary<int, NoteSuspend>();
    }

    /// <summary>
    /// Holds the number of times one note was suspended.
    /// </summary>
    public class NoteSuspend
    {
        public long SpendSec { get; set; }
        public int SuspendTimes { get; set; }
    }
}
