/*
 * End-to-end and handler-level tests of the ST editor. The end-to-end tests build a Host from
 * function and function block sources, open units by command and drive the opened presenters,
 * error lists and code actions. The handler-level tests wire one handler to a Language (a
 * compilation module over fresh repositories), a ManualDelay that the test releases and a Spy that
 * records what is handed on. The tests index unit ids with functions first, then function blocks,
 * so a unit's index depends on how many functions were given. Work that waits out a real pause, or
 * resumes after a released one, is checked by polling with WaitFor.
 */
using System.Diagnostics;
using System.Reflection;
using CommandProcessor;
using CommunityToolkit.Mvvm.Messaging;
using DomainTemplates;
using DomainTemplates.Specifications;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Document;
using Jalmenex.STEditor.ApplicationLayer;
using Jalmenex.STEditor.ApplicationLayer.BoundaryObjects;
using Jalmenex.STEditor.Editor;
using Jalmenex.STEditor.Editor.Errors;
using Jalmenex.STEditor.Editor.Multiedit;
using Jalmenex.STEditor.Infrastructure.Adapters;
using Jalmenex.STEditor.Infrastructure.Details;
using Jalmenex.STLanguage.Application;
using Jalmenex.STLanguage.Application.BoundaryObjects;
using Jalmenex.STLanguage.Domain;
using Jalmenex.STLanguage.Domain.Compilation;
using Jalmenex.STLanguage.Domain.Snippets;
using Jalmenex.STLanguage.Infrastructure.Adapters;
using Jalmenex.STLanguage.Infrastructure.Adapters.Compilation;
using Jalmenex.STLanguage.SourceModel.CodeActions;
using Jalmenex.STLanguage.SyntaxTree;
using ProgramRelayFbd.Messages.Commands.ST;
using StParser;
using StParser.Expressions;
using STContext.Messages.CommandResults;
using STContext.Messages.Commands;
using STContext.Messages.Events;
using Xunit;

namespace Jalmenex.STEditor.Tests;

public class EditorTests
{
    [Fact]
    public void LiveEditing_ChangeIsCompiledAfterThePause_ErrorsShown_HostHearsDocumentationAndInvocations()
    {
        var host = new Host();
        var ids = host.Initialize([Sources.Scale], [Sources.Counter]);
        host.Send(new OpenFunctionBlockCommand(ids[1], 1, 1, 1, 1));
        var counter = Presenter(host, ids[1]);
        ForwardChangesAsThePresenterDoes(counter);

        // Two edits in a row: the documentation line inserted at offset 0 gives the block a
        // description and moves every later line down by one, and "ten" in place of 10 leaves an
        // error in the call of Scale.
        counter.EditorText.Insert(0, "/// <Description>Counts.</Description>\n");
        counter.EditorText.Replace(counter.EditorText.Text.IndexOf("10);"), 2, "ten");

        // Compilation waits out a pause after the last change, so the test polls for the changed
        // event instead of asserting at once.
        WaitFor(() => host.Events.ToArray().OfType<FunctionBlockChangedEvent>().Any());
        Assert.Equal(17, Assert.Single(counter.EditorViewModel.Errors).Line);
        Assert.Contains(ErrorsList(host, ids[1]).Errors, error => (error.Line, error.DocumentName) == (17, "Counter"));
        var block = host.Events.OfType<FunctionBlockChangedEvent>().Single().FunctionBlock;
        // The description comes from the inserted /// line, and the one invoked unit is Scale,
        // ids[0].
        Assert.Equal(("Counts.", ids[0]), (block.Documentation.Description, Assert.Single(block.InvokedUnitIds!)));
        // Single holds although two edits were made: the second edit cancels the pause of the
        // first, so only the last text is published.
        var source = host.Events.OfType<SourceCodeChangedEvent>().Single();
        Assert.Equal((ids[1], counter.EditorText.Text), (source.SourceFileId, source.SourceCode));
    }

