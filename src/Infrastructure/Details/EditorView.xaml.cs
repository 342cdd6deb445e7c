/*
 * Hosts an AvalonEdit editor for ST code, with highlighting loaded once from an embedded resource,
 * tabs converted to spaces and an ST indentation strategy. The view switches between editing and
 * simulation. SwitchToSimulationMode gives the variable view models to every element generator and
 * registers the generators on the text view so they render inline. SwitchToEditorMode clears the
 * generators and unregisters them. While simulating, Copy and Ctrl+C are intercepted so the
 * clipboard gets the selection with each generator's regex matches stripped out.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using Jalmenex.STEditor.Editor;
using Jalmenex.STEditor.Infrastructure.Adapters;
using Jalmenex.STEditor.Infrastructure.Adapters.Simulation.ViewModels;
using Jalmenex.STEditor.Infrastructure.Details.Simulation.ElementGenerators;

namespace Jalmenex.STEditor.Infrastructure.Details
{
  public partial class EditorView : IEditorView
  {
    /// <summary>
    /// These are built once in the constructor, and the same instances are added and removed on
    /// every mode switch, so Remove finds them by reference.
    /// </summary>
    private readonly List<BaseLineElementGenerator> _simulationElementsGenerators;
    /// <summary>
    /// Shared by every instance and assigned once by the static constructor.
    /// </summary>
    public static IHighlightingDefinition StHighligher;
    /// <summary>
    /// Decides whether Copy uses the editor's copy or the tag-stripping copy.
    /// </summary>
    private bool _isSimulationMode;

    static EditorView()
    {
      using Stream stream = typeof(EditorView).Assembly
        .GetManifestResourceStream("Jalmenex.STEditor.ST.xshd");
      using XmlTextReader reader = new XmlTextReader(stream);
      StHighligher = HighlightingLoader.Load(reader, HighlightingManager.Instance);
    }

    public EditorView()
    {
      InitializeComponent();
      Unloaded += OnUnloaded;
      Editor.SyntaxHighlighting = StHighligher;
      TextEditorOptions options = new TextEditorOptions
      {
        ShowSpaces = false,
        ConvertTabsToSpaces = true
      };
      Editor.Options = options;
      Editor.TextArea.IndentationStrategy = new STIndentationStrategy();
      _simulationElementsGenerators = new List<BaseLineElementGenerator>
      {
        new BooleanVariableElementGenerator(),
        new UdintVariableElementGenerator(),
        new RealVariableElementGenerator(),
        new TimeVariableElementGenerator(),
        new DateTimeVariableElementGenerator(),
        new BooleanArrayVariableElementGenerator(),
        new UdintArrayVariableElementGenerator(),
        new RealArrayVariableElementGenerator(),
        new TimeArrayVariableElementGenerator(),
        new DateTimeArrayVariableElementGenerator(),

        new BooleanArrayElementInlineControlGenerator(),
        new UdintArrayElementInlineControlGenerator(),
        new RealArrayElementInlineControlGenerator(),
        new TimeArrayElementInlineControlGenerator(),
        new DateTimeArrayElementInlineControlGenerator()
      };
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
      Editor.ContextMenu = null;
    }

    public void Copy()
    {
      if (_isSimulationMode)
      {
        InterceptCopy();
      }
      else
        Editor.Copy();
    }

    public void Paste() => Editor.Paste();
    
    public void Cut() => Editor.Cut();

    public void Delete() => Editor.Delete();

    public void SelectAll() => Editor.SelectAll();

    public TextArea GetCurrentTextArea() => Editor.TextArea;

    public void SwitchToEditorMode()
    {
      foreach (var simulationElementsGenerator in _simulationElementsGenerators)
      {
        simulationElementsGenerator.ClearVariableViewModels();
        Editor.TextArea.TextView.ElementGenerators
          .Remove(simulationElementsGenerator);
      }
      
      // Removing a handler that was never added does nothing, so this is harmless when simulation
      // mode was never entered.
      Editor.PreviewKeyDown -= OnTextEditorPreviewKeyDown;
      _isSimulationMode = false;
    }

    public void SwitchToSimulationMode(IReadOnlyCollection<BaseVariableViewModel> viewModels)
    {
      // Materialized once so every generator receives the same list.
      List<BaseVariableViewModel> list = viewModels.ToList();
      foreach (var simulationElementsGenerator in _simulationElementsGenerators)
      {
        simulationElementsGenerator.AddVariableViewModels(list);
        Editor.TextArea.TextView.ElementGenerators
          .Add(simulationElementsGenerator);
      }
      
      Editor.PreviewKeyDown += OnTextEditorPreviewKeyDown;
      _isSimulationMode = true;
    }

    private void OnTextEditorPreviewKeyDown(object sender, KeyEventArgs e)
    {
      // Any C press with Control held counts as a copy, including Control+Shift+C, because HasFlag
      // only tests for Control.
      bool isNotCopyShortcut = e.Key != Key.C || !Keyboard.Modifiers.HasFlag(ModifierKeys.Control);
      if (isNotCopyShortcut)
        return;
      InterceptCopy();
      // Marking the event handled stops the editor's own copy from running and replacing the
      // stripped text on the clipboard.
      e.Handled = true;
    }

    private void InterceptCopy()
    {
      string text = Editor.SelectedText;
      // An empty selection leaves the clipboard unchanged.
      if (string.IsNullOrEmpty(text))
        return;
      Clipboard.SetDataObject(RemoveTagsForInlineControls(text));
    }

    private string RemoveTagsForInlineControls(string text)
    {
      // Each generator's regex runs on the output of the previous one, so with fifteen generators
      // the text passes through fifteen replacements in list order.
      return _simulationElementsGenerators.Aggregate(text, (current, elementGenerator) 
        => elementGenerator.ElementRegex.Replace(current, string.Empty));
    }
  }
}
