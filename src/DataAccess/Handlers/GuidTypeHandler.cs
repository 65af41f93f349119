using System;
using System.Data;
using Dapper;

namespace LuggageBox.BasicStructure.DataAccess.Handlers;

internal class GuidTypeHandler : SqlMapper.TypeHandler<Guid>
{
    /// <summary>
    /// Writes lower-case text, as GuidNullTypeHandler does, so the same Guid is stored as one
    /// string; SQLite text comparison is case-sensitive.
    /// </summary>
    public override void SetValue(IDbDataParameter parameter, Guid value)
    {
        parameter.Value = value.ToString();
    }

    public override Guid Parse(object value)
    {
        // Throws on null or on text that is not a Guid. Both upper and lower case are accepted.
        return new Guid(value.ToString());
    }
}
