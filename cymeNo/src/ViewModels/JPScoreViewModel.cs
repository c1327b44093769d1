/*
 * Loads a MusicXML score, either from a local path or from the cache directory (fetching it over
 * FTP when the cached copy is missing or empty), and deserializes it into `Score`. It then builds
 * a numbered-notation view tree: a header view plus one grid row of measure cells per display
 * line. Only the first part and voice 1 (or notes with no voice) are laid out. The order of calls
 * matters. `LoadMusicXML` sets `Score`. `LoadScoreHeadInfo` must run before `AddMeasureList`,
 * because each note drawable needs the key from `scoreHeadInfo`. `AddMeasureList` must run before
 * `PrintScore`, which reads `measureList`. `AddMeasureToGrid` records each measure's line index,
 * and `ScrollToMeasure` later uses it. The outcome is reported through `ScoreLoaded` as an empty
 * string on success or an exception message.
 */
using Microsoft.Maui.Graphics.Text;
using Microsoft.Maui.Storage;
using cymeNo.Drawables;
using cymeNo.Helper;
using System.Linq;
using static cymeNo.Drawables.JPMeasureDrawable;
using static cymeNo.Drawables.JPNoteDrawable;
using static cymeNo.Drawables.JPPartDrawable;
using static cymeNo.Helper.PublicFunc;
using static cymeNo.Helper.ConvertHelp;
using static cymeNo.Helper.ConvertXmlToStringHelper;
using System;
using System.IO;
using System.Xml;
using System.Threading.Tasks;
using static System.Net.Mime.MediaTypeNames;
using System.Collections.Generic;
using Microsoft.Maui.Controls.Shapes;
using cymeNo.Models;
using Microsoft.Maui.Layouts;
using System.Collections.Concurrent;
using Rect = Microsoft.Maui.Graphics.Rect;
namespace cymeNo.ViewModels
{
    /// <summary>
    /// Holds the loaded score, the derived measure items and the built views as public fields that
    /// callers read after `ScoreLoaded` fires.
    /// </summary>
    public class JPScoreViewModel
    {
        /// <summary>
        /// Minimum row height for one line of measures; `AddMeasureToGrid` raises a row above it
        /// only when a measure holds tall chords.
        /// </summary>
        private double lineHeight = 100; // 一行乐谱高度（乐谱行格子高）默认100
        /// <summary>
        /// Set by `LoadMusicXML`; it is null when the root element does not deserialize to
        /// `ScorePartwise`.
        /// </summary>
        public MusicXmlSchema.ScorePartwise Score;
        /// <summary>
        /// Drawing color handed to every head, measure and note drawable, and also used for the
        /// measure number labels.
        /// </summary>
        public Color color = Colors.Blue.WithAlpha(1);
        public Microsoft.Maui.Graphics.Font font = Microsoft.Maui.Graphics.Font.Default;
        /// <summary>
        /// Besides text size, this drives layout: it divides the screen width to get line capacity
        /// and scales the chord-based row height.
        /// </summary>
        public float fontSize = 20; //20乐谱字符字体大小
        private int msPerLine;

        /// <summary>
        /// Rebuilt by `AddMeasureList` with one item per measure of the first part; it is null when
        /// the score has no parts or no measures.
        /// </summary>
        public List<MeasureItem> measureList; // 五线谱每小节对象列表

        public Grid scoreGrid;
        public GraphicsView gvScoreHead; // 五线谱头段对象
        public ScoreHeadInfo scoreHeadInfo;

        public ScrollView svScoreBody; // 五线谱体段对象
        public StackLayout skScoreBody; // 五线谱体段对象

        private string fullpath;
        private string fileName;
        private string path;
        public event EventHandler<string> ScoreLoaded;
        private System.Xml.Serialization.XmlSerializer serializer;


        /// <summary>
        /// The serializer is supplied by the caller and must be built for
        /// `MusicXmlSchema.ScorePartwise`. `fullpath` is the cache directory joined with the file
        /// name by a '/' separator.
        /// </summary>
        public JPScoreViewModel(string filename, System.Xml.Serialization.XmlSerializer xmlSerializer)
        {
            fileName = filename;
            serializer = xmlSerializer;

            path = FileSystem.Current.CacheDirectory;
            fullpath = FileSystem.Current.CacheDirectory + "/" + filename;
        }

