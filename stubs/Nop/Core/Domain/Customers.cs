// Stand-in for nopCommerce (Nop.Core.Domain.Customers): customers, roles, passwords, settings.
using Nop.Core.Configuration;

namespace Nop.Core.Domain.Customers;

public enum PasswordFormat { Clear = 0, Hashed = 1, Encrypted = 2 }

public class Customer : BaseEntity
{
    public Guid CustomerGuid { get; set; }
    public string Username { get; set; }
    public string Email { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public int VendorId { get; set; }
    public string AdminComment { get; set; }
    public bool IsTaxExempt { get; set; }
    public bool Active { get; set; }
    public bool Deleted { get; set; }
    public int RegisteredInStoreId { get; set; }
    public DateTime CreatedOnUtc { get; set; }
    public DateTime LastActivityDateUtc { get; set; }
}

public class CustomerRole : BaseEntity
{
    public string Name { get; set; }
    public string SystemName { get; set; }
    public bool Active { get; set; }
    public bool IsSystemRole { get; set; }
}

public class CustomerCustomerRoleMapping : BaseEntity
{
    public int CustomerId { get; set; }
    public int CustomerRoleId { get; set; }
}

public class CustomerPassword : BaseEntity
{
    public int CustomerId { get; set; }
    public string Password { get; set; }
    public int PasswordFormatId { get; set; }
    public PasswordFormat PasswordFormat { get => (PasswordFormat)PasswordFormatId; set => PasswordFormatId = (int)value; }
    public string PasswordSalt { get; set; }
    public DateTime CreatedOnUtc { get; set; }
}

public class CustomerSettings : ISettings
{
    public PasswordFormat DefaultPasswordFormat { get; set; } = PasswordFormat.Hashed;
    public string HashedPasswordFormat { get; set; } = "SHA512";
}

/// <summary>
/// Only three role system names are here; nopCommerce also defines ones for forum moderators and
/// vendors, among many other defaults.
/// </summary>
public static class NopCustomerDefaults
{
    public static string AdministratorsRoleName => "Administrators";
    public static string RegisteredRoleName => "Registered";
    public static string GuestsRoleName => "Guests";
}
