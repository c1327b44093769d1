/*
 * Drives the home, score-list, saved-score and class view models against a running server and
 * checks what they expose for binding. Each test first creates its own users through registration
 * or a shared class helper, then calls the view model's load methods. Several loads or uploads
 * finish in the background, so the checks poll with Until instead of reading values at once.
 * Mission progress is checked as the lowest count over all required bars or notes, shown both as a
 * percent and as done/needed.
 */
using System.Text.Json;
using Android.App;
using cymeNo.Models;
using cymeNo.Services;
using cymeNo.ViewModels;
using static cymeNo.Tests.TestApp;

namespace cymeNo.Tests;

/// <summary>
/// The view models the home, score and saved-score pages bind, on the server stand-in.
/// </summary>
[Collection("Server")]
public class ViewModelTests
{
    /// <summary>
    /// Runs before every test so the Android host is up; the shared collection keeps these tests
    /// from running alongside others that use the same server.
    /// </summary>
    public ViewModelTests()
    {
        AndroidHost.Start();
    }

    /// <summary>
    /// Registers a fresh user through the view model and returns it logged in; the assert fails the
    /// test at once if the server's reply text differs.
    /// </summary>
    static async Task<UserViewModel> Register(string name, bool isTeacher)
    {
        var u = new UserViewModel();
        // A random eight-digit tail gives each run a different phone number, so registration does
        // not meet an account left by an earlier run.
        string phone = "139" + Random.Shared.Next(10000000, 99999999);
        Assert.Equal("注册成功", await u.Register(new User { PhoneNumber = phone, Password = "123456", Name = name, IsTeacher = isTeacher, Sex = "", ImageUrl = "", RegisterTime = DateTime.Now, VipTime = DateTime.Now }));
        return u;
    }

    [Fact]
    public async Task ScoresViewModel_ListsTheSeedScoresAndNarrowsThemByTitleAndBook()
    {
        // The seed file on disk is the expected content of the score list, so the test follows
        // whatever scores it holds.
        using var seed = JsonDocument.Parse(File.ReadAllText(Path.Combine(CymenoServer.StandInServer.ProjectDir(), "seed", "scores.json")));
        var seedIds = seed.RootElement.EnumerateArray().Select(s => s.GetProperty("id").GetString()).Order().ToList();

        var vm = new ScoresViewModel();
        await vm.RequestScores();
        Assert.Equal(seedIds, vm.Scores.Select(s => s.Id).Order());

        // Only one seed title contains this character, so the search leaves a single score.
        vm.SearchTitle("星");
        Assert.Equal(new[] { "score-twinkle" }, vm.Scores.Select(s => s.Id));

        // A book's list comes from all scores, not from the last search.
        vm.SearchBookId("book-3");
        Assert.Equal(new[] { "score-chords", "score-repeat" }, vm.Scores.Select(s => s.Id).Order());

        // An empty title matches every score, so the full list comes back.
        vm.SearchTitle("");
        Assert.Equal(seedIds.Count, vm.Scores.Count);
    }

    [Fact]
    public async Task SavingAScore_SendsPrivateChangeToItsSubscribersOnly_AndListsItAmongTheSavedScores()
    {
        var student = await Register("小明", false);
        // Three subscribers: the right sender and name, the wrong sender type, and the wrong
        // message name; only the first may count.
        object listener = new(), otherSender = new(), otherName = new();
        int heard = 0, wrongSender = 0, wrongName = 0;
        MessagingCenter.Subscribe<PrivateScoreService>(listener, "PrivateChange", _ => heard++);
        MessagingCenter.Subscribe<ScoreService>(otherSender, "PrivateChange", _ => wrongSender++);
        MessagingCenter.Subscribe<PrivateScoreService>(otherName, "login", _ => wrongName++);

        // SetPrivate marks the score as saved for this user and must raise PrivateChange from
        // PrivateScoreService.
        var saved = new PrivateScoresViewModel(student.localUser.Id);
        saved.SetPrivate(student.localUser.Id, "score-ode", true);
        await Until(() => heard == 1);
        Assert.Equal(0, wrongSender);
        Assert.Equal(0, wrongName);
        // Keeps the subscriber objects reachable until after the counts are checked, so none can
        // be collected while a message is still due.
        GC.KeepAlive(new[] { listener, otherSender, otherName });

        await saved.LoadPrivateScoresID();
        Assert.Equal(new[] { "score-ode" }, saved.privateScoresID);
        // Given ids, the score view model loads only those scores in the background, hence the
        // wait for Scores to be set.
        var scores = new ScoresViewModel(saved.privateScoresID);
        await Until(() => scores.Scores != null);
        Assert.Equal("欢乐颂", Assert.Single(scores.Scores).Title);
    }

