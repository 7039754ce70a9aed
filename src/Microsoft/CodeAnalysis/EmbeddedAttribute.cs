namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// Compiler-recognized marker type, declared locally so it is available when targeting
    /// frameworks that lack it.
    /// </summary>
    internal sealed partial class EmbeddedAttribute : Attribute;
}
