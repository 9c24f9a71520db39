// Stand-in for nopCommerce (Nop.Data.Mapping): table/column name overrides.
namespace Nop.Data.Mapping;

public interface INameCompatibility
{
    Dictionary<Type, string> TableNames { get; }
    Dictionary<(Type, string), string> ColumnName { get; }
}
