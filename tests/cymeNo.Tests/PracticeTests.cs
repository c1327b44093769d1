/*
 * Runs the started app's score, library, favourites, tuner and tools pages end to end against the
 * shared test server, then checks both the controls and what the server's store received. Every UI
 * step runs on the main thread through StartTests.OnMain. Open first clears modals and accepts the
 * home page's agreement popup once, tracked by a static flag. For practice flows, the tests write
 * a WAV of the notes the score shows and set CYMENO_MIC_WAV to its path. They then press start and
 * poll page fields, read by name through Field, until counts or visibility change. Taps the UI
 * would raise are fired by invoking non-public members through reflection.
 */
using System.Reflection;
using Android.App;
using CymenoServer;
using cymeNo.Helper;
using cymeNo.Models;
using cymeNo.Services;
using cymeNo.ViewModels;
using cymeNo.Views;
using static cymeNo.Tests.TestApp;

namespace cymeNo.Tests;

/// <summary>
/// The score tab and practice jobs (J25-J34, J36) and the tuner/tools pages (J58, J59), driven through the started app:
/// the microphone stand-in plays a WAV made here from the notes a page shows.
/// </summary>
[Collection("Server")]
public class PracticeTests
{
    /// <summary>
    /// The server fixture's Store, polled after each flow to see which Records and PrivateScores
    /// the app sent.
    /// </summary>
    readonly Store store;

    /// <summary>
    /// Being in the "Server" collection means xUnit runs these tests one after another, so the
    /// static flag and the process-wide microphone variable are never shared between concurrent
    /// tests.
    /// </summary>
    public PracticeTests(ServerFixture server) => store = server.Server.Store;

    /// <summary>
    /// Wraps synchronous work in an already finished Task, so the async-taking StartTests.OnMain
    /// can run it on the main thread and return its value.
    /// </summary>
    static Task<T> OnMain<T>(Func<T> work) => StartTests.OnMain(() => Task.FromResult(work()));

    /// <summary>
    /// The Action form returns a throwaway 0 so it can reuse the generic overload.
    /// </summary>
    static Task OnMain(Action work) => OnMain(() => { work(); return 0; });

    /// <summary>
    /// Static, so the agreement popup is handled on the first Open only and skipped by every later
    /// call in the run.
    /// </summary>
    static bool agreed;

    /// <summary>No modal open, the home tab shown (its agreement popup accepted once), then <paramref name="route"/> opened; returns the page shown.</summary>
    static Task<Page> Open(string route, Dictionary<string, object> query = null)
    {
        // The window is read outside the main-thread lambda. All page and navigation access
        // happens inside it.
        var window = StartTests.Started;
        return StartTests.OnMain(async () =>
        {
            var shell = (AppShell)window.Page;
            // Popped without animation, so a modal left open by an earlier test can't catch the
            // shell navigation below.
            while (window.Navigation.ModalStack.Count > 0)
                await window.Navigation.PopModalAsync(false);
            // Every Open starts from the home tab, so the route below never stacks on a page
            // another test left behind.
            await shell.GoToAsync("//MainPage");
            if (!agreed)
            {
                // Until 同意 is tapped the home page opens the agreement popup, and the pages' own ".." would close it.
                await shell.GoToAsync("//MyPage");
                // Coming back to the home tab after another tab makes it show the agreement popup
                // again, and the loops below wait for it.
                await shell.GoToAsync("//MainPage");
                // Waits up to 30 × 50 ms = 1.5 s for the popup. If none appears, the
                // null-conditional chain below clicks nothing.
                for (int i = 0; i < 30 && window.Navigation.ModalStack.Count == 0; i++)
                    await Task.Delay(50);
                ((IVisualTreeElement)window.Navigation.ModalStack.LastOrDefault())?.GetVisualTreeDescendants()
                    .OfType<Button>().FirstOrDefault(b => b.Text == "同意")?.SendClicked();
                // Waits up to another 1.5 s for the popup to close after 同意 is clicked.
                for (int i = 0; i < 30 && window.Navigation.ModalStack.Count > 0; i++)
                    await Task.Delay(50);
                // Set after the waits whatever they saw, so later calls go straight to the route.
                agreed = true;
            }
            // A null route leaves the home tab shown with no modal, as J32 needs before running a
            // mission command.
            if (route != null)
                await shell.GoToAsync(route, query ?? new());
            // The page is read on the main thread right after navigation, so callers get the
            // routed page rather than the home tab.
            return shell.CurrentPage;
        });
    }

    /// <summary>
    /// The cast to IButtonController lets one helper click both Button and ImageButton. Any other
    /// object throws InvalidCastException.
    /// </summary>
    static void Click(object button) => ((IButtonController)button).SendClicked();

    /// <summary>
    /// Invokes the non-public SendTapped on every tap recognizer of the view, passing the view as
    /// sender. A view without recognizers is left unchanged.
    /// </summary>
    static void Tap(View view)
    {
        // Each recognizer is invoked once, so a view with two recognizers runs both handlers, as a
        // real tap would.
        foreach (var g in view.GestureRecognizers.OfType<TapGestureRecognizer>())
            typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(g, new object[] { view, null });
    }

    static void TapCell(Page page, string text)
    {
        // Needs exactly one TableView on the page. It flattens the sections and matches a TextCell
        // by text prefix, and Single throws if no cell or several cells start with the text.
        var cell = ((IVisualTreeElement)page).GetVisualTreeDescendants().OfType<TableView>().Single()
            .Root.SelectMany(section => section).OfType<TextCell>().Single(c => c.Text.StartsWith(text));
        // Calls Cell.OnTapped through reflection, which raises the cell's Tapped event as a user
        // tap would.
        typeof(Cell).GetMethod("OnTapped", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(cell, null);
    }

    /// <summary>Taps a list row as the list shows it: its item template made for <paramref name="item"/>, whose command the tap runs.</summary>
    static void TapRow(ItemsView list, object item)
    {
        // Builds a fresh row from the template instead of finding a realised one, so it works
        // whether or not the list has drawn the item yet.
        var row = (View)list.ItemTemplate.CreateContent();
        // With the item as binding context, the row's bindings, including any command parameter,
        // resolve exactly as they would in the list.
        row.BindingContext = item;
        var tap = ((IVisualTreeElement)row).GetVisualTreeDescendants().OfType<View>()
            .SelectMany(v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Where(g => g.Command != null).Select(g => (v, g))).Single();
        typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tap.g, new object[] { tap.v, null });
    }

