using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using System.Reflection;
using FormCraft;

namespace Jalnovik.Blazor.DynamicForm;

/// <summary>
/// Adds FormCraft fields from a model's data-annotation attributes, read through
/// <see cref="MetadataTypeAttributeResolver"/> so a [MetadataType] buddy class counts.
/// </summary>
public static class AttributeFormBuilderExtensions
{
	/// <summary>
	/// Adds one field per public read-write property that is a field rather than a section, in
	/// [Display] Order, then declaration order; AutoGenerateField = false leaves a property out.
	/// </summary>
	public static FormBuilder<TModel> AddFieldsFromAttributesAndDisplayAttribute<TModel>(this FormBuilder<TModel> builder)
		where TModel : new()
	{
		var properties = typeof(TModel).GetProperties(BindingFlags.Public | BindingFlags.Instance)
			.Where(p => p.CanRead && p.CanWrite && NestedFormTreeBuilder.IsDisplayablePrimitive(p.PropertyType))
			.Select(p => (Property: p, Display: MetadataTypeAttributeResolver.GetCustomAttribute<DisplayAttribute>(p)))
			.Where(x => x.Display?.GetAutoGenerateField() != false)
			.OrderBy(x => x.Display?.GetOrder() ?? int.MaxValue);

		foreach (var (property, display) in properties)
		{
			var parameter = Expression.Parameter(typeof(TModel), "x");
			var expression = Expression.Lambda<Func<TModel, object>>(Expression.Convert(Expression.Property(parameter, property), typeof(object)), parameter);
			builder = builder.AddField(expression, field =>
			{
				field.WithLabel(display?.GetName() ?? property.Name);
				if (display?.GetPrompt() is { } prompt) field.WithPlaceholder(prompt);
				if (display?.GetDescription() is { } description) field.WithHelpText(description);
				if (display?.GetGroupName() is { } groupName) field.WithAttribute("GroupName", groupName);
				if (MetadataTypeAttributeResolver.GetCustomAttribute<RequiredAttribute>(property) is not null) field.Required();
				if ((Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType).IsEnum)
				{
					field.WithCustomRenderer((ICustomFieldRenderer)Activator.CreateInstance(typeof(EnumSelectFieldRenderer<>).MakeGenericType(property.PropertyType))!);
				}
			});
		}

		return builder;
	}
}
