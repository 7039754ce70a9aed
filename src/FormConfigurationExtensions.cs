/*
 * Narrows a FormCraft form configuration to the fields and groups of one named group. It returns a
 * new FormConfiguration that keeps the source's layout, styling, validation and security settings
 * and all its field dependencies, plus only the chosen fields and groups. A field's group comes
 * from its "Group" or "GroupName" additional attribute. A group is kept when its name or id
 * matches, or when it lists any kept field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FormCraft;

namespace Jalnovik.Blazor.DynamicForm
{
    /// <summary>
    /// Extension helpers for form configuration.
    /// </summary>
    public static class FormConfigurationExtensions
    {
        /// <summary>
        /// Creates a shallow copy of the configuration containing only fields and groups
        /// belonging to the specified group name.
        /// </summary>
        public static IFormConfiguration<TModel> FilterByGroup<TModel>(
            this IFormConfiguration<TModel> configuration,
            string group)
            where TModel : class, new()
        {
            ArgumentNullException.ThrowIfNull(configuration);

            // Only the concrete FormConfiguration exposes the lists to copy, so any other
            // implementation is returned as is, unfiltered.
            if (configuration is not FormConfiguration<TModel> source)
            {
                return configuration;
            }

            // A null, empty or blank group name yields a full copy with every field and group and
            // the source's own UseFieldGroups setting.
            if (string.IsNullOrWhiteSpace(group))
            {
                return CloneConfiguration(source, [.. source.Fields], [.. source.FieldGroups], source.UseFieldGroups);
            }

            // Matching ignores case, so "Address" selects fields tagged "address"; fields with no
            // group name never match a non-blank group.
            var filteredFields = source.Fields
                .Where(field => string.Equals(GetGroupName(field), group, StringComparison.OrdinalIgnoreCase))
                .ToList();

            // Blank field names are left out of the set, so they can never make a group match.
            var allowedFieldNames = filteredFields
                .Select(field => field.FieldName)
                .Where(name => !string.IsNullOrWhiteSpace(name))
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

            var filteredGroups = source.FieldGroups
                .Where(fieldGroup =>
                    string.Equals(fieldGroup.Name, group, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(fieldGroup.Id, group, StringComparison.OrdinalIgnoreCase) ||
                    fieldGroup.FieldNames.Any(allowedFieldNames.Contains))
                .ToList();

            // Field groups are turned on only when at least one group survived the filter.
            return CloneConfiguration(source, filteredFields, filteredGroups, filteredGroups.Count > 0);
        }

        private static FormConfiguration<TModel> CloneConfiguration<TModel>(
            FormConfiguration<TModel> source,
            List<IFieldConfiguration<TModel, object>> fields,
            List<FieldGroup<TModel>> groups,
            bool useFieldGroups)
            where TModel : class, new()
        {
            var clone = new FormConfiguration<TModel>
            {
                Layout = source.Layout,
                CssClass = source.CssClass,
                ShowValidationSummary = source.ShowValidationSummary,
                ShowRequiredIndicator = source.ShowRequiredIndicator,
                RequiredIndicator = source.RequiredIndicator,
                UseFieldGroups = useFieldGroups,
                Security = source.Security
            };

            // Field and group objects are added by reference, so the copy shares them with the
            // source; only the lists are new.
            foreach (var field in fields)
            {
                clone.Fields.Add(field);
            }

            // Every dependency is copied, whichever fields were kept.
            foreach (var dependency in source.FieldDependencies)
            {
                clone.FieldDependencies.Add(dependency.Key, dependency.Value);
            }

            foreach (var group in groups)
            {
                clone.FieldGroups.Add(group);
            }

            return clone;
        }

        private static string GetGroupName<TModel>(IFieldConfiguration<TModel, object> field)
        {
            // "Group" takes precedence over "GroupName"; a null or blank value falls through to
            // the next key, and null comes back when neither holds text.
            if (field.AdditionalAttributes.TryGetValue("Group", out object groupValue))
            {
                var group = groupValue?.ToString();
                if (!string.IsNullOrWhiteSpace(group))
                {
                    return group;
                }
            }

            if (field.AdditionalAttributes.TryGetValue("GroupName", out object groupNameValue))
            {
                var groupName = groupNameValue?.ToString();
                if (!string.IsNullOrWhiteSpace(groupName))
                {
                    return groupName;
                }
            }

            return null;
        }
    }
}
