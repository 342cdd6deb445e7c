/*
 * Exercises each host command by sending it through a Host, which starts the editor through
 * EditorStartup, records what the editor publishes and answers the logic-context commands, and
 * then checks the typed result, the recorded events and the view models that the host's view
 * factory kept. The _host field is created again for every test, because xUnit makes a new class
 * instance per test, so no loaded program is shared between tests. Units must be loaded through
 * Initialize or InitializeProgramCommand before they can be opened. The static Open and Verify
 * helpers are internal so that HostRuleTests can run them against its own host.
 */
using CommandProcessor;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Document;
using Jalmenex.STEditor.Editor.Behaviors;
using Jalmenex.STEditor.Infrastructure.Adapters;
using ProgramRelayFbd.Messages.Events.ST;
using STContext.Messages;
using STContext.Messages.CommandResults;
using STContext.Messages.Commands;
using STContext.Messages.Events;
using Xunit;

namespace Jalmenex.STEditor.Tests;

/// <summary>
/// One test per host command, each sent through EditorStartup as the host sends it.
/// </summary>
public class HostCommandTests
{
    /// <summary>
    /// The doc comments supply the function's description, its output description and the
    /// description of raw. Factor has none, so its pin description comes back empty.
    /// </summary>
    private const string DocumentedScale = """
        /// <Description>Scales a reading.</Description>
        /// <OutputDescription>The scaled value.</OutputDescription>
        FUNCTION Scale : UDINT
        VAR_INPUT
            /// <Description>Raw reading.</Description>
            raw : UDINT;
            factor : UDINT;
        END_VAR
        Scale := raw * factor + 1;
        END_FUNCTION
        """;

    /// <summary>Scale with an error in its body: its header still declares a valid function.</summary>
    internal const string BrokenScale = """
        FUNCTION Scale : UDINT
        VAR_INPUT
            raw : UDINT;
            factor : UDINT;
        END_VAR
        Scale := raw * missing;
        END_FUNCTION
        """;

    private readonly Host _host = new();

    [Fact]
    public void InitializeProgram_GivesInvokedUnitsAndTemplatesWithDocumentationAndPins()
    {
        // Built by hand because Host.Unit takes the second token of the source as the name, and in
        // this source that token would come from the first doc comment line.
        UnitSourceCode scale = new(Guid.NewGuid(), new UserSourceDocument(DocumentedScale, "Scale")),
            counter = Host.Unit(Sources.Counter), station = Host.Unit(Sources.Station);
        var result = _host.Send<InitializeProgramResult>(
            new InitializeProgramCommand([scale], [counter, station], [], []));

        // Scale invokes nothing, Counter calls Scale, and Station holds a Counter instance. A held
        // instance counts as an invocation just as a call does.
        var invoked = result.CompilationUnits.ToDictionary(u => u.UnitId, u => u.InvokedUnitIds);
        Assert.Empty(invoked[scale.SourceFileId]);
        Assert.Equal([scale.SourceFileId], invoked[counter.SourceFileId]);
        Assert.Equal([counter.SourceFileId], invoked[station.SourceFileId]);
        var function = Assert.Single(result.Functions);
        Assert.Equal(scale.SourceFileId, function.Id);
        Assert.Equal(("Scales a reading.", "The scaled value."),
            (function.Documentation.Description, function.Documentation.OutputDescription));
        // Inputs come first, then the function's result as an out pin named after the function. An
        // empty description leaves the trailing space in the string that Describe builds.
        Assert.Equal(["raw UDINT in Raw reading.", "factor UDINT in ", "Scale UDINT out The scaled value."],
            function.Pins.Select(Describe));
        Assert.Equal([counter.SourceFileId, station.SourceFileId], result.FunctionBlocks.Select(b => b.Id));
        // Counter's internal VAR 'last' is not a pin, so only its VAR_INPUT and VAR_OUTPUT
        // variables appear.
        Assert.Equal(["pulse BOOL in ", "count UDINT out ", "total UDINT out "],
            result.FunctionBlocks[0].Pins.Select(Describe));
    }