    /// <summary>Registers a student and signs in on the login page.</summary>
    static async Task<User> SignIn(string name) => await SignIn(await ServiceTests.Register(false, name));

    /// <summary>
    /// Signs in through the login page's own fields and button rather than a service, so the page's
    /// sign-in path is what gets exercised.
    /// </summary>
    static async Task<User> SignIn(User user)
    {
        // Open returns to the home tab first, so the login page is always pushed from a known
        // place.
        var login = await Open("loginPage");
        await OnMain(() =>
        {
            // The login field takes the phone number, and the password comes from the registered
            // user.
            login.FindByName<Entry>("entryUserName").Text = user.PhoneNumber;
            login.FindByName<Entry>("entryPsw").Text = user.Password;
            // The button is found by its 登录 text. Single throws if there is none, or more than
            // one.
            Click(((IVisualTreeElement)login).GetVisualTreeDescendants().OfType<Button>().Single(b => b.Text == "登录"));
        });
        // The app's UserViewModel, read from its service provider, is what the wait below checks
        // for the signed-in user.
        var userViewModel = MauiApplication.Current.Services.GetRequiredService<UserViewModel>();
        // The login page goes back by itself once signed in.
        await Until(() => userViewModel.isLogin && userViewModel.localUser.Id == user.Id && Shell.Current.CurrentPage is not LoginPage);
        // The same user is returned, so callers can later match records by its Id.
        return user;
    }

    /// <summary>我的 → 设置 → 退出登录</summary>
    static async Task SignOut()
    {
        // Goes through the UI path 我的 → 设置 → 退出登录, with each step waiting for the next page before
        // tapping.
        var my = await Open("//MyPage");
        await OnMain(() => TapCell(my, "设置"));
        await Until(() => Shell.Current.CurrentPage is SettingPage);
        await OnMain(() => TapCell(Shell.Current.CurrentPage, "退出登录"));
        // Done only once the view model reports signed out, so the next step sees a signed-out
        // app.
        await Until(() => !MauiApplication.Current.Services.GetRequiredService<UserViewModel>().isLogin);
    }

    /// <summary>
    /// Blocks on the service's async list and picks the seeded score by Id. Single throws if the Id
    /// is missing or repeated.
    /// </summary>
    static Score Seed(string id) => new ScoreService().GetAllAsync().GetAwaiter().GetResult().Single(s => s.Id == id);

    /// <summary>Opens the score page on a score and waits until the score is shown with its buttons.</summary>
    static async Task<ScorePage> OpenScore(Dictionary<string, object> query)
    {
        // The route takes the Score under the "ScoreItem" key, with optional extras such as
        // "UserVideoItem".
        var page = (ScorePage)await Open("scorePage", query);
        // The practice buttons become visible only after the score has loaded, so this waits up to
        // 20 s. A score that fails to load never passes, as J29 shows.
        await Until(() => Field<Grid>(page, "gridButton").IsVisible, seconds: 20);
        return page;
    }

    /// <summary>
    /// A microphone WAV (24 kHz, the practice page's rate, unless given) that plays the notes, each a decaying tone of
    /// its length in seconds, then a pause; a note 0 is a rest. Note numbers as NoteMIDIConvert counts them (C4 = 48).
    /// </summary>
    static void Microphone(IEnumerable<(int note, double sec)> notes, int rate = 24000)
    {
        var pcm = new List<short>();
        // A 2 s rest is appended, so the last note still has time to be picked up before the file
        // runs out.
        foreach (var (note, sec) in notes.Append((0, 2.0)))
        {
            // Equal temperament around note 57 = A4 = 440 Hz. Note 48 (C4) gives 440·2^(−9/12) ≈
            // 261.63 Hz, and note 55 (G4) gives ≈ 392.00 Hz.
            double f = 440 * Math.Pow(2, (note - 57) / 12.0);
            // The sample count is length × rate, so 0.6 s at 24000 Hz gives 14400 samples. i
            // restarts at 0 for every note, so each note starts at full strength like a new pluck.
            for (int i = 0, n = (int)(sec * rate); i < n; i++)
                pcm.Add(note == 0 ? (short)0 : (short)(8000 * Math.Exp(-i / (0.5 * rate)) * Math.Sin(2 * Math.PI * f * i / rate)));
        }
        // A new file name on every call, so an earlier test's file that may still be open is never
        // overwritten.
        string path = Path.Combine(Path.GetTempPath(), $"cymeno-mic-{Guid.NewGuid():N}.wav");
        using (var w = new BinaryWriter(File.Create(path)))
        {
            // RIFF chunk size is 36 + data bytes: 4 for "WAVE", 24 for the fmt chunk and 8 for the
            // data header. BinaryWriter writes these ints little-endian, as WAV requires.
            w.Write("RIFF"u8); w.Write(36 + pcm.Count * 2); w.Write("WAVE"u8);
            // The fmt chunk: 16 bytes long, PCM (1), mono (1), the sample rate, byte rate rate×2,
            // block align 2, 16 bits per sample.
            w.Write("fmt "u8); w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(rate); w.Write(rate * 2); w.Write((short)2); w.Write((short)16);
            // The data chunk holds two bytes per sample, so 14400 samples make a 28800-byte chunk.
            w.Write("data"u8); w.Write(pcm.Count * 2);
            foreach (var s in pcm) w.Write(s);
        }
        // The variable is process-wide, so every test that sets it clears it again in a finally
        // block.
        Environment.SetEnvironmentVariable("CYMENO_MIC_WAV", path);
    }

