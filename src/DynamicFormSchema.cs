using System.ComponentModel.DataAnnotations;

namespace Jalnovik.Blazor.DynamicForm
{
    /// <summary>
    /// Represents a strongly-typed schema that can be serialized to YAML or JSON and
    /// later used to build FormCraft dynamic form configurations at runtime.
    /// </summary>
    public record DynamicFormSchema : IValidatableObject
    {
        /// <summary>
        /// Gets or sets the optional title displayed above the generated form.
        /// </summary>
        public string FormTitle { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets an optional CSS class that will be applied to the root form element.
        /// </summary>
        public string FormCssClass { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the settings used to control the form generation behavior.
        /// </summary>
        public DynamicFormSettings FormSettings { get; set; } = DynamicFormSettings.None;

        /// <summary>
        /// Gets or sets the collection of fields that describe the inputs displayed on the form.
        /// </summary>
        [Required]
        public ICollection<DynamicFormField> Fields { get; set; } = new List<DynamicFormField>();

        /// <summary>
        /// Gets or sets the group definitions used to organize related fields into sections.
        /// </summary>
        [Required]
        public ICollection<FieldGroupDefinition> FieldGroups { get; set; } = new List<FieldGroupDefinition>();
        #region IValidatableObject
        /// <summary>
        /// No cross-property rules are applied here: this always returns no results. Only attribute
        /// rules such as [Required] on Fields and FieldGroups take effect, and those reject null
        /// collections but not empty ones.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            return Array.Empty<ValidationResult>();
        }
        #endregion IValidatableObject
    }
}
