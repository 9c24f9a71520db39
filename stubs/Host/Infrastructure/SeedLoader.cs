// Part of the stand-in host: loads the store data of seed.json into the stand-in repositories at start.
using System.Text.Json;
using Nop.Core;
using Nop.Data;
using Nop.Services.Configuration;

namespace FnacDarty.Host.Infrastructure;

/// <summary>
/// Inserts the rows of seed.json ("entities": entity type name → rows, in file order) and its settings ("settings": key → value)
/// </summary>
public static class SeedLoader
{
    /// <summary>
    /// Loads the seed file
    /// </summary>
    /// <param name="services">Scoped services</param>
    /// <param name="path">Path of seed.json</param>
    public static async Task LoadAsync(IServiceProvider services, string path)
    {
        using var document = JsonDocument.Parse(await File.ReadAllTextAsync(path));
        var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
        var entityTypes = typeof(BaseEntity).Assembly.GetTypes()
            .Where(type => typeof(BaseEntity).IsAssignableFrom(type) && !type.IsAbstract)
            .ToDictionary(type => type.Name, StringComparer.OrdinalIgnoreCase);

        if (document.RootElement.TryGetProperty("entities", out var entities))
        {
            foreach (var table in entities.EnumerateObject())
            {
                if (!entityTypes.TryGetValue(table.Name, out var entityType))
                    throw new InvalidOperationException($"seed.json: unknown entity type '{table.Name}'");

                var repository = services.GetRequiredService(typeof(IRepository<>).MakeGenericType(entityType));
                var insert = repository.GetType().GetMethod(nameof(IRepository<BaseEntity>.InsertAsync), [entityType]);
                foreach (var row in table.Value.EnumerateArray())
                {
                    var entity = (BaseEntity)row.Deserialize(entityType, options);
                    var expectedId = entity.Id;
                    await (Task)insert.Invoke(repository, [entity]);
                    if (expectedId != 0 && entity.Id != expectedId)
                        throw new InvalidOperationException($"seed.json: {table.Name} row {expectedId} was stored with id {entity.Id}; keep the rows in id order");
                }
            }
        }

        if (document.RootElement.TryGetProperty("settings", out var settings))
        {
            var settingService = services.GetRequiredService<ISettingService>();
            foreach (var setting in settings.EnumerateObject())
                await settingService.SetSettingAsync(setting.Name, setting.Value.ToString());
        }
    }
}
