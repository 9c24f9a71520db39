// Stand-in for nopCommerce (Nop.Services.Configuration): settings stored as "{Type}.{Property}" key/values.
using System.ComponentModel;
using Nop.Core;
using Nop.Core.Configuration;
using Nop.Data;

namespace Nop.Services.Configuration;

public interface ISettingService
{
    Task<T> LoadSettingAsync<T>(int storeId = 0) where T : ISettings, new();
    Task SaveSettingAsync<T>(T settings, int storeId = 0) where T : ISettings, new();
    Task DeleteSettingAsync<T>() where T : ISettings, new();
    Task<TValue> GetSettingByKeyAsync<TValue>(string key, TValue defaultValue = default, int storeId = 0);
    Task SetSettingAsync<TValue>(string key, TValue value, int storeId = 0);
}

public class SettingService(IRepository<Setting> settingRepository) : ISettingService
{
    protected static string Key<T>(string property) => $"{typeof(T).Name}.{property}".ToLowerInvariant();

    protected Setting Find(string key, int storeId) =>
        settingRepository.Table.FirstOrDefault(s => s.Name == key.Trim().ToLowerInvariant() && s.StoreId == storeId);

    protected static IEnumerable<System.Reflection.PropertyInfo> Properties<T>() =>
        typeof(T).GetProperties().Where(p => p.CanRead && p.CanWrite && TypeDescriptor.GetConverter(p.PropertyType).CanConvertFrom(typeof(string)));

    public Task<T> LoadSettingAsync<T>(int storeId = 0) where T : ISettings, new()
    {
        var settings = new T();
        foreach (var property in Properties<T>())
        {
            var setting = Find(Key<T>(property.Name), storeId) ?? (storeId > 0 ? Find(Key<T>(property.Name), 0) : null);
            if (setting?.Value == null)
                continue;
            try
            {
                property.SetValue(settings, CommonHelper.FromInvariantString(setting.Value, property.PropertyType));
            }
            catch (Exception exception) when (exception is FormatException or NotSupportedException or ArgumentException)
            {
                //a value that does not fit keeps the default
            }
        }
        return Task.FromResult(settings);
    }

    public async Task SaveSettingAsync<T>(T settings, int storeId = 0) where T : ISettings, new()
    {
        foreach (var property in Properties<T>())
            await SetSettingAsync(Key<T>(property.Name), property.GetValue(settings), property.PropertyType, storeId);
    }

    /// <summary>
    /// Removes every key that starts with the type name and a dot, in all stores, even keys that
    /// match no property of T. nopCommerce deletes only the keys built from T's property names.
    /// </summary>
    public async Task DeleteSettingAsync<T>() where T : ISettings, new()
    {
        var prefix = typeof(T).Name.ToLowerInvariant() + ".";
        await settingRepository.DeleteAsync(s => s.Name.StartsWith(prefix));
    }

    public Task<TValue> GetSettingByKeyAsync<TValue>(string key, TValue defaultValue = default, int storeId = 0)
    {
        var setting = Find(key, storeId) ?? (storeId > 0 ? Find(key, 0) : null);
        return Task.FromResult(setting?.Value == null ? defaultValue
            : (TValue)CommonHelper.FromInvariantString(setting.Value, typeof(TValue)));
    }

    public Task SetSettingAsync<TValue>(string key, TValue value, int storeId = 0) => SetSettingAsync(key, value, typeof(TValue), storeId);

    protected async Task SetSettingAsync(string key, object value, Type type, int storeId)
    {
        var text = CommonHelper.ToInvariantString(value);
        var setting = Find(key, storeId);
        if (setting == null)
            await settingRepository.InsertAsync(new Setting { Name = key.Trim().ToLowerInvariant(), Value = text, StoreId = storeId });
        else
        {
            setting.Value = text;
            await settingRepository.UpdateAsync(setting);
        }
    }
}