    /// <summary>
    /// The top note and length in seconds of each note of the measures at the page's tempo. The cursor starts with the
    /// first note heard and then keeps the tempo, so that note is held half a beat longer: the others then sound in the
    /// middle of their time.
    /// </summary>
    static List<(int note, double sec)> Played(JPScoreViewModel jp, IEnumerable<MeasureItem> measures)
    {
        // Seconds per beat. At tempo 100 that is 0.6 s, and at 90 it is 0.667 s.
        double beat = 60.0 / jp.scoreHeadInfo.scoreTempo;
        // For each note item, the highest pitched note's MIDI number is taken, and a pitchless
        // rest becomes 0 through DefaultIfEmpty.
        var notes = measures.SelectMany(m => m.noteItems).Select(n => (
            n.notes.Where(x => x.Pitch != null).Select(x => NoteMIDIConvert.NoteInfoToMidi(new NoteInfo(x))).DefaultIfEmpty(0).Max(),
            (double)n.notes[0].Duration / jp.scoreHeadInfo.scoreDivision * beat)).ToList();
        // At tempo 100 the first note grows from 0.6 s to 0.9 s.
        notes[0] = (notes[0].Item1, notes[0].Item2 + beat / 2);
        return notes;
    }

    /// <summary>The text of the practice summary shown over the score.</summary>
    static string Summary(ScorePage page) => Field<string>(Field<GraphicsView>(page, "gvPractiseSummary").Drawable, "notice");

    /// <summary>Sets the tempo as the slider does when the user lets go of it.</summary>
    static void SetTempo(ScorePage page, int tempo)
    {
        // The slider is read by name from the page. Value alone changes nothing on the page until
        // the drag-completed event below is raised.
        var slider = Field<Slider>(page, "sliderTemple");
        slider.Value = tempo;
        ((ISliderController)slider).SendDragCompleted();
    }

    [Fact]
    public async Task J29_OpeningAScore_DownloadsItIntoTheCacheAndShowsItsHeadAndMeasures()
    {
        // The twinkle seed is expected to show the title 小星星, tempo 100 and 4 measures.
        var score = Seed("score-twinkle");
        // Removing the cached file first means its presence afterwards proves the page downloaded
        // it.
        File.Delete(Path.Combine(FileSystem.Current.CacheDirectory, score.FileName));

        var page = await OpenScore(new() { { "ScoreItem", score } });

        // The file name in the cache matches the Score's FileName.
        Assert.True(File.Exists(Path.Combine(FileSystem.Current.CacheDirectory, score.FileName)));
        await OnMain(() =>
        {
            var jp = Field<JPScoreViewModel>(page, "jpView");
            Assert.Equal("小星星", jp.scoreHeadInfo.scoreTitle);
            Assert.Equal(100, jp.scoreHeadInfo.scoreTempo);
            Assert.Equal(4, jp.measureList.Count);
            // The view model's head and body views must actually be placed in the page's grids,
            // not just created.
            Assert.Contains(jp.gvScoreHead, Field<Grid>(page, "gridScoreHead").Children);
            Assert.Contains(jp.svScoreBody, Field<Grid>(page, "gridScore").Children);
            // The loading indicator must be gone once the score is shown.
            Assert.False(Field<ActivityIndicator>(page, "acIndicator").IsVisible);
        });
    }

    [Fact]
    public async Task J29_AScoreMissingOnTheFileServer_ShowsTheErrorAndNoPracticeButtons()
    {
        // Drains alerts from earlier tests, so only this page's alerts are checked.
        AndroidHost.TakeAlerts();
        // Uses Open rather than OpenScore, because the practice buttons never appear for a file
        // the server lacks.
        var page = await Open("scorePage", new() { { "ScoreItem", new Score { Id = "score-none", Title = "无", FileName = "none.musicxml" } } });

        // Passes once any alert starting with 错误 has been raised since the drain.
        await Until(() => AndroidHost.TakeAlerts() is var alerts && alerts.Any(a => a.StartsWith("错误")));
        await OnMain(() =>
        {
            // The indicator hides on failure too, so the page is not left spinning.
            Assert.False(Field<ActivityIndicator>(page, "acIndicator").IsVisible);
            Assert.False(Field<Grid>(page, "gridButton").IsVisible);
        });
    }

    [Fact]
    public async Task J30_PractisingTappedMeasures_WaitsOnAMissedNote_AndTheSummaryNamesItsMeasure()
    {
        // A fresh student per test keeps the store's Records for this user to just this session.
        var user = await SignIn("练琴乙");
        var page = await OpenScore(new() { { "ScoreItem", Seed("score-twinkle") } });
        try
        {
            await OnMain(() =>
            {
                var jp = Field<JPScoreViewModel>(page, "jpView");
                // Tapping picks measures 1 and 2 (in score order); a second tap on measure 4 takes it out again.
                foreach (var i in new[] { 1, 0, 3, 3 })
                    Tap(jp.measureList[i].border);
                // Measures are kept in score order, and the measure tapped twice is absent.
                Assert.Equal(new[] { jp.measureList[0], jp.measureList[1] }, Field<List<MeasureItem>>(page, "selectedMeasures"));
                // The third note comes more than its length late: the cursor waits on it and counts a pause, and
                // goes on as soon as it is heard, so it is held only half a beat.
                var notes = Played(jp, jp.measureList.Take(2));
                // The third note (index 2) sounds for only 0.3 s, after an inserted 1.5 s rest
                // that pushes it past its own time.
                notes[2] = (notes[2].note, 0.3);
                notes.Insert(2, (0, 1.5));
                // Written on the main thread before start, so the page opens this file when
                // practice begins.
                Microphone(notes);
                // The same button both starts and stops practice.
                Click(Field<ImageButton>(page, "imgBtnStart"));
            });
            // Waits up to 25 s for the record to count both chosen measures as done.
            await Until(() => Field<RecordViewModel>(page, "recordModel")?.Measures == 2, seconds: 25);
            await OnMain(() => Click(Field<ImageButton>(page, "imgBtnStart")));
            // Stopping brings up the summary over the score.
            await Until(() => Field<GraphicsView>(page, "gvPractiseSummary").IsVisible);
            await OnMain(() =>
            {
                var jp = Field<JPScoreViewModel>(page, "jpView");
                Assert.Contains("1小节停顿最多", Summary(page));
                // The third note of measure 1 is labelled with its single pause, and the measure
                // label shows one completion.
                Assert.Equal("1", jp.measureList[0].noteItems[2].labNote.Text);
                Assert.Equal("1", jp.measureList[0].labMeasure.Text);
                // The follow gauge has counted one run through the chosen measures.
                Assert.Equal(1, Field<AlohaKit.Controls.LinearGauge>(page, "linearGaugeFollowPractice").Value);
            });
        }
        finally { Environment.SetEnvironmentVariable("CYMENO_MIC_WAV", null); }

        // The record is saved after stopping, so this polls the store until it arrives.
        await Until(() => store.Records.Any(r => r.UserId == user.Id));
        var saved = store.Records.Single(r => r.UserId == user.Id);
        // One pass over measures 0 and 1. The pause on measure 0's note 2 is counted once, the two
        // measures hold 7 notes, and there was no whole-score pass.
        Assert.Equal(("0:1|1:1", "0:2:1", 7, 0), (saved.MeasureDone, saved.NoteSuspend, saved.Notes, saved.Scores));
    }

