/*
 * Demo models whose DataAnnotations attributes drive the generated form. Display supplies the
 * label, the placeholder (Prompt), the help text (Description), the sort position (Order) and a
 * "GroupName" field attribute, and Required marks a field as required. Properties without an Order
 * sort after those with one, because the attribute reader uses int.MaxValue for them. With Order 1
 * to 4, Customer's Name, Email, Contact and Newsletter come first. When read as a field, Contact
 * is an enum and so gets an EnumSelectFieldRenderer.
 */
using System.ComponentModel.DataAnnotations;

namespace DynamicForm.Demo;

public enum ContactMethod
{
    Email,
    Phone,
    Post,
}

/// <summary>A nested model: simple fields of its own, and two sections.</summary>
public class Customer
{
    [Display(Name = "Full name", Prompt = "Jane Doe", Description = "As written on your passport", Order = 1, GroupName = "Personal")]
    [Required]
    public string Name { get; set; } = string.Empty;

    [Display(Name = "Email", Order = 2, GroupName = "Personal")]
    [Required]
    public string Email { get; set; } = string.Empty;

    [Display(Name = "Preferred contact", Order = 3, GroupName = "Preferences")]
    public ContactMethod Contact { get; set; }

    [Display(Name = "Newsletter", Description = "A letter a month", Order = 4, GroupName = "Preferences")]
    public bool Newsletter { get; set; }

    [Display(Name = "Address", Description = "Where we send letters")]
    public Address Address { get; set; } = new();

    [Display(Name = "Company", Description = "Your employer")]
    public Company Company { get; set; } = new();
}

public class Address
{
    [Display(Name = "Street")]
    [Required]
    public string Street { get; set; } = string.Empty;

    [Display(Name = "City")]
    public string City { get; set; } = string.Empty;
}

public class Company
{
    [Display(Name = "Company name")]
    [Required]
    public string CompanyName { get; set; } = string.Empty;

    [Display(Name = "Employees")]
    public int Employees { get; set; }
}
