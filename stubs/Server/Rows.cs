// Part of the stand-in for the app's REST server: the rows it keeps in memory. Field names follow the
// app's models (cymeNo/src/Models) and shared/notes/backend.md; they go out in camelCase.
// Strings the app posts are kept as posted ("" and null stay distinct); "" is only the value of a key
// that was left out.
using System.Text.Json.Serialization;

namespace CymenoServer;

public class UserRow
{
    public string Id { get; set; } = "";
    public string Email { get; set; } = "";
    public string PhoneNumber { get; set; } = "";
    public string Password { get; set; } = "";
    public string Name { get; set; } = "";
    public string ImageUrl { get; set; } = "";
    public string FullPathImageUrl { get; set; } = "";
    public string Sex { get; set; } = "";
    public int Age { get; set; }
    public string Description { get; set; } = "";
    public bool IsTeacher { get; set; }
    public DateTime RegisterTime { get; set; }
    public DateTime VipTime { get; set; }
    public string Address { get; set; } = "";
    public string City { get; set; } = "";
    public string Province { get; set; } = "";
    public string Region { get; set; } = "";
    public string Country { get; set; } = "";
    public double NoiseThreshold { get; set; } = 50;

    public UserRow Clone() => (UserRow)MemberwiseClone();
}

public class ClassRow
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public string Description { get; set; } = "";
    public DateTime CreateTime { get; set; }
    public string TeacherId { get; set; } = "";
    public string TeacherName { get; set; } = "";
    public string TeacherImageUrl { get; set; } = "";
    public string TeacherFullPathImgUrl { get; set; } = "";
    public string InviteCode { get; set; } = "";
}

public class JoinClassRow
{
    public string Id { get; set; } = "";
    public string UserId { get; set; } = "";
    public string UserName { get; set; } = "";
    public string UserImageUrl { get; set; } = "";
    public string UserFullPathImageUrl { get; set; } = "";
    public string ClassId { get; set; } = "";
    public string ClassName { get; set; } = "";
    public string TeacherId { get; set; } = "";
    public string TeacherName { get; set; } = "";
    public string TeacherImageUrl { get; set; } = "";
    public string TeacherFullPathImgUrl { get; set; } = "";
    public DateTime JoinTime { get; set; }
    public string ReviewStatus { get; set; } = "";
    public DateTime ReviewTime { get; set; }
}

public class MissionRow
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public string Description { get; set; } = "";
    public string TeacherId { get; set; } = "";
    public string ClassId { get; set; } = "";
    public string ScoreId { get; set; } = "";
    public string NeedUsers { get; set; } = "";
    public int Tempo { get; set; }
    public string NeedMeasures { get; set; } = "";
    public bool NeedVideo { get; set; }
    public DateTime CreateTime { get; set; }
    public DateTime EndTime { get; set; }
    public string TeacherVideoId { get; set; } = "";
    public int NeedScores { get; set; }
    public string NeedNotes { get; set; } = "";
    public string TeacherName { get; set; } = "";
    public string ClassName { get; set; } = "";
    public string ScoreFileName { get; set; } = "";

    /// <summary>Set by CloseMission: the mission leaves the teacher's and its members' lists.</summary>
    [JsonIgnore] public bool Closed { get; set; }
}

public class RecordRow
{
    public string Id { get; set; } = "";
    public string UserId { get; set; } = "";
    public string ScoreId { get; set; } = "";
    public string MissionId { get; set; } = "";
    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }
    public int Tempo { get; set; }
    public int Scores { get; set; }
    public int Measures { get; set; }
    public int Notes { get; set; }
    public int Suspends { get; set; }
    public double SpendSec { get; set; }
    public int SpendMin { get; set; }
    public string MeasureDone { get; set; } = "";
    public string NoteSuspend { get; set; } = "";
    public string NoteDone { get; set; } = "";
    public bool IsUploaded { get; set; }
}

public class ClassTeacherVideoRow
{
    public string Id { get; set; } = "";
    public string ClassId { get; set; } = "";
    public string UserVideoId { get; set; } = "";
}

