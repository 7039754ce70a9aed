/*
 * Holds one node of the nested form tree: key, title, optional description, model object, depth
 * level and sort order, with links to its parent and children.
 */
using System.Collections.Generic;

namespace Jalnovik.Blazor.DynamicForm;

internal sealed class FormNode
{
	public FormNode(string nodeKey, string title, object model, int level, int order)
	{
		this.NodeKey = nodeKey;
		this.Title = title;
		this.Model = model;
		this.Level = level;
		this.Order = order;
		// Only Children is created here, and FindNodeByKey walks it without a null check;
		// TopLevelSections and FlattenedNodes stay null until assigned.
		this.Children = new List<FormNode>();
	}

	public string NodeKey { get; set; }

	public string Title { get; set; }

	public string Description { get; set; }

	public object Model { get; set; }

	public int Level { get; set; }

	public int Order { get; set; }

	public bool HasFields { get; set; }

	public bool HasChildren { get; set; }

	public bool IsRoot { get; set; }

	public bool IsRenderable { get; set; }

	public List<FormNode> Children { get; set; }

	public FormNode Parent { get; set; }

	public FormNode RootFieldsNode { get; set; }

	public List<FormNode> TopLevelSections { get; set; }

	public List<FormNode> FlattenedNodes { get; set; }
}
