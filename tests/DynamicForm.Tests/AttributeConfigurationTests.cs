/*
 * Checks how form configurations are built from data-annotation attributes. The provider test
 * builds Person and Buddy configurations and expects their Display order, labels, required flags,
 * group names and enum renderers; Buddy's attributes come only from its [MetadataType] class. The
 * resolver test finds attributes in three places: on a property itself, on its buddy class and on
 * the Facet source type. The last test filters a configuration by group name.
 */
using System.ComponentModel.DataAnnotations;
using FormCraft;
using Jalnovik.Blazor.DynamicForm;

namespace DynamicForm.Tests;

public class AttributeConfigurationTests
{
    /// <summary>
    /// Buddy declares no attributes of its own. The buddy's Code is typed object while Buddy's is
    /// string, yet its Display and Required still reach this Code field, so the match does not
    /// depend on the property type.
    /// </summary>
    [MetadataType(typeof(BuddyMetadata))]
    public class Buddy
    {
        public string Code { get; set; } = string.Empty;
        /// <summary>
        /// Channel has no Display, so it sorts after Code at int.MaxValue. Its renderer is built
        /// from the nullable type itself, which gives EnumSelectFieldRenderer&lt;Contact?&gt;.
        /// </summary>
        public Contact? Channel { get; set; }
        /// <summary>
        /// A getter-only property fails the CanWrite filter, which is why only Code and Channel are
        /// expected.
        /// </summary>
        public string ReadOnly => Code;
    }

    public class BuddyMetadata
    {
        [Display(Name = "Code", Order = 1)]
        [Required]
        public object Code { get; set; } = null!;
    }

    public class Source
    {
        [Display(Name = "From the source")]
        public string Title { get; set; } = string.Empty;
    }

    /// <summary>
    /// Title takes Required from this class and Display from Source. Plain has no Display in either
    /// class, so the resolver returns null for it.
    /// </summary>
    [Facet.Facet(typeof(Source))]
    public class SourceFacet
    {
        [Required]
        public string Title { get; set; } = string.Empty;

        public string Plain { get; set; } = string.Empty;
    }

    [Fact]
    public void Provider_BuildsFieldsFromAttributes()
    {
        var provider = new DefaultFormConfigurationProvider();
        var config = (IFormConfiguration<Person>)provider.GetConfiguration(typeof(Person))!;

        // Display Order first, then declaration order; sections and AutoGenerateField = false are left out.
        Assert.Equal(["Age", "Name", "Contact"], config.Fields.Select(f => f.FieldName));
        var name = config.Fields[1];
        Assert.Equal(("Full name", "Jane Doe", "As on the passport", true, "Personal"), (name.Label, name.Placeholder, name.HelpText, name.IsRequired, name.AdditionalAttributes["GroupName"]));
        Assert.False(config.Fields[0].IsRequired);
        Assert.IsType<EnumSelectFieldRenderer<Contact>>(config.Fields[2].CustomRenderer);
        // The generic overload returns the very instance built for typeof(Person), so the provider
        // keeps one configuration per type.
        Assert.Same(config, provider.GetConfiguration<Person>());
        // A null type gives null instead of throwing.
        Assert.Null(provider.GetConfiguration(null!));

        var buddy = provider.GetConfiguration<Buddy>()!;
        Assert.Equal(["Code", "Channel"], buddy.Fields.Select(f => f.FieldName));
        Assert.True(buddy.Fields[0].IsRequired);
        Assert.IsType<EnumSelectFieldRenderer<Contact?>>(buddy.Fields[1].CustomRenderer);
    }

    [Fact]
    public void Resolver_LooksAtThePropertyItsBuddyAndItsFacetSource()
    {
        Assert.NotNull(MetadataTypeAttributeResolver.GetCustomAttribute<RequiredAttribute>(typeof(SourceFacet).GetProperty("Title")!));
        Assert.Equal("Code", MetadataTypeAttributeResolver.GetCustomAttribute<DisplayAttribute>(typeof(Buddy).GetProperty("Code")!)!.Name);
        Assert.Equal("From the source", MetadataTypeAttributeResolver.GetCustomAttribute<DisplayAttribute>(typeof(SourceFacet).GetProperty("Title")!)!.Name);
        Assert.Null(MetadataTypeAttributeResolver.GetCustomAttribute<DisplayAttribute>(typeof(SourceFacet).GetProperty("Plain")!));
        Assert.NotNull(MetadataTypeAttributeResolver.GetCustomAttribute<MetadataTypeAttribute>(typeof(Buddy)));
        Assert.True(MetadataTypeAttributeResolver.HasMetadataType(typeof(Buddy)));
        Assert.False(MetadataTypeAttributeResolver.HasMetadataType(typeof(Person)));
    }

    [Fact]
    public void FilterByGroup_KeepsOnlyThatGroup()
    {
        var config = new DefaultFormConfigurationProvider().GetConfiguration<Person>()!;

        // The group name matches regardless of case, and filtering returns a new configuration
        // while the original keeps all 3 fields.
        var personal = config.FilterByGroup("PERSONAL");
        Assert.Equal(["Age", "Name"], personal.Fields.Select(f => f.FieldName));
        Assert.Equal(3, config.Fields.Count);

        // A blank group name keeps every field but still returns a copy.
        var all = config.FilterByGroup(" ");
        Assert.NotSame(config, all);
        Assert.Equal(3, all.Fields.Count);

        var grouped = new DynamicFormBuilder().Build<Person>(DynamicFormUtils.FromJson("""{ "fields": [ { "name": "Name" } ], "fieldGroups": [ { "groupLabel": "G", "fields": [ "Name" ] } ] }""")!, null);
        // A configuration built from schema field groups comes back unchanged from FilterByGroup.
        Assert.Same(grouped, grouped.FilterByGroup("Other"));
    }
}
