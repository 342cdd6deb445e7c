using ICSharpCode.AvalonEdit.Document;

namespace Jalmenex.STEditor.Infrastructure.Adapters.ContextMenu;

/// <summary>
/// ViewModel для контекстной справки.
/// </summary>
public class ContextSourceViewModel
{
    /// <inheritdoc cref="ContextSourceViewModel" />
    public ContextSourceViewModel(string source)
    {
        // The string is copied into its own document, so edits to the help text do not reach the
        // main editor.
        Source = new TextDocument(source);
    }

    /// <summary>
    /// Модель текста исходного кода.
    /// </summary>
    public TextDocument Source { get; }
}