        //加载本地乐谱
        public async void LoadLocalScore(string scorefile)
        {
            // Parsing runs on a thread-pool thread. The awaited task finishes once the main-thread
            // callback is queued, so `ScoreLoaded` fires after this method's await resumes.
            await Task.Run(() =>
            {
                try
                {
                    FileInfo f = new FileInfo(scorefile);
                    // A missing local file ends the work here, so no `ScoreLoaded` event is raised
                    // for it.
                    if (!f.Exists)
                    {
                        return;
                    }
                    // An empty string means the XML was deserialized; any other value is the
                    // exception message and skips building the views.
                    string sRet = LoadMusicXML(scorefile);
                    // As in LoadScore, the views are built and ScoreLoaded is raised on the main
                    // thread, where a score that can't be laid out reports its error too.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            if (sRet == "")
                            {
                                scoreHeadInfo = LoadScoreHeadInfo();
                                measureList = AddMeasureList(Score); //加载乐谱，生成每小节对象列表
                                PrintScore(); //打印乐谱
                            }
                        }
                        catch (Exception ex)
                        {
                            sRet = ex.Message;
                        }
                        OnScoreLoaded(this, sRet);
                    });
                }
                catch (Exception ex)
                {
                    // Only exceptions thrown on the worker reach this handler, so subscribers get
                    // this error call on the worker thread rather than the main thread.
                    OnScoreLoaded(this, ex.Message);
                }
            });
        }

        //加载乐谱
        public async void LoadScore()
        {
            // Same flow as `LoadLocalScore`, except the file comes from the cache and is
            // downloaded first when needed. The download runs synchronously inside the worker
            // task.
            await Task.Run(() =>
            {
                try
                {
                    // A zero-length cached file is treated as a failed earlier download: it is
                    // deleted and fetched again. A non-empty file is used as is.
                    FileInfo f = new FileInfo(fullpath);
                    if (!f.Exists)
                    {
                        //从云盘下载乐谱文件
                        FtpDownloadScore(path, fileName);
                    }
                    else if (f.Length == 0)
                    {
                        File.Delete(fullpath); //若为0，表示下载曲谱错误，删除，重新下载
                        FtpDownloadScore(path, fileName);//从云盘下载乐谱文件
                    }

                    // Parse errors are returned as text rather than thrown, so a corrupt download
                    // still reaches `ScoreLoaded` through the main-thread callback.
                    string sRet = LoadMusicXML(fullpath);
                  
                    // Building the view tree has to happen on the main thread; only the file
                    // download and XML parsing run on the worker. The callback runs outside the
                    // try below, so it reports a score that can't be laid out itself.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            if (sRet == "")
                            {
                                scoreHeadInfo = LoadScoreHeadInfo();
                                measureList = AddMeasureList(Score); //加载乐谱，生成每小节对象列表
                                PrintScore(); //打印乐谱
                            }
                        }
                        catch (Exception ex)
                        {
                            sRet = ex.Message;
                        }
                        OnScoreLoaded(this, sRet);
                    });
                    
                }
                catch (Exception ex)
                {
                    // Download failures and file errors land here and are reported from the worker
                    // thread.
                    OnScoreLoaded(this, ex.Message);
                }
            });
        }

        /// <summary>
        /// The `sender` argument is ignored; subscribers always receive this view model as the
        /// sender.
        /// </summary>
        private void OnScoreLoaded(object sender, string s)
        {
            if (ScoreLoaded != null)
                ScoreLoaded(this, s);
        }

        //Ftp下载曲谱
        public void FtpDownloadScore(string path, string filename)
        {
            // Fetches the named file from the score folder configured in `FtpConstant` into the
            // local directory `path`. Errors propagate to the caller's try block.
            FTPClient ftpClient = new FTPClient(FtpConstant.FtpIP, FtpConstant.ScorePath, FtpConstant.FtpUserName, FtpConstant.FtpPassword, FtpConstant.FtpPort);
            ftpClient.Get(filename, path, filename);//下载Score目录下文件
        }


        #region 加载musicXML文件为ScorePartWise对象
        public string LoadMusicXML(string path)
        {
            try
            {
                // DTDs in the MusicXML file are parsed, but with a null `XmlResolver` no external
                // DTD or entity files are fetched.
                XmlReaderSettings settings = new XmlReaderSettings() { DtdProcessing = DtdProcessing.Parse, XmlResolver = null };
                using XmlReader reader = XmlReader.Create(path, settings);
                // The `as` cast yields null instead of throwing when the root is another type, so
                // this path still returns success with `Score` null.
                Score = serializer.Deserialize(reader) as MusicXmlSchema.ScorePartwise;
                return "";
            }
            catch (Exception ex)
            {
                // On failure, `Score` keeps whatever value it had before this call.
                return ex.Message;
            }
        }
        #endregion

        #region 打印乐谱ScorePartWise，加入到scoreGrid中
        /// <summary>
        /// Replaces `scoreGrid` with a two-row grid: an auto-height header row and a star row
        /// holding the scrollable body. `ScrollToMeasure` relies on the body being child index 1.
        /// </summary>
        public void PrintScore()
        {
            scoreGrid = new Grid
            {
                Margin = new Thickness(0),
                RowDefinitions =
                {
                    new RowDefinition {Height = new GridLength(0, GridUnitType.Auto)},//乐谱头乐曲名，作者名和速度等
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Star)} //乐谱主体五线谱
                }
            };
            //打印标题行
            gvScoreHead = PrintScoreHead(Score);
            gvScoreHead.Margin = new Thickness(5, 0, 5, 0);
            scoreGrid.Add(gvScoreHead, 0, 0);

            //打印简谱内容行
            svScoreBody = PrintScoreBody(Score);
            svScoreBody.VerticalOptions = LayoutOptions.Fill;
            svScoreBody.Margin = new Thickness(5, 0, 5, 0);
            scoreGrid.Add(svScoreBody, 0, 1);
        }

        //打印乐谱头部（乐谱名、作者和速度等）
        public GraphicsView PrintScoreHead(MusicXmlSchema.ScorePartwise s)
        {
            // The argument is only null-checked; the header is drawn from the `scoreHeadInfo`
            // field, so `LoadScoreHeadInfo` must run first.
            if (s == null) return null;
            GraphicsView gv= DrawScoreHead(scoreHeadInfo);
            gv.BackgroundColor = Colors.White.WithAlpha(0);
            return gv;

        }
        private ScrollView PrintScoreBody(MusicXmlSchema.ScorePartwise score)
        {
            ScrollView sv = new ScrollView();

            //五线谱显示
            skScoreBody = AddMeasureToGrid(measureList);
            
                // The parameter is not used. The body comes from the `measureList` field, and
                // `skScoreBody` is set as a side effect.
                sv.Content = skScoreBody;
            return sv;
        }

        //将measureList中小节对象，成行显示在Grid中，并返回grid
        public StackLayout AddMeasureToGrid(List<MeasureItem> measureList)
        {
            // Measures are packed greedily into lines by their `stars` width units. Each line
            // becomes a one-row grid whose columns are star-sized by each measure's units, so
            // wider measures get proportionally more room.
            if (measureList == null) return null;
            StackLayout sl = new StackLayout();

            //一行的音符个数
            int stars = (int)Math.Round((DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.Current.MainDisplayInfo.Density) / (fontSize * 2.5));
            List<List<int>> lineMeasureIndex = new List<List<int>>(); //每行按音符个数划分乐谱数据元素
            List<int> lineMeasures = new List<int>();
            lineMeasureIndex.Add(lineMeasures);
            int lineStars = 0;
            for (int i = 0; i < measureList.Count; i++) //将小节数据加入每一行
            {
                if ((measureList[i].stars + lineStars) <= stars)
                {
                    lineMeasures.Add(i);
                    lineStars += measureList[i].stars;
                }
                else
                {
                    // The line can only be empty here for the very first measure when it alone
                    // exceeds the capacity. It is then placed alone, and because every measure has
                    // at least 1 unit, the next measure starts a new line.
                    if (lineMeasures.Count != 0)
                    {
                        lineMeasures = new List<int>();
                        lineMeasureIndex.Add(lineMeasures);
                        lineMeasures.Add(i);
                        lineStars = measureList[i].stars;//重置当前行音符数且加上一小节音符数
                        
                    }
                    else//当前音符数小于小节的音符数,一个小节就占了一行
                    {
                        lineMeasures.Add(i);
                        lineStars = measureList[i].stars;//重置当前行音符数且加上一小节音符数
                    }
                }
                   
            }
            //计算行高
            List<int> hstars = new List<int>();
            // Each line's chord height is the largest `hstars` among its measures. A line with no
            // laid-out notes gets 0.
            for (int i = 0; i < lineMeasureIndex.Count; i++)
            {
                int hstar = 0;
                foreach (int j in lineMeasureIndex[i])
                {
                    if (measureList[j].hstars > hstar)
                        hstar = measureList[j].hstars;
                }
                hstars.Add(hstar);
            }
            for (int i = 0; i < lineMeasureIndex.Count; i++) //添加Grid到StackLayout
            {
                //创建一行Grid
                Grid grid = new Grid();
                RowDefinition row = new RowDefinition();
                double h = lineHeight;
                // Row height is the larger of `lineHeight` and (2h-1)×1.5×fontSize, where h is the
                // chord height. Example with fontSize 20: h=3 gives 5×30=150, which beats 100; h=1
                // gives 30, so the row stays at 100.
                if (((hstars[i] * 2 - 1) * fontSize * 1.5) > h) //第一行乐音最高，比如3、2个高音，至于低音暂放弃
                    h = (hstars[i] * 2 - 1) * fontSize * 1.5;
                row.Height = h;
                grid.RowDefinitions.Add(row);

                for (int j = 0; j < lineMeasureIndex[i].Count; j++)
                {
                    ColumnDefinition column = new ColumnDefinition();
                    // Star widths are relative within the line, so a 5-unit and a 3-unit measure
                    // split the width 5:3.
                    column.Width = new GridLength(measureList[lineMeasureIndex[i][j]].stars, GridUnitType.Star);
                    grid.ColumnDefinitions.Add(column);

                    Label lab = new Label()
                    {
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Start,
                        Text = (lineMeasureIndex[i][j] + 1).ToString() + ".",
                        FontSize=10,
                        TextColor=color
                    };
                    // Four views share each cell, stacked in the order they are added: number
                    // label, measure drawing, note grid, and the border (carrying the measure
                    // label) on top.
                    grid.Add(lab, j, 0);
                    grid.Add(measureList[lineMeasureIndex[i][j]].gv, j, 0);
                    grid.Add(measureList[lineMeasureIndex[i][j]].gridNotes, j, 0);
                    grid.Add(measureList[lineMeasureIndex[i][j]].border, j, 0);
                    // This index is the child position of this grid in the returned StackLayout,
                    // and `ScrollToMeasure` depends on that match.
                    measureList[lineMeasureIndex[i][j]].linegridindex = i;
                }
                sl.Children.Add(grid);
            }
            return sl;
        }

        //导出measureList所有小节
        public List<MeasureItem> AddMeasureList(MusicXmlSchema.ScorePartwise score)
        {
            // Requires `scoreHeadInfo` to be loaded already, since every note drawable takes the
            // key derived from `scoreKeyFifths`.
            if (score == null || score.Part.Count == 0 || score.Part[0].Measure.Count == 0)
                return null;
            List<MeasureItem> measureList = new List<MeasureItem>();
            foreach (MusicXmlSchema.ScorePartwisePartMeasure m in score.Part[0].Measure)
            {
                MeasureItem measureItem = new MeasureItem();
                // Per-measure width total: each laid-out note adds its relative duration, plus 1
                // for the two half-unit edge columns.
                int stars = 0; //一小节中一拍中所有占拍子（星）数的和
                List<NoteItem> noteItems= new List<NoteItem>(); //一小节中一拍中
                Grid totalgrid = new Grid(); //存储音符gv对象 行高和音符一样，但按相对时值设置比例
                RowDefinition row = new RowDefinition();
                totalgrid.RowDefinitions.Add(row);

                // This leading 0.5-star column, and the matching one added after the notes, leave
                // padding on each side of the measure's notes.
                ColumnDefinition column = new ColumnDefinition();
                column.Width = new GridLength(0.5, GridUnitType.Star);
                totalgrid.ColumnDefinitions.Add(column);
                int hstars = 0; //一小节中所有音符的高度星数目
                foreach (MusicXmlSchema.Note n in m.Note)
                {
                    // A note with no `Chord` element starts a new stack. Notes marked as chord are
                    // appended to the most recent voice-1 stack, so a measure's first voice-1 note
                    // must not be a chord note.
                    if (n.Chord == null)//新音符
                    {
                        //显示当前拍内音符集合
                        NoteItem noteItem = new NoteItem();
                        noteItem.notes = new List<MusicXmlSchema.Note>();
                        noteItem.notes.Add(n);
                        if (noteItem.notes.Count > hstars)
                            hstars = noteItem.notes.Count; //该音符组的高度
                        noteItem.noteismatch = new List<bool>();
                        noteItem.noteismatch.Add(false);
                        noteItem.gvs = new List<GraphicsView>();
                        noteItem.gd = new Grid();

                        // Relative durations: half 2, dotted half 3, whole 4, dotted whole 6, and
                        // any other typed note 1. A note with no type counts 1 only when it is a
                        // whole-measure rest, and 0 otherwise.
                        int ptime = 0; //该音符的相对时值
                        // Only voice 1 (or notes without a voice) are laid out; other voices
                        // create a NoteItem that is never added to noteItems, and their chord
                        // notes are skipped below.
                        if (n.Voice == null || n.Voice == "1")
                        {
                            if (n.Type != null)
                            {
                                if (n.Type.Value == MusicXmlSchema.NoteTypeValue.Half)
                                {
                                    if (n.Dot != null && n.Dot.Count != 0)
                                        ptime = 3;
                                    else
                                        ptime = 2;
                                }
                                else if (n.Type.Value == MusicXmlSchema.NoteTypeValue.Whole)
                                {
                                    if (n.Dot != null && n.Dot.Count != 0)
                                        ptime = 6;
                                    else
                                        ptime = 4;
                                }
                                else
                                    ptime = 1;
                            }
                            else
                            {
                                if(n.Rest!=null && n.Rest.MeasureSpecified && n.Rest.Measure==MusicXmlSchema.YesNo.Yes)
                                    ptime = 1;
                            }
                            // Example: a measure of quarter, quarter, half gives 1+1+2 for the
                            // notes plus 1 for padding, so `stars` is 5.
                            noteItem.stars = ptime;
                            Border b = new Border();//音符边框
                            RoundRectangle roundRect = new RoundRectangle();
                            roundRect.CornerRadius = new CornerRadius(10, 10, 10, 10);
                            b.StrokeShape = roundRect;
                            b.Stroke = Colors.Black.WithAlpha(0);
                            b.BackgroundColor = Colors.White.WithAlpha(0);
                            b.HorizontalOptions = LayoutOptions.Fill;
                            b.VerticalOptions = LayoutOptions.Fill;
                            noteItem.border=b;
                            Label lab = new Label();
                            lab.TextColor = Colors.Red.WithAlpha(0.8f);
                            lab.HorizontalOptions = LayoutOptions.Center;
                            lab.VerticalOptions = LayoutOptions.Start;
                            lab.FontSize = 10;
                            lab.FontAttributes = FontAttributes.Bold;
                            noteItem.labNote = lab;

                            // A single note is drawn with `JPNoteDrawable`. If chord notes follow,
                            // this view is replaced by a `JPNotesDrawable` drawn over the whole
                            // stack.
                            GraphicsView gv = DrawNote(n, GetKeyFromFifths(scoreHeadInfo.scoreKeyFifths));
                            gv.BackgroundColor = Colors.White.WithAlpha(0);
                            noteItem.gvs.Add(gv);
                            noteItems.Add(noteItem);
                            //定义noteItem.gd行高
                            RowDefinition row1 = new RowDefinition()
                            {
                                Height = new GridLength(1, GridUnitType.Star)
                            };
                            noteItem.gd.RowDefinitions.Add(row1);
                            // The note grid has one star row; the column index argument is 0 and
                            // the row is the last (only) row.
                            noteItem.gd.Add(gv, 0, noteItem.gd.RowDefinitions.Count-1);
                            ColumnDefinition column1 = new ColumnDefinition();
                            column1.Width = new GridLength(ptime, GridUnitType.Star);
                            // Each note gets its own column sized by its duration, so within the
                            // measure a half note is twice as wide as a quarter.
                            totalgrid.ColumnDefinitions.Add(column1);
                            totalgrid.Add(noteItem.gd, totalgrid.ColumnDefinitions.Count - 1, 0);
                            totalgrid.Add(noteItem.labNote, totalgrid.ColumnDefinitions.Count - 1, 0);
                            totalgrid.Add(b, totalgrid.ColumnDefinitions.Count - 1, 0);
                            stars += ptime;
                        }
                    }
                    else if (n.Voice == null || n.Voice == "1")
                    {
                        // Stack height (`hstars`) tracks the largest chord. Example: a C-E-G chord
                        // makes the stack 3 notes, so `hstars` becomes 3. `noteismatch` grows in
                        // step, so it stays parallel to `notes`.
                        noteItems[noteItems.Count - 1].notes.Add(n);
                        if (noteItems[noteItems.Count - 1].notes.Count > hstars)
                            hstars = noteItems[noteItems.Count - 1].notes.Count;
                        noteItems[noteItems.Count - 1].noteismatch.Add(false);

                        // The whole stack is redrawn and swapped in, so `gvs` and the note grid
                        // each keep exactly one view per stack.
                        GraphicsView gv = DrawNote(noteItems[noteItems.Count - 1].notes, GetKeyFromFifths(scoreHeadInfo.scoreKeyFifths));
                        noteItems[noteItems.Count - 1].gvs.Clear();
                        noteItems[noteItems.Count - 1].gvs.Add(gv);
                        noteItems[noteItems.Count - 1].gd.Children.Clear();
                        noteItems[noteItems.Count - 1].gd.Add(gv, 0,0);
                        
                    }
                }
                // Trailing padding column; its half unit and the leading one together account for
                // the +1 below.
                column = new ColumnDefinition();
                column.Width = new GridLength(0.5, GridUnitType.Star);
                totalgrid.ColumnDefinitions.Add(column);
                stars += 1;
                Border b1 = new Border();//小节线
                RoundRectangle roundRect1 = new RoundRectangle();
                roundRect1.CornerRadius = new CornerRadius(10, 10, 10, 10);

                b1.StrokeShape = roundRect1;
                b1.Stroke = Colors.White.WithAlpha(0);
                b1.StrokeThickness = 1;
                b1.HorizontalOptions = LayoutOptions.Fill;
                b1.VerticalOptions = LayoutOptions.Fill;
                b1.BackgroundColor = Colors.Black.WithAlpha(0);
                // The measure drawing fills the whole cell behind the note grid when
                // `AddMeasureToGrid` stacks them.
                GraphicsView gv1 = DrawMeasure(m);
                gv1.BackgroundColor = Colors.White.WithAlpha(0);
                measureItem.gv = gv1;
                measureItem.stars = stars;
                measureItem.hstars = hstars;
                measureItem.noteItems = noteItems;
                measureItem.border = b1;
                measureItem.labMeasure = new Label();
                measureItem.labMeasure.FontSize = 16;
                measureItem.labMeasure.FontAttributes = FontAttributes.Bold;
                measureItem.labMeasure.TextColor = Colors.Blue.WithAlpha(0.2f);
                measureItem.labMeasure.HorizontalOptions = LayoutOptions.End;
                measureItem.labMeasure.VerticalOptions = LayoutOptions.Start;
                measureItem.labMeasure.Margin = new Thickness(0, 5, 5, 0);
                // The measure label lives inside the transparent border, which is the topmost view
                // in the cell.
                measureItem.border.Content = measureItem.labMeasure;
                measureItem.measure = m;
                measureItem.gridNotes = totalgrid;
                measureList.Add(measureItem);
            }
            return measureList;
        }

        //从XML乐谱头信息部分信息获取
        private ScoreHeadInfo LoadScoreHeadInfo()
        {
            // Header values come from the first measure of the first part, except time signatures,
            // which are gathered from every measure.
            if (Score == null || Score.Part.Count == 0 || Score.Part[0].Measure.Count == 0) return null;
            ScoreHeadInfo scoreHeadInfo = new ScoreHeadInfo();
            // Tempo is read from the measure's `Sound` elements when any exist; otherwise it is
            // read from sounds inside `Direction` elements. In each loop the last qualifying value
            // wins.
            if(Score.Part[0].Measure[0].Sound.Count != 0)
            {
                foreach (MusicXmlSchema.Sound sound in Score.Part[0].Measure[0].Sound) //速度获取只取第一小节
                {
                    if (sound.Tempo > 0)
                    {
                        // `Convert.ToInt32` rounds to the nearest integer, with ties going to the
                        // even value; for example, 120.5 becomes 120.
                        scoreHeadInfo.scoreTempo = Convert.ToInt32(sound.Tempo);                       

                    }
                }

            }
            else if (Score.Part[0].Measure[0].Direction.Count != 0)
            {
                foreach (MusicXmlSchema.Direction d in Score.Part[0].Measure[0].Direction) //速度获取只取第一小节
                {
                    if (d.Sound != null && d.Sound.TempoSpecified)
                    {
                        scoreHeadInfo.scoreTempo = Convert.ToInt32(d.Sound.Tempo);
                    }
                }
            }
            // With no positive tempo found, 80 is used.
            if (scoreHeadInfo.scoreTempo == 0) scoreHeadInfo.scoreTempo = 80;
            if (Score.Part[0].Measure[0].Attributes.Count > 0)
            {
                // When the first attributes carry no divisions, the default of 4 from
                // `ScoreHeadInfo` stays.
                if (Score.Part[0].Measure[0].Attributes[0].DivisionsSpecified)
                    scoreHeadInfo.scoreDivision = Convert.ToInt32(Score.Part[0].Measure[0].Attributes[0].Divisions);
            }
            scoreHeadInfo.scoreTitle = Score.MovementTitle;
            // This assumes the first measure has an attributes element with a key. Otherwise the
            // exception is caught by the loading callback and reported through `ScoreLoaded`.
            scoreHeadInfo.scoreKeyFifths= Convert.ToInt32(Score.Part[0].Measure[0].Attributes[0].Key[0].Fifths);
            scoreHeadInfo.scoreKeyMode = Score.Part[0].Measure[0].Attributes[0].Key[0].Mode;
            // <identification> is optional: a score without it has no creator.
            scoreHeadInfo.scoreCreator = Score.Identification == null || Score.Identification.Creator.Count == 0 ? "" : Score.Identification.Creator[0].Value==null?"":Score.Identification.Creator[0].Value;

            //拍号
            foreach (MusicXmlSchema.ScorePartwisePartMeasure m in Score.Part[0].Measure)
            {
                // Measures without attributes or a time element keep the previous signature and
                // add nothing.
                if (m.Attributes.Count == 0) continue;
                if (m.Attributes[0].Time.Count == 0) continue;
                int Beats = Convert.ToInt32(m.Attributes[0].Time[0].Beats[0]);
                int BeatType = Convert.ToInt32(m.Attributes[0].Time[0].BeatType[0]);
                // A pair is skipped only when it matches the first stored entry with the same beat
                // count. Example: 4/4, 3/4, 4/4 yields beats [4,3] and types [4,4].
                int i = scoreHeadInfo.scoreBeats.IndexOf(Beats); //重复下则不增加
                if (i<0 || BeatType != scoreHeadInfo.scoreBeatType[i])
                {
                    scoreHeadInfo.scoreBeats.Add(Beats);
                    scoreHeadInfo.scoreBeatType.Add(BeatType);
                }
            }
            return scoreHeadInfo;
        }

        //打印乐谱标头信息
        public GraphicsView DrawScoreHead(ScoreHeadInfo s)
        {
            GraphicsView gv = new GraphicsView();
            if (s == null) return gv;
            // Room for two text lines plus gaps; with fontSize 20 this is 20+15+20+5 = 60.
            gv.HeightRequest = fontSize + 15 + fontSize + 5;
            gv.VerticalOptions = LayoutOptions.Fill;
            gv.HorizontalOptions = LayoutOptions.Fill;
            gv.BackgroundColor = Colors.White.WithAlpha(0);
            gv.Drawable = new JPHeadDrawable(s, color, font, fontSize);

            return gv;
        }

        //打印一小节伴奏
        private GraphicsView DrawMeasure(MusicXmlSchema.ScorePartwisePartMeasure m)
        {
            GraphicsView gv = new GraphicsView();
            if (m == null) return gv;

            gv.HorizontalOptions = LayoutOptions.Fill;
            gv.VerticalOptions = LayoutOptions.Fill;
            // A null measure returns an empty view with no drawable, so the cell shows nothing.
            gv.Drawable = new JPMeasureDrawable(m, color, font, fontSize);           
            return gv;
        }

        //打印一拍音符（和弦），垂直绘制，需要横跨多行地来绘制
        private GraphicsView DrawNote(MusicXmlSchema.Note note,string key)
        {
            GraphicsView gv = new GraphicsView();
            if (note == null) return gv;
            gv.HorizontalOptions = LayoutOptions.Fill;
            gv.VerticalOptions = LayoutOptions.Fill;
            // The key string comes from `GetKeyFromFifths` and is passed through to the drawable
            // unchanged.
            gv.Drawable = new JPNoteDrawable(note, color, font, fontSize, key);          
            return gv;
        }
        private GraphicsView DrawNote(List<MusicXmlSchema.Note> notes,string key)
        {
            GraphicsView gv = new GraphicsView();
            if (notes == null) return gv;
            gv.HorizontalOptions = LayoutOptions.Fill;
            gv.VerticalOptions = LayoutOptions.Fill;
            // Multi-note variant used once a chord stack has more than one note.
            gv.Drawable = new JPNotesDrawable(notes,color,font,fontSize,key);
            return gv;
        }
        #endregion

        #region 部分方法
        public async void ScrollToMeasure(int mindex) //恒中根据小节定位,以行定位
        {
            // Scrolls only when the target line is not fully visible, then centers it with
            // animation. The grid must have been built by `PrintScore` with the body as child 1.
            if (scoreGrid == null || scoreGrid.Children.Count < 2) return;
            if (scoreGrid.Children[1] as ScrollView == null) return;
            ScrollView sv = scoreGrid.Children[1] as ScrollView;
            if (sv.Content == null) return;
            List<Grid> lineGrids = sv.Content as StackLayout == null ? new List<Grid>() : (sv.Content as StackLayout).Children.OfType<Grid>().ToList();
            // The line comes from the index recorded by `AddMeasureToGrid`, so `mindex` is a
            // zero-based position in `measureList`.
            int lineIndex = measureList[mindex].linegridindex;
            double startY = 0;
            double endY = 0;
            for (int i = 0; i <= lineIndex; i++)
                endY += lineGrids[i].Height;
            startY = endY - lineGrids[lineIndex].Height;
            
            if (endY > sv.ScrollY + sv.Height || startY < sv.ScrollY)
                await sv.ScrollToAsync(lineGrids[lineIndex], ScrollToPosition.Center, true);
        }
        //返回key对于简谱的1相对其向上偏移的半个全音数
        public int GetKeyOffsetFromFifths(int fifths)
        {
            // Maps a key signature's fifths count (-7 to 7) through a fixed table; any other value
            // returns 0.
            int res = 0;
            switch (fifths)
            {

                case -7://bC
                    res = -1;
                    break;
                case -6:
                    res = 6;
                    break;
                case -5:
                    res =  1;
                    break;
                case -4:
                    res = 8;
                    break;
                case -3:
                    res = 3;
                    break;
                case -2://bB
                    res = -2;
                    break;
                case -1:
                    res = 5;
                    break;
                case 0:
                    res = 0;
                    break;
                case 1: //G调
                    res = 7;
                    break;
                case 2: //D
                    res = 2;
                    break;
                case 3: //A
                    res = 9;
                    break;
                case 4: //E
                    res = 4;
                    break;
                case 5: //B
                    res = -1;
                    break;
                case 6: //#F
                    res = 6;
                    break;
                case 7:
                    res = 1;
                    break;
            }
            return res;
        }

        //根据乐谱头的五度定调来获取调性
        public string GetKeyFromFifths(int fifths)
        {
            // Maps fifths in the range -7 to 7 to a key name, where "b" and "#" prefix flat and
            // sharp keys. Any other value returns an empty string.
            string result = "";
            switch (fifths)
            {

                case -7://bC
                    result = "bC";
                    break;
                case -6:
                    result = "bG";
                    break;
                case -5:
                    result = "bD";
                    break;
                case -4:
                    result = "bA";
                    break;
                case -3:
                    result = "bE";
                    break;
                case -2: //bB
                    result = "bB";
                    break;
                case -1:
                    result = "F";
                    break;
                case 0: //C调
                    result = "C";
                    break;
                case 1: //G调
                    result = "G";
                    break;
                case 2: //D
                    result = "D";
                    break;
                case 3: //A
                    result = "A";
                    break;
                case 4: //E
                    result = "E";
                    break;
                case 5: //B
                    result = "B";
                    break;
                case 6: //#F
                    result = "#F";
                    break;
                case 7:
                    result = "#C";
                    break;
            }
            return result;
        }
        #endregion
    }

    //每一小节封装对象
    public class MeasureItem
    {
        /// <summary>
        /// Built in `AddMeasureList` with one entry per laid-out voice-1 note or chord stack, in
        /// score order.
        /// </summary>
        public List<NoteItem> noteItems;
        public Border border;//小节线
        public Label labMeasure;//小节号
        public GraphicsView gv; //画小节线条
        public MusicXmlSchema.ScorePartwisePartMeasure measure; //小节原始数据
        /// <summary>
        /// Width units of the measure: the sum of its note durations plus 1 for padding.
        /// `AddMeasureToGrid` uses it both to pack lines and to size columns.
        /// </summary>
        public int stars;
        public Grid gridNotes;//小节相关的所有上下行音符，注意，小节行高和音符为音符的倍数关系（音符相同音符/音符和小节线为小节行高）
        /// <summary>
        /// Note count of the tallest chord stack in the measure, or 0 when no notes are laid out.
        /// It sets the line's row height.
        /// </summary>
        public int hstars;
        /// <summary>
        /// Valid only after `AddMeasureToGrid` has placed the measure.
        /// </summary>
        public int linegridindex; //该小节所在grid行号
    }
    public class NoteItem
    {
        public List<MusicXmlSchema.Note> notes;
        /// <summary>
        /// One flag per entry in `notes`, each created as false and appended in step.
        /// </summary>
        public List<bool> noteismatch;
        public Border border;//音符线
        public Label labNote;//歌词
        /// <summary>
        /// Holds a single view, which is replaced whenever the stack gains a chord note.
        /// </summary>
        public List<GraphicsView> gvs; //画
        public Grid gd;//垂直方向所有音符
        /// <summary>
        /// Equals the note's relative duration from `AddMeasureList`; it is 0 for untyped notes
        /// that are not whole-measure rests.
        /// </summary>
        public int stars; //该拍中音符对齐的星数；
    }

    //乐谱说明信息
    public class ScoreHeadInfo
    {
        public int scoreTempo; //速度
        /// <summary>
        /// Parallel to `scoreBeatType`: entry i of both lists forms one time signature.
        /// </summary>
        public List<int> scoreBeats=new List<int>(); //拍号
        public List<int> scoreBeatType = new List<int>();
        public int scoreKeyFifths; //调号
        public string scoreKeyMode = "major";
        public int scoreDivision = 4;
        public string scoreTitle = "练习曲";
        public string scoreCreator = "乐谱助手";
    }
}
