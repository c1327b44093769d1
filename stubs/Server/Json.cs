// Part of the stand-in for the app's REST server: the JSON rules the app's RestService expects.
// Output: camelCase keys, DateTime as local wall-clock time without an offset ("2026-12-14T10:00:00").
// Input: keys in any case, unknown keys ignored, numbers/bools/times read leniently.
using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace CymenoServer;

public static class Json
{
    public static readonly JsonSerializerOptions Options = Create();

    static JsonSerializerOptions Create()
    {
        var o = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            PropertyNameCaseInsensitive = true,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true,
        };
        o.Converters.Add(new LocalDateTimeConverter());
        o.Converters.Add(new LenientIntConverter());
        o.Converters.Add(new LenientLongConverter());
        o.Converters.Add(new LenientDoubleConverter());
        o.Converters.Add(new LenientBoolConverter());
        return o;
    }

    public static string Write<T>(T value) => JsonSerializer.Serialize(value, Options);

    public static T Read<T>(string body) where T : new()
    {
        if (string.IsNullOrWhiteSpace(body)) return new T();
        try
        {
            return JsonSerializer.Deserialize<T>(body, Options) ?? new T();
        }
        catch (JsonException)
        {
            throw new ApiError(400, "请求数据格式错误");
        }
    }

    /// <summary>The body as a JSON object (empty when the body is empty or not an object).</summary>
    public static JsonObject Object(string body)
    {
        if (string.IsNullOrWhiteSpace(body)) return new JsonObject();
        try
        {
            return JsonNode.Parse(body) as JsonObject ?? new JsonObject();
        }
        catch (JsonException)
        {
            throw new ApiError(400, "请求数据格式错误");
        }
    }

    /// <summary>
    /// First non-empty string among the given keys; keys match ignoring case and underscores
    /// (so "out_Trade_No", "outTradeNo" and "OUT_TRADE_NO" are one key).
    /// </summary>
    public static string Str(JsonObject obj, params string[] keys)
    {
        foreach (var key in keys)
        {
            string want = Norm(key);
            foreach (var kv in obj)
            {
                if (Norm(kv.Key) != want || kv.Value is not JsonValue v) continue;
                string s = v.GetValueKind() == JsonValueKind.String ? v.GetValue<string>() : v.ToJsonString();
                if (!string.IsNullOrEmpty(s)) return s;
            }
        }
        return "";
    }

    static string Norm(string key) => key.Replace("_", "").ToLowerInvariant();

    /// <summary>Reads an ISO time; one with an offset or Z is turned into this machine's local time.</summary>
    public static DateTime ParseTime(string s)
    {
        if (string.IsNullOrWhiteSpace(s)) return default;
        s = s.Trim();
        bool hasOffset = s.EndsWith("Z", StringComparison.OrdinalIgnoreCase)
            || (s.Length > 19 && (s.LastIndexOf('+') > 10 || s.LastIndexOf('-') > 10));
        if (hasOffset && DateTimeOffset.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out var dto))
            return DateTime.SpecifyKind(dto.ToLocalTime().DateTime, DateTimeKind.Unspecified);
        if (DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out var dt))
            return DateTime.SpecifyKind(dt, DateTimeKind.Unspecified);
        throw new ApiError(400, "时间格式错误：" + s);
    }
}

/// <summary>An error answered as plain text with the given status.</summary>
public class ApiError : Exception
{
    public int Status { get; }
    public ApiError(int status, string message) : base(message) { Status = status; }
}

class LocalDateTimeConverter : JsonConverter<DateTime>
{
    public override bool HandleNull => true;

    public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.Null) return default;
        if (reader.TokenType != JsonTokenType.String) { reader.Skip(); return default; }
        return Json.ParseTime(reader.GetString());
    }

    public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options)
    {
        if (value.Kind == DateTimeKind.Utc) value = value.ToLocalTime();
        writer.WriteStringValue(value.ToString("yyyy-MM-dd'T'HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture));
    }
}

class LenientIntConverter : JsonConverter<int>
{
    public override bool HandleNull => true;

    public override int Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        switch (reader.TokenType)
        {
            case JsonTokenType.Number:
                return reader.TryGetInt32(out int i) ? i : (int)Math.Round(reader.GetDouble());
            case JsonTokenType.String:
                return double.TryParse(reader.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? (int)Math.Round(d) : 0;
            case JsonTokenType.True: return 1;
            default: reader.Skip(); return 0;
        }
    }

    public override void Write(Utf8JsonWriter writer, int value, JsonSerializerOptions options) => writer.WriteNumberValue(value);
}

class LenientLongConverter : JsonConverter<long>
{
    public override bool HandleNull => true;

    public override long Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        switch (reader.TokenType)
        {
            case JsonTokenType.Number:
                return reader.TryGetInt64(out long l) ? l : (long)Math.Round(reader.GetDouble());
            case JsonTokenType.String:
                return double.TryParse(reader.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? (long)Math.Round(d) : 0;
            default: reader.Skip(); return 0;
        }
    }

    public override void Write(Utf8JsonWriter writer, long value, JsonSerializerOptions options) => writer.WriteNumberValue(value);
}

class LenientDoubleConverter : JsonConverter<double>
{
    public override bool HandleNull => true;

    public override double Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        switch (reader.TokenType)
        {
            case JsonTokenType.Number: return reader.GetDouble();
            case JsonTokenType.String:
                return double.TryParse(reader.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : 0;
            default: reader.Skip(); return 0;
        }
    }

    public override void Write(Utf8JsonWriter writer, double value, JsonSerializerOptions options) => writer.WriteNumberValue(value);
}

class LenientBoolConverter : JsonConverter<bool>
{
    public override bool HandleNull => true;

    public override bool Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        switch (reader.TokenType)
        {
            case JsonTokenType.True: return true;
            case JsonTokenType.Number: return reader.GetDouble() != 0;
            case JsonTokenType.String:
                var s = reader.GetString();
                return string.Equals(s, "true", StringComparison.OrdinalIgnoreCase) || s == "1";
            default: reader.Skip(); return false;
        }
    }

    public override void Write(Utf8JsonWriter writer, bool value, JsonSerializerOptions options) => writer.WriteBooleanValue(value);
}
