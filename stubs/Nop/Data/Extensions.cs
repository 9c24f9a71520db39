// Stand-in for nopCommerce (Nop.Data.Extensions): Create.TableFor<T>() for FluentMigrator migrations.
using FluentMigrator.Builders.Create;
using FluentMigrator.Builders.Create.Table;
using Nop.Core;
using Nop.Data.Mapping.Builders;

namespace Nop.Data.Extensions;

public static class FluentMigratorExtensions
{
    /// <summary>
    /// Creates the table of an entity: Id primary key, the columns of its NopEntityBuilder, then one column per remaining public property
    /// </summary>
    public static ICreateTableWithColumnSyntax TableFor<TEntity>(this ICreateExpressionRoot expressionRoot) where TEntity : BaseEntity
    {
        var type = typeof(TEntity);
        var builder = (CreateTableExpressionBuilder)expressionRoot.Table(type.Name);
        builder.WithColumn(nameof(BaseEntity.Id)).AsInt32().PrimaryKey().Identity();

        // Only the entity's own assembly is searched for a builder; nopCommerce looks through the
        // classes of all loaded assemblies.
        var entityBuilderType = type.Assembly.GetTypes()
            .FirstOrDefault(t => !t.IsAbstract && typeof(NopEntityBuilder<TEntity>).IsAssignableFrom(t));
        if (entityBuilderType != null)
            ((NopEntityBuilder<TEntity>)Activator.CreateInstance(entityBuilderType)).MapEntity(builder);

        var defined = builder.Expression.Columns.Select(column => column.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
        foreach (var property in type.GetProperties().Where(p => p.CanRead && p.CanWrite && !defined.Contains(p.Name)))
        {
            var propertyType = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            var column = builder.WithColumn(property.Name);
            ICreateTableColumnOptionOrWithColumnSyntax typed;
            // There is no byte[] mapping, so binary properties get no column here; nopCommerce
            // maps them as binary.
            if (propertyType == typeof(string)) typed = column.AsString(int.MaxValue);
            else if (propertyType == typeof(int) || propertyType.IsEnum) typed = column.AsInt32();
            else if (propertyType == typeof(long)) typed = column.AsInt64();
            else if (propertyType == typeof(bool)) typed = column.AsBoolean();
            else if (propertyType == typeof(decimal)) typed = column.AsDecimal(18, 4);
            else if (propertyType == typeof(double)) typed = column.AsDouble();
            else if (propertyType == typeof(DateTime)) typed = column.AsDateTime2();
            else if (propertyType == typeof(Guid)) typed = column.AsGuid();
            else continue;
            if (property.PropertyType == typeof(string) || Nullable.GetUnderlyingType(property.PropertyType) != null)
                typed.Nullable();
            else
                typed.NotNullable();
        }

        return builder;
    }
}