    [Fact]
    public async Task SourceCodeChanged_QuickChanges_CompileOnceWithTheLastText_ThePresentersOwnUpdateNotAgain()
    {
        var language = new Language([Sources.Scale], []);
        var (spy, delay, id) = (new Spy(), new ManualDelay(), language.Ids[0]);
        var handler = new SourceCodeChangedEventHandler(language.Module, spy, spy, spy, language.Documents, delay);
        var texts = new[] { "+ 2", "+ 3", "+ 4" }.Select(text => Sources.Scale.Replace("+ 1", text)).ToArray();

        // ToArray starts all three Handle calls now; a lazy Select would start none of them before
        // the pauses are checked.
        var handling = texts.Select(text => handler.Handle(new SourceCodeChangedEventArgs(text, id, "", 0))).ToArray();
        // Each call cancels the pause of the one before it, so only the last pause is still
        // waiting.
        Assert.All(delay.Pauses.SkipLast(1), pause => Assert.True(pause.IsCanceled));
        delay.Release();
        await Task.WhenAll(handling);

        // There is one compile despite three changes, and both the compilation unit and the stored
        // document hold the last text.
        Assert.Equal([id], spy.UpdatedUnits);
        Assert.Equal((texts[^1], texts[^1]),
            (language.Units.LoadBySourceFileId(id)!.Code, language.Documents.LoadByFileId(id)!.Code));

        // The presenter raises the flag only while it applies its own update, which it compiles itself.
        spy.IsUpdateInProgress = true;
        var update = handler.Handle(new SourceCodeChangedEventArgs(texts[0], id, "", 0));
        // The flag is cleared before the pause is released, so the handler must read it before
        // Handle returns; the unchanged UpdatedUnits shows the compile was skipped.
        spy.IsUpdateInProgress = false;
        delay.Release();
        await update;
        Assert.Equal([id], spy.UpdatedUnits);
    }

    [Fact]
    public async Task UnitUpdated_QuickUpdates_HostHearsOnceAfterThePauseWithTheLastText()
    {
        var language = new Language([Sources.Scale], []);
        var (spy, delay, id) = (new Spy(), new ManualDelay(), language.Ids[0]);
        var handler = new CompilationUnitUpdatedEventHandler(new OutputAdapter(spy), spy, new WeakReferenceMessenger(),
            language.Units, language.Documents, language.Events, new AndSpecification<CompilationUnit>(
                new FunctionDeclarationValidSpecification(), new UniqueUnitNameSpecification(language.Units)),
            language.Units, delay);
        var texts = new[] { "", "/// <Description>Old.</Description>\n", "/// <Description>New.</Description>\n" }
            .Select(documentation => documentation + Sources.Scale).ToArray();

        foreach (var text in texts)
        {
            language.Documents.Store(language.Documents.LoadByFileId(id)!.SetNewCode(text));
            // Each awaited UpdateUnit returns while its pause is still pending; if it waited for
            // the pause, the loop would never reach Release.
            await language.Module.UpdateUnit(id, text, handler, CancellationToken.None);
        }

        Assert.All(delay.Pauses.SkipLast(1), pause => Assert.True(pause.IsCanceled));
        // Nothing reaches the host before the last pause ends.
        Assert.Empty(spy.Events);
        delay.Release();
        // Release returns before the handler resumes, because ManualDelay runs continuations
        // asynchronously, hence the polling.
        WaitFor(() => spy.Events.Count == 2);
        // The events come in order: the source text first, then the function with the
        // documentation of the last text.
        Assert.Equal(texts[^1], Assert.IsType<SourceCodeChangedEvent>(spy.Events[0]).SourceCode);
        var function = Assert.IsType<FunctionChangedEvent>(spy.Events[1]).Function;
        Assert.Equal((texts[^1], "New."), (function.SourceCode, function.Documentation.Description));
    }

    [Fact]
    public async Task Snippets_OneTypedCharacter_AsksToShowTheSnippetsOfTheNodeUnderTheCaret()
    {
        // The snippet items themselves implement the editor library's ICompletionData and cannot load
        // here, so a spy stands for the providers and for the presenter that opens the list.
        var language = new Language([Sources.Scale], [Sources.Counter, Sources.Station]);
        var spy = new Spy();
        var handler = new SourceCodeChangedEventHandler(language.Module, spy, spy, spy, language.Documents, new TaskDelayService());
        // Cutting the member after the dot leaves "seen := counter.", the text just before a
        // member name is chosen.
        var text = Sources.Station.Replace("seen := counter.count;", "seen := counter.");

        // The caret is at the dot: "counter" has seven letters, so if the first "counter." starts
        // at offset 200, the dot is at 207; "." is the inserted text.
        await handler.Handle(new SourceCodeChangedEventArgs(text, language.Ids[2], ".", text.IndexOf("counter.") + 7));

        // One request is made, for the node whose inner node is the parsed "counter.", in the
        // Station unit.
        var (node, unit) = Assert.Single(spy.SnippetRequests);
        Assert.IsType<InvalidAccessByDotExpression>(node.InnerNode);
        Assert.Equal("Station", unit.Name);
        // The list is shown with the same node, the typed "." and the whole edited text.
        Assert.Equal((node, ".", text), Assert.Single(spy.ShownSnippets));
        // The private static factory is reached by reflection; for this node it picks the service
        // that finds text in an identifier invocation statement.
        Assert.IsType<FindTextInIdentifierInvocationStatementService>(typeof(EditorPresenter)
            .GetMethod("CreateFindTextInStatementServiceBy", BindingFlags.NonPublic | BindingFlags.Static)!
            .Invoke(null, [node.InnerNode]));
    }

