/*
 * Drives the app's services end to end, as the pages call them: it registers users, builds a class
 * with a joined student, and then checks missions, practice records, FTP upload and order queries.
 * Each test registers fresh users under random phone numbers, so the tests don't depend on each
 * other's data. Register and ClassWithMission are shared setup helpers. ClassWithMission runs in a
 * fixed order: create the class, file the join request, approve it, then create the mission. That
 * order is needed because the mission targets a class member.
 */
using cymeNo.Helper;
using cymeNo.Models;
using cymeNo.Services;
using cymeNo.ViewModels;

namespace cymeNo.Tests;

/// <summary>
/// The app's services against the server stand-in and the FTP server, as the pages call them.
/// </summary>
[Collection("Server")]
public class ServiceTests
{
    /// <summary>
    /// Gives "139" plus a random number from 10000000 to 99999998, which is an 11-digit phone
    /// number. It is fresh on each call because a phone that is already registered is refused, as
    /// the first test checks.
    /// </summary>
    static string NewPhone() => "139" + Random.Shared.Next(10000000, 99999999);

    /// <summary>
    /// Fails the calling test unless the view model answers with the exact success message. Callers
    /// then read Id from the same User object they passed in.
    /// </summary>
    internal static async Task<User> Register(bool isTeacher, string name)
    {
        var vm = new UserViewModel();
        // VipTime is set 30 days past registration.
        var user = new User { PhoneNumber = NewPhone(), Password = "pw123456", Name = name, IsTeacher = isTeacher, RegisterTime = DateTime.Now, VipTime = DateTime.Now.AddDays(30) };
        Assert.Equal("注册成功", await vm.Register(user));
        return user;
    }

    [Fact]
    public async Task RegisterThenLogin_AndAWrongPasswordIsRefused()
    {
        var user = await Register(false, "学生甲");

        var vm = new UserViewModel();
        // A wrong password must leave isLogin false and fill errInfo, not throw.
        await vm.Login(user.PhoneNumber, "wrong");
        Assert.False(vm.isLogin);
        Assert.False(string.IsNullOrEmpty(vm.errInfo));

        await vm.Login(user.PhoneNumber, "pw123456");
        Assert.True(vm.isLogin);
        Assert.Equal(user.Id, vm.localUser.Id);

        // The same phone can't register twice.
        Assert.NotEqual("注册成功", await new UserViewModel().Register(new User { PhoneNumber = user.PhoneNumber, Password = "x" }));
    }

    [Fact]
    public async Task ClassFlow_CreateFindJoinApproveAndSeeTheMember()
    {
        var teacher = await Register(true, "王老师");
        var student = await Register(false, "小明");
        var classService = new ClassService();
        var created = await classService.CreateClass(new ClassItem { Name = "一班", Description = "钢琴", CreateTime = DateTime.Now, TeacherId = teacher.Id, TeacherName = teacher.Name });
        Assert.False(string.IsNullOrEmpty(created.InviteCode));

        var found = await classService.QueryInviteCode(created.InviteCode);
        Assert.Equal(created.Id, found.Id);

        var joinService = new JoinClassService();
        var request = await joinService.JoinClass(new JoinClassItem { UserId = student.Id, ClassId = found.Id, TeacherId = teacher.Id, ClassName = found.Name, JoinTime = DateTime.Now, ReviewStatus = "等待审核" });
        // Before the teacher reviews the request, the student must not count as a class member.
        Assert.Empty(await new UserService().GetClassUser(created.Id));

        // The query object carries only TeacherId. Single holds because the teacher was just
        // registered and has exactly one request.
        var pending = await joinService.GetJoinClassesByTeacher(new JoinClassItem { TeacherId = teacher.Id });
        var item = Assert.Single(pending);
        // Setting this status and sending the item back through ReviewJoinClass is what makes the
        // student a member, as the next lines check.
        item.ReviewStatus = "同意";
        item.ReviewTime = DateTime.Now;
        await joinService.ReviewJoinClass(item);

        var members = await new UserService().GetClassUser(created.Id);
        Assert.Equal(student.Id, Assert.Single(members).Id);
        Assert.Contains(await classService.GetClassesByUser(student.Id), c => c.Id == created.Id);
    }

    internal static async Task<(User teacher, User student, ClassItem classItem, Mission mission)> ClassWithMission()
    {
        var teacher = await Register(true, "李老师");
        var student = await Register(false, "小红");
        var classItem = await new ClassService().CreateClass(new ClassItem { Name = "二班", CreateTime = DateTime.Now, TeacherId = teacher.Id, TeacherName = teacher.Name });
        var joinService = new JoinClassService();
        var request = await joinService.JoinClass(new JoinClassItem { UserId = student.Id, ClassId = classItem.Id, TeacherId = teacher.Id, JoinTime = DateTime.Now, ReviewStatus = "等待审核" });
        // The helper approves the request object returned by JoinClass directly, without listing
        // it first, and leaves ReviewTime unset.
        request.ReviewStatus = "同意";
        await joinService.ReviewJoinClass(request);
        var mission = await new MissionService().CreateMission(new Mission
        {
            Name = "小星星", TeacherId = teacher.Id, ClassId = classItem.Id, ScoreId = "score-twinkle", Tempo = 100,
            NeedUsers = student.Id, NeedMeasures = "", NeedScores = 2, NeedNotes = "", CreateTime = DateTime.Now.AddMinutes(-1), EndTime = DateTime.Now.AddDays(7),
        });
        return (teacher, student, classItem, mission);
    }

