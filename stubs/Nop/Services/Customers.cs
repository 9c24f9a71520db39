// Stand-in for nopCommerce (Nop.Services.Customers): customers, roles and role mappings, really stored.
using Nop.Core.Domain.Customers;
using Nop.Data;

namespace Nop.Services.Customers;

public interface ICustomerService
{
    Task<Customer> GetCustomerByEmailAsync(string email);
    Task InsertCustomerAsync(Customer customer);
    Task UpdateCustomerAsync(Customer customer);
    Task InsertCustomerPasswordAsync(CustomerPassword customerPassword);
    Task<CustomerRole> GetCustomerRoleBySystemNameAsync(string systemName);
    Task InsertCustomerRoleAsync(CustomerRole customerRole);
    Task<IList<CustomerRole>> GetCustomerRolesAsync(Customer customer, bool showHidden = false);
    Task<bool> IsInCustomerRoleAsync(Customer customer, string customerRoleSystemName, bool onlyActiveCustomerRoles = true);
    Task AddCustomerRoleMappingAsync(CustomerCustomerRoleMapping roleMapping);
    Task RemoveCustomerRoleMappingAsync(Customer customer, CustomerRole role);
}

public class CustomerService(IRepository<Customer> customerRepository, IRepository<CustomerRole> roleRepository,
    IRepository<CustomerCustomerRoleMapping> mappingRepository, IRepository<CustomerPassword> passwordRepository) : ICustomerService
{
    public Task<Customer> GetCustomerByEmailAsync(string email) =>
        Task.FromResult(string.IsNullOrWhiteSpace(email) ? null : customerRepository.Table.OrderBy(c => c.Id)
            .FirstOrDefault(c => string.Equals(c.Email, email.Trim(), StringComparison.OrdinalIgnoreCase)));

    public Task InsertCustomerAsync(Customer customer) => customerRepository.InsertAsync(customer);
    public Task UpdateCustomerAsync(Customer customer) => customerRepository.UpdateAsync(customer);
    public Task InsertCustomerPasswordAsync(CustomerPassword customerPassword) => passwordRepository.InsertAsync(customerPassword);

    public Task<CustomerRole> GetCustomerRoleBySystemNameAsync(string systemName) =>
        Task.FromResult(string.IsNullOrEmpty(systemName) ? null : roleRepository.Table.OrderBy(r => r.Id).FirstOrDefault(r => r.SystemName == systemName));

    public Task InsertCustomerRoleAsync(CustomerRole customerRole) => roleRepository.InsertAsync(customerRole);

    public Task<IList<CustomerRole>> GetCustomerRolesAsync(Customer customer, bool showHidden = false)
    {
        var roleIds = mappingRepository.Table.Where(m => m.CustomerId == customer.Id).Select(m => m.CustomerRoleId).ToHashSet();
        return Task.FromResult<IList<CustomerRole>>(roleRepository.Table.Where(r => roleIds.Contains(r.Id) && (showHidden || r.Active)).ToList());
    }

    /// <summary>
    /// This stub does not check its arguments. nopCommerce throws ArgumentNullException when the
    /// customer is null or the role system name is empty.
    /// </summary>
    public async Task<bool> IsInCustomerRoleAsync(Customer customer, string customerRoleSystemName, bool onlyActiveCustomerRoles = true) =>
        (await GetCustomerRolesAsync(customer, !onlyActiveCustomerRoles)).Any(r => r.SystemName == customerRoleSystemName);

    public Task AddCustomerRoleMappingAsync(CustomerCustomerRoleMapping roleMapping) => mappingRepository.InsertAsync(roleMapping);

    public Task RemoveCustomerRoleMappingAsync(Customer customer, CustomerRole role) =>
        mappingRepository.DeleteAsync(m => m.CustomerId == customer.Id && m.CustomerRoleId == role.Id);
}
