/*
 * Turns a DynamicFormSchema into a FormCraft form configuration for a model type. Build starts a
 * FormBuilder and applies the form CSS class and setting flags. It then passes each schema field
 * to AddFieldFromJson, which resolves the model property's CLR type and hands the field to a
 * type-specific adder. When an adder finds a property type it cannot bind, it logs a warning and
 * falls back to AddGenericField, which binds the property boxed as object. After the builder is
 * built, a non-empty group list wraps the result in CustomGroupedFormConfiguration; that wrapper
 * copies the inner settings and turns each group definition into a FieldGroup.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using FormCraft;
using Microsoft.Extensions.Logging;

namespace Jalnovik.Blazor.DynamicForm
{
	/// <summary>
	/// Builds a FormCraft IFormConfiguration<TModel> from a DynamicFormSchema using reflection.
	/// </summary>
	public sealed class DynamicFormBuilder : IDynamicFormBuilder
	{
		// Cache for model property metadata (property name -> property type) per model type.
		private static readonly ConcurrentDictionary<Type, Dictionary<string, Type>> ModelPropertyCache = new();

		/// <summary>
		/// Builds the FormCraft configuration for <typeparamref name="TModel"/> using the given definition.
		/// </summary>
		/// <typeparam name="TModel">The model type.</typeparam>
		/// <param name="definition">The JSON form definition.</param>
		/// <param name="logger">An optional logger.</param>
		/// <returns>A FormCraft form configuration.</returns>
		/// <exception cref="ArgumentNullException">Thrown when <paramref name="definition"/> is <c>null</c>.</exception>
		public IFormConfiguration<TModel> Build<TModel>(
			DynamicFormSchema definition,
			ILogger? logger)
			where TModel : class, new()
		{
			ArgumentNullException.ThrowIfNull(definition);

			// Create base FormCraft configuration builder.
			var formBuilder = FormBuilder<TModel>.Create();

			if (!string.IsNullOrWhiteSpace(definition.FormCssClass))
				formBuilder = formBuilder.WithCssClass(definition.FormCssClass);

			// Form-level settings.
			if (definition.FormSettings.HasFlag(DynamicFormSettings.ShowValidationSummary))
				formBuilder = formBuilder.ShowValidationSummary(true);
			if (definition.FormSettings.HasFlag(DynamicFormSettings.ShowRequiredIndicator))
				formBuilder = formBuilder.ShowRequiredIndicator(true, "*");

			// Add fields from the definition.
			if (definition.Fields is not null && definition.Fields.Count > 0)
			{
				// Fields are added in schema order, and the adder's returned builder replaces the
				// current one on each pass.
				foreach (var field in definition.Fields)
				{
					// An entry with a blank name, or one that names no model property, comes back
					// as the unchanged builder, so that field is left out and the loop continues.
					formBuilder = AddFieldFromJson(formBuilder, field, logger);
				}
			}

			var inner = formBuilder.Build();

			// If there are grouping definitions, wrap with a grouped configuration describing FieldGroups.
			if (definition.FieldGroups is not null && definition.FieldGroups.Count > 0)
			{
				// The wrapper is only created when at least one group exists; with zero groups the
				// plain built configuration is returned unchanged.
				return new CustomGroupedFormConfiguration<TModel>(inner, definition.FieldGroups.ToList());
			}
			else
			{
				return inner;
			}
		}

		/// <summary>
		/// Grouped form configuration wrapper built from <see cref="FieldGroupDefinition"/> entries.
		/// </summary>
		/// <typeparam name="TModel">The model type.</typeparam>
		public sealed class CustomGroupedFormConfiguration<TModel> : IGroupedFormConfiguration<TModel>
			where TModel : class, new()
		{
			/// <summary>
			/// Creates a new <see cref="CustomGroupedFormConfiguration{TModel}"/>.
			/// </summary>
			/// <param name="innerConfig">The underlying form configuration.</param>
			/// <param name="groups">The grouping definitions.</param>
			/// <exception cref="ArgumentNullException">Thrown when <paramref name="innerConfig"/> or <paramref name="groups"/> is <c>null</c>.</exception>
			public CustomGroupedFormConfiguration(
				IFormConfiguration<TModel> innerConfig,
				List<FieldGroupDefinition> groups)
			{
				ArgumentNullException.ThrowIfNull(innerConfig);
				ArgumentNullException.ThrowIfNull(groups);

				// The values below are read once here. Later changes to the inner configuration's
				// scalar settings do not reach this wrapper, and Fields becomes a new list holding
				// the same field objects.
				InnerConfig = innerConfig;
				// Always true, because Build only creates this wrapper when the schema has groups.
				UseFieldGroups = true;
				// Each definition becomes one FieldGroup, in schema order, with fixed presentation
				// defaults: one column, order 0, and a card with elevation 1. A null label becomes
				// an empty name.
				FieldGroups = groups.Select(g =>
				{
					var fg = new FieldGroup<TModel>
					{
						Name = g.GroupLabel ?? string.Empty,
						Columns = 1,
						CssClass = string.Empty,
						Order = 0,
						ShowCard = true,
						CardElevation = 1,
					};
					// A group with null Fields stays empty. Blank names are filtered out, but
					// names are neither checked against the model's properties nor de-duplicated.
					if (g.Fields is not null)
					{
						foreach (var fieldName in g.Fields.Where(x => !string.IsNullOrWhiteSpace(x)))
							fg.FieldNames.Add(fieldName);
					}
					return fg;
				}).ToList();

				// Mirror inner configuration properties.
				CssClass = innerConfig.CssClass;
				ShowValidationSummary = innerConfig.ShowValidationSummary;
				ShowRequiredIndicator = innerConfig.ShowRequiredIndicator;
				RequiredIndicator = innerConfig.RequiredIndicator;
				Security = innerConfig.Security;
				// A null Fields or FieldDependencies on the inner configuration is replaced with
				// an empty collection, so consumers can enumerate without null checks.
				Fields = innerConfig.Fields?.ToList() ?? new List<IFieldConfiguration<TModel, object>>();
				FieldDependencies = innerConfig.FieldDependencies ?? new Dictionary<string, List<IFieldDependency<TModel>>>();
				Layout = innerConfig.Layout;
			}

			/// <summary>
			/// Gets the underlying form configuration.
			/// </summary>
			public IFormConfiguration<TModel> InnerConfig { get; }

			/// <summary>
			/// Gets or sets a value indicating whether field groups should be used.
			/// </summary>
			public bool UseFieldGroups { get; set; }

			/// <summary>
			/// Gets the list of field groups.
			/// </summary>
			public List<FieldGroup<TModel>> FieldGroups { get; set; }

			/// <summary>
			/// Gets or sets a value indicating whether a validation summary should be displayed.
			/// </summary>
			public bool ShowValidationSummary { get; set; }

			/// <summary>
			/// Gets or sets a value indicating whether required indicators should be displayed.
			/// </summary>
			public bool ShowRequiredIndicator { get; set; }

			/// <summary>
			/// Gets or sets the CSS class applied to the form element.
			/// </summary>
			public string CssClass { get; set; } = string.Empty;

			/// <summary>
			/// Gets or sets the indicator string used for required fields.
			/// </summary>
			public string RequiredIndicator { get; set; } = "*";

			/// <summary>
			/// Gets the flat list of field configurations.
			/// </summary>
			public List<IFieldConfiguration<TModel, object>> Fields { get; set; }

			/// <summary>
			/// Gets the map of field name to dependent-field list.
			/// </summary>
			public Dictionary<string, List<IFieldDependency<TModel>>> FieldDependencies { get; set; }

			/// <summary>
			/// Gets or sets the form layout.
			/// </summary>
			public FormLayout Layout { get; set; }

			/// <summary>
			/// Gets or sets the security provider.
			/// </summary>
			public IFormSecurity? Security { get; set; }
		}

		#region Helpers for JSON-driven fields

		/// <summary>
		/// Resolves a schema field to a model property and dispatches on the field type. The
		/// property map is built once per model type from GetProperties, which returns public
		/// properties, and its keys are case-insensitive, so a field named "email" finds a property
		/// Email. Two public properties whose names differ only by case would make ToDictionary
		/// throw while the cache entry is built.
		/// </summary>
		private static FormBuilder<TModel> AddFieldFromJson<TModel>(
			FormBuilder<TModel> builder,
			DynamicFormField field,
			ILogger? logger)
			where TModel : class, new()
		{
			if (string.IsNullOrWhiteSpace(field.Name))
				return builder;

			var modelType = typeof(TModel);
			var propertyMap = ModelPropertyCache.GetOrAdd(modelType, t =>
				t.GetProperties()
					.ToDictionary(p => p.Name, p => p.PropertyType, StringComparer.OrdinalIgnoreCase));

			if (!propertyMap.TryGetValue(field.Name, out var propertyType))
			{
				// The unknown name is logged and the field is dropped, not bound.
				logger?.LogWarning("Model property not found. Model={Model}, FieldName={FieldName}", modelType.Name, field.Name);
				return builder;
			}

			switch (field.Type)
			{
				case FormFieldType.Select:
					return AddSelectField(builder, field.Name, propertyType, field, logger);

				case FormFieldType.Number:
					return AddNumericField(builder, field.Name, propertyType, field, logger);

				case FormFieldType.Checkbox:
					return AddCheckboxField(builder, field.Name, propertyType, field, logger);

				case FormFieldType.Email:
					return AddEmailField(builder, field.Name, propertyType, field, logger);

				case FormFieldType.Textarea:
					return AddTextAreaField(builder, field.Name, propertyType, field, logger);

				// Text, None and any unlisted type share the text adder, which itself sends
				// non-string properties to the generic path.
				case FormFieldType.Text:
				case FormFieldType.None:
				default:
					return AddTextField(builder, field.Name, propertyType, field, logger);
			}
		}

		/// <summary>
		/// Binds a property whose type is exactly string, using a strongly typed x =&gt; x.Prop
		/// expression. Any other type, nullable or not, is logged and bound through the generic
		/// object path instead.
		/// </summary>
		private static FormBuilder<TModel> AddTextField<TModel>(
			FormBuilder<TModel> builder,
			string propertyName,
			Type propertyType,
			DynamicFormField field,
			ILogger? logger)
			where TModel : class, new()
		{
			if (propertyType != typeof(string))
			{
				logger?.LogWarning(
					"Text field expects string property. Model={Model}, FieldName={FieldName}, PropertyType={PropertyType}",
					typeof(TModel).Name, field.Name, propertyType.FullName);

				return AddGenericField(builder, propertyName, propertyType, field, logger);
			}

			var expression = CreateExpression<string, TModel>(propertyName);

			return builder.AddField(expression, fc =>
			{
				// A null label falls back to the field name; an empty label does not, because only
				// null is checked.
				fc.WithLabel(field.Label ?? field.Name);

				// The placeholder is set only when the prompt has non-whitespace text.
				if (!string.IsNullOrWhiteSpace(field.Prompt))
				{
					fc.WithPlaceholder(field.Prompt);
				}

				if (field.Required)
				{
					fc.Required();
				}
			});
		}

		/// <summary>
		/// Same as the text field, plus the "email" input type.
		/// </summary>
		private static FormBuilder<TModel> AddEmailField<TModel>(
			FormBuilder<TModel> builder,
			string propertyName,
			Type propertyType,
			DynamicFormField field,
			ILogger? logger)
			where TModel : class, new()
		{
			if (propertyType != typeof(string))
			{
				// A non-string property goes through AddTextField, which logs the warning and
				// binds it generically, so the email input type is not applied in that case.
				return AddTextField(builder, propertyName, propertyType, field, logger);
			}

			var expression = CreateExpression<string, TModel>(propertyName);

			return builder.AddField(expression, fc =>
			{
				fc.WithLabel(field.Label ?? field.Name);
				fc.WithInputType("email");

				if (!string.IsNullOrWhiteSpace(field.Prompt))
				{
					fc.WithPlaceholder(field.Prompt);
				}

				if (field.Required)
				{
					fc.Required();
				}
			});
		}

		/// <summary>
		/// Binds a string property as a multi-line input. The rows attribute comes from
		/// TextAreaLines when it is positive, otherwise 3; for example 0 or -2 gives 3, and 6 gives
		/// 6. A non-string property goes to the generic path without a warning.
		/// </summary>
		private static FormBuilder<TModel> AddTextAreaField<TModel>(
			FormBuilder<TModel> builder,
			string propertyName,
			Type propertyType,
			DynamicFormField field,
			ILogger? logger)
			where TModel : class, new()
		{
			if (propertyType != typeof(string))
			{
				return AddGenericField(builder, propertyName, propertyType, field, logger);
			}

			var expression = CreateExpression<string, TModel>(propertyName);
			var rows = field.TextAreaLines > 0 ? field.TextAreaLines : 3;

			return builder.AddField(expression, fc =>
			{
				fc.WithLabel(field.Label ?? field.Name);
				fc.WithInputType("textarea");
				fc.WithAttribute("rows", rows);
				if (!string.IsNullOrWhiteSpace(field.Prompt))
				{
					fc.WithPlaceholder(field.Prompt);
				}

				if (field.Required)
				{
					fc.Required();
				}
			});
		}

		/// <summary>
		/// Accepts any of the eleven numeric types, nullable or not: UnwrapNullable turns int? into
		/// (int, true) before IsNumericType checks it. The local AddTypedNumericField builds a
		/// TNumber? expression for nullable properties because the lambda's value type must equal
		/// the property type, and Expression.Lambda throws on a mismatch. Configure is generic so
		/// both variants receive identical settings.
		/// </summary>
		private static FormBuilder<TModel> AddNumericField<TModel>(
			FormBuilder<TModel> builder,
			string propertyName,
			Type propertyType,
			DynamicFormField field,
			ILogger? logger)
			where TModel : class, new()
		{
			var (underlying, isNullable) = UnwrapNullable(propertyType);

			if (!IsNumericType(underlying))
			{
				logger?.LogWarning(
					"Number field expects numeric property. Model={Model}, FieldName={FieldName}, PropertyType={PropertyType}",
					typeof(TModel).Name, field.Name, propertyType.FullName);

				return AddGenericField(builder, propertyName, propertyType, field, logger);
			}

			var label = field.Label ?? field.Name;

			// We reuse a single implementation and just change the CLR type.
			FormBuilder<TModel> AddTypedNumericField<TNumber>() where TNumber : struct
			{
				// The expression's value type is the property's own type: TNumber, or TNumber? for a
				// nullable property.
				return isNullable
					? builder.AddField(CreateExpression<TNumber?, TModel>(propertyName), Configure)
					: builder.AddField(CreateExpression<TNumber, TModel>(propertyName), Configure);
			}

			void Configure<TValue>(FieldBuilder<TModel, TValue> fc)
			{
				// Only the label, the number input type and Required are applied; the prompt is
				// not used for numeric fields.
				fc.WithLabel(label);
				fc.WithInputType("number");
				if (field.Required)
				{
					fc.Required();
				}
			}

			// Handle common numeric types.
			if (propertyType == typeof(byte) || propertyType == typeof(byte?))
				return AddTypedNumericField<byte>();

			if (propertyType == typeof(sbyte) || propertyType == typeof(sbyte?))
				return AddTypedNumericField<sbyte>();

			if (propertyType == typeof(short) || propertyType == typeof(short?))
				return AddTypedNumericField<short>();

			if (propertyType == typeof(ushort) || propertyType == typeof(ushort?))
				return AddTypedNumericField<ushort>();

			if (propertyType == typeof(int) || propertyType == typeof(int?))
				return AddTypedNumericField<int>();

			if (propertyType == typeof(uint) || propertyType == typeof(uint?))
				return AddTypedNumericField<uint>();

			if (propertyType == typeof(long) || propertyType == typeof(long?))
				return AddTypedNumericField<long>();

			if (propertyType == typeof(ulong) || propertyType == typeof(ulong?))
				return AddTypedNumericField<ulong>();

			if (propertyType == typeof(float) || propertyType == typeof(float?))
				return AddTypedNumericField<float>();

			if (propertyType == typeof(double) || propertyType == typeof(double?))
				return AddTypedNumericField<double>();

			if (propertyType == typeof(decimal) || propertyType == typeof(decimal?))
				return AddTypedNumericField<decimal>();

			// Fallback. Should not happen because IsNumericType() covered all.
			logger?.LogWarning(
				"Number field expects numeric property. Model={Model}, FieldName={FieldName}, PropertyType={PropertyType}",
				typeof(TModel).Name, field.Name, propertyType.FullName);

			return AddGenericField(builder, propertyName, propertyType, field, logger);
		}

		/// <summary>
		/// Accepts only bool and bool?. The two branches differ only in the expression's value
		/// type, which must match the property exactly for CreateExpression to succeed.
		/// </summary>
		private static FormBuilder<TModel> AddCheckboxField<TModel>(
			FormBuilder<TModel> builder,
			string propertyName,
			Type propertyType,
			DynamicFormField field,
			ILogger? logger)
			where TModel : class, new()
		{
			if (propertyType != typeof(bool) && propertyType != typeof(bool?))
			{
				logger?.LogWarning(
					"Checkbox field expects bool property. Model={Model}, FieldName={FieldName}, PropertyType={PropertyType}",
					typeof(TModel).Name, field.Name, propertyType.FullName);

				// A wrong type, such as int, is logged and bound generically instead of as a
				// checkbox.
				return AddGenericField(builder, propertyName, propertyType, field, logger);
			}

			var label = field.Label ?? field.Name;

			// For bool.
			if (propertyType == typeof(bool))
			{
				var expression = CreateExpression<bool, TModel>(propertyName);

				return builder.AddField(expression, fc =>
				{
					fc.WithLabel(label);
					fc.WithInputType("checkbox");

					if (field.Required)
					{
						fc.Required();
					}
				});
			}

			// For bool?
			if (propertyType == typeof(bool?))
			{
				var expression = CreateExpression<bool?, TModel>(propertyName);

				return builder.AddField(expression, fc =>
				{
					fc.WithLabel(label);
					fc.WithInputType("checkbox");

					if (field.Required)
					{
						fc.Required();
					}
				});
			}

			return AddGenericField(builder, propertyName, propertyType, field, logger);
		}

		/// <summary>
		/// Binds string or enum properties, including nullable enums, since the check uses the
		/// unwrapped type. Options are normalized first, and an empty result sends the field to the
		/// generic path. String properties use FormCraft's dropdown extension. Enum properties are
		/// bound boxed as object and rendered by an EnumSelectFieldRenderer constructed through
		/// reflection for the property type.
		/// </summary>
		private static FormBuilder<TModel> AddSelectField<TModel>(
			FormBuilder<TModel> builder,
			string propertyName,
			Type propertyType,
			DynamicFormField field,
			ILogger? logger)
			where TModel : class, new()
		{
			var (underlying, _) = UnwrapNullable(propertyType);

			// Supports string or enum properties.
			var isString = underlying == typeof(string);
			var isEnum = underlying.IsEnum;

			if (!isString && !isEnum)
			{
				logger?.LogWarning(
					"Select field expects string or enum property. Model={Model}, FieldName={FieldName}, PropertyType={PropertyType}",
					typeof(TModel).Name, field.Name, propertyType.FullName);

				return AddGenericField(builder, propertyName, propertyType, field, logger);
			}

			// Normalize options.
			var normalized = NormalizeOptions(field);
			if (normalized.Count == 0)
			{
				logger?.LogWarning("Select field has no options. FieldName={FieldName}", field.Name);
				return AddGenericField(builder, propertyName, propertyType, field, logger);
			}

			if (isString)
			{
				// The dropdown call below receives only the label and the options, so Prompt and
				// Required are not applied on the string path.
				var expression = CreateExpression<string, TModel>(field.Name);

				try
				{
					// Each option becomes a (value, label) tuple; for example Value "us" with
					// Label "United States" gives ("us", "United States").
					var options = normalized
						.Select(o => (o.Key, o.Value))
						.ToArray();

					return builder.AddDropdownField(
						expression,
						field.Label ?? field.Name,
						options);
				}
				catch (Exception ex)
				{
					// Any exception from the extension is logged, and the field is still added
					// through the generic object binding.
					logger?.LogWarning(ex, "Failed to add dropdown field via extension. FieldName={FieldName}", field.Name);
					return AddGenericField(builder, field.Name, propertyType, field, logger);
				}
			}

			// Enum property path: rendered by EnumSelectFieldRenderer, one option per schema option
			// (value = enum member name).
			var param = Expression.Parameter(typeof(TModel), "x");
			var enumExpression = Expression.Lambda<Func<TModel, object>>(Expression.Convert(Expression.Property(param, field.Name), typeof(object)), param);
			var renderer = (ICustomFieldRenderer)Activator.CreateInstance(typeof(EnumSelectFieldRenderer<>).MakeGenericType(propertyType))!;
			var enumOptions = normalized.Select(o => new SelectOption<string>(o.Key, o.Value)).ToList();

			return builder.AddField(enumExpression, fc =>
			{
				// The normalized options travel to the custom renderer as the "EnumOptions"
				// attribute, where each option's key is matched against enum member names.
				fc.WithLabel(field.Label ?? field.Name);
				fc.WithCustomRenderer(renderer);
				fc.WithAttribute("EnumOptions", enumOptions);

				if (field.Required)
				{
					fc.Required();
				}
			});
		}

		/// <summary>
		/// Fallback binding for any property type: Expression.Convert boxes the value so the lambda
		/// fits Func&lt;TModel, object&gt;. If AddField throws, the exception is logged and the
		/// builder is returned unchanged, which drops the field.
		/// </summary>
		private static FormBuilder<TModel> AddGenericField<TModel>(
			FormBuilder<TModel> builder,
			string propertyName,
			Type propertyType,
			DynamicFormField field,
			ILogger? logger)
			where TModel : class, new()
		{
			// Best-effort: bind as object so layout still works.
			var param = Expression.Parameter(typeof(TModel), "x");
			var prop = Expression.Property(param, propertyName);
			var converted = Expression.Convert(prop, typeof(object));
			var lambda = Expression.Lambda<Func<TModel, object>>(converted, param);

			try
			{
				return builder.AddField(lambda, fc =>
				{
					fc.WithLabel(field.Label ?? field.Name);

					if (!string.IsNullOrWhiteSpace(field.Prompt))
					{
						fc.WithPlaceholder(field.Prompt);
					}

					if (field.Required)
					{
						fc.Required();
					}
				});
			}
			catch (Exception ex)
			{
				logger?.LogWarning(ex, "Failed to add generic field via AddField<object>. FieldName={FieldName}", field.Name);
				return builder;
			}
		}

		/// <summary>
		/// Turns schema options into key/label pairs. A missing value borrows the label and a
		/// missing label borrows the key; options where both are blank are skipped.
		/// </summary>
		private static List<KeyValuePair<string, string>> NormalizeOptions(DynamicFormField field)
		{
			if (field.Options is null || field.Options.Count == 0)
				return [];

			var list = new List<KeyValuePair<string, string>>(field.Options.Count);

			foreach (FormOption o in field.Options)
			{
				// For example, Value null with Label "Red" gives the key "Red" and the label
				// "Red".
				var key = o.Value ?? string.Empty;
				var label = o.Label ?? string.Empty;

				if (string.IsNullOrWhiteSpace(key))
					key = label;

				if (string.IsNullOrWhiteSpace(label))
					label = key;

				// This check runs after both fallbacks, so a key is still blank only when value
				// and label were both blank or whitespace.
				if (string.IsNullOrWhiteSpace(key))
					continue;

				list.Add(new KeyValuePair<string, string>(key, label));
			}

			// De-duplicate by key while keeping first label.
			return list
				.GroupBy(x => x.Key, StringComparer.OrdinalIgnoreCase)
				.Select(g => new KeyValuePair<string, string>(g.Key, g.First().Value))
				.ToList();
		}

		/// <summary>
		/// Builds x =&gt; x.Prop typed as TValue. TValue must equal the property type exactly,
		/// including nullability, or Expression.Lambda throws, which is why each caller picks
		/// string, bool?, TNumber? and so on to match. The type parameters are ordered value first,
		/// then model.
		/// </summary>
		private static Expression<Func<TModel, TValue>> CreateExpression<TValue, TModel>(string propertyName)
		{
			var param = Expression.Parameter(typeof(TModel), "x");
			var prop = Expression.Property(param, propertyName);
			return Expression.Lambda<Func<TModel, TValue>>(prop, param);
		}

		/// <summary>
		/// For example, int? gives (int, true) and string gives (string, false).
		/// </summary>
		private static (Type Type, bool IsNullable) UnwrapNullable(Type type)
		{
			var underlying = Nullable.GetUnderlyingType(type);
			if (underlying is null)
				return (type, false);

			return (underlying, true);
		}

		/// <summary>
		/// Covers exactly the eleven built-in numeric types. Enums, char and nullable types return
		/// false, so callers must unwrap nullables first.
		/// </summary>
		private static bool IsNumericType(Type type)
		{
			return type == typeof(byte)
				|| type == typeof(sbyte)
				|| type == typeof(short)
				|| type == typeof(ushort)
				|| type == typeof(int)
				|| type == typeof(uint)
				|| type == typeof(long)
				|| type == typeof(ulong)
				|| type == typeof(float)
				|| type == typeof(double)
				|| type == typeof(decimal);
		}
		#endregion
	}
}
