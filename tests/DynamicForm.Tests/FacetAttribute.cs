namespace Facet;

/// <summary>Test double of the Facet library's attribute, which the resolver finds by its full name.</summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class FacetAttribute(Type sourceType) : Attribute
{
    public Type SourceType { get; } = sourceType;
}
