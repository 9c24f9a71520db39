// Stand-in for nopCommerce (Nop.Services.Security): permissions granted to customer roles, encryption helpers.
using System.Security.Cryptography;
using System.Text;
using Nop.Core;
using Nop.Core.Domain.Security;
using Nop.Data;
using Nop.Services.Customers;

namespace Nop.Services.Security;

public static class StandardPermission
{
    public static class Configuration
    {
        public const string MANAGE_PLUGINS = "Configuration.ManagePlugins";
    }
}

public class PermissionConfig(string name, string systemName, string category, params string[] defaultCustomerRoles)
{
    public string Name { get; } = name;
    public string SystemName { get; } = systemName;
    public string Category { get; } = category;
    public IList<string> DefaultCustomerRoles { get; } = defaultCustomerRoles ?? [];
}

public interface IPermissionConfigManager
{
    IList<PermissionConfig> AllConfigs { get; }
}

public interface IPermissionService
{
    Task<bool> AuthorizeAsync(string permissionSystemName);
    Task InstallPermissionsAsync(IPermissionConfigManager permissionConfigManager);
    Task UninstallPermissionsAsync(IPermissionConfigManager permissionConfigManager);
}

/// <summary>Grants are (permission, role system name) rows; the current customer needs one of the granted roles</summary>
public class PermissionService(IRepository<PermissionGrant> grantRepository, IWorkContext workContext, ICustomerService customerService) : IPermissionService
{
    public async Task<bool> AuthorizeAsync(string permissionSystemName)
    {
        if (string.IsNullOrEmpty(permissionSystemName))
            return false;
        var customer = await workContext.GetCurrentCustomerAsync();
        if (customer == null)
            return false;
        var roles = (await customerService.GetCustomerRolesAsync(customer)).Select(r => r.SystemName).ToHashSet(StringComparer.OrdinalIgnoreCase);
        return grantRepository.Table.Any(g => string.Equals(g.PermissionSystemName, permissionSystemName, StringComparison.OrdinalIgnoreCase)
            && roles.Contains(g.CustomerRoleSystemName));
    }

    public async Task InstallPermissionsAsync(IPermissionConfigManager permissionConfigManager)
    {
        var existing = grantRepository.Table.ToList();
        foreach (var config in permissionConfigManager.AllConfigs)
            foreach (var role in config.DefaultCustomerRoles)
                if (!existing.Any(g => g.PermissionSystemName == config.SystemName && g.CustomerRoleSystemName == role))
                    await grantRepository.InsertAsync(new PermissionGrant { PermissionSystemName = config.SystemName, CustomerRoleSystemName = role });
    }

    public async Task UninstallPermissionsAsync(IPermissionConfigManager permissionConfigManager)
    {
        var names = permissionConfigManager.AllConfigs.Select(c => c.SystemName).ToHashSet();
        await grantRepository.DeleteAsync(g => names.Contains(g.PermissionSystemName));
    }
}

public interface IEncryptionService
{
    string CreateSaltKey(int size);
    string CreatePasswordHash(string password, string saltkey, string passwordFormat);
    string EncryptText(string plainText, string encryptionPrivateKey = "");
}

/// <summary>Salted hash for passwords; "encryption" is base64 (this stand-in keeps no secret key)</summary>
public class EncryptionService : IEncryptionService
{
    public string CreateSaltKey(int size) => Convert.ToBase64String(RandomNumberGenerator.GetBytes(size));

    public string CreatePasswordHash(string password, string saltkey, string passwordFormat)
    {
        var bytes = Encoding.UTF8.GetBytes(string.Concat(password, saltkey));
        // In this stub a null or unrecognized format falls back to SHA-512, whereas nopCommerce
        // rejects a format it cannot resolve to a hash algorithm.
        var hash = (passwordFormat ?? "SHA512").ToUpperInvariant() switch
        {
            "SHA1" => SHA1.HashData(bytes),
            "SHA256" => SHA256.HashData(bytes),
            "SHA384" => SHA384.HashData(bytes),
            _ => SHA512.HashData(bytes)
        };
        return Convert.ToHexString(hash);
    }

    /// <summary>
    /// encryptionPrivateKey is ignored in this stub; nopCommerce encrypts with that key, or with
    /// the configured one when it is empty.
    /// </summary>
    public string EncryptText(string plainText, string encryptionPrivateKey = "") =>
        string.IsNullOrEmpty(plainText) ? plainText : Convert.ToBase64String(Encoding.UTF8.GetBytes(plainText));
}