    [Fact]
    public async Task Mission_IsListedForTheClassTheTeacherAndTheMember()
    {
        var (teacher, student, classItem, mission) = await ClassWithMission();
        Assert.NotNull(mission);
        var missionService = new MissionService();

        var forClass = Assert.Single(await missionService.GetMissionsByClass(classItem.Id));
        var forTeacher = Assert.Single(await missionService.GetMissionsByTeacher(teacher.Id));
        var forMember = Assert.Single(await missionService.GetUserMissions(student.Id));
        Assert.All(new[] { forClass, forTeacher, forMember }, m => Assert.Equal(mission.Id, m.Id));
        // The member's listing is expected to resolve ScoreId "score-twinkle" to the file
        // "twinkle.musicxml" and to fill in the class and teacher names.
        Assert.Equal("twinkle.musicxml", forMember.ScoreFileName);
        Assert.Equal(classItem.Name, forMember.ClassName);
        Assert.Equal(teacher.Name, forMember.TeacherName);
    }

    [Fact]
    public async Task PracticeRecord_SavesAndShowsInTheWeekAndTheStars()
    {
        var student = await Register(false, "小刚");
        var service = new RecordItemService();
        var record = new RecordItem { UserId = student.Id, ScoreId = "score-twinkle", StartTime = DateTime.Now.AddMinutes(-10), EndTime = DateTime.Now, SpendSec = 600, SpendMin = 10, Notes = 3, Measures = 4 };
        // The save is started without being awaited. The loop below polls GetUserRecordById up to
        // 50 times, 100 ms apart, so it waits about 5 seconds at most.
        service.SaveDataAsync(record);
        RecordItem saved = null;
        for (int i = 0; i < 50 && saved == null; i++)
        {
            await Task.Delay(100);
            saved = await service.GetUserRecordById(record.Id);
        }
        Assert.NotNull(saved);

        var week = await service.GetUserRecords(student.Id, "week");
        Assert.Equal(10, week.Sum(r => r.SpendMin));
        // The week view carries the day index in Tempo as DayOfWeek plus 1. For example, a record
        // made on Sunday has Tempo 1 and one made on Saturday has Tempo 7.
        Assert.Contains(week, r => r.Tempo == (int)DateTime.Now.DayOfWeek + 1 && r.SpendMin == 10);
        Assert.Equal(3, (await service.GetUserStars(student.Id)).Notes);
    }

    [Fact]
    public async Task FtpUpload_IsReadBackThroughFileUrl()
    {
        // The GUID in "N" format makes the file name unique, so uploads from repeated runs don't
        // collide.
        string local = Path.Combine(Path.GetTempPath(), $"ftp-{Guid.NewGuid():N}.txt");
        await File.WriteAllTextAsync(local, "练琴视频");
        new FTPClient(FtpConstant.FtpIP, FtpConstant.VideoPath + "/test", FtpConstant.FtpUserName, FtpConstant.FtpPassword, FtpConstant.FtpPort).Put(local);

        // The file is read back over HTTP from FileUrl, using the same VideoPath/test path the FTP
        // client uploaded to.
        string text = await new HttpClient().GetStringAsync($"{FtpConstant.FileUrl}/{FtpConstant.VideoPath}/test/{Path.GetFileName(local)}");
        Assert.Equal("练琴视频", text);
    }

    [Fact]
    public async Task WeChatOrder_QueryAnswersNotPaid()
    {
        var student = await Register(false, "小丽");
        var service = new WeChatOrderService();
        var created = await service.CreateOrder(student.Id, "vip-month", "WeChat", 3000, "月卡");
        // On failure, the assertion message shows the server's response body.
        Assert.True(created.IsSuccess, created.ContentString);
        // The body is deserialized with camelCase naming so that its fields map onto
        // CymeNoCreateOrderRequest, including the Out_Trade_No used for the query.
        var order = System.Text.Json.JsonSerializer.Deserialize<CymeNoCreateOrderRequest>(created.ContentString, new System.Text.Json.JsonSerializerOptions { PropertyNamingPolicy = System.Text.Json.JsonNamingPolicy.CamelCase });

        var queried = await service.QueryOrder(order.Out_Trade_No);
        Assert.True(queried.IsSuccess);
        // The order was just created and never paid, so the query must report NOTPAY.
        Assert.Contains("NOTPAY", queried.ContentString);
    }
}