    [Fact]
    public void ContextMenu_ActionsAtCaret_GoToDefinition_RenameAcrossFilesInOneMultiEdit()
    {
        var host = new Host();
        var ids = host.Initialize([Sources.Scale], [Sources.Counter]);
        host.Send(new OpenFunctionCommand(ids[0], 1, 1, 1, 1));
        host.Send(new OpenFunctionBlockCommand(ids[1], 1, 1, 1, 1));
        var (scale, counter, counterId) = (Presenter(host, ids[0]), Presenter(host, ids[1]), ids[1].ToString());
        // Actions are read before any edit, while the presenter's text still matches
        // Sources.Counter, from which the offset is computed.
        var actions = ActionsAtTheCallOfScale(counter);

        var definition = actions.OfType<GotoDefinitionAction>().Single();
        // Navigation is asked for with the definition's name selected and the caret at its end.
        Private<ICodeNavigationService>(counter, "_codeNavigationService").NavigateTo(NavigationData.WhenCaretCoincideToSelectionEnd(
            definition.Line, definition.Column, definition.Line, definition.Column + definition.Length), definition.SourceFile, counterId);
        // Column 15 is that end: a five-letter name such as Scale that starts at column 10 gives
        // 10 + 5 = 15.
        Assert.Equal(new TextLocation(1, 15), scale.EditorViewModel.NavigateToLocation);
        Assert.Contains(host.Events, e => e is NavigationRequestToFunctionCreatedEvent request && request.FunctionId == ids[0]);
        var usage = actions.OfType<GotoUsageAction>().Single();
        Assert.Equal("total := Scale(count, 10);", Private<ISourceCodeSelectionService>(counter, "_sourceCodeSelectionService")
            .SelectLineFromTextLocation(usage.Line, usage.SourceFile, counterId));

        // Asking to rename first sends the host a password check for the function; with the
        // password accepted, Counter gets one selection over its call's name.
        new HighlightSymbolsService(host).HighlightBy(actions.OfType<RenameSymbolAction>().Single(), counterId, counter);
        Assert.IsType<CheckFunctionPasswordCommand>(host.LogicCommands.Last());
        Assert.Equal("Scale", counter.EditorText.GetText(Assert.Single(counter.EditorViewModel.MultiEditSelections)));

        // The view's multi-edit renames the selections in its own document, then reports the new text.
        var selections = new TextSegmentCollection<TextSegment>(counter.EditorText);
        counter.EditorViewModel.MultiEditSelections.ToList().ForEach(selections.Add);
        // The new name is written into each segment, and the completed edit is then reported with
        // it.
        new MultieditRenameService(selections, counter.EditorText).UpdateSegments("Rescale");
        counter.EditorViewModel.EditionCompletedCommand.Execute(new MultieditCompletedParameter(true, "Rescale"));

        Assert.Empty(counter.EditorViewModel.MultiEditSelections);
        // Every occurrence of Scale in the function's own text is renamed, though only Counter was
        // edited through the selections.
        Assert.Equal(Sources.Scale.Replace("Scale", "Rescale"), scale.EditorText.Text);
        Assert.Contains("total := Rescale(count, 10);", counter.EditorText.Text);
        // The program is compiled after the rename; the result is not inspected.
        host.Send<CompileProgramResult>(new CompileProgramCommand());
    }

