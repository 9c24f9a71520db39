/*
 * Finds or creates the customer that owns imported marketplace orders, keyed by email. An existing
 * customer is reused only if it already has the plugin's system role, and a soft-deleted one is
 * restored. A new customer is inserted first, then given a random password in the configured
 * storage format. After that it is mapped to the Registered role, taken out of Guests and added to
 * the plugin role, which is created on first use.
 */
using MelveVo.Plugin.Marketplace.FnacDarty.Api;
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Services.Customers;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Services;

public partial class FnacDartyManager
{
    /// <summary>
    /// Whether the customer belongs to the system Fnac Darty role.
    /// </summary>
    protected virtual async Task<bool> IsFnacDartyCustomerAsync(Customer customer)
    {
        return await _customerService.IsInCustomerRoleAsync(customer, FnacDartyDefaults.CustomerRoleSystemName, false);
    }

    /// <summary>
    /// Gets the customer identified by email or creates a new one and links it to the store.
    /// </summary>
    protected virtual async Task<Customer> GetOrCreateCustomerAsync(string email, int storeId, string? firstName, string? lastName)
    {
        // The email is trimmed before lookup, so the same address with surrounding spaces matches
        // the same customer.
        email = email.Trim();

        var customer = await _customerService.GetCustomerByEmailAsync(email);
        if (customer is not null)
        {
            // An email already used by a shop customer outside the plugin role throws instead of
            // attaching marketplace orders to that account.
            if (!await IsFnacDartyCustomerAsync(customer))
                throw new NopException($"Customer {email} already exists among non Fnac Darty customers (#{customer.Id}).");

            if (customer.Deleted)
            {
                customer.Deleted = false;
                await _customerService.UpdateCustomerAsync(customer);
            }

            return customer;
        }

        var utcNow = DateTime.UtcNow;

        customer = new Customer
        {
            CustomerGuid = Guid.NewGuid(),
            Email = email,
            Username = email,
            FirstName = CommonHelper.EnsureMaximumLength(firstName, 1000),
            LastName = CommonHelper.EnsureMaximumLength(lastName, 1000),
            VendorId = 0,
            AdminComment = "Created from Fnac Darty Marketplace.",
            IsTaxExempt = false,
            Active = true,
            CreatedOnUtc = utcNow,
            LastActivityDateUtc = utcNow,
            RegisteredInStoreId = storeId
        };

        // The customer is inserted before anything else, because the password record and the role
        // mappings need its generated Id.
        await _customerService.InsertCustomerAsync(customer);

        // The 12-digit random password only fills the required password record; it is not returned
        // or stored anywhere else here.
        var password = CommonHelper.GenerateRandomDigitCode(12);
        var customerPassword = new CustomerPassword
        {
            CustomerId = customer.Id,
            PasswordFormat = _customerSettings.DefaultPasswordFormat,
            CreatedOnUtc = utcNow
        };
        // Clear stores the value as is, Encrypted stores the encrypted text, and Hashed stores a
        // hash built with a new 5-character salt kept beside it.
        switch (_customerSettings.DefaultPasswordFormat)
        {
            case PasswordFormat.Clear:
                customerPassword.Password = password;
                break;
            case PasswordFormat.Encrypted:
                customerPassword.Password = _encryptionService.EncryptText(password);
                break;
            case PasswordFormat.Hashed:
                var saltKey = _encryptionService.CreateSaltKey(5);
                customerPassword.PasswordSalt = saltKey;
                customerPassword.Password = _encryptionService.CreatePasswordHash(password, saltKey, _customerSettings.HashedPasswordFormat);
                break;
        }

        await _customerService.InsertCustomerPasswordAsync(customerPassword);

        // A missing Registered role throws after the customer and password have already been
        // inserted.
        var registeredRole = await _customerService.GetCustomerRoleBySystemNameAsync(NopCustomerDefaults.RegisteredRoleName)
            ?? throw new NopException("Registered customer role could not be loaded.");
        await _customerService.AddCustomerRoleMappingAsync(new CustomerCustomerRoleMapping
        {
            CustomerId = customer.Id,
            CustomerRoleId = registeredRole.Id
        });

        // Any Guests mapping is removed, so the customer holds Registered rather than both roles.
        var guestRole = (await _customerService.GetCustomerRolesAsync(customer, false))
            .FirstOrDefault(role => role.SystemName == NopCustomerDefaults.GuestsRoleName);
        if (guestRole is not null)
            await _customerService.RemoveCustomerRoleMappingAsync(customer, guestRole);

        // The plugin role is looked up by its system name and created as an active system role
        // when absent, so the first import sets it up.
        var fnacDartyRole = await _customerService.GetCustomerRoleBySystemNameAsync(FnacDartyDefaults.CustomerRoleSystemName);
        if (fnacDartyRole is null)
        {
            fnacDartyRole = new CustomerRole
            {
                Name = FnacDartyDefaults.CustomerRoleName,
                Active = true,
                IsSystemRole = true,
                SystemName = FnacDartyDefaults.CustomerRoleSystemName
            };

            await _customerService.InsertCustomerRoleAsync(fnacDartyRole);
        }

        await _customerService.AddCustomerRoleMappingAsync(new CustomerCustomerRoleMapping
        {
            CustomerId = customer.Id,
            CustomerRoleId = fnacDartyRole.Id
        });

        return customer;
    }
}
