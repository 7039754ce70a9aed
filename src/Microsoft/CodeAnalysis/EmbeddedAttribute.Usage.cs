#pragma warning disable

namespace Microsoft.CodeAnalysis
{
	/// <summary>
	/// Indicates that the specified symbol was brought into the compilation from an embedded IL image (/link, /embed). This is used by some IL analysis tools.
	/// </summary>
	[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
	[global::System.AttributeUsage(global::System.AttributeTargets.Class | global::System.AttributeTargets.Struct | global::System.AttributeTargets.Enum | global::System.AttributeTargets.Constructor | global::System.AttributeTargets.Method | global::System.AttributeTargets.Property | global::System.AttributeTargets.Field | global::System.AttributeTargets.Event | global::System.AttributeTargets.Interface | global::System.AttributeTargets.Delegate)]
	internal sealed partial class EmbeddedAttribute : global::System.Attribute
	{
	}
}
