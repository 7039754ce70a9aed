/*
 * Gives ILogger source-generated helpers, one per level from Trace to Critical, each writing a
 * caller-built string through a single "{message}" template under a fixed event id, plus an
 * operation scope tagging entries with a name and Guid. The scope method forwards to a delegate
 * built once by LoggerMessage.DefineScope.
 */
using Microsoft.Extensions.Logging;
using System.Diagnostics.CodeAnalysis;

namespace Jalnovik.Blazor.DynamicForm;

[ExcludeFromCodeCoverage]
internal static partial class LoggerExtensions {
	/// <summary>
	/// Begins a <see cref="ILogger"/> scope for the given operation key.
	/// Attaches both the operation name and operation id to the scope.
	/// </summary>
	public static IDisposable BeginOperationScope(
		this ILogger logger,
		string operationName,
		Guid operationId
		) => OperationLogScope(logger, operationName, operationId);
	
	/// <summary>
	/// Event ids step by 10,000 per level, so the level can be read from the id alone; the optional
	/// exception becomes the entry's exception, not template text.
	/// </summary>
	[LoggerMessage(EventId = 10_000, Level = LogLevel.Trace,
		Message = "{message}", EventName = "GenericTraceLog")]
	public static partial void LogTrace(
		this ILogger logger,
		string message,
		Exception? exception = null);

	[LoggerMessage(EventId = 20_000, Level = LogLevel.Debug,
		Message = "{message}", EventName = "GenericDebugLog")]
	public static partial void LogDebug(
		this ILogger logger,
		string message,
		Exception? exception = null);

	[LoggerMessage(EventId = 30_000, Level = LogLevel.Information,
		Message = "{message}", EventName = "GenericInformationLog")]
	public static partial void LogInfo(
		this ILogger logger,
		string message,
		Exception? exception = null);

	[LoggerMessage(EventId = 40_000, Level = LogLevel.Warning,
		Message = "{message}", EventName = "GenericWarningLog")]
	public static partial void LogWarning(
		this ILogger logger,
		string message,
		Exception? exception = null);

	/// <summary>
	/// Error and Critical require the exception and default the message to empty, so a bare
	/// exception logs with blank text.
	/// </summary>
	[LoggerMessage(EventId = 50_000, Level = LogLevel.Error,
		Message = "{message}", EventName = "GenericErrorLog")]
	public static partial void LogError(
		this ILogger logger,
		Exception exception,
		string message = "");

	/// <summary>
	/// SkipEnabledCheck makes the generated method log without first asking IsEnabled.
	/// </summary>
	[LoggerMessage(EventId = 60_000, Level = LogLevel.Critical,
		Message = "{message}", EventName = "GenericCriticalLog", 
		SkipEnabledCheck = true)]
	public static partial void LogCritical(this ILogger logger,
		Exception exception, string message = "");

	/// <summary>
	/// The two placeholders bind in order to the string and Guid arguments, so ("Submit", id)
	/// yields "OperationName: Submit, OperationId: " followed by the Guid.
	/// </summary>
	static readonly Func<ILogger, string, Guid, IDisposable> OperationLogScope =
		LoggerMessage.DefineScope<string, Guid>("OperationName: {OperationName}," 
		+ " OperationId: {OperationId}");

}
