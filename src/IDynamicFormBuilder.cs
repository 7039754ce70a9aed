/*
 * Turns a DynamicFormSchema into a FormCraft form configuration for a new-able model class.
 */
using FormCraft;
using Microsoft.Extensions.Logging;

namespace Jalnovik.Blazor.DynamicForm;

public interface IDynamicFormBuilder
{
    IFormConfiguration<TModel> Build<TModel>(DynamicFormSchema definition, ILogger logger)
        where TModel : class, new();
}