    [Fact]
    public async Task J30_ADottedBeatOfAFractionalDuration_TakesTheCellsItShows_InTappedMeasuresAndInTheWholeScore()
    {
        // DottedScore comes from TestApp and holds dotted beats with fractional durations.
        await SignIn("练琴戊");
        var page = await OpenScore(new() { { "ScoreItem", TestApp.DottedScore() } });
        // The view model is read once and then used both for the tapped-measure pass and for the
        // whole-score pass.
        var jp = await OnMain(() => Field<JPScoreViewModel>(page, "jpView"));
        // Each note as the score gives it, the last held a beat longer so that a late cursor still hears it.
        List<(int note, double sec)> Heard()
        {
            var notes = Played(jp, jp.measureList);
            // At tempo 100 the last note gains 0.5 s, so a cursor still on it hears it before the
            // trailing rest.
            notes[^1] = (notes[^1].note, notes[^1].sec + 0.5);
            return notes;
        }
        // Drains crashes from earlier tests, so the check at the end counts only this one.
        AndroidHost.TakeCrashes();
        try
        {
            // The tapped measure, once.
            await OnMain(() =>
            {
                // Selects only measure 0, so the first run covers one measure.
                Tap(jp.measureList[0].border);
                Microphone(Heard());
                Click(Field<ImageButton>(page, "imgBtnStart"));
            });
            // Waits up to 20 s for that single measure to be counted.
            await Until(() => Field<RecordViewModel>(page, "recordModel")?.Measures == 1, seconds: 20);
            await OnMain(() => Click(Field<ImageButton>(page, "imgBtnStart")));
            await Until(() => Field<GraphicsView>(page, "gvPractiseSummary").IsVisible);

            // The whole score, once.
            await OnMain(() =>
            {
                // Closes the summary. Measure 0 is still chosen, so tapping it again takes it out
                // and leaves no measures picked.
                Tap(Field<GraphicsView>(page, "gvPractiseSummary"));
                Tap(jp.measureList[0].border);
                Microphone(Heard());
                // With nothing picked, practice runs over the whole score, which the wait below
                // tracks through Scores.
                Click(Field<ImageButton>(page, "imgBtnStart"));
            });
            await Until(() => Field<RecordViewModel>(page, "recordModel")?.Scores == 1, seconds: 20);
            await OnMain(() => Click(Field<ImageButton>(page, "imgBtnStart")));
            await Until(() => Field<GraphicsView>(page, "gvPractiseSummary").IsVisible);
        }
        finally { Environment.SetEnvironmentVariable("CYMENO_MIC_WAV", null); }
        // The cursor never went past the cells the dotted beats show (1 beat: 4 cells), which would end the app.
        Assert.Empty(AndroidHost.TakeCrashes());
    }

    [Fact]
    public async Task J31_BlindPractice_ChartsTheNeededAndPlayedScaleDegrees_AndSavesThePlayedNotes()
    {
        var user = await SignIn("练琴丙");
        var page = await OpenScore(new() { { "ScoreItem", Seed("score-twinkle") } });
        // The chart holds the two series interleaved by scale degree: even indexes (odd = 0) are
        // the counts needed, and odd indexes are the counts played.
        float[] Chart(int odd) => page.MultiSeriesChartCollection.Where((item, i) => i % 2 == odd).Select(item => item.Value).ToArray();
        try
        {
            await OnMain(() =>
            {
                // Blind mode swaps the follow gauge for the bar chart.
                Field<Switch>(page, "switchBlindPractice").IsToggled = true;
                Assert.True(Field<AlohaKit.Controls.MultiBarChart>(page, "multiBarBlindPractic").IsVisible);
                Assert.False(Field<AlohaKit.Controls.LinearGauge>(page, "linearGaugeFollowPractice").IsVisible);
                // 1 1 5 5 | 6 6 5 | 4 4 3 3 | 2 2 1
                Assert.Equal(new float[] { 3, 2, 2, 2, 3, 2, 0 }, Chart(0));
                // C4, E4, G4, G4 in C are degrees 1, 3, 5, 5, which the played series must show
                // after practice.
                Microphone(new[] { (48, 0.6), (52, 0.6), (55, 0.6), (55, 0.6) });
                Click(Field<ImageButton>(page, "imgBtnStart"));
                // The mode switch is locked while practice runs.
                Assert.False(Field<Switch>(page, "switchBlindPractice").IsEnabled);
            });
            // Waits up to 15 s for all four heard notes to be counted.
            await Until(() => Field<RecordViewModel>(page, "recordModel")?.Notes == 4, seconds: 15);
            await OnMain(() => Click(Field<ImageButton>(page, "imgBtnStart")));
            await Until(() => Field<GraphicsView>(page, "gvPractiseSummary").IsVisible);
            await OnMain(() =>
            {
                // Degree 1 once, 3 once, 5 twice, and nothing else.
                Assert.Equal(new float[] { 1, 0, 1, 0, 2, 0, 0 }, Chart(1));
                Assert.Equal("练习小结\r\n\r\n0分钟、4音符\r\n\r\n收获4颗音符星⭐\r\n\r\n点击结束", Summary(page));
                // Tapping the summary closes it and clears the played values.
                Tap(Field<GraphicsView>(page, "gvPractiseSummary"));
                // The played series is back to seven zeros.
                Assert.Equal(new float[7], Chart(1));
            });
        }
        finally { Environment.SetEnvironmentVariable("CYMENO_MIC_WAV", null); }

        await Until(() => store.Records.Any(r => r.UserId == user.Id));
        // The record keeps each heard MIDI note with its count, so G4 (55) is stored as 55:2.
        Assert.Equal("48:1|52:1|55:2", store.Records.Single(r => r.UserId == user.Id).NoteDone);

        // 欢乐颂 (1=G) counts the degrees its notes are printed as.
        page = await OpenScore(new() { { "ScoreItem", Seed("score-ode") } });
        await OnMain(() =>
        {
            Field<Switch>(page, "switchBlindPractice").IsToggled = true;
            // Counts for 欢乐颂's degrees 1 to 7.
            Assert.Equal(new float[] { 3, 4, 5, 2, 2, 0, 1 }, Chart(0));
        });
    }