    [Fact]
    public void Rename_PasswordOfAUnitRefused_HighlightsNothing()
    {
        // The host refuses every password check.
        var host = new Host { IsPasswordCorrect = false };
        var ids = host.Initialize([Sources.Scale], [Sources.Counter]);
        host.Send(new OpenFunctionBlockCommand(ids[1], 1, 1, 1, 1));
        var counter = Presenter(host, ids[1]);
        var rename = ActionsAtTheCallOfScale(counter).OfType<RenameSymbolAction>().Single();

        new HighlightSymbolsService(host).HighlightBy(rename, ids[1].ToString(), counter);

        // The check is still sent, but the refused password leaves Counter without selections.
        Assert.IsType<CheckFunctionPasswordCommand>(host.LogicCommands.Last());
        Assert.Empty(counter.EditorViewModel.MultiEditSelections);
    }

    [Fact]
    public void ErrorList_ShowsErrorsWithFileNamesAndCounts_FiltersLocal_ChoosingOneNavigates()
    {
        var host = new Host();
        var ids = host.Initialize([], [Sources.Counter, Sources.Station]); // Counter calls the missing Scale
        // With no functions given, ids[0] is Counter and ids[1] is Station.
        host.Send(new OpenFunctionBlockCommand(ids[0], 1, 1, 1, 1));
        host.Send(new OpenFunctionBlockCommand(ids[1], 1, 1, 1, 1));
        // This is Station's list, yet it shows Counter's error: the list covers every opened
        // document.
        var list = ErrorsList(host, ids[1]);

        var error = Assert.Single(list.Errors);
        // "1 of 1" is the number of shown errors of the total, as the filtered "0 of 1" below
        // confirms.
        Assert.Equal(("Counter", 16, "1 of 1"), (error.DocumentName, error.Line, list.CurrentErrorsCountMessage));
        Assert.Equal("1 of 1", ErrorsList(host, ids[0]).CurrentErrorsCountMessage);
        // Filter 1 keeps only Station's own errors, which are none.
        list.SelectedFilteringIndex = 1;
        Assert.Equal((0, "0 of 1"), (list.Errors.Count, list.CurrentErrorsCountMessage));

        // Choosing the error moves Counter's editor to the error's line and column and asks the
        // host to show Counter.
        list.ErrorNavagiationCommand.Execute(error);
        Assert.Equal(new TextLocation(16, error.Column), Presenter(host, ids[0]).EditorViewModel.NavigateToLocation);
        Assert.Contains(host.Events, e => e is NavigationRequestToFunctionBlockCreatedEvent request && request.FunctionBlockId == ids[0]);
    }

    // helpers

    private static EditorPresenter Presenter(Host host, Guid id) => host.Views.Opened[id.ToString()].EditorPresenter;

    private static ErrorsListViewModel ErrorsList(Host host, Guid id) => host.Views.Opened[id.ToString()].ErrorsListViewModel;

    /// <summary>
    /// Reads a private instance field by name; a wrong name makes GetField return null, so the call
    /// throws a NullReferenceException.
    /// </summary>
    private static T Private<T>(object owner, string field) =>
        (T)owner.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(owner)!;

    /// <summary>The code actions the presenter's menu is built from, with the caret on Counter's call of Scale.</summary>
    private static List<CodeAction> ActionsAtTheCallOfScale(EditorPresenter counter) =>
        Private<CompilationModule>(counter, "_compilationModule").GetActionsForUnit(
            counter.EditorViewModel.CompilationUnitId, Sources.Counter.IndexOf("Scale(") + 2, 0).ToList();

    /// <summary>
    /// The presenter's own subscriber cannot run here: its async method also redraws the WPF text view, so
    /// the JIT loads TextArea (PresentationFramework). This one hands changes on to the presenter's handler as it does.
    /// </summary>
    private static void ForwardChangesAsThePresenterDoes(EditorPresenter presenter)
    {
        var handler = Private<SourceCodeChangedEventHandler>(presenter, "_sourceCodeChangedEventHandler");
        // Each change hands on the whole text after it, the inserted text and its offset; the
        // async lambda returns to the editor at the handler's first await.
        presenter.EditorText.Changed += async (_, e) => await handler.Handle(new SourceCodeChangedEventArgs(
            presenter.EditorText.Text, presenter.EditorViewModel.CompilationUnitId, e.InsertedText.Text, e.Offset));
    }

