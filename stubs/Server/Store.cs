// Part of the stand-in for the app's REST server: the in-memory data and every resource/command the
// app calls (shared/notes/backend.md). One lock guards all data; answers are serialized inside it.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace CymenoServer;

/// <summary>An answer: JSON (2xx) or plain text (errors).</summary>
public record Reply(int Status, string Body, bool IsJson);

public class Store
{
    public const string Pending = "等待审核";
    public const string Approved = "同意";
    public const string Rejected = "拒绝";

    readonly object gate = new();
    readonly Random random = new();

    public string FilesDir { get; }

    public List<UserRow> Users { get; } = new();
    public List<ClassRow> Classes { get; } = new();
    public List<JoinClassRow> Joins { get; } = new();
    public List<MissionRow> Missions { get; } = new();
    public List<RecordRow> Records { get; } = new();
    public List<ClassTeacherVideoRow> TeacherVideos { get; } = new();
    public List<UserVideoRow> Videos { get; } = new();
    public List<PrivateScoreRow> PrivateScores { get; } = new();
    public List<BookRow> Books { get; } = new();
    public List<ScoreRow> Scores { get; } = new();
    public List<TunerRow> Tuners { get; } = new();
    public List<ProverbRow> Proverbs { get; } = new();
    public List<VipCardRow> VipCards { get; } = new();
    public List<UserVipCardRow> UserVipCards { get; } = new();
    public List<VersionRow> Versions { get; } = new();
    public List<OrderRow> Orders { get; } = new();

    /// <summary>"http://host:port" of the current request, for the full-path URL fields.</summary>
    string fileBase = "";

    public Store(string seedDir, string filesDir)
    {
        FilesDir = filesDir;
        Books.AddRange(Seed<BookRow>(seedDir, "books.json"));
        Scores.AddRange(Seed<ScoreRow>(seedDir, "scores.json"));
        Tuners.AddRange(Seed<TunerRow>(seedDir, "tuners.json"));
        Proverbs.AddRange(Seed<ProverbRow>(seedDir, "proverbs.json"));
        VipCards.AddRange(Seed<VipCardRow>(seedDir, "vipcards.json"));
        Versions.AddRange(Seed<VersionRow>(seedDir, "versions.json"));
    }

    static List<T> Seed<T>(string seedDir, string name)
    {
        string path = Path.Combine(seedDir, name);
        if (!File.Exists(path)) return new List<T>();
        return JsonSerializer.Deserialize<List<T>>(File.ReadAllText(path), Json.Options) ?? new List<T>();
    }

    #region test hooks (called in-process by tests only, never over HTTP)
    public bool MarkOrderPaid(string outTradeNo)
    {
        lock (gate)
        {
            var order = Orders.FirstOrDefault(o => o.Out_Trade_No == outTradeNo);
            if (order == null) return false;
            order.Paid = true;
            return true;
        }
    }

    public string MarkLatestOrderPaid(string userId)
    {
        lock (gate)
        {
            var order = Orders.LastOrDefault(o => o.UserId == userId && !o.Paid);
            if (order == null) return null;
            order.Paid = true;
            return order.Out_Trade_No;
        }
    }
    #endregion

    /// <summary>
    /// kind is "api" or "wechat"; type and command come from the URL ({0} and {1} of RestUrl/WeChatUrl).
    /// </summary>
    public Reply Handle(string verb, string kind, string type, string command, string body, string baseUrl)
    {
        lock (gate)
        {
            fileBase = baseUrl ?? "";
            try
            {
                return Dispatch(verb.ToUpperInvariant(), kind, NormType(type), command ?? "", body ?? "");
            }
            catch (ApiError e)
            {
                return new Reply(e.Status, e.Message, false);
            }
        }
    }

    static string NormType(string type)
    {
        string t = (type ?? "").ToLowerInvariant();
        return t switch
        {
            "users" => "user",
            "uservideos" => "uservideo",
            "vipcards" => "vipcard",
            "uservipcards" => "uservipcard",
            "versionitem" or "versions" or "versionitems" => "version",
            "classteachervideo" => "classteachervideos",
            "books" => "book",
            "scores" => "score",
            "tuners" => "tuner",
            "proverbs" => "proverb",
            "privatescores" => "privatescore",
            "recorditems" => "recorditem",
            "missions" => "mission",
            "classes" or "classitem" => "class",
            "joinclassitem" => "joinclass",
            _ => t,
        };
    }

