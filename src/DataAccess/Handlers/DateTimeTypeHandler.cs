using System;
using System.Data;
using Dapper;

namespace LuggageBox.BasicStructure.DataAccess.Handlers;

internal class DateTimeTypeHandler : SqlMapper.TypeHandler<DateTime>
{
    public override void SetValue(IDbDataParameter parameter, DateTime value)
    {
        // Stores the value as date text that Parse reads back, ignoring DateTime.Kind. For example,
        // 1970-01-02 00:00 is stored as "1970-01-02 00:00:00".
        parameter.Value = value.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", System.Globalization.CultureInfo.InvariantCulture);
    }

    public override DateTime Parse(object value)
    {
        // Parses the stored text with the current culture, which also reads the text SetValue
        // writes.
        return DateTime.Parse(value.ToString());
    }
}
