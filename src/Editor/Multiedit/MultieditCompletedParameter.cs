/*
 * Result of a multi-edit session: whether the text changed, and the final text.
 */
namespace Jalmenex.STEditor.Editor.Multiedit;

public class MultieditCompletedParameter
{
    public MultieditCompletedParameter(bool hasChanged, string newText)
    {
        HasChanged = hasChanged;
        NewText = newText;
    }

    public bool HasChanged { get; }
    public string NewText { get; }
}
