/*
 * Serilog extension methods that tag a logger with a class name or with the calling location.
 */
using System.Runtime.CompilerServices;
using Serilog;

namespace LuggageBox.BasicStructure.Helpers;

public static class LoggerHelper
{
    public static ILogger FromContextClass<T>(this ILogger that)
        => that.ForContext("SourceContext", typeof(T).Name);
    
    /// <summary>
    /// The compiler fills in the caller's member, file and line, which become the MemberName,
    /// FilePath and LineNumber properties.
    /// </summary>
    public static ILogger Here(
        this ILogger logger,
        [CallerMemberName] string memberName = "",
        [CallerFilePath] string sourceFilePath = "",
        [CallerLineNumber] int sourceLineNumber = 0)
    {
        return logger
            .ForContext("MemberName", memberName)
            .ForContext("FilePath", sourceFilePath)
            .ForContext("LineNumber", sourceLineNumber);
    }


}
