/*
 * Holds the values a generated form binds to; string properties start as empty strings, not null.
 */
namespace Jalnovik.Blazor.DynamicForm.Models;

public class GeneratedJsonFormModel
{
    public string FirstName { get; set; } = string.Empty;
    public int Age { get; set; }
    public string Gender { get; set; } = string.Empty;
    public bool AcceptTerms { get; set; }
    public string Bio { get; set; } = string.Empty;
}