    private static void WaitFor(Func<bool> condition)
    {
        // Polls every 20 ms for at most ten seconds, then asserts once more, so a timeout fails
        // the test instead of returning quietly.
        var clock = Stopwatch.StartNew();
        while (!condition() && clock.Elapsed < TimeSpan.FromSeconds(10))
            Thread.Sleep(20);
        Assert.True(condition());
    }

    /// <summary>The language's compilation module with the given units compiled.</summary>
    private sealed class Language
    {
        public Language(string[] functions, string[] functionBlocks)
        {
            // The repository properties are initialised before this body runs, so the module gets
            // the same instances that the tests later read.
            Module = new CompilationModule(Units, Documents, Events);
            // The name is the second word: "FUNCTION_BLOCK Counter\n..." splits into
            // FUNCTION_BLOCK, Counter, ... and gives Counter; each file gets a fresh GUID string
            // as its id.
            var units = functions.Concat(functionBlocks)
                .Select(code => new UserSourceDocument(code, Guid.NewGuid().ToString(), code.Split(' ', '\n')[1])).ToArray();
            // The first functions.Length documents go in as functions, the rest as function
            // blocks, and the two trailing lists are empty.
            Module.InitialiseBySources(units.Take(functions.Length), units.Skip(functions.Length), [], []);
            Ids = units.Select(unit => unit.FileId).ToArray();
        }

        public CompilationUnitsRepository Units { get; } = new();
        public SourceDocumentRepository Documents { get; } = new();
        public EventStore Events { get; } = new();
        public CompilationModule Module { get; }
        public string[] Ids { get; }
    }

    /// <summary>Delays that end when the test releases them, or are canceled like Task.Delay.</summary>
    private sealed class ManualDelay : ITaskDelayService
    {
        private readonly List<TaskCompletionSource> _pauses = new();

        public IEnumerable<Task> Pauses => _pauses.Select(pause => pause.Task);

        /// <summary>
        /// The requested milliseconds are ignored; a pause ends only by Release or by cancellation,
        /// and pauses are never removed.
        /// </summary>
        public Task Delay(int ms, CancellationToken token = default)
        {
            // With asynchronous continuations, Release and cancellation return before the waiting
            // handler resumes.
            var pause = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            // Canceling the token cancels the pause, as Task.Delay does; a later Release then
            // leaves it canceled.
            token.Register(() => pause.TrySetCanceled(token));
            _pauses.Add(pause);
            return pause.Task;
        }

        /// <summary>
        /// Completes every pause still pending and leaves finished or canceled ones as they are, so
        /// Release can be called again for later pauses, as the flag test does.
        /// </summary>
        public void Release() => _pauses.ForEach(pause => pause.TrySetResult());
    }

    /// <summary>Records what the handlers under test hand on.</summary>
    private sealed class Spy : IEventAggregator, IUpdateEditor, IDomainEventHandler<CompilationUnitUpdatedEvent>,
        ISnippetsProvider, IEditorPresenter
    {
        public List<Event> Events { get; } = new();
        public List<string> UpdatedUnits { get; } = new();
        public List<(SyntaxNode, ICompilationUnit)> SnippetRequests { get; } = new();
        public List<(SyntaxNode, string, string)> ShownSnippets { get; } = new();

        public void Publish(Event @event) => Events.Add(@event);
        /// <summary>
        /// Each reported update adds one entry, so the list counts the compiles.
        /// </summary>
        public void Handle(CompilationUnitUpdatedEvent @event) => UpdatedUnits.Add(@event.UpdatedUnitSourceFileId);
        public void UpdateErrors(IEnumerable<ProgramError> errors, string id) { }

        public IEnumerable<ICompletionData> GetSnippets(SyntaxNode node, ICompilationUnit unit)
        {
            SnippetRequests.Add((node, unit));
            // No snippets are returned; only the request is kept.
            return [];
        }

        public void ShowSnippets(IEnumerable<ICompletionData> snippets, string newText, string code, int caret, SyntaxNode node) =>
            ShownSnippets.Add((node, newText, code));

        public TextDocument EditorText { get; } = new("");
        /// <summary>
        /// The flag test sets this around one Handle call.
        /// </summary>
        public bool IsUpdateInProgress { get; set; }
        public void NavigateTo(NavigationData data) { }
        public void UpdateErrors(IEnumerable<ProgramError> errors) { }
        public void SelectCodeSegments(IEnumerable<TextSegment> local, IEnumerable<TextSelectionsInFile> others) { }
    }
}