    [Fact]
    public async Task J32_AMissionsMeasures_OpenSelectedWithTheirProgress_AndPractisingThemCompletesIt()
    {
        var user = await SignIn("练琴丁");
        var teacher = await ServiceTests.Register(true, "钱老师");
        // The teacher and class exist only so that the mission has a class to belong to.
        var classItem = await new ClassService().CreateClass(new ClassItem { Name = "钢琴二班", Description = "", CreateTime = DateTime.Now, TeacherId = teacher.Id, TeacherName = teacher.Name, TeacherImageUrl = "" });
        // NeedMeasures "0:2" asks for measure 0 twice. Tempo 90 replaces the score's own 100 when
        // the mission opens it.
        var mission = await new MissionService().CreateMission(new Mission { Name = "小星星", Description = "", TeacherId = teacher.Id, ClassId = classItem.Id, ScoreId = "score-twinkle", ScoreFileName = "twinkle.musicxml", Tempo = 90, NeedUsers = user.Id, NeedMeasures = "0:2", NeedScores = 0, NeedNotes = "", CreateTime = DateTime.Now, EndTime = DateTime.Now.AddDays(7) });
        // Played once of the two times asked.
        new RecordItemService().SaveDataAsync(new RecordItem { UserId = user.Id, ScoreId = "score-twinkle", MissionId = mission.Id, StartTime = DateTime.Now, EndTime = DateTime.Now, MeasureDone = "0:1" });
        // The save call is not awaited, so the store is polled until the seeded record arrives.
        await Until(() => store.Records.Any(r => r.UserId == user.Id));
        var userViewModel = MauiApplication.Current.Services.GetRequiredService<UserViewModel>();

        // Leaves the home tab shown with no modal before the mission command navigates.
        await Open(null);
        // Runs the command a class page binds to a mission row, through a fresh ClassesViewModel
        // with the app's user view model.
        await OnMain(() => new ClassesViewModel(userViewModel).LabDoMissionCommand.Execute(mission));
        // Up to 20 s for the score page to load with its buttons.
        await Until(() => Shell.Current.CurrentPage is ScorePage page && Field<Grid>(page, "gridButton").IsVisible, seconds: 20);
        var page = await OnMain(() => (ScorePage)Shell.Current.CurrentPage);
        try
        {
            await OnMain(() =>
            {
                var jp = Field<JPScoreViewModel>(page, "jpView");
                // The mission's tempo, not the score's, is shown.
                Assert.Equal(90, jp.scoreHeadInfo.scoreTempo);
                // One of two required passes gives 50% and 1/2, and measure 1 already shows one
                // completion from the seeded record.
                Assert.Equal(("50%", "1/2", "1"), (Field<Label>(page, "labMissionPercent").Text, Field<Label>(page, "labScorePercent").Text, jp.measureList[0].labMeasure.Text));
                // The mission's measures can't be changed by tapping.
                Tap(jp.measureList[1].border);
                // Tapping measure 2 leaves the mission's selection unchanged.
                Assert.Equal(new[] { jp.measureList[0] }, Field<List<MeasureItem>>(page, "selectedMeasures"));
                // Plays measure 0 once at the mission tempo.
                Microphone(Played(jp, jp.measureList.Take(1)));
                Click(Field<ImageButton>(page, "imgBtnStart"));
            });
            // The second pass brings the mission to 100%.
            await Until(() => Field<Label>(page, "labMissionPercent").Text == "100%", seconds: 20);
            await OnMain(() => Click(Field<ImageButton>(page, "imgBtnStart")));
            // After stopping, the score counter shows both required passes.
            Assert.Equal("2/2", await OnMain(() => Field<Label>(page, "labScorePercent").Text));
        }
        finally { Environment.SetEnvironmentVariable("CYMENO_MIC_WAV", null); }

        // Two records for the user: the seeded one and this practice.
        await Until(() => store.Records.Count(r => r.UserId == user.Id) == 2);
        // The new record carries the mission and only this session's single pass, not the running
        // total.
        Assert.Equal((mission.Id, "0:1"), store.Records.Where(r => r.UserId == user.Id).Select(r => (r.MissionId, r.MeasureDone)).Last());
    }

