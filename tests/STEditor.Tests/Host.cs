using CommandProcessor;
using Jalmenex.STEditor.Infrastructure.Adapters;
using ProgramRelayFbd.Messages.CommandResults.ST;
using ProgramRelayFbd.Messages.Commands.ST;
using STContext.Messages;
using STContext.Messages.Commands;
using Xunit;

// Domain events are delivered through one process-wide registry, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Jalmenex.STEditor.Tests;

/// <summary>
/// Plays the host: starts the editor through EditorStartup, records what the editor publishes and
/// sends to the logic context, and answers password checks. Views are made by a factory of its own,
/// since the editor's views need WPF.
/// </summary>
internal sealed class Host : IEventAggregator, ICommandProcessor
{
    public Host()
    {
        Editor = new EditorStartup(this, this, Views);
    }

    public EditorStartup Editor { get; }

    public TestViews Views { get; } = new();

    public List<Event> Events { get; } = new();

    public List<Command> LogicCommands { get; } = new();

    public bool IsPasswordCorrect { get; set; } = true;

    public CommandResult Send(Command command) => Editor.Host.Handle(command);

    public T Send<T>(Command command) where T : CommandResult => Assert.IsType<T>(Send(command));

    /// <summary>
    /// Loads the given units as the program and returns their ids in the same order.
    /// </summary>
    public Guid[] Initialize(string[] functions, string[] functionBlocks)
    {
        var units = functions.Select(Unit).ToArray();
        var blocks = functionBlocks.Select(Unit).ToArray();
        Send(new InitializeProgramCommand(units, blocks, [], []));
        return units.Concat(blocks).Select(u => u.SourceFileId).ToArray();
    }

    public static UnitSourceCode Unit(string code) =>
        new(Guid.NewGuid(), new UserSourceDocument(code, code.Split(' ', '\n', ':')[1].Trim()));

    void IEventAggregator.Publish(Event @event) => Events.Add(@event);

    CommandResult ICommandProcessor.Handle(Command command)
    {
        LogicCommands.Add(command);
        return command is CheckFunctionPasswordCommand or CheckFunctionBlockPasswordCommand
            ? new CheckProgramElementPasswordResult(IsPasswordCorrect)
            : SuccessfulResult.Instance;
    }
}

/// <summary>
/// Keeps the view model of every editor the host asked for; its view has no WPF editor inside.
/// </summary>
internal sealed class TestViews : IViewFactory
{
    public Dictionary<string, HostedEditorViewModel> Opened { get; } = new();

    public IHostedEditorView CreateEditorView(HostedEditorViewModel viewModel, EditorPresenter editorPresenter)
    {
        Opened[viewModel.EditorPresenter.EditorViewModel.CompilationUnitId] = viewModel;
        return new View();
    }

    private sealed class View : IHostedEditorView
    {
        public IEditorView GetEditorView() => throw new NotSupportedException();
    }
}

/// <summary>
/// Sample units: a function, an FB that calls it, and an FB that holds an instance of that FB.
/// </summary>
internal static class Sources
{
    public const string Scale = """
        FUNCTION Scale : UDINT
        VAR_INPUT
            raw : UDINT;
            factor : UDINT;
        END_VAR
        Scale := raw * factor + 1;
        END_FUNCTION
        """;

    public const string Counter = """
        FUNCTION_BLOCK Counter
        VAR_INPUT
            pulse : BOOL;
        END_VAR
        VAR_OUTPUT
            count : UDINT;
            total : UDINT;
        END_VAR
        VAR
            last : BOOL;
        END_VAR
        IF pulse AND NOT last THEN
            count := count + 1;
        END_IF;
        last := pulse;
        total := Scale(count, 10);
        END_FUNCTION_BLOCK
        """;

    public const string Station = """
        FUNCTION_BLOCK Station
        VAR_INPUT
            sensor : BOOL;
        END_VAR
        VAR_OUTPUT
            seen : UDINT;
        END_VAR
        VAR
            counter : Counter;
        END_VAR
        counter(pulse := sensor);
        seen := counter.count;
        END_FUNCTION_BLOCK
        """;
}