    Reply Dispatch(string verb, string kind, string type, string command, string body)
    {
        string cmd = command.ToLowerInvariant();
        if (verb == "GET")
        {
            switch (type)
            {
                case "book": Books.ForEach(DecoBook); return Ok(Books);
                case "score": Scores.ForEach(DecoScore); return Ok(Scores);
                case "privatescore": return Ok(PrivateScores.Where(p => p.UserId == command).OrderByDescending(p => p.PrivateTime).ToList());
            }
            throw Unknown(type, command);
        }
        if (verb == "PUT")
        {
            if (type == "recorditem") return SaveRecord(command, body);
            throw Unknown(type, command);
        }
        if (verb != "POST") throw new ApiError(405, "不支持的请求方式");

        if (kind == "wechat" || type.StartsWith("wechat"))
        {
            switch (cmd)
            {
                case "createorder": return CreateOrder(body);
                case "queryorder": return QueryOrder(body);
            }
            throw Unknown(type, command);
        }

        var obj = Json.Object(body);
        switch (type + "/" + cmd)
        {
            // User
            case "user/login": return Login(body);
            case "user/register": return Register(body);
            case "user/modifyinfo": return ModifyInfo(body);
            case "user/modifypswbyphone": return ModifyPswByPhone(body);
            case "user/writeoff": return WriteOff(body);
            case "user/getclassuser":
                return Ok(Members(Json.Str(obj, "id", "classId")).Select(Public).ToList());

            // Class
            case "class/queryinvitecode": return QueryInviteCode(obj);
            case "class/getclassesbyteacher":
                {
                    string teacherId = Json.Str(obj, "teacherId");
                    return Ok(Classes.Where(c => c.TeacherId == teacherId).OrderBy(c => c.CreateTime).Select(DecoClass).ToList());
                }
            case "class/getclassesbyuser":
                {
                    string userId = Json.Str(obj, "teacherId", "userId");
                    return Ok(Classes.Where(c => IsMember(c.Id, userId)).OrderBy(c => c.CreateTime).Select(DecoClass).ToList());
                }
            case "class/createclass": return CreateClass(body);
            case "class/closeclass": return CloseClass(obj);

            // JoinClass
            case "joinclass/joinclass": return JoinClass(body);
            case "joinclass/reviewjoinclass": return ReviewJoinClass(body);
            case "joinclass/getjoinclassesbyuser":
                {
                    string userId = Json.Str(obj, "userId");
                    return Ok(JoinList(j => j.UserId == userId));
                }
            case "joinclass/getjoinclassesbyteacher":
                {
                    string teacherId = Json.Str(obj, "teacherId");
                    return Ok(JoinList(j => (FindClass(j.ClassId)?.TeacherId ?? j.TeacherId) == teacherId));
                }
            case "joinclass/getjoinclassesbyclass":
                {
                    string classId = Json.Str(obj, "classId");
                    return Ok(JoinList(j => j.ClassId == classId));
                }

            // Mission
            case "mission/getmissionsbyclass":
                {
                    string classId = Json.Str(obj, "id", "classId");
                    return Ok(MissionList(m => m.ClassId == classId));
                }
            case "mission/getmissionsbyteacher":
                {
                    string teacherId = Json.Str(obj, "teacherId");
                    return Ok(MissionList(m => m.TeacherId == teacherId && !m.Closed));
                }
            case "mission/getusermissions":
                {
                    string userId = Json.Str(obj, "id", "userId");
                    return Ok(MissionList(m => IsMember(m.ClassId, userId) && NeedsUser(m, userId) && !m.Closed));
                }
            case "mission/createmission": return CreateMission(body);
            case "mission/closemission": return CloseMission(obj);

            // RecordItem
            case "recorditem/": return SaveRecord("", body);
            case "recorditem/getclassmissionuserrecords": return ClassMissionUserRecords(obj);
            case "recorditem/getclasstodayrecords":
                {
                    var members = MemberIds(Json.Str(obj, "id", "classId"));
                    DateTime from = Json.ParseTime(Json.Str(obj, "startTime"));
                    if (from == default) from = DateTime.Today;
                    return Ok(Records.Where(r => members.Contains(r.UserId) && r.StartTime >= from).OrderBy(r => r.StartTime).ToList());
                }
            case "recorditem/getuserrecords": return UserRecords(obj);
            case "recorditem/getclassusersrecords": return ClassUsersRecords(obj);
            case "recorditem/getusermissionsrecords":
                {
                    string userId = Json.Str(obj, "userId");
                    return Ok(Records.Where(r => r.UserId == userId && !string.IsNullOrEmpty(r.MissionId)).OrderBy(r => r.StartTime).ToList());
                }
            case "recorditem/getusermissionrecords":
                {
                    string userId = Json.Str(obj, "userId");
                    string missionId = Json.Str(obj, "missionId");
                    return Ok(Records.Where(r => r.UserId == userId && r.MissionId == missionId && missionId != "").OrderBy(r => r.StartTime).ToList());
                }
            case "recorditem/getuserrecordbyid":
                {
                    string id = Json.Str(obj, "id");
                    return Ok(Records.FirstOrDefault(r => r.Id == id) ?? throw new ApiError(404, "练习记录不存在"));
                }
            case "recorditem/getclassusersstars":
                return Ok(Members(Json.Str(obj, "id", "classId")).Select(u => Stars(u.Id)).ToList());
            case "recorditem/getuserstars":
                return Ok(Stars(Json.Str(obj, "userId", "id")));

            // ClassTeacherVideos
            case "classteachervideos/getclassteachervideos":
                {
                    string classId = Json.Str(obj, "classId");
                    return Ok(TeacherVideos.Where(t => t.ClassId == classId).ToList());
                }
            case "classteachervideos/addclassteachervideo": return AddClassTeacherVideo(body);
            case "classteachervideos/deleteclassteachervideo":
                {
                    string id = Json.Str(obj, "id");
                    var link = TeacherVideos.FirstOrDefault(t => t.Id == id) ?? throw new ApiError(404, "参考视频不存在");
                    TeacherVideos.Remove(link);
                    return Ok(link);
                }

            // UserVideo
            case "uservideo/getuservideosbyuser":
                {
                    string userId = Json.Str(obj, "userId", "id");
                    return Ok(VideoList(v => v.UserId == userId));
                }
            case "uservideo/getuservideosbymission":
                {
                    string missionId = Json.Str(obj, "missionId", "id");
                    var recordIds = Records.Where(r => r.MissionId == missionId && missionId != "").Select(r => r.Id).ToHashSet();
                    return Ok(VideoList(v => recordIds.Contains(v.RecordItemId)));
                }
            case "uservideo/getuservideosbyclass":
                {
                    var members = MemberIds(Json.Str(obj, "classId", "id"));
                    return Ok(VideoList(v => members.Contains(v.UserId)));
                }
            case "uservideo/saveuservideo": return SaveUserVideo(body);
            case "uservideo/deleteuservideo":
                {
                    string id = Json.Str(obj, "id");
                    var video = Videos.FirstOrDefault(v => v.Id == id) ?? throw new ApiError(404, "视频不存在");
                    Videos.Remove(video);
                    TeacherVideos.RemoveAll(t => t.UserVideoId == id);
                    return Ok(DecoVideo(video));
                }
            case "uservideo/updateuservideo":
                {
                    var posted = Json.Read<UserVideoRow>(body);
                    var video = Videos.FirstOrDefault(v => v.Id == posted.Id) ?? throw new ApiError(404, "视频不存在");
                    video.TeacherComment = posted.TeacherComment;
                    return Ok(DecoVideo(video));
                }

            // PrivateScore
            case "privatescore/addprivate":
            case "privatescore/deleteprivate":
                {
                    var p = Json.Read<PrivateScoreRow>(body);
                    if (string.IsNullOrEmpty(p.UserId) || string.IsNullOrEmpty(p.ScoreId)) throw new ApiError(400, "缺少用户或曲谱");
                    PrivateScores.RemoveAll(x => x.UserId == p.UserId && x.ScoreId == p.ScoreId);
                    if (cmd == "addprivate")
                    {
                        if (p.PrivateTime == default) p.PrivateTime = DateTime.Now;
                        PrivateScores.Add(p);
                    }
                    return Ok(p);
                }

            // Catalogues
            case "tuner/getalltuners": return Ok(Tuners);
            case "proverb/gettop10": return Ok(Proverbs.Take(10).ToList());
            case "vipcard/getvipcards": VipCards.ForEach(DecoVipCard); return Ok(VipCards.OrderBy(c => c.Price).ToList());
            case "uservipcard/getuservipcards":
                {
                    string userId = Json.Str(obj, "userId", "id");
                    return Ok(UserVipCards.Where(c => c.UserId == userId).OrderBy(c => c.BuyTime).ToList());
                }
            case "uservipcard/adduservipcard": return AddUserVipCard(body);
            case "version/getcurversion":
                {
                    string platform = Json.Str(obj, "platform");
                    var row = Versions.Where(v => v.IsAvailable && (platform == "" || string.Equals(v.Platform, platform, StringComparison.OrdinalIgnoreCase)))
                        .OrderByDescending(v => v.PublishTime).FirstOrDefault();
                    return Ok(row ?? throw new ApiError(404, "没有可用的版本"));
                }

            // the order calls, also reachable under /api/
            case "wechatorder/createorder": return CreateOrder(body);
            case "wechatorder/queryorder": return QueryOrder(body);
        }
        throw Unknown(type, command);
    }