    [Fact]
    public async Task J25_ABookFoundBySearch_ListsItsScores_AndTappingOneOpensIt()
    {
        // The books tab from the shell.
        var books = (BooksPage)await Open("//BooksPage");
        var covers = books.FindByName<CollectionView>("cvBooks");
        // Waits for the covers and for the scores view model's list, so a chosen book can list its
        // scores.
        await Until(() => covers.ItemsSource is IEnumerable<Book> shown && shown.Any() && Field<ScoresViewModel>(books, "scoresViewModel").Scores != null);
        await OnMain(() =>
        {
            // Typing 基础 in the search bar filters the covers down to exactly one book.
            books.FindByName<SearchBar>("searchBar").Text = "基础";
            var book = Assert.Single((IEnumerable<Book>)covers.ItemsSource);
            // Setting the selection is what opens the book's scores page.
            covers.SelectedItem = book;
        });
        await Until(() => Shell.Current.CurrentPage is BookScoresPage);
        var bookScores = await OnMain(() => (BookScoresPage)Shell.Current.CurrentPage);
        await OnMain(() =>
        {
            // Clears the search for later tests, and checks that the cover selection was reset
            // after navigating.
            books.FindByName<SearchBar>("searchBar").Text = "";
            Assert.Null(covers.SelectedItem);
            Assert.Equal("基础练习", bookScores.FindByName<Label>("labBookName").Text);
            var list = bookScores.FindByName<CollectionView>("cvScores");
            var scores = (IEnumerable<Score>)list.ItemsSource;
            // Sorted before comparing, so the list's own order doesn't matter.
            Assert.Equal(new[] { "反复练习", "和弦练习" }, scores.Select(x => x.Title).Order());
            // The row's command opens the tapped score.
            TapRow(list, scores.Single(x => x.Title == "和弦练习"));
        });
        // Passes once the score page shows score-chords.
        await Until(() => Shell.Current.CurrentPage is ScorePage page && page.ScoreItem.Id == "score-chords");
    }

    [Fact]
    public async Task J26_PickingAScoreForAnotherPage_SearchesTheLibrary_AndTheTappedScoreGoesBack()
    {
        // A page that needs a score picked from the library.
        var pick = await Open("teacherPickVideoPage");
        await OnMain(() => Click(pick.FindByName<Button>("btnSelectScore")));
        // Waits for the library page with at least one score listed.
        await Until(() => Shell.Current.CurrentPage is ScoresPage page && page.FindByName<CollectionView>("cvScores").ItemsSource is IEnumerable<Score> s && s.Any());
        await OnMain(() =>
        {
            var library = (ScoresPage)Shell.Current.CurrentPage;
            // When opened for picking, the library shows its navigation bar.
            Assert.True(Shell.GetNavBarIsVisible(library));
            // 欢乐 narrows the list to a single score, and Assert.Single fails otherwise.
            library.FindByName<SearchBar>("searchBar").Text = "欢乐";
            var list = library.FindByName<CollectionView>("cvScores");
            TapRow(list, Assert.Single((IEnumerable<Score>)list.ItemsSource));
        });
        // Tapping returns to the same picking page instance.
        await Until(() => Shell.Current.CurrentPage == pick);
        // The picked score's title is shown in the page's entry.
        Assert.Equal("欢乐颂", await OnMain(() => pick.FindByName<Entry>("entrySelectedScore").Text));
    }

    [Fact]
    public async Task J27_SignedIn_TheFavouritesTabListsTheSavedScores_AndSigningOutEmptiesIt()
    {
        var student = await ServiceTests.Register(false, "收藏者");
        // The favourite is stored through the service before sign-in, and the page must load it
        // from the server.
        new PrivateScoreService().SetPrivate(student.Id, "score-ode", true);
        // Polls until the store holds the favourite.
        await Until(() => store.PrivateScores.Any(p => p.UserId == student.Id));
        await SignIn(student);

        var favourites = await Open("//PrivateScoresPage");
        var list = favourites.FindByName<CollectionView>("cvScores");
        // The list must contain exactly score-ode and nothing else.
        await Until(() => list.ItemsSource is IEnumerable<Score> s && s.Select(x => x.Id).SequenceEqual(new[] { "score-ode" }));
        await OnMain(() => TapRow(list, ((IEnumerable<Score>)list.ItemsSource).Single()));
        // Tapping the favourite opens that score.
        await Until(() => Shell.Current.CurrentPage is ScorePage page && page.ScoreItem.Id == "score-ode");

        await SignOut();
        // The same list object, kept from before sign-out, loses its items.
        await Until(() => list.ItemsSource == null);
    }

    [Fact]
    public async Task J28_TheHeartOnAScore_SavesItAsAFavourite_AndASecondTapRemovesIt()
    {
        var user = await SignIn("收藏乙");
        var page = await OpenScore(new() { { "ScoreItem", Seed("score-repeat") } });
        // True while the store has this user's favourite for score-repeat.
        bool Saved() => store.PrivateScores.Any(p => p.UserId == user.Id && p.ScoreId == "score-repeat");

        // The first tap saves the score as a favourite.
        await OnMain(() => Click(Field<ImageButton>(page, "imgBtnPrivate")));
        await Until(Saved);
        // The heart's image is expected to become scyes.png after saving.
        Assert.Equal("File: scyes.png", await OnMain(() => Field<ImageButton>(page, "imgBtnPrivate").Source.ToString()));

        // A second tap removes the favourite again.
        await OnMain(() => Click(Field<ImageButton>(page, "imgBtnPrivate")));
        await Until(() => !Saved());
        // The heart's image is expected to revert to scno.png.
        Assert.Equal("File: scno.png", await OnMain(() => Field<ImageButton>(page, "imgBtnPrivate").Source.ToString()));
    }

