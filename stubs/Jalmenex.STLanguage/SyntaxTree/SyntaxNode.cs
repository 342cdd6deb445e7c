// Stand-in for the ST language library: the syntax tree of a unit with parent links, over the parser's nodes.
using StParser;

namespace Jalmenex.STLanguage.SyntaxTree;

/// <summary>
/// One node of a unit's tree: the parser's node (<see cref="InnerNode"/>) with its parent and children.
/// A documentation line sits under the element it documents (the function, function block or declaration);
/// the unreadable part of a documentation line one level deeper, under its line; the target of an
/// assignment under the assignment, before the expression.
/// </summary>
public sealed class SyntaxNode
{
    private readonly List<SyntaxNode> _children = new();

    public SyntaxNode(ISyntaxNode innerNode, SyntaxNode? parent = null)
    {
        InnerNode = innerNode;
        Parent = parent;
        foreach (var child in innerNode.Children)
        {
            _children.Add(new SyntaxNode(child, this));
        }
    }

    public ISyntaxNode InnerNode { get; }

    /// <summary>The node above, or null for a root node.</summary>
    public SyntaxNode? Parent { get; }

    public IReadOnlyList<SyntaxNode> Children => _children;

    /// <summary>
    /// The InnerNode of the nearest ancestor (the parent, its parent, ... up to the root) whose InnerNode is a
    /// <typeparamref name="T"/>; null when there is none. The node itself is not tested.
    /// </summary>
    public T? FindInParents<T>() where T : class
    {
        for (var node = Parent; node is not null; node = node.Parent)
        {
            if (node.InnerNode is T found)
            {
                return found;
            }
        }

        return null;
    }

    public override string ToString() => $"{InnerNode.GetType().Name} ({InnerNode.Line},{InnerNode.Column})";
}

/// <summary>The syntax tree of one unit: the unit's node first, then anything else found at the top level.</summary>
public sealed class AbstractSyntaxTree
{
    public AbstractSyntaxTree(IEnumerable<ISyntaxNode> rootNodes)
    {
        RootNodes = rootNodes.Select(node => new SyntaxNode(node)).ToList();
    }

    public IReadOnlyList<SyntaxNode> RootNodes { get; }
}