    static ApiError Unknown(string type, string command) => new(404, $"未知的请求：{type}/{command}");

    static Reply Ok(object value) => new(200, Json.Write(value), true);

    #region helpers
    string Full(string rel)
    {
        if (string.IsNullOrEmpty(rel)) return "";
        if (rel.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || rel.StartsWith("https://", StringComparison.OrdinalIgnoreCase)) return rel;
        return fileBase + (rel.StartsWith('/') ? rel : "/" + rel);
    }

    static string NewId() => Guid.NewGuid().ToString();

    UserRow FindUser(string id) => string.IsNullOrEmpty(id) ? null : Users.FirstOrDefault(u => u.Id == id);
    ClassRow FindClass(string id) => string.IsNullOrEmpty(id) ? null : Classes.FirstOrDefault(c => c.Id == id);
    ScoreRow FindScore(string id) => string.IsNullOrEmpty(id) ? null : Scores.FirstOrDefault(s => s.Id == id);

    bool IsMember(string classId, string userId) =>
        !string.IsNullOrEmpty(userId) && Joins.Any(j => j.ClassId == classId && j.UserId == userId && j.ReviewStatus == Approved);

    HashSet<string> MemberIds(string classId) =>
        Joins.Where(j => j.ClassId == classId && j.ReviewStatus == Approved).Select(j => j.UserId).ToHashSet();