    [Fact]
    public void AddUnits_RefreshesTheErrorsOfTheUnitsThatUseTheAddedOnes()
    {
        // Counter is loaded without Scale, so its call to Scale is an error as soon as it is
        // opened.
        var counter = _host.Initialize([], [Sources.Counter])[0];
        var editor = Open(counter);
        Assert.Contains(editor.ErrorsListViewModel.Errors, e => e.Message.Contains("Scale"));

        // Only the added unit is sent, yet the editor that is already open loses its errors
        // without being reopened.
        _host.Send(new AddUnitsCommand([Host.Unit(Sources.Scale)], []));

        Assert.Empty(editor.EditorPresenter.EditorViewModel.Errors);
        Assert.Empty(editor.ErrorsListViewModel.Errors);
    }

    [Fact]
    public void CreateFunctionAndFunctionBlock_AddDefaultUnitsPublishTheirEventsAndGiveTheView()
    {
        // A unit created with no source gets a numbered default name and default source. The test
        // expects Function1 and FunctionBlock1 in a fresh host.
        var function = _host.Send<CreateFunctionResult>(new CreateFunctionCommand());
        var block = _host.Send<CreateFunctionBlockResult>(new CreateFunctionBlockCommand());

        Assert.Equal(("Function1", "FunctionBlock1"), (function.Name, block.Name));
        Assert.StartsWith("FUNCTION Function1 : UDINT", function.SourceCode);
        Assert.StartsWith("FUNCTION_BLOCK FunctionBlock1", block.SourceCode);
        Assert.Contains(_host.Events, e => e is FunctionCreatedEvent c && c.Function.Id == function.Id
            && c.Function.Name == "Function1" && c.SourceCode == function.SourceCode);
        Assert.Contains(_host.Events, e => e is FunctionBlockCreatedEvent c && c.FunctionBlock.Id == block.Id
            && c.FunctionBlock.Name == "FunctionBlock1");
        Assert.IsAssignableFrom<IHostedEditorView>(function.View);
        // The factory's Opened dictionary holds the block's id, so creating a unit also opens an
        // editor that shows the returned source.
        Assert.Equal(block.SourceCode, _host.Views.Opened[block.Id.ToString()].EditorPresenter.EditorText.Text);
    }

    [Fact]
    public void OpenFunctionBlock_SelectsTheRangeWithTheCaretAtItsStartAndPublishesUndoRedoAvailability()
    {
        var counter = _host.Initialize([Sources.Scale], [Sources.Counter])[1];

        var result = _host.Send<OpenFunctionBlockResult>(new OpenFunctionBlockCommand(counter, 16, 10, 16, 15));

        var editor = _host.Views.Opened[counter.ToString()];
        Assert.Equal(counter, result.FunctionBlockId);
        Assert.IsAssignableFrom<IHostedEditorView>(result.View);
        // The selection is stored from end to start, so the caret lands at column 10, the start of
        // the range given in the command.
        Assert.Equal(Selection(16, 15, 16, 10), editor.EditorPresenter.EditorViewModel.TextSelection);
        Assert.Equal(new TextLocation(16, 10), editor.EditorPresenter.EditorViewModel.NavigateToLocation);
        // A newly opened editor has no history, so both the undo event and the redo event report
        // false for this unit.
        Assert.Contains(_host.Events, e => e is AvailabilityOfUndoChangedEvent { CanUndo: false } u && u.UnitId == counter);
        Assert.Contains(_host.Events, e => e is AvailabilityOfRedoChangedEvent { CanRedo: false } r && r.UnitId == counter);
    }

    [Fact]
    public void Usages_ListEachCallAndInstanceWithItsPlaceAndLineText()
    {
        var ids = _host.Initialize([Sources.Scale], [Sources.Counter, Sources.Station]);

        var calls = _host.Send<GetUnitUsagesResult>(new BeginObserveFunctionUsagesCommand(ids[0])).Usages;
        var instances = _host.Send<GetUnitUsagesResult>(new GetFunctionBlockUsagesCommand(ids[1])).Usages;

        Assert.Equal([(ids[1], 16, 9, 5, "total := Scale(count, 10);")], calls.Select(Describe));
        Assert.Equal([(ids[2], 9, 14, 7, "    counter : Counter;")], instances.Select(Describe));
    }

