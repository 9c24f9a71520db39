// Stand-in for nopCommerce (Nop.Services.Helpers): date/time conversions in the server's time zone.
namespace Nop.Services.Helpers;

public interface IDateTimeHelper
{
    Task<TimeZoneInfo> GetCurrentTimeZoneAsync();
    Task<DateTime> ConvertToUserTimeAsync(DateTime dt, DateTimeKind sourceDateTimeKind);
    DateTime ConvertToUtcTime(DateTime dt, TimeZoneInfo sourceTimeZone);
}

public class DateTimeHelper : IDateTimeHelper
{
    /// <summary>
    /// This stub always uses the server's local zone. nopCommerce uses the customer's chosen zone
    /// or the store's default time zone setting.
    /// </summary>
    public Task<TimeZoneInfo> GetCurrentTimeZoneAsync() => Task.FromResult(TimeZoneInfo.Local);

    public async Task<DateTime> ConvertToUserTimeAsync(DateTime dt, DateTimeKind sourceDateTimeKind)
    {
        dt = DateTime.SpecifyKind(dt, sourceDateTimeKind);
        return sourceDateTimeKind == DateTimeKind.Local ? dt : TimeZoneInfo.ConvertTime(dt, await GetCurrentTimeZoneAsync());
    }

    public DateTime ConvertToUtcTime(DateTime dt, TimeZoneInfo sourceTimeZone)
    {
        if (dt.Kind == DateTimeKind.Utc)
            return dt;
        return TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(dt, DateTimeKind.Unspecified), sourceTimeZone ?? TimeZoneInfo.Local);
    }
}