    List<UserRow> Members(string classId)
    {
        var ids = MemberIds(classId);
        return Users.Where(u => ids.Contains(u.Id)).ToList();
    }

    static bool NeedsUser(MissionRow m, string userId) =>
        string.IsNullOrEmpty(m.NeedUsers) || m.NeedUsers.Split('|').Contains(userId);

    /// <summary>A user as other people see it: no password.</summary>
    UserRow Public(UserRow u)
    {
        var c = DecoUser(u).Clone();
        c.Password = null;
        return c;
    }

    UserRow DecoUser(UserRow u)
    {
        u.FullPathImageUrl = Full(u.ImageUrl);
        return u;
    }

    ClassRow DecoClass(ClassRow c)
    {
        var teacher = FindUser(c.TeacherId);
        if (teacher != null)
        {
            c.TeacherName = teacher.Name;
            c.TeacherImageUrl = teacher.ImageUrl;
        }
        c.TeacherFullPathImgUrl = Full(c.TeacherImageUrl);
        return c;
    }

    JoinClassRow DecoJoin(JoinClassRow j)
    {
        var user = FindUser(j.UserId);
        if (user != null)
        {
            j.UserName = user.Name;
            j.UserImageUrl = user.ImageUrl;
        }
        var cls = FindClass(j.ClassId);
        if (cls != null)
        {
            DecoClass(cls);
            j.ClassName = cls.Name;
            j.TeacherId = cls.TeacherId;
            j.TeacherName = cls.TeacherName;
            j.TeacherImageUrl = cls.TeacherImageUrl;
        }
        j.UserFullPathImageUrl = Full(j.UserImageUrl);
        j.TeacherFullPathImgUrl = Full(j.TeacherImageUrl);
        return j;
    }

    MissionRow DecoMission(MissionRow m)
    {
        var teacher = FindUser(m.TeacherId);
        if (teacher != null) m.TeacherName = teacher.Name;
        var cls = FindClass(m.ClassId);
        if (cls != null) m.ClassName = cls.Name;
        var score = FindScore(m.ScoreId);
        if (score != null) m.ScoreFileName = score.FileName;
        return m;
    }

    UserVideoRow DecoVideo(UserVideoRow v)
    {
        var user = FindUser(v.UserId);
        if (user != null) v.UserName = user.Name;
        v.FullVideoUrl = v.IsUpload ? Full(v.VideoUrl) : v.VideoUrl;
        v.FullVideoSnapUrl = v.IsUpload ? Full(v.VideoSnapUrl) : v.VideoSnapUrl;
        return v;
    }

    void DecoBook(BookRow b) => b.FullPathImageUrl = Full(b.ImageUrl);
    void DecoScore(ScoreRow s) => s.FullPathImageUrl = Full(s.ImageUrl);
    void DecoVipCard(VipCardRow c) => c.FullPathImageUrl = Full(c.ImageUrl);

    List<JoinClassRow> JoinList(Func<JoinClassRow, bool> where) =>
        Joins.Where(where).OrderByDescending(j => j.JoinTime).Select(DecoJoin).ToList();

    List<MissionRow> MissionList(Func<MissionRow, bool> where) =>
        Missions.Where(where).OrderBy(m => m.CreateTime).Select(DecoMission).ToList();

    List<UserVideoRow> VideoList(Func<UserVideoRow, bool> where) =>
        Videos.Where(v => v.IsUpload && where(v)).OrderByDescending(v => v.RecordTime).Select(DecoVideo).ToList();

    /// <summary>The FTP client changes into video/{userId} without creating it, so it must exist.</summary>
    void EnsureVideoDir(string userId)
    {
        if (string.IsNullOrEmpty(userId) || userId.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || userId.Contains("..")) return;
        Directory.CreateDirectory(Path.Combine(FilesDir, "video", userId));
    }
    #endregion