    [Fact]
    public void ShowUsageAndNavigate_MoveTheSelection_AndAJumpIntoAnotherFileAsksTheHost()
    {
        var ids = _host.Initialize([BrokenScale], [Sources.Counter]);
        var counter = Open(ids[1]);
        var usage = _host.Send<GetUnitUsagesResult>(new GetFunctionUsagesCommand(ids[0])).Usages.Single();

        var editor = counter.EditorPresenter.EditorViewModel;
        _host.Send(new ShowFunctionUsageCommand(usage));
        // Unlike OpenFunctionBlock, showing a usage and navigating both leave the selection
        // running start to end, with the caret at the end.
        Assert.Equal((Selection(16, 10, 16, 15), new TextLocation(16, 15)), (editor.TextSelection, editor.NavigateToLocation));
        _host.Send(new NavigateCommand(ids[1], new NavigationData(2, 1, 3, 4)));
        Assert.Equal((Selection(2, 1, 3, 4), new TextLocation(3, 4)), (editor.TextSelection, editor.NavigateToLocation));

        // Counter's error list also holds the error of the Scale unit it calls. Navigating to an
        // error in another file publishes a request for that file instead of moving this editor.
        var error = counter.ErrorsListViewModel.Errors.Single(e => e.SourceFile == ids[0].ToString());
        counter.ErrorsListViewModel.ErrorNavagiationCommand.Execute(error);
        var request = Assert.Single(_host.Events.OfType<NavigationRequestToFunctionCreatedEvent>());
        Assert.Equal((ids[0], 6, error.Column), (request.FunctionId, request.SelectionPosition.StartSelectionLineNumber,
            request.SelectionPosition.StartSelectionColumnNumber));
    }

    [Fact]
    public void RemoveFunctionAndFunctionBlock_DropTheUnitsAndTheirUsersGetErrors()
    {
        var ids = _host.Initialize([Sources.Scale], [Sources.Counter, Sources.Station]);
        var counter = Open(ids[1]).EditorPresenter.EditorViewModel;

        _host.Send<SuccessfulResult>(new RemoveFunctionCommand(ids[0]));
        Assert.Empty(_host.Send<GetUnitUsagesResult>(new GetFunctionUsagesCommand(ids[0])).Usages);
        // Removing Scale turns Counter's call into an error. Scale no longer exists, so Verify
        // lists Counter alone.
        Assert.Contains(counter.Errors, e => e.Message.Contains("Scale"));
        Assert.Equal([ids[1]], Verify(ids[1]));

        _host.Send<SuccessfulResult>(new RemoveFunctionBlockCommand(ids[1]));
        Assert.Empty(_host.Send<GetUnitUsagesResult>(new GetFunctionBlockUsagesCommand(ids[1])).Usages);
        // With Counter removed, Station's instance declaration is its own error, so Verify gives
        // only Station.
        Assert.Equal([ids[2]], Verify(ids[2]));
    }

    [Fact]
    public void CompileProgram_GivesNetworks_OrOneErrorListingEveryErrorPerLine()
    {
        var ids = _host.Initialize([Sources.Scale], [Sources.Counter]);
        var networks = _host.Send<CompileProgramResult>(new CompileProgramCommand()).Networks;
        // Networks are numbered from 1 in load order, and Instructions holds only the body
        // statements.
        Assert.Equal([(1, ids[0], "Scale"), (2, ids[1], "Counter")],
            networks.Select(n => (n.Number, n.SourceFileId, n.UnitName)));
        Assert.Equal(["Scale := raw * factor + 1;"], networks[0].Instructions);

        _host.Send(new AddUnitsCommand([Host.Unit("FUNCTION Broken : UDINT\nBroken := missing + Nowhere(1);\nEND_FUNCTION")], []));

        var lines = _host.Send<ErrorResult>(new CompileProgramCommand()).Exception.Message.Split('\n');
        Assert.Equal(2, lines.Length);
        Assert.Contains("missing", lines[0]);
        Assert.Contains("Nowhere", lines[1]);
    }

    [Fact]
    public void VerifyBeforeExporting_GivesTheUnitAndTheUsedUnitsThatHaveErrors()
    {
        // Counter gets an undeclared 'nothing' of its own and also calls the broken Scale. Verify
        // lists the unit itself first, then the used unit.
        var ids = _host.Initialize([BrokenScale], [Sources.Counter.Replace("last := pulse;", "last := nothing;")]);

        Assert.Equal([ids[1], ids[0]], Verify(ids[1]));
    }

