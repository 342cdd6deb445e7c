/*
 * Debounces edits from the code editor and recompiles the changed unit, then offers snippets after
 * single-character typing. Each Handle call cancels the previous call's token, waits 50 ms, and
 * stops if a newer edit arrived in the meantime. Otherwise it stores the new code in the source
 * document repository. It then asks the compilation module to update the unit while a
 * CompilationUnitUpdatedEvent handler is registered. Only the latest token source is kept in a
 * shared field, so overlapping calls cancel one another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DomainTemplates;
using ICSharpCode.AvalonEdit.CodeCompletion;
using Jalmenex.STEditor.ApplicationLayer.BoundaryObjects;
using Jalmenex.STLanguage;
using Jalmenex.STLanguage.Application.Compilation;
using Jalmenex.STLanguage.Domain;
using Jalmenex.STLanguage.Domain.Compilation;
using Jalmenex.STLanguage.SyntaxTree;

namespace Jalmenex.STEditor.ApplicationLayer;

public class SourceCodeChangedEventHandler {
    /// <summary>
    /// This holds the token source of the latest Handle call. Each call replaces it and disposes
    /// its own source in finally, so Cancel may find it already disposed.
    /// </summary>
    private CancellationTokenSource? _cancellationTokenSource;
    private readonly ICompilationModule _compilationModule;
    private readonly ISnippetsProvider _snippetsProvider;
    private readonly IEditorPresenter _editorPresenter;
    private readonly IDomainEventHandler<CompilationUnitUpdatedEvent> _unitUpdatedEventHandler;
    private readonly ISourceDocumentRepository _sourceDocumentRepo;
    private readonly ITaskDelayService _delayService;

    public SourceCodeChangedEventHandler(
        ICompilationModule compilationModule, ISnippetsProvider snippetsProvider, IEditorPresenter editorPresenter,
        IDomainEventHandler<CompilationUnitUpdatedEvent> unitUpdatedEventHandler,
        ISourceDocumentRepository sourceDocumentRepo, ITaskDelayService delayService) {
        _compilationModule = compilationModule;
        _snippetsProvider = snippetsProvider;
        _editorPresenter = editorPresenter;
        _unitUpdatedEventHandler = unitUpdatedEventHandler;
        _sourceDocumentRepo = sourceDocumentRepo;
        _delayService = delayService;
    }


    public async Task Handle(SourceCodeChangedEventArgs @event) {
        try {
            // A call that has already finished has disposed its source, and the resulting
            // ObjectDisposedException is ignored.
            _cancellationTokenSource?.Cancel();
        } catch (ObjectDisposedException) {
        }

        _cancellationTokenSource = new CancellationTokenSource();
        // This local copy lets finally dispose this call's source even after a newer call has
        // overwritten the field.
        var cancellationTokenSource = _cancellationTokenSource;
        var cancellationToken = cancellationTokenSource.Token;

        try {
            // While the presenter is updating the text, the change is not compiled. The finally
            // block still disposes the new source.
            if (_editorPresenter.IsUpdateInProgress) {
                return;
            }

            // Keystrokes 30 ms apart each cancel the previous call's delay, so only the last
            // keystroke compiles. Whether a cancelled delay throws or returns, the call ends
            // quietly.
            await _delayService.Delay(50, cancellationToken);
            if (cancellationToken.IsCancellationRequested) {
                return;
            }

            var unit = _sourceDocumentRepo.LoadByFileId(@event.CompilationUnitId) ?? throw new InvalidOperationException();
            _sourceDocumentRepo.Store(unit.SetNewCode(@event.SourceCode));

            // Because of using var, the registration lasts until Handle returns, so update events
            // raised during this compilation reach the handler.
            using var registration = DomainEvents.RegisterHandler<CompilationUnitUpdatedEvent>(
                updatedEvent => _unitUpdatedEventHandler.Handle(updatedEvent));
            var result = await _compilationModule.UpdateUnit(@event.CompilationUnitId, @event.SourceCode, _unitUpdatedEventHandler, cancellationToken);

            // Snippets are offered only when exactly one character was inserted, as when typing a
            // letter. Pastes and deletions are skipped.
            if (@event.NewText.Length == 1) UpdateSnippets(@event, result);
        } catch (Exception) {
            // An exception after cancellation is treated as the normal end of a superseded call
            // and swallowed. Any other exception is rethrown.
            if (cancellationToken.IsCancellationRequested) {
                return;
            }

            throw;
        } finally {
            cancellationTokenSource.Dispose();
        }
    }

    /// <summary>
    /// Searches only the first root node for the node at the caret and passes its snippets to the
    /// presenter. Nothing is shown if the tree has no root.
    /// </summary>
    private void UpdateSnippets(SourceCodeChangedEventArgs @event, ICompilationUnit unit) {
        var syntaxTree = unit.AST;
        var rootNode = syntaxTree.RootNodes.FirstOrDefault();
        if (rootNode == null) return;

        // Picks the shortest node covering the caret, the innermost match; the first such node in
        // depth-first order wins ties. With no match the root is used.
        SyntaxNode FindInnermostNode(SyntaxNode node) {
            var nodesAtCaret = GetAllNodes(node).Where(item => item.InnerNode.IsAtPosition(@event.CaretOffset)).ToList();
            if (!nodesAtCaret.Any()) {
                return node;
            }

            var minLength = nodesAtCaret.Min(item => item.InnerNode.Length);
            return nodesAtCaret.FirstOrDefault(item => item.InnerNode.Length == minLength);
        }

        var foundNode = FindInnermostNode(rootNode);
        var snippetsDataset = _snippetsProvider.GetSnippets(foundNode, unit);
        _editorPresenter.ShowSnippets(snippetsDataset, @event.NewText, @event.SourceCode, @event.CaretOffset, foundNode);
    }

    /// <summary>
    /// Yields the node first and then its descendants depth-first. For example, root A with
    /// children B (holding C) and D gives A, B, C, D.
    /// </summary>
    internal static IEnumerable<SyntaxNode> GetAllNodes(SyntaxNode innerNode) {
        yield return innerNode;

        foreach (var child in innerNode.Children.SelectMany(GetAllNodes)) {
            yield return child;
        }
    }
}
