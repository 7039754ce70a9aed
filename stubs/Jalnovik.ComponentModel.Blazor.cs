// Stand-in for the maker's package Jalnovik.ComponentModel.Blazor, which no registry here serves.
// Only what this project uses: the [InlineStyleParameters] marker and IInlineStyleParameters.
namespace Jalnovik.ComponentModel.Blazor;

/// <summary>Marks a component whose style parameters are turned into an inline style.</summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public sealed class InlineStyleParametersAttribute : Attribute;

/// <summary>A component that builds its inline style from its own parameters.</summary>
public interface IInlineStyleParameters
{
    string GenerateInlineStyle();
}