    #region User
    Reply Login(string body)
    {
        var posted = Json.Read<UserRow>(body);
        string phone = posted.PhoneNumber?.Trim() ?? "";
        string email = posted.Email?.Trim() ?? "";
        UserRow user;
        if (phone != "")
            user = Users.FirstOrDefault(u => u.PhoneNumber == phone);
        else if (email != "")
            user = Users.FirstOrDefault(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase));
        else if (!string.IsNullOrEmpty(posted.Id))
            user = FindUser(posted.Id);
        else
            throw new ApiError(400, "请输入手机号或邮箱");
        if (user == null) throw new ApiError(404, "用户不存在");
        if (user.Password != posted.Password) throw new ApiError(401, "密码错误");
        EnsureVideoDir(user.Id);
        return Ok(DecoUser(user));
    }

    Reply Register(string body)
    {
        var user = Json.Read<UserRow>(body);
        user.PhoneNumber = user.PhoneNumber?.Trim() ?? "";
        user.Email = user.Email?.Trim() ?? "";
        if (user.PhoneNumber == "" && user.Email == "") throw new ApiError(400, "请输入手机号");
        if (string.IsNullOrEmpty(user.Password)) throw new ApiError(400, "密码不能为空");
        if (user.PhoneNumber != "" && Users.Any(u => u.PhoneNumber == user.PhoneNumber)) throw new ApiError(409, "该手机号已注册");
        if (user.Email != "" && Users.Any(u => string.Equals(u.Email, user.Email, StringComparison.OrdinalIgnoreCase))) throw new ApiError(409, "该邮箱已注册");
        if (string.IsNullOrEmpty(user.Id)) user.Id = NewId();
        if (Users.Any(u => u.Id == user.Id)) throw new ApiError(409, "该用户已存在");
        if (user.RegisterTime == default) user.RegisterTime = DateTime.Now;
        if (user.VipTime == default) user.VipTime = user.RegisterTime;
        Users.Add(user);
        EnsureVideoDir(user.Id);
        return Ok(DecoUser(user));
    }

    Reply ModifyInfo(string body)
    {
        var posted = Json.Read<UserRow>(body);
        var user = FindUser(posted.Id) ?? throw new ApiError(404, "用户不存在");
        string phone = posted.PhoneNumber?.Trim() ?? "";
        if (phone != "" && Users.Any(u => u.Id != user.Id && u.PhoneNumber == phone)) throw new ApiError(409, "该手机号已注册");
        string email = posted.Email?.Trim() ?? "";
        if (email != "" && Users.Any(u => u.Id != user.Id && string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase))) throw new ApiError(409, "该邮箱已注册");
        // vipTime, registerTime and the role stay the server's.
        user.PhoneNumber = phone;
        user.Email = email;
        if (!string.IsNullOrEmpty(posted.Password)) user.Password = posted.Password;
        user.Name = posted.Name;
        user.ImageUrl = posted.ImageUrl;
        user.Sex = posted.Sex;
        user.Age = posted.Age;
        user.Description = posted.Description;
        user.Address = posted.Address;
        user.City = posted.City;
        user.Province = posted.Province;
        user.Region = posted.Region;
        user.Country = posted.Country;
        user.NoiseThreshold = posted.NoiseThreshold;
        return Ok(DecoUser(user));
    }

    Reply ModifyPswByPhone(string body)
    {
        var posted = Json.Read<UserRow>(body);
        string phone = posted.PhoneNumber?.Trim() ?? "";
        if (phone == "") throw new ApiError(400, "请输入手机号");
        if (string.IsNullOrEmpty(posted.Password)) throw new ApiError(400, "密码不能为空");
        var user = Users.FirstOrDefault(u => u.PhoneNumber == phone) ?? throw new ApiError(404, "该手机号未注册");
        user.Password = posted.Password;
        return Ok(DecoUser(user));
    }

    Reply WriteOff(string body)
    {
        var posted = Json.Read<UserRow>(body);
        var user = FindUser(posted.Id) ?? throw new ApiError(404, "用户不存在");
        Users.Remove(user);
        Joins.RemoveAll(j => j.UserId == user.Id);
        PrivateScores.RemoveAll(p => p.UserId == user.Id);
        return Ok(Public(user));
    }
    #endregion

    #region Class and JoinClass
    Reply QueryInviteCode(JsonObject obj)
    {
        string code = Json.Str(obj, "inviteCode").Trim();
        if (code == "") throw new ApiError(400, "请输入邀请码");
        var cls = Classes.FirstOrDefault(c => string.Equals(c.InviteCode, code, StringComparison.OrdinalIgnoreCase))
            ?? throw new ApiError(404, "邀请码不存在");
        return Ok(DecoClass(cls));
    }

    string NewInviteCode()
    {
        const string letters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
        while (true)
        {
            var code = new string(Enumerable.Range(0, 6).Select(_ => letters[random.Next(letters.Length)]).ToArray());
            if (!Classes.Any(c => c.InviteCode == code)) return code;
        }
    }

    Reply CreateClass(string body)
    {
        var cls = Json.Read<ClassRow>(body);
        cls.Name = cls.Name?.Trim() ?? "";
        if (cls.Name == "") throw new ApiError(400, "班级名称不能为空");
        if (FindUser(cls.TeacherId) == null) throw new ApiError(404, "老师账号不存在");
        cls.Id = NewId();
        cls.InviteCode = NewInviteCode();
        if (cls.CreateTime == default) cls.CreateTime = DateTime.Now;
        Classes.Add(cls);
        return Ok(DecoClass(cls));
    }

    Reply CloseClass(JsonObject obj)
    {
        string id = Json.Str(obj, "id");
        var cls = FindClass(id) ?? throw new ApiError(404, "班级不存在");
        Classes.Remove(cls);
        Joins.RemoveAll(j => j.ClassId == id);
        Missions.RemoveAll(m => m.ClassId == id);
        TeacherVideos.RemoveAll(t => t.ClassId == id);
        return Ok(cls);
    }

    Reply JoinClass(string body)
    {
        var posted = Json.Read<JoinClassRow>(body);
        if (string.IsNullOrEmpty(posted.UserId) || string.IsNullOrEmpty(posted.ClassId)) throw new ApiError(400, "缺少用户或班级");
        if (FindClass(posted.ClassId) == null) throw new ApiError(404, "班级不存在");
        if (FindUser(posted.UserId) == null) throw new ApiError(404, "用户不存在");
        var join = Joins.FirstOrDefault(j => j.UserId == posted.UserId && j.ClassId == posted.ClassId);
        if (join != null && join.ReviewStatus == Approved) throw new ApiError(409, "您已经是该班级的成员");
        if (join == null)
        {
            join = posted;
            join.Id = NewId();
            Joins.Add(join);
        }
        join.JoinTime = posted.JoinTime == default ? DateTime.Now : posted.JoinTime;
        join.ReviewStatus = Pending;
        join.ReviewTime = default;
        return Ok(DecoJoin(join));
    }

    Reply ReviewJoinClass(string body)
    {
        var posted = Json.Read<JoinClassRow>(body);
        var join = (string.IsNullOrEmpty(posted.Id) ? null : Joins.FirstOrDefault(j => j.Id == posted.Id))
            ?? Joins.FirstOrDefault(j => j.UserId == posted.UserId && j.ClassId == posted.ClassId)
            ?? throw new ApiError(404, "入班申请不存在");
        if (posted.ReviewStatus != Approved && posted.ReviewStatus != Rejected && posted.ReviewStatus != Pending)
            throw new ApiError(400, "审核状态无效");
        join.ReviewStatus = posted.ReviewStatus;
        join.ReviewTime = posted.ReviewTime == default ? DateTime.Now : posted.ReviewTime;
        return Ok(DecoJoin(join));
    }
    #endregion

    #region Mission
    Reply CreateMission(string body)
    {
        var m = Json.Read<MissionRow>(body);
        var cls = FindClass(m.ClassId) ?? throw new ApiError(404, "班级不存在");
        if (FindScore(m.ScoreId) == null) throw new ApiError(404, "曲谱不存在");
        if (m.EndTime <= m.CreateTime) throw new ApiError(400, "结束时间不能早于开始时间！");
        if (string.IsNullOrEmpty(m.TeacherId)) m.TeacherId = cls.TeacherId;
        m.Id = NewId();
        m.Closed = false;
        Missions.Add(m);
        return Ok(DecoMission(m));
    }

    Reply CloseMission(JsonObject obj)
    {
        string id = Json.Str(obj, "id");
        var m = Missions.FirstOrDefault(x => x.Id == id) ?? throw new ApiError(404, "任务不存在");
        m.Closed = true;
        if (m.EndTime > DateTime.Now) m.EndTime = DateTime.Now;
        return Ok(DecoMission(m));
    }
    #endregion

    #region RecordItem
    Reply SaveRecord(string id, string body)
    {
        var r = Json.Read<RecordRow>(body);
        if (!string.IsNullOrEmpty(id)) r.Id = id;
        if (string.IsNullOrEmpty(r.Id)) r.Id = NewId();
        if (string.IsNullOrEmpty(r.UserId)) throw new ApiError(400, "缺少用户ID");
        r.SpendMin = (int)(r.SpendSec / 60);
        int i = Records.FindIndex(x => x.Id == r.Id);
        if (i >= 0) Records[i] = r; else Records.Add(r);
        return Ok(r);
    }

    Reply ClassMissionUserRecords(JsonObject obj)
    {
        var members = MemberIds(Json.Str(obj, "id", "classId"));
        string missionId = Json.Str(obj, "missionId");
        DateTime from = Json.ParseTime(Json.Str(obj, "startTime"));
        DateTime to = Json.ParseTime(Json.Str(obj, "endTime"));
        return Ok(Records.Where(r => members.Contains(r.UserId) && missionId != "" && r.MissionId == missionId
                && (from == default || r.StartTime >= from) && (to == default || r.StartTime <= to))
            .OrderBy(r => r.StartTime).ToList());
    }

    /// <summary>The current day/week (from Sunday)/month/year.</summary>
    static (DateTime from, DateTime to) Period(string period)
    {
        DateTime today = DateTime.Today;
        switch (period?.ToLowerInvariant())
        {
            case "day": return (today, today.AddDays(1));
            case "week": { var s = today.AddDays(-(int)today.DayOfWeek); return (s, s.AddDays(7)); }
            case "month": { var s = new DateTime(today.Year, today.Month, 1); return (s, s.AddMonths(1)); }
            case "year": { var s = new DateTime(today.Year, 1, 1); return (s, s.AddYears(1)); }
        }
        throw new ApiError(400, "统计周期无效：" + period);
    }

    /// <summary>Slot numbers the app expects in tempo: week 1..7 = Sun..Sat, month 1..6 = week of month (weeks start Sunday), year 1..12.</summary>
    static int Slot(string period, DateTime t)
    {
        switch (period.ToLowerInvariant())
        {
            case "week": return (int)t.DayOfWeek + 1;
            case "month": return (t.Day - 1 + (int)new DateTime(t.Year, t.Month, 1).DayOfWeek) / 7 + 1;
            case "year": return t.Month;
            default: return 1;
        }
    }

    static RecordRow Sum(string userId, int slot, string period, IEnumerable<RecordRow> rows)
    {
        var list = rows.ToList();
        double sec = list.Sum(r => r.SpendSec);
        return new RecordRow
        {
            UserId = userId,
            Tempo = slot,
            StartTime = list.Count > 0 ? list.Min(r => r.StartTime) : default,
            EndTime = list.Count > 0 ? list.Max(r => r.EndTime) : default,
            Scores = list.Sum(r => r.Scores),
            Measures = list.Sum(r => r.Measures),
            Notes = list.Sum(r => r.Notes),
            Suspends = list.Sum(r => r.Suspends),
            SpendSec = sec,
            SpendMin = (int)(sec / 60),
            MeasureDone = period,
            IsUploaded = true,
        };
    }

    Reply UserRecords(JsonObject obj)
    {
        string userId = Json.Str(obj, "userId", "id");
        string period = Json.Str(obj, "measureDone");
        var (from, to) = Period(period);
        var rows = Records.Where(r => r.UserId == userId && r.StartTime >= from && r.StartTime < to);
        return Ok(rows.GroupBy(r => Slot(period, r.StartTime)).OrderBy(g => g.Key)
            .Select(g => Sum(userId, g.Key, period.ToLowerInvariant(), g)).ToList());
    }

    Reply ClassUsersRecords(JsonObject obj)
    {
        string period = Json.Str(obj, "measureDone");
        var (from, to) = Period(period);
        return Ok(Members(Json.Str(obj, "id", "classId"))
            .Select(u => Sum(u.Id, 1, period.ToLowerInvariant(), Records.Where(r => r.UserId == u.Id && r.StartTime >= from && r.StartTime < to)))
            .ToList());
    }

    RecordRow Stars(string userId) =>
        new RecordRow { UserId = userId, Notes = Records.Where(r => r.UserId == userId).Sum(r => r.Notes), IsUploaded = true };
    #endregion

    #region videos
    Reply AddClassTeacherVideo(string body)
    {
        var link = Json.Read<ClassTeacherVideoRow>(body);
        if (string.IsNullOrEmpty(link.ClassId) || string.IsNullOrEmpty(link.UserVideoId)) throw new ApiError(400, "缺少班级或视频");
        var old = TeacherVideos.FirstOrDefault(t => t.ClassId == link.ClassId && t.UserVideoId == link.UserVideoId);
        if (old != null) return Ok(old);
        if (string.IsNullOrEmpty(link.Id)) link.Id = NewId();
        TeacherVideos.Add(link);
        return Ok(link);
    }

    Reply SaveUserVideo(string body)
    {
        var v = Json.Read<UserVideoRow>(body);
        if (string.IsNullOrEmpty(v.UserId)) throw new ApiError(400, "缺少用户ID");
        if (string.IsNullOrEmpty(v.Id)) v.Id = NewId();
        // The server holds the uploaded copy: the file follows by FTP into video/{userId}/.
        v.IsUpload = true;
        int i = Videos.FindIndex(x => x.Id == v.Id);
        if (i >= 0) Videos[i] = v; else Videos.Add(v);
        EnsureVideoDir(v.UserId);
        return Ok(DecoVideo(v));
    }
    #endregion

    #region VIP and orders
    Reply CreateOrder(string body)
    {
        var order = Json.Read<OrderRow>(body);
        var user = FindUser(order.UserId) ?? throw new ApiError(404, "用户不存在");
        var card = VipCards.FirstOrDefault(c => c.Id == order.VipCardId) ?? throw new ApiError(404, "会员卡不存在");
        if (card.MaxBuyTimes > 0 && UserVipCards.Count(c => c.UserId == user.Id && c.VipCardId == card.Id) >= card.MaxBuyTimes)
            throw new ApiError(400, "该会员卡已达到购买次数上限");
        DateTime now = DateTime.Now;
        order.Amount = card.Price;
        if (string.IsNullOrEmpty(order.Description)) order.Description = card.Name;
        if (string.IsNullOrEmpty(order.PayType)) order.PayType = "wechatpay";
        if (order.BuyTime == default) order.BuyTime = now;
        order.PayId = "wx" + now.ToString("ddHHmmssfff") + Guid.NewGuid().ToString("N")[..21];
        string outTradeNo;
        do outTradeNo = "CY" + now.ToString("yyyyMMddHHmmssfff") + random.Next(100000, 1000000);
        while (Orders.Any(o => o.Out_Trade_No == outTradeNo));
        order.Out_Trade_No = outTradeNo;
        order.PayState = "";
        order.Paid = false;
        order.Applied = false;
        Orders.Add(order);
        return Ok(order);
    }

    Reply QueryOrder(string body)
    {
        string outTradeNo = "";
        try
        {
            var node = string.IsNullOrWhiteSpace(body) ? null : JsonNode.Parse(body);
            if (node is JsonObject o) outTradeNo = Json.Str(o, "out_Trade_No", "outTradeNo", "tradeNo", "orderId");
            else if (node is JsonValue v && v.GetValueKind() == JsonValueKind.String) outTradeNo = v.GetValue<string>();
        }
        catch (JsonException)
        {
            outTradeNo = body.Trim();
        }
        if (outTradeNo == "") throw new ApiError(400, "缺少订单号");
        var order = Orders.FirstOrDefault(o => o.Out_Trade_No == outTradeNo) ?? throw new ApiError(404, "订单不存在");
        if (order.Paid) Apply(order);
        // Only SUCCESS, when a test hook has marked the order paid, or NOTPAY is ever answered
        // here. WeChat Pay's own order query also reports states such as CLOSED, REFUND,
        // USERPAYING and PAYERROR, which this stub never gives.
        return Ok(new { out_Trade_No = order.Out_Trade_No, orderState = order.Paid ? "SUCCESS" : "NOTPAY" });
    }

    /// <summary>Once per paid order: extend vipTime by the card's days (from now when lapsed) and record the purchase.</summary>
    UserVipCardRow Apply(OrderRow order)
    {
        if (order.Applied) return UserVipCards.FirstOrDefault(c => c.PayId == order.PayId);
        var user = FindUser(order.UserId) ?? throw new ApiError(404, "用户不存在");
        var card = VipCards.FirstOrDefault(c => c.Id == order.VipCardId) ?? throw new ApiError(404, "会员卡不存在");
        DateTime now = DateTime.Now;
        DateTime start = user.VipTime < now ? now : user.VipTime;
        DateTime end = start.AddDays(card.Duration);
        user.VipTime = end;
        var row = new UserVipCardRow
        {
            Id = NewId(),
            UserId = user.Id,
            VipCardId = card.Id,
            BuyTime = order.BuyTime,
            PayType = order.PayType,
            PayId = order.PayId,
            PayState = "SUCCESS",
            Amount = order.Amount,
            Description = order.Description,
            StartTime = start,
            EndTime = end,
        };
        UserVipCards.Add(row);
        order.PayState = "SUCCESS";
        order.Applied = true;
        return row;
    }

    /// <summary>Records a purchase only for an order that was really paid; anything else is refused.</summary>
    Reply AddUserVipCard(string body)
    {
        var posted = Json.Read<UserVipCardRow>(body);
        var order = Orders.FirstOrDefault(o => o.PayId == posted.PayId && o.UserId == posted.UserId && posted.PayId != "");
        if (order == null || !order.Paid) throw new ApiError(400, "订单未支付");
        return Ok(Apply(order));
    }
    #endregion
}
