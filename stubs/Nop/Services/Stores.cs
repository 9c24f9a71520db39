// Stand-in for nopCommerce (Nop.Services.Stores): stores and store mappings, really stored.
using Nop.Core;
using Nop.Core.Domain.Stores;
using Nop.Data;

namespace Nop.Services.Stores;

public interface IStoreService
{
    Task<IList<Store>> GetAllStoresAsync();
    Task<Store> GetStoreByIdAsync(int storeId);
}

public class StoreService(IRepository<Store> storeRepository) : IStoreService
{
    public Task<IList<Store>> GetAllStoresAsync() =>
        Task.FromResult<IList<Store>>(storeRepository.Table.OrderBy(s => s.DisplayOrder).ThenBy(s => s.Id).ToList());

    public Task<Store> GetStoreByIdAsync(int storeId) => storeRepository.GetByIdAsync(storeId);
}

public interface IStoreMappingService
{
    Task<IQueryable<TEntity>> ApplyStoreMapping<TEntity>(IQueryable<TEntity> query, int storeId) where TEntity : BaseEntity;
    Task<bool> AuthorizeAsync<TEntity>(TEntity entity, int storeId) where TEntity : BaseEntity;
}

/// <summary>An entity without mappings is in every store; with mappings, only in the mapped stores</summary>
public class StoreMappingService(IRepository<StoreMapping> mappingRepository) : IStoreMappingService
{
    public Task<IQueryable<TEntity>> ApplyStoreMapping<TEntity>(IQueryable<TEntity> query, int storeId) where TEntity : BaseEntity
    {
        if (storeId == 0)
            return Task.FromResult(query);
        // In this stub an entity counts as limited whenever a mapping row names it, and the
        // IgnoreStoreLimitations setting is not consulted; nopCommerce uses the entity's
        // LimitedToStores flag and that setting.
        var mappings = mappingRepository.Table.Where(m => m.EntityName == typeof(TEntity).Name).ToList();
        var limited = mappings.Select(m => m.EntityId).ToHashSet();
        var allowed = mappings.Where(m => m.StoreId == storeId).Select(m => m.EntityId).ToHashSet();
        return Task.FromResult(query.Where(entity => !limited.Contains(entity.Id) || allowed.Contains(entity.Id)));
    }

    public async Task<bool> AuthorizeAsync<TEntity>(TEntity entity, int storeId) where TEntity : BaseEntity =>
        entity != null && (await ApplyStoreMapping(new[] { entity }.AsQueryable(), storeId)).Any();
}
