// Stand-in for nopCommerce (Nop.Data.Mapping): table/column name overrides.
namespace Nop.Data.Mapping;

public interface INameCompatibility
{
}
