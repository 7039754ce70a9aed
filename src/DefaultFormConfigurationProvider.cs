/*
 * Builds one form configuration per model type by reflection and caches it. It closes
 * FormBuilder<> over the type, calls its public parameterless static Create, passes the builder to
 * AddFieldsFromAttributesAndDisplayAttribute<TModel>, then calls Build on what that returns. A
 * missing member, a null step result or any exception gives null, and GetOrAdd stores that null
 * too, so a type that fails once keeps returning null from this instance.
 */
using MudBlazor;
namespace Jalnovik.Blazor.DynamicForm;

using FormCraft;
using System;
using System.Collections.Concurrent;
using System.Reflection;

public sealed class DefaultFormConfigurationProvider : IFormConfigurationProvider
{
	private readonly ConcurrentDictionary<Type, object> cache = new();

	public object GetConfiguration(Type modelType)
	{
		if (modelType == null)
		{
			return null;
		}

		// If two threads ask for the same type for the first time, the factory may run twice, but
		// only one result is kept.
		return this.cache.GetOrAdd(modelType, t => CreateConfigurationForType(t));
	}

	public IFormConfiguration<T> GetConfiguration<T>()
		where T : new()
	{
		return GetConfiguration(typeof(T)) as IFormConfiguration<T>;
	}

	private static object CreateConfigurationForType(Type modelType)
	{
		try
		{
			var builderType = typeof(FormBuilder<>).MakeGenericType(modelType);
			var createMethod = builderType.GetMethod("Create", BindingFlags.Static | BindingFlags.Public, null, Type.EmptyTypes, null);
			if (createMethod == null)
			{
				return null;
			}

			var fb = createMethod.Invoke(null, null);
			if (fb == null)
			{
				return null;
			}

			// Find the generic extension method AddFieldsFromAttributesAndDisplayAttribute<TModel>()
			var extMethod = typeof(AttributeFormBuilderExtensions).GetMethod("AddFieldsFromAttributesAndDisplayAttribute", BindingFlags.Static | BindingFlags.Public);
			if (extMethod == null || !extMethod.IsGenericMethodDefinition)
			{
				return null;
			}

			var genericExt = extMethod.MakeGenericMethod(modelType);
			var fbWithAttributes = genericExt.Invoke(null, new[] { fb });
			if (fbWithAttributes == null)
			{
				return null;
			}

			// Call Build() on the returned FormBuilder<TModel>
			var buildMethod = fbWithAttributes.GetType().GetMethod("Build", BindingFlags.Instance | BindingFlags.Public, null, Type.EmptyTypes, null);
			if (buildMethod == null)
			{
				return null;
			}

			return buildMethod.Invoke(fbWithAttributes, null);
		}
		catch
		{
			// Catches the case where MakeGenericType rejects the type, as well as exceptions
			// thrown inside the invoked methods.
			return null;
		}
	}
}
