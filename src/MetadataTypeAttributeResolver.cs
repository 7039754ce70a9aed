using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace Jalnovik.Blazor.DynamicForm;

/// <summary>
/// Resolves attributes from buddy metadata types, either directly on the model type
/// or on the generated Facet source type (represented by <c>FacetAttribute</c>).
/// </summary>
public static class MetadataTypeAttributeResolver
{
    /// <summary>
    /// Retrieves the first attribute of the specified type applied to the given property,
    /// considering any metadata type or facet source type declared on the property's declaring type.
    /// </summary>
    /// <typeparam name="TAttribute">The attribute type to search for.</typeparam>
    /// <param name="property">The model property to inspect.</param>
    /// <returns>The matching attribute if found; otherwise, <see langword="null"/>.</returns>
    public static TAttribute? GetCustomAttribute<TAttribute>(PropertyInfo property)
        where TAttribute : Attribute
    {
        ArgumentNullException.ThrowIfNull(property);

        // Lookup order is the property itself, then the metadata class, then the facet source
        // type; the first match wins.
        return property.GetCustomAttribute<TAttribute>()
            ?? GetMetadataProperty(property)?.GetCustomAttribute<TAttribute>()
            ?? GetFacetSourceProperty(property)?.GetCustomAttribute<TAttribute>();
    }

    /// <summary>
    /// Retrieves the first attribute of the specified type applied to the given type,
    /// considering any metadata type declared on that type.
    /// </summary>
    /// <typeparam name="TAttribute">The attribute type to search for.</typeparam>
    /// <param name="modelType">The model type to inspect.</param>
    /// <returns>The matching attribute if found; otherwise, <see langword="null"/>.</returns>
    public static TAttribute? GetCustomAttribute<TAttribute>(Type modelType)
        where TAttribute : Attribute
    {
        ArgumentNullException.ThrowIfNull(modelType);

        // Only the metadata class is checked for types; facet source types are not considered
        // here.
        return modelType.GetCustomAttribute<TAttribute>()
            ?? modelType.GetCustomAttribute<MetadataTypeAttribute>()?.MetadataClassType.GetCustomAttribute<TAttribute>();
    }

    /// <summary>
    /// Determines whether the specified type has a metadata type declared via
    /// <see cref="MetadataTypeAttribute"/>.
    /// </summary>
    /// <param name="modelType">The model type to inspect.</param>
    /// <returns>True if a metadata type is available; otherwise, false.</returns>
    public static bool HasMetadataType(Type modelType)
    {
        ArgumentNullException.ThrowIfNull(modelType);

        return modelType.GetCustomAttribute<MetadataTypeAttribute>() is not null;
    }

    private static PropertyInfo? GetMetadataProperty(PropertyInfo property)
    {
        var declaringType = property.DeclaringType;
        var metadataType = declaringType?.GetCustomAttribute<MetadataTypeAttribute>()?.MetadataClassType;
        // Matches by property name alone, including non-public and static members, since the buddy
        // class only mirrors names.
        return metadataType?.GetProperty(property.Name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
    }

    private static PropertyInfo? GetFacetSourceProperty(PropertyInfo property)
    {
        var declaringType = property.DeclaringType;
        if (declaringType is null)
        {
            return null;
        }

        // Matched by full type name instead of a type reference, so no compile-time dependency on
        // the Facet library is needed.
        var facetAttribute = declaringType.GetCustomAttributes(inherit: false)
            .FirstOrDefault(attribute => attribute.GetType().FullName == "Facet.FacetAttribute");

        // SourceType is read by reflection; a missing property or a non-Type value means no facet
        // source.
        if (facetAttribute?.GetType().GetProperty("SourceType")?.GetValue(facetAttribute) is not Type sourceType)
        {
            return null;
        }

        return sourceType.GetProperty(property.Name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
    }
}
