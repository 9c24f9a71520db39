using MelveVo.Plugin.Marketplace.FnacDarty.Domain;
using Nop.Data;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Services;

/// <summary>
/// CRUD for the plugin-owned FnacDartyAccount table.
/// </summary>
public class FnacDartyAccountService
{
    #region Fields

    protected readonly IRepository<FnacDartyAccount> _accountRepository;

    #endregion

    #region Ctor

    public FnacDartyAccountService(IRepository<FnacDartyAccount> accountRepository)
    {
        _accountRepository = accountRepository;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Indicates whether the API credentials (partner id, shop id, API key) of an account are all specified.
    /// </summary>
    public static bool HasCredentials(FnacDartyAccount account)
    {
        return account != null && !string.IsNullOrWhiteSpace(account.PartnerId)
            && !string.IsNullOrWhiteSpace(account.ShopId) && !string.IsNullOrWhiteSpace(account.ApiKey);
    }

    /// <summary>
    /// Gets all accounts ordered by display order then name, only the active ones when requested.
    /// </summary>
    public virtual async Task<IList<FnacDartyAccount>> GetAllAccountsAsync(bool activeOnly = false)
    {
        var query = _accountRepository.Table;
        if (activeOnly)
            query = query.Where(account => account.Active);

        return await query.OrderBy(account => account.DisplayOrder).ThenBy(account => account.Name)
            .ThenBy(account => account.Id).ToListAsync();
    }

    /// <summary>
    /// Gets an account by identifier, or null if none.
    /// </summary>
    public virtual async Task<FnacDartyAccount> GetAccountByIdAsync(int id)
    {
        return id > 0 ? await _accountRepository.GetByIdAsync(id) : null;
    }

    /// <summary>
    /// Inserts an account.
    /// </summary>
    public virtual async Task InsertAccountAsync(FnacDartyAccount account)
    {
        await _accountRepository.InsertAsync(account);
    }

    /// <summary>
    /// Updates an account (and stamps its update date).
    /// </summary>
    public virtual async Task UpdateAccountAsync(FnacDartyAccount account)
    {
        account.UpdatedOnUtc = DateTime.UtcNow;
        await _accountRepository.UpdateAsync(account);
    }

    /// <summary>
    /// Deletes an account.
    /// </summary>
    public virtual async Task DeleteAccountAsync(FnacDartyAccount account)
    {
        await _accountRepository.DeleteAsync(account);
    }

    #endregion
}
