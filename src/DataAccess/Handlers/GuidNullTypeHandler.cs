using System;
using System.Data;
using Dapper;

namespace LuggageBox.BasicStructure.DataAccess.Handlers;

/// <summary>
/// Maps nullable Guids to text columns.
/// </summary>
public class GuidNullTypeHandler : SqlMapper.TypeHandler<Guid?>
{
    public override Guid? Parse(object value)
    {
        // The cast throws if the column does not hold a string. Text that is not a valid Guid,
        // including an empty string, becomes null.
        if (!Guid.TryParse((string)value, out var guid)) return null;

        return guid;
    }

    public override void SetValue(IDbDataParameter parameter, Guid? value)
    {
        // Writes a lower-case Guid, as GuidTypeHandler does, or an empty string instead of NULL. A
        // NOT NULL column will therefore still accept a missing value.
        parameter.Value = value.HasValue ? value.ToString() : "";
    }
}
