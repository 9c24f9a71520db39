// Stand-in for nopCommerce (Nop.Services.Common): addresses and generic attributes, really stored.
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Data;

namespace Nop.Services.Common;

public interface IAddressService
{
    Task<Address> GetAddressByIdAsync(int addressId);
    Task InsertAddressAsync(Address address);
    Task UpdateAddressAsync(Address address);
}

public class AddressService(IRepository<Address> addressRepository) : IAddressService
{
    public Task<Address> GetAddressByIdAsync(int addressId) => addressRepository.GetByIdAsync(addressId);
    /// <summary>
    /// Unlike nopCommerce's AddressService, this insert does not set CreatedOnUtc and does not turn
    /// a zero CountryId or StateProvinceId into null; the update also skips that zero-to-null step.
    /// </summary>
    public Task InsertAddressAsync(Address address) => addressRepository.InsertAsync(address);
    public Task UpdateAddressAsync(Address address) => addressRepository.UpdateAsync(address);
}

public interface IGenericAttributeService
{
    Task<TPropType> GetAttributeAsync<TPropType>(BaseEntity entity, string key, int storeId = 0, TPropType defaultValue = default);
    Task SaveAttributeAsync<TPropType>(BaseEntity entity, string key, TPropType value, int storeId = 0);
}

/// <summary>Values stored as invariant strings per (entity type name, entity id, key, store)</summary>
public class GenericAttributeService(IRepository<GenericAttribute> attributeRepository) : IGenericAttributeService
{
    protected GenericAttribute Find(BaseEntity entity, string key, int storeId) => attributeRepository.Table.FirstOrDefault(a =>
        a.KeyGroup == entity.GetType().Name && a.EntityId == entity.Id && a.StoreId == storeId
        && string.Equals(a.Key, key, StringComparison.OrdinalIgnoreCase));

    public Task<TPropType> GetAttributeAsync<TPropType>(BaseEntity entity, string key, int storeId = 0, TPropType defaultValue = default)
    {
        ArgumentNullException.ThrowIfNull(entity);
        var attribute = Find(entity, key, storeId);
        if (string.IsNullOrEmpty(attribute?.Value))
            return Task.FromResult(defaultValue);
        return Task.FromResult((TPropType)CommonHelper.FromInvariantString(attribute.Value, typeof(TPropType)));
    }

    public async Task SaveAttributeAsync<TPropType>(BaseEntity entity, string key, TPropType value, int storeId = 0)
    {
        ArgumentNullException.ThrowIfNull(entity);
        var text = CommonHelper.ToInvariantString(value);
        var attribute = Find(entity, key, storeId);
        // Only null or empty text counts as no value here. nopCommerce also treats whitespace-only
        // text as empty: it inserts nothing for it and deletes an existing row, while this stub
        // stores it.
        if (attribute == null)
        {
            if (!string.IsNullOrEmpty(text))
                await attributeRepository.InsertAsync(new GenericAttribute
                {
                    KeyGroup = entity.GetType().Name, EntityId = entity.Id, Key = key, Value = text, StoreId = storeId
                });
        }
        else if (string.IsNullOrEmpty(text))
            await attributeRepository.DeleteAsync(attribute);
        else
        {
            attribute.Value = text;
            await attributeRepository.UpdateAsync(attribute);
        }
    }
}
