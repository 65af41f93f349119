using System;
using System.Data;
using Dapper;

namespace LuggageBox.BasicStructure.DataAccess.Handlers;

internal class DateTimeTypeHandler : SqlMapper.TypeHandler<DateTime>
{
    public override void SetValue(IDbDataParameter parameter, DateTime value)
    {
        // Stores the value as seconds since 1970-01-01, ignoring DateTime.Kind. For example,
        // 1970-01-02 00:00 is stored as 86400.
        parameter.Value = (value - new DateTime(1970, 1, 1)).TotalSeconds;
    }

    public override DateTime Parse(object value)
    {
        // Parses the stored text with the current culture. A number written by SetValue, such as
        // 86400, is not a valid date string for this parse.
        var result = DateTime.Parse(value.ToString());
        return result;
    }
}