    [Fact]
    public void SimulateFunctionAndFunctionBlock_ComputeTheStackAndVariablesFromTheSource()
    {
        var ids = _host.Initialize([Sources.Scale], [Sources.Counter]);

        // Scale(3, 4) = 3*4+1 = 13, and the stack holds the result followed by the inputs 3 and 4.
        var function = _host.Send<SimulateFunctionResult>(new SimulateFunctionCommand([3u, 4u], ids[0], 0, DateTime.Now));
        var block = _host.Send<SimulateFunctionBlockResult>(new SimulateFunctionBlockCommand(
            new() { ["pulse"] = true, ["count"] = 4u }, ids[1], 1, 0, DateTime.Now));

        Assert.Equal(ids[0], function.FunctionId);
        Assert.Equal([13u, 3u, 4u], function.Stack);
        Assert.Equal((5u, 51u, true), (block.Variables["count"], block.Variables["total"], block.Variables["last"]));
    }

    [Fact]
    public void UndoAndRedo_ChangeTheTextAndPublishAvailability()
    {
        var id = _host.Initialize([Sources.Scale], [])[0];
        var text = Open(id).EditorPresenter.EditorText;
        text.Insert(text.TextLength, "\n");
        // Clearing the events here leaves only the ones that undo and redo publish.
        _host.Events.Clear();

        _host.Send(new UndoCommand(id));
        Assert.Equal(Sources.Scale, text.Text);
        Assert.Contains(_host.Events, e => e is AvailabilityOfRedoChangedEvent { CanRedo: true } r && r.UnitId == id);
        _host.Events.Clear();
        _host.Send(new RedoCommand(id));
        Assert.Equal(Sources.Scale + "\n", text.Text);
        Assert.Contains(_host.Events, e => e is AvailabilityOfRedoChangedEvent { CanRedo: false } r && r.UnitId == id);
    }

    [Fact]
    public void LockAndUnlockEditors_SetTheOpenEditorsReadOnly()
    {
        var ids = _host.Initialize([Sources.Scale], [Sources.Counter]);
        var editors = ids.Select(id => Open(id).EditorPresenter.EditorViewModel).ToArray();

        _host.Send(new LockEditorsCommand());
        Assert.All(editors, e => Assert.True(e.IsReadOnly));
        _host.Send(new UnlockEditorsCommand());
        Assert.All(editors, e => Assert.False(e.IsReadOnly));
    }

    [Fact]
    public void TabClosed_DropsThePresenterAndTheSimulationData()
    {
        var id = _host.Initialize([Sources.Scale], [])[0];
        var presenter = Open(id).EditorPresenter;
        _host.Send<SuccessfulResult>(new SwitchToSimulationModeCommand());
        _host.Send<SuccessfulResult>(new MakeSimulationStepCommand(id.ToString(), 0, DateTime.Now));

        _host.Editor.LogicContextEventHandler.Handle(new TabClosedEvent(id));

        // Reopening after the close builds a new presenter instead of reusing the old one.
        Assert.NotSame(presenter, Open(id).EditorPresenter);
        var step = _host.Send<ErrorResult>(new MakeSimulationStepCommand(id.ToString(), 0, DateTime.Now));
        // The close has dropped the unit's simulation data, so a step that succeeded before now
        // comes back as an ErrorResult holding InvalidOperationException.
        Assert.IsType<InvalidOperationException>(step.Exception);
    }

    /// <summary>
    /// Sends OpenFunctionCommand for any unit id, function blocks included, and returns the view
    /// model stored under the id's string form.
    /// </summary>
    internal static HostedEditorViewModel Open(Host host, Guid id)
    {
        host.Send<OpenFunctionResult>(new OpenFunctionCommand(id, 1, 1, 1, 1));
        return host.Views.Opened[id.ToString()];
    }

    private HostedEditorViewModel Open(Guid id) => Open(_host, id);

    internal static Guid[] Verify(Host host, Guid id) =>
        host.Send<VerifyCompilationUnitBeforeExportingResult>(new VerifyCompilationUnitBeforeExportingCommand(id))
            .ErrorUnitIds.ToArray();

    private Guid[] Verify(Guid id) => Verify(_host, id);

    private static SelectionPosition Selection(int startLine, int startColumn, int endLine, int endColumn) =>
        new(new TextViewPosition(startLine, startColumn), new TextViewPosition(endLine, endColumn));

    /// <summary>
    /// An empty description leaves a trailing space, and the expected strings above include it.
    /// </summary>
    private static string Describe(PinData pin) =>
        $"{pin.Name} {pin.Type} {(pin.IsInput ? "in" : "out")} {pin.Description}";

    private static (Guid, int, int, int, string) Describe(CompilationUnitUsage usage) =>
        (usage.UnitUId, usage.LineNumber, usage.LinePosition, usage.Length, usage.TextLine);
}
