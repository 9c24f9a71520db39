// Stand-in for nopCommerce (Nop.Data.Migrations): migration attribute with a version taken from a date string.
using System.Globalization;
using FluentMigrator;

namespace Nop.Data.Migrations;

public enum MigrationProcessType { NoMatter, Installation }

public class NopMigrationAttribute : MigrationAttribute
{
    public NopMigrationAttribute(string dateTime, string description)
        : this(dateTime, description, MigrationProcessType.NoMatter) { }

    public NopMigrationAttribute(string dateTime, string description, MigrationProcessType targetMigrationProcess)
        : base(ToVersion(dateTime), description)
    {
    }

    /// <summary>Turns "yyyy/MM/dd HH:mm:ss:fffffff" (or a shorter date) into its ticks</summary>
    public static long ToVersion(string dateTime)
    {
        string[] formats = ["yyyy/MM/dd HH:mm:ss:fffffff", "yyyy/MM/dd HH:mm:ss", "yyyy/MM/dd HH:mm", "yyyy/MM/dd"];
        return DateTime.TryParseExact(dateTime, formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var value)
            ? value.Ticks
            : throw new FormatException($"Not a migration date: '{dateTime}'");
    }
}