    [Fact]
    public async Task J33_TheMetronomeClicksAtTheTempo_TheSliderRedrawsTheHead_AndStartingPractiseStopsIt()
    {
        var page = await OpenScore(new() { { "ScoreItem", Seed("score-twinkle") } });
        // The timer instance is read once and then checked through start and stop.
        var metronome = Field<System.Timers.Timer>(page, "timerTempo");
        // Read through a lambda each time, so the player field is re-read on every poll.
        var click = () => Field<Plugin.Maui.Audio.IAudioPlayer>(page, "audioPlayerDa");

        await OnMain(() => Click(Field<ImageButton>(page, "imgBtnTempo")));
        // At tempo 100, one click every 60000 / 100 = 600 ms.
        Assert.Equal((true, 600.0), (metronome.Enabled, metronome.Interval));
        // Up to 3 s for the click sound to have played.
        await Until(() => click().CurrentPosition > 0, seconds: 3);

        await OnMain(() =>
        {
            var jp = Field<JPScoreViewModel>(page, "jpView");
            var head = jp.gvScoreHead;
            // Tempo 120 gives 60000 / 120 = 500 ms between clicks.
            SetTempo(page, 120);
            Assert.Equal(120, jp.scoreHeadInfo.scoreTempo);
            // The head is rebuilt as a new view and placed in the head grid.
            Assert.NotSame(head, jp.gvScoreHead);
            Assert.Contains(jp.gvScoreHead, Field<Grid>(page, "gridScoreHead").Children);
            // Both timers are asserted against the new tempo.
            Assert.Equal((500.0, 62.0), (metronome.Interval, Field<System.Timers.Timer>(page, "timer").Interval));
            // No WAV is set here, so practice starts with no notes to hear.
            Click(Field<ImageButton>(page, "imgBtnStart"));
        });
        // Starting practice switches the metronome off.
        await Until(() => !metronome.Enabled);
        // Stopped once the count-down is over.
        await Until(() => Field<bool>(page, "bIsWaveIn"));
        // Stops practice once the page is listening.
        await OnMain(() => Click(Field<ImageButton>(page, "imgBtnStart")));
        await Until(() => Field<GraphicsView>(page, "gvPractiseSummary").IsVisible);
    }

    [Fact]
    public async Task J34_WithTheCameraOnAndAutoRecordTicked_APractiseIsFilmed_AndTheVideoIsSavedOnThePhone()
    {
        var user = await SignIn("录像者");
        var page = await OpenScore(new() { { "ScoreItem", Seed("score-twinkle") } });
        // The camera button first shows the camera and the auto-record option.
        await OnMain(() => Click(Field<ImageButton>(page, "imgBtnCamera")));
        await Until(() => Field<View>(page, "AutoCameraRecord").IsVisible);
        await OnMain(() =>
        {
            Assert.True(Field<View>(page, "cameraView").IsVisible);
            // Tapping the label ticks the box next to it.
            Tap(Field<Label>(page, "labCameraRecord"));
            Assert.True(Field<CheckBox>(page, "chkboxCameraRecord").IsChecked);
            Click(Field<ImageButton>(page, "imgBtnStart"));
        });
        // Waits until the page is listening, which is when recording runs.
        await Until(() => Field<bool>(page, "bIsWaveIn"));
        var recordId = await OnMain(() =>
        {
            Assert.True(Field<Image>(page, "imgcamerarecording").IsVisible);
            // The camera can't be switched off while recording.
            Assert.False(Field<ImageButton>(page, "imgBtnCamera").IsEnabled);
            Click(Field<ImageButton>(page, "imgBtnStart"));
            // The record's Id is taken before stopping, to match it against the saved video.
            return Field<RecordViewModel>(page, "recordModel").recordItem.Id;
        });
        await Until(() => Field<GraphicsView>(page, "gvPractiseSummary").IsVisible);
        // The camera view is hidden once the summary shows.
        Assert.False(await OnMain(() => Field<View>(page, "cameraView").IsVisible));

        UserVideo video = null;
        // Polls the phone's SQLite store up to 50 × 100 ms = 5 s. The delay sits in the loop's
        // iterator, so it runs after each empty read.
        for (int i = 0; i < 50 && video == null; i++, await Task.Delay(100))
            video = (await new Data.SqliteDatabase().GetUserVideoAsync()).SingleOrDefault(v => v.UserId == user.Id);
        // The video is tied to the score and to this practice's record.
        Assert.Equal(("score-twinkle", recordId), (video.ScoreId, video.RecordItemId));
        // The video file is non-empty, and a snapshot file exists.
        Assert.True(new FileInfo(video.FullVideoUrl).Length > 0);
        Assert.True(File.Exists(video.FullVideoSnapUrl));
    }

    [Fact]
    public async Task J36_AVideoLinkedToTheScore_PlaysBesideIt_AndAMeasuresButtonJumpsToWhenItWasPlayed()
    {
        var start = new DateTime(2024, 5, 1, 10, 0, 0);
        // Marks measure 0 at 2 s and measure 1 at 7 s after RecordTime, as index@timestamp entries
        // joined by '|'.
        var video = new UserVideo { IsUpload = true, VideoUrl = "/video/pipa.mp4", RecordTime = start, MeasuresPosition = $"0@{start.AddSeconds(2):yyyy-MM-dd HH:mm:ss.fff}|1@{start.AddSeconds(7):yyyy-MM-dd HH:mm:ss.fff}" };
        // The video goes in under "UserVideoItem" next to the score.
        var page = await OpenScore(new() { { "ScoreItem", Seed("score-twinkle") }, { "UserVideoItem", video } });
        var player = await OnMain(() => Field<CommunityToolkit.Maui.Views.MediaElement>(page, "mediaElement"));

        await OnMain(() => Click(Field<ImageButton>(page, "imgBtnVideo")));
        // Waits until the player is shown and playing.
        await Until(() => player.IsVisible && player.CurrentState == CommunityToolkit.Maui.Core.Primitives.MediaElementState.Playing);
        var jumps = await OnMain(() =>
        {
            var jp = Field<JPScoreViewModel>(page, "jpView");
            // While the video is open, each of the first two measures has exactly one jump button
            // inside a Grid in its notes.
            return jp.measureList.Take(2).Select(m => m.gridNotes.Children.OfType<Grid>().SelectMany(g => g.Children).OfType<ImageButton>().Single()).ToList();
        });
        // Measure 2's button should seek to 7 s into the video.
        await OnMain(() => Click(jumps[1]));
        // The window from 7 s to 8 s allows for playback moving on before the poll.
        await Until(() => player.Position >= TimeSpan.FromSeconds(7) && player.Position < TimeSpan.FromSeconds(8));

        // Closing the video takes the buttons off the measures.
        await OnMain(() => Click(Field<ImageButton>(page, "imgBtnVideo")));
        await Until(() => !player.IsVisible);
        // The grid holding measure 1's button is no longer among its notes.
        await OnMain(() => Assert.DoesNotContain((IView)jumps[0].Parent, Field<JPScoreViewModel>(page, "jpView").measureList[0].gridNotes.Children));
    }

