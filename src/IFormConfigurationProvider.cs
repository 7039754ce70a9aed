using System;

namespace Jalnovik.Blazor.DynamicForm
{
    /// <summary>
    /// Resolves a form configuration for a given model type.
    /// </summary>
    public interface IFormConfigurationProvider
    {
        /// <summary>
        /// Returns a configuration instance for the specified model type.
        /// May return null if no configuration is available.
        /// </summary>
        object? GetConfiguration(Type modelType);

        /// <summary>
        /// Convenience helper to get a strongly-typed configuration.
        /// Defaults to calling GetConfiguration(typeof(T)).
        /// </summary>
        FormCraft.IFormConfiguration<T>? GetConfiguration<T>() where T : new()
            => (FormCraft.IFormConfiguration<T>?)GetConfiguration(typeof(T));
    }
}
