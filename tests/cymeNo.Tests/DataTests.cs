using Android.App;
using cymeNo.Data;
using cymeNo.Models;

namespace cymeNo.Tests;

/// <summary>
/// The app's local SQLite store (SqliteDatabase) on the Android host stand-in's app-data folder.
/// </summary>
public class DataTests
{
    public DataTests()
    {
        AndroidHost.Start();
    }

    [Fact]
    public async Task SqliteDatabase_KeepsOneUserAndOneAgreement()
    {
        var db = new SqliteDatabase();
        await db.SaveUserItemAsync(new User { Id = Guid.NewGuid().ToString(), Name = "甲", PhoneNumber = "13800000001" });
        var second = new User { Id = Guid.NewGuid().ToString(), Name = "乙", PhoneNumber = "13800000002" };
        await db.SaveUserItemAsync(second);

        var users = await db.GetUserItemsAsync();
        Assert.Single(users);
        Assert.Equal(second.Id, users[0].Id);
        Assert.Equal("乙", users[0].Name);

        // Each acceptance comes with a new id (MainPage); still one row remains.
        await db.SaveAgreementItemAsync(new Agreement { Id = Guid.NewGuid().ToString(), UserAgreement = true, PrivateAgreement = false });
        await db.SaveAgreementItemAsync(new Agreement { Id = Guid.NewGuid().ToString(), UserAgreement = true, PrivateAgreement = true });

        var agreements = await db.GetAgreementItemAsync();
        Assert.Single(agreements);
        Assert.True(agreements[0].PrivateAgreement);
    }

    [Fact]
    public async Task SqliteDatabase_UpdatesARecordRowRatherThanAddingASecond()
    {
        var db = new SqliteDatabase();
        string userId = Guid.NewGuid().ToString();
        // A practice session's record, saved locally while practising and again when uploaded.
        var record = new RecordItem { UserId = userId, ScoreId = "s1", Notes = 3, MeasureDone = "0:1" };
        Assert.Equal(1, await db.SaveRecordItemAsync(record));
        record.Notes = 7;
        record.MeasureDone = "0:2|1:1";
        record.IsUploaded = true;
        Assert.Equal(1, await db.SaveRecordItemAsync(record));

        var rows = (await db.GetRecordItemsAsync()).Where(r => r.UserId == userId).ToList();
        var row = Assert.Single(rows);
        Assert.Equal(record.Id, row.Id);
        Assert.Equal(7, row.Notes);
        Assert.Equal("0:2|1:1", row.MeasureDone);
        Assert.True(row.IsUploaded);

        // The next session's record is a row of its own.
        await db.SaveRecordItemAsync(new RecordItem { UserId = userId, ScoreId = "s1", Notes = 1 });
        Assert.Equal(2, (await db.GetRecordItemsAsync()).Count(r => r.UserId == userId));
    }
}
