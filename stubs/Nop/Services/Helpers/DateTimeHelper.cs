// Stand-in for nopCommerce's Nop.Services.Helpers.IDateTimeHelper: the admin's time zone is the store's (setting datetimesettings.defaultstoretimezoneid, else the server's).
using Nop.Services.Configuration;

namespace Nop.Services.Helpers;

public interface IDateTimeHelper
{
    DateTime ConvertToUtcTime(DateTime dt, TimeZoneInfo sourceTimeZone);

    Task<DateTime> ConvertToUserTimeAsync(DateTime dt, DateTimeKind sourceDateTimeKind);

    Task<TimeZoneInfo> GetCurrentTimeZoneAsync();
}

public class DateTimeHelper : IDateTimeHelper
{
    protected readonly ISettingService _settingService;

    public DateTimeHelper(ISettingService settingService)
    {
        _settingService = settingService;
    }

    public virtual DateTime ConvertToUtcTime(DateTime dt, TimeZoneInfo sourceTimeZone)
    {
        if (dt.Kind == DateTimeKind.Utc)
            return dt;

        return TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(dt, DateTimeKind.Unspecified), sourceTimeZone ?? TimeZoneInfo.Local);
    }

    public virtual async Task<DateTime> ConvertToUserTimeAsync(DateTime dt, DateTimeKind sourceDateTimeKind)
    {
        dt = DateTime.SpecifyKind(dt, sourceDateTimeKind);
        // An Unspecified time comes back unconverted here; nopCommerce passes it on to
        // TimeZoneInfo.ConvertTime, which reads it as local time.
        if (sourceDateTimeKind == DateTimeKind.Unspecified)
            return dt;

        return TimeZoneInfo.ConvertTime(dt, await GetCurrentTimeZoneAsync());
    }

    public virtual async Task<TimeZoneInfo> GetCurrentTimeZoneAsync()
    {
        var id = await _settingService.GetSettingByKeyAsync<string>("datetimesettings.defaultstoretimezoneid");
        return !string.IsNullOrEmpty(id) && TimeZoneInfo.TryFindSystemTimeZoneById(id, out var zone) ? zone : TimeZoneInfo.Local;
    }
}