    [Fact]
    public async Task MainViewModel_LoadsATeachersJoinRequestsAndMissions_AndAMembersMissionsWithProgress()
    {
        var teacher = await Register("王老师", true);
        var student = await Register("小红", false);
        var classItem = await new ClassService().CreateClass(new ClassItem { Name = "钢琴一班", Description = "", CreateTime = DateTime.Now, TeacherId = teacher.localUser.Id, TeacherName = teacher.localUser.Name, TeacherImageUrl = "" });
        // The student's request starts in the pending review status, so it appears on the
        // teacher's home page.
        await new JoinClassService().JoinClass(new JoinClassItem { UserId = student.localUser.Id, ClassId = classItem.Id, TeacherId = classItem.TeacherId, TeacherName = classItem.TeacherName, TeacherImageUrl = "", ClassName = classItem.Name, JoinTime = DateTime.Now, ReviewStatus = "等待审核" });

        var teacherHome = new MainViewModel(teacher);
        await teacherHome.GetTeacherJoinClass();
        var request = Assert.Single(teacherHome.TeacherJoinClassItems);
        Assert.Equal(student.localUser.Id, request.UserId);

        // Approved as the home page's 同意 button does; the request leaves the pending list.
        request.ReviewStatus = "同意";
        request.ReviewTime = DateTime.Now;
        await teacherHome.joinClassService.ReviewJoinClass(request);
        await teacherHome.GetTeacherJoinClass();
        Assert.Empty(teacherHome.TeacherJoinClassItems);

        // NeedMeasures "0:2" asks for the first measure twice; the start time is a minute back so
        // the mission already counts as open.
        var mission = await teacherHome.missionService.CreateMission(new Mission { Name = "小星星", Description = "", TeacherId = teacher.localUser.Id, ClassId = classItem.Id, ScoreId = "score-twinkle", Tempo = 80, NeedUsers = student.localUser.Id, NeedMeasures = "0:2", NeedScores = 0, NeedNotes = "", CreateTime = DateTime.Now.AddMinutes(-1), EndTime = DateTime.Now.AddDays(7) });
        await teacherHome.GetTeacherMissions();
        Assert.Equal(mission.Id, Assert.Single(teacherHome.TeacherMissions).Id);

        // The member has played measure 1 once of the two times asked.
        new RecordItemService().SaveDataAsync(new RecordItem { UserId = student.localUser.Id, ScoreId = "score-twinkle", MissionId = mission.Id, StartTime = DateTime.Now, EndTime = DateTime.Now, MeasureDone = "0:1" });
        var studentHome = new MainViewModel(student);
        await Until(async () =>
        {
            await studentHome.GetUserMissions();
            // One of two plays done gives 1/2, so the percent is 50%.
            return studentHome.userMissions?.Count == 1 && studentHome.userMissions[0].MissionPercent == "50%";
        });
        Assert.Equal(mission.Id, studentHome.userMissions[0].Id);
        Assert.Equal("1/2", studentHome.userMissions[0].MissionTimes);
    }

    [Fact]
    public async Task MissionProgress_IsTheLowestOverAllItsBars_ABarNotPlayedCountingAsZero()
    {
        // Only the teacher, student and class of the helper are used; its own mission is
        // discarded.
        var (teacher, student, classItem, _) = await ServiceTests.ClassWithMission();
        // "2:1|3:1" needs bars 3 and 4 once each.
        var mission = await new MissionService().CreateMission(new Mission { Name = "小星星", TeacherId = teacher.Id, ClassId = classItem.Id, ScoreId = "score-twinkle", Tempo = 100, NeedUsers = student.Id, NeedMeasures = "2:1|3:1", NeedScores = 0, NeedNotes = "", CreateTime = DateTime.Now.AddMinutes(-1), EndTime = DateTime.Now.AddDays(7) });
        var record = new RecordItem { UserId = student.Id, ScoreId = "score-twinkle", MissionId = mission.Id, StartTime = DateTime.Now, EndTime = DateTime.Now, MeasureDone = "3:1" };
        new RecordItemService().SaveDataAsync(record);
        await Until(() => record.IsUploaded);

        // Bar 4 was played, bar 3 never: on the member's home page and on the teacher's class tab.
        var home = new MainViewModel(new UserViewModel { localUser = student, isLogin = true });
        await home.GetUserMissions();
        var shown = home.userMissions.Single(m => m.Id == mission.Id);
        // Progress is the minimum over bars: bar 4 has 1, bar 3 has 0, so 0/1 and 0%.
        Assert.Equal(("0%", "0/1"), (shown.MissionPercent, shown.MissionTimes));

        var classes = new ClassesViewModel(new UserViewModel { localUser = teacher, isLogin = true });
        await classes.GetClassUser(classItem.Id);
        classes.LoadClassUserMissionProgress(mission);
        // LoadClassUserMissionProgress is not awaited, so the test waits for the member's counts
        // to appear.
        await Until(() => classes.ClassUsers[0].MissionTimes != null);
        Assert.Equal(("0%", "0/1"), (classes.ClassUsers[0].Percent, classes.ClassUsers[0].MissionTimes));

        // A blind practice mission of two notes, twice over: only the second note played (twice), so still 0.
        var notes = await new MissionService().CreateMission(new Mission { Name = "小星星", TeacherId = teacher.Id, ClassId = classItem.Id, ScoreId = "score-twinkle", Tempo = 100, NeedUsers = student.Id, NeedMeasures = "", NeedScores = 2, NeedNotes = "48:1|55:1", CreateTime = DateTime.Now.AddMinutes(-1), EndTime = DateTime.Now.AddDays(7) });
        var played = new RecordItem { UserId = student.Id, ScoreId = "score-twinkle", MissionId = notes.Id, StartTime = DateTime.Now, EndTime = DateTime.Now, NoteDone = "55:2" };
        new RecordItemService().SaveDataAsync(played);
        await Until(() => played.IsUploaded);
        // Clearing the earlier value lets the wait below tell the new load from the previous one.
        classes.ClassUsers[0].MissionTimes = null;
        classes.LoadClassUserMissionProgress(notes);
        await Until(() => classes.ClassUsers[0].MissionTimes != null);
        // Note 48 was never played, so its count of 0 out of the 2 asked sets the result.
        Assert.Equal(("0%", "0/2"), (classes.ClassUsers[0].Percent, classes.ClassUsers[0].MissionTimes));
    }
}