public class UserVideoRow
{
    public string Id { get; set; } = "";
    public string UserId { get; set; } = "";
    public string UserName { get; set; } = "";
    public string ScoreId { get; set; } = "";
    public string ScoreName { get; set; } = "";
    public string ScoreFileName { get; set; } = "";
    public int Tempo { get; set; }
    public string RecordItemId { get; set; } = "";
    public string MeasuresPosition { get; set; } = "";
    public string NoteMatchPosition { get; set; } = "";
    public string VideoUrl { get; set; } = "";
    public string VideoSnapUrl { get; set; } = "";
    public string FullVideoUrl { get; set; } = "";
    public string FullVideoSnapUrl { get; set; } = "";
    public DateTime RecordTime { get; set; }
    public DateTime EndTime { get; set; }
    public long VideoLength { get; set; }
    public bool IsUpload { get; set; }
    public string TeacherComment { get; set; } = "";
}

public class PrivateScoreRow
{
    public string UserId { get; set; } = "";
    public string ScoreId { get; set; } = "";
    public DateTime PrivateTime { get; set; }
}

public class BookRow
{
    public string Id { get; set; } = "";
    public string BookName { get; set; } = "";
    public string Author { get; set; } = "";
    public string Description { get; set; } = "";
    public string ImageUrl { get; set; } = "";
    public string FullPathImageUrl { get; set; } = "";
}

public class ScoreRow
{
    public string Id { get; set; } = "";
    public string Title { get; set; } = "";
    public string Creator { get; set; } = "";
    /// <summary>Name only; the app downloads it from FTP folder score/.</summary>
    public string FileName { get; set; } = "";
    public string BookId { get; set; } = "";
    public string ImageUrl { get; set; } = "";
    public string FullPathImageUrl { get; set; } = "";
}

public class TimeLabelInfoRow
{
    public string Title { get; set; } = "";
    public string Description { get; set; } = "";
    /// <summary>The app's numbering: standard MIDI minus 12 (C4 = 48, A4 = 57).</summary>
    public int MidiNote { get; set; }
}

public class TunerRow
{
    public string Id { get; set; } = "";
    public string Instrument { get; set; } = "";
    public string ImageUri { get; set; } = "";
    public string VideoUri { get; set; } = "";
    public List<TimeLabelInfoRow> TimeLabelInfos { get; set; } = new();
}

public class ProverbRow
{
    public string Id { get; set; } = "";
    public string Content { get; set; } = "";
    public string Author { get; set; } = "";
}

public class VipCardRow
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public string Description { get; set; } = "";
    /// <summary>In fen (1999 = 19.99 元).</summary>
    public int Price { get; set; }
    /// <summary>Days added to vipTime.</summary>
    public int Duration { get; set; }
    public int MaxBuyTimes { get; set; }
    public string ImageUrl { get; set; } = "";
    public string FullPathImageUrl { get; set; } = "";
}

public class UserVipCardRow
{
    public string Id { get; set; } = "";
    public string UserId { get; set; } = "";
    public string VipCardId { get; set; } = "";
    public DateTime BuyTime { get; set; }
    public string PayType { get; set; } = "";
    public string PayId { get; set; } = "";
    public string PayState { get; set; } = "";
    public int Amount { get; set; }
    public string Description { get; set; } = "";
    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }
}

public class VersionRow
{
    public string Id { get; set; } = "";
    public string Platform { get; set; } = "";
    public string Version { get; set; } = "";
    public DateTime PublishTime { get; set; }
    public string FilePath { get; set; } = "";
    public string StorePath { get; set; } = "";
    public bool IsAvailable { get; set; }
    public string Description { get; set; } = "";
}

/// <summary>A WeChat order (CymeNoCreateOrderRequest on the app's side).</summary>
public class OrderRow
{
    public string UserId { get; set; } = "";
    public string VipCardId { get; set; } = "";
    public DateTime BuyTime { get; set; }
    public string PayType { get; set; } = "";
    public int Amount { get; set; }
    public string Description { get; set; } = "";
    public string PayId { get; set; } = "";
    public string PayState { get; set; } = "";
    public string Out_Trade_No { get; set; } = "";

    /// <summary>Only a test's own call (StandInServer.MarkOrderPaid) sets this.</summary>
    [JsonIgnore] public bool Paid { get; set; }
    /// <summary>Set once the paid order has extended vipTime and added its UserVipCard row.</summary>
    [JsonIgnore] public bool Applied { get; set; }
}
