// Stand-in for nopCommerce (Nop.Core.Domain.Security): a granted permission row.
namespace Nop.Core.Domain.Security;

public class PermissionGrant : BaseEntity
{
    public string PermissionSystemName { get; set; }
    public string CustomerRoleSystemName { get; set; }
}