    /// <summary>The note label of a tuner dial ("A4|440Hz").</summary>
    static string Dial(ContentView clock) => Field<Label>(clock.Content, "labNote").Text;

    [Fact]
    public async Task J58_TheTunerFromMyPage_OnlySignedIn_ShowsThePlayedNote_AndTellsWhetherThePickedStringIsInTune()
    {
        // Signed out, the 调音器 cell does nothing.
        var user = await SignIn("调音者");
        // Signs out so the cell can be tried signed out, while the user still exists for signing
        // in again below.
        await SignOut();
        var my = await Open("//MyPage");
        await OnMain(() => TapCell(my, "调音器"));
        // A fixed half-second wait, since there is no change to poll for when nothing should open.
        await Task.Delay(500);
        // Still on 我的, so the cell did nothing.
        Assert.Same(my, await OnMain(() => Shell.Current.CurrentPage));
        await SignIn(user);
        my = await Open("//MyPage");
        // A4 plucked again and again on the microphone (the tuner listens at 44.1 kHz).
        Microphone(Enumerable.Repeat((57, 1.0), 12), 44100);
        try
        {
            await OnMain(() => TapCell(my, "调音器"));
            await Until(() => Shell.Current.CurrentPage is TunerPage);
            var tuner = await OnMain(() => (TunerPage)Shell.Current.CurrentPage);
            var clock = await OnMain(() => tuner.FindByName<ContentView>("clockView"));
            // The dial shows the note and its frequency.
            await Until(() => Dial(clock) == "A4|440Hz");

            // 小提琴: its A string is heard and is in tune.
            var instruments = await OnMain(() => tuner.FindByName<HorizontalStackLayout>("instrumentStackLayout"));
            // The instrument buttons load asynchronously, so this waits for all four.
            await Until(() => instruments.Children.Count == 4);
            // The last button is 小提琴.
            await OnMain(() => Click(((IVisualTreeElement)instruments).GetVisualTreeDescendants().OfType<ImageButton>().Last()));
            // The heard A matches its A string.
            await Until(() => tuner.FindByName<Label>("labSuggest").Text == "正好");
            Assert.Equal("A弦调到 A4（440Hz）", await OnMain(() => tuner.FindByName<Label>("labTip").Text));

            // Tuning the D string only: the A heard is too high for it.
            await OnMain(() => Tap(((IVisualTreeElement)tuner.FindByName<VerticalStackLayout>("vstTimeLabel")).GetVisualTreeDescendants().OfType<Label>().Single(l => l.Text == "D弦 D4")));
            // Against the D string, A4 is reported as too high.
            await Until(() => tuner.FindByName<Label>("labSuggest").Text.StartsWith("音高了"));

            // 琵琶 has a demo video: 演示视频 shows and plays it.
            var video = await OnMain(() => tuner.FindByName<Label>("labVideo"));
            // The video link is hidden until an instrument with a video is chosen.
            Assert.False(await OnMain(() => video.IsVisible));
            // The third button (index 2) is 琵琶.
            await OnMain(() => Click(((IVisualTreeElement)instruments).GetVisualTreeDescendants().OfType<ImageButton>().ElementAt(2)));
            await Until(() => video.IsVisible);
            await OnMain(() => Tap(video));
            var player = await OnMain(() => tuner.FindByName<CommunityToolkit.Maui.Views.MediaElement>("mediaElement"));
            await Until(() => player.CurrentState == CommunityToolkit.Maui.Core.Primitives.MediaElementState.Playing);
            // The player's source is the file server's base URL plus the video path.
            Assert.Equal(FtpConstant.FileUrl + "/video/pipa.mp4", await OnMain(() => player.Source.ToString()));
        }
        finally { Environment.SetEnvironmentVariable("CYMENO_MIC_WAV", null); }
    }

    [Fact]
    public async Task J59_TheToolsPage_ShowsAHeldNoteOnItsDial_AndAnInstrumentButtonPlaysItsDemoVideo()
    {
        // G4 held for 4 s at the default rate of 24 kHz.
        Microphone(new[] { (55, 4.0) });
        try
        {
            var tools = await Open("toolsPage");
            var clock = await OnMain(() => tools.FindByName<ContentView>("clockView"));
            // G4 ≈ 392.00 Hz is shown on the dial to two decimals as 391.99.
            await Until(() => Dial(clock) == "G4|391.99Hz");

            var player = await OnMain(() =>
            {
                // The button is picked by its StyleId, not by its position.
                Click(((IVisualTreeElement)tools).GetVisualTreeDescendants().OfType<ImageButton>().First(b => b.StyleId == "erhu"));
                return tools.FindByName<CommunityToolkit.Maui.Views.MediaElement>("mediaElement");
            });
            await Until(() => player.IsVisible && player.CurrentState == CommunityToolkit.Maui.Core.Primitives.MediaElementState.Playing);
            Assert.Equal(FtpConstant.FileUrl + "/video/erhu.mp4", await OnMain(() => player.Source.ToString()));
            // The slider's range takes its Maximum of 30 once the video has loaded.
            await Until(() => tools.FindByName<Slider>("sliderVideo").Maximum == 30);
        }
        finally { Environment.SetEnvironmentVariable("CYMENO_MIC_WAV", null); }
    }
}
