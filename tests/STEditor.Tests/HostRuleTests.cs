/*
 * Checks the rules beneath the host commands, each test on a fresh Host: how a command type with
 * no handler is reported, what each handler does with an id it does not know, how the event store
 * consumes what it reads, how Verify walks the units a unit depends on, and how a multi-file edit
 * finished in one editor reaches the other files.
 */
using CommandProcessor;
using ICSharpCode.AvalonEdit.Document;
using Jalmenex.STEditor.ApplicationLayer;
using Jalmenex.STEditor.Editor;
using Jalmenex.STEditor.Editor.Multiedit;
using Jalmenex.STEditor.Infrastructure.Adapters;
using Jalmenex.STLanguage.Domain.Compilation;
using STContext.Messages.CommandResults;
using STContext.Messages.Commands;
using Xunit;

namespace Jalmenex.STEditor.Tests;

/// <summary>
/// The rules and error paths the host commands rest on.
/// </summary>
public class HostRuleTests
{
    /// <summary>
    /// Calls Scale twice in one statement, so one line holds two usages and two occurrences to
    /// rename.
    /// </summary>
    private const string Twice = """
        FUNCTION Twice : UDINT
        VAR_INPUT
            x : UDINT;
        END_VAR
        Twice := Scale(x, 2) + Scale(x, 3);
        END_FUNCTION
        """;

    private readonly Host _host = new();

    [Fact]
    public void UnknownCommandType_GivesAnErrorResultWithNotSupportedException()
    {
        // The failure is returned as an ErrorResult, not thrown, and its message names the command
        // type.
        var error = _host.Send<ErrorResult>(new UnknownCommand());

        Assert.Contains(nameof(UnknownCommand), Assert.IsType<NotSupportedException>(error.Exception).Message);
    }

    [Fact]
    public void UnknownUnitIds_FollowEachHandlersRule()
    {
        _host.Initialize([Sources.Scale], [Sources.Counter]);
        var unknown = Guid.NewGuid();

        // Open: the presenter look-up throws before any view is made.
        Assert.Throws<InvalidOperationException>(() => _host.Send(new OpenFunctionCommand(unknown, 1, 1, 1, 1)));
        Assert.Empty(_host.Views.Opened);
        // Usages: BeginObserve lets UnitNotFoundException through, Get gives an empty list.
        Assert.Throws<UnitNotFoundException>(() => _host.Send(new BeginObserveFunctionUsagesCommand(unknown)));
        Assert.Empty(_host.Send<GetUnitUsagesResult>(new GetFunctionBlockUsagesCommand(unknown)).Usages);
        // Remove: nothing to remove is no failure. Verify: a missing owner unit throws.
        _host.Send<SuccessfulResult>(new RemoveFunctionBlockCommand(unknown));
        Assert.Throws<InvalidOperationException>(
            () => _host.Send(new VerifyCompilationUnitBeforeExportingCommand(unknown)));
    }

    [Fact]
    public void EventStore_ReadingAnAggregatesEventsToTheEndConsumesThemAndLeavesOtherAggregates()
    {
        var store = new EventStore();
        object unit = new(), other = new();
        // The two events for unit are appended around one for other, so reading unit must skip the
        // other aggregate's event.
        var events = new[] { "A", "B" }.Select(name => new UnitInvocationsChanged([name])).ToArray();
        store.AppendEventToStream(unit, events[0]);
        store.AppendEventToStream(other, new UnitInvocationsChanged([]));
        store.AppendEventToStream(unit, events[1]);

        // As the update handler reads it: the last event wins and the read consumes them all.
        Assert.Same(events[1], store.ExtractAllEventsByAggregate<UnitInvocationsChanged>(unit).LastOrDefault());
        Assert.Empty(store.ExtractAllEventsByAggregate<UnitInvocationsChanged>(unit));
        Assert.Single(store.ExtractAllEventsByAggregate<UnitInvocationsChanged>(other));
    }

    [Fact]
    public void VerifyBeforeExporting_FindsAUnitWithErrorsTwoLevelsDown_ListsEachOnce_FollowsACycle()
    {
        // Ids run in load order: 0 BrokenScale, 1 Twice, 2 Pair, 3 Ping, 4 Pong, 5 Counter, 6
        // Station.
        var ids = _host.Initialize([HostCommandTests.BrokenScale, Twice, Call("Pair", "Twice(x) + Scale(x, 1)"),
            Call("Ping", "Pong(x)"), Call("Pong", "Ping(x)")], [Sources.Counter, Sources.Station]);

        // Station reaches BrokenScale through Counter, two levels down, and only that unit is
        // reported.
        Assert.Equal([ids[0]], HostCommandTests.Verify(_host, ids[6]));
        // Pair reaches Scale directly and through Twice's two calls, yet Scale is listed once.
        Assert.Equal([ids[0]], HostCommandTests.Verify(_host, ids[2]));
        // Ping and Pong call each other, and the walk still ends with both listed.
        Assert.Equal([ids[3], ids[4]], HostCommandTests.Verify(_host, ids[3]));
    }

    private static string Call(string name, string body) =>
        $"FUNCTION {name} : UDINT\nVAR_INPUT\n    x : UDINT;\nEND_VAR\n{name} := {body};\nEND_FUNCTION";

    [Fact]
    public void EditSourceCode_ReplacesSelectionsInOtherFilesAndStoresTheirDocuments()
    {
        var ids = _host.Initialize([Sources.Scale, Twice], [Sources.Counter]);
        var scale = HostCommandTests.Open(_host, ids[0]).EditorPresenter;
        var twice = HostCommandTests.Open(_host, ids[1]).EditorPresenter;
        // A rename in Scale's view: the view has edited Scale's own text; the other files follow on completion.
        scale.EditorText.Text = Sources.Scale.Replace("Scale", "Scaler");
        // Scale's own file gets an empty segment because its text is already edited. Twice and
        // Counter get every occurrence of "Scale", found by Selections.
        scale.SelectCodeSegments([new TextSegment()], [Selections(ids[1], Twice), Selections(ids[2], Sources.Counter)]);

        scale.EditorViewModel.EditionCompletedCommand.Execute(new MultieditCompletedParameter(true, "Scaler"));

        // Twice is open, so its editor text changes.
        Assert.Equal(Twice.Replace("Scale", "Scaler"), twice.EditorText.Text);
        var networks = _host.Send<CompileProgramResult>(new CompileProgramCommand()).Networks;
        Assert.Equal(["Scaler := raw * factor + 1;"], networks[0].Instructions);
        Assert.Equal(["Twice := Scaler(x, 2) + Scaler(x, 3);"], networks[1].Instructions);
        // Counter was never opened, so its stored document is checked through the compiled
        // networks.
        Assert.Equal("total := Scaler(count, 10);", networks[2].Instructions[^1]);
    }

    /// <summary>
    /// Finds each ordinal occurrence of the word at every offset, including any inside longer
    /// words.
    /// </summary>
    private static TextSelectionsInFile Selections(Guid id, string code, string word = "Scale") =>
        new(Enumerable.Range(0, code.Length).Where(i => string.CompareOrdinal(code, i, word, 0, word.Length) == 0)
            .Select(i => new TextSegment { StartOffset = i, Length = word.Length }).ToArray(), id.ToString());

    private sealed class UnknownCommand : Command;
}
