/*
 * Runs simulation mode from end to end through a Host: switch, enter values, step, fix, reset,
 * report a run-time error, switch back. It then tests the services beneath it directly:
 * SwitchToSimulationModeService over units whose invocations form a cycle,
 * UpdateSimulationVariableService over a hand-built environment, and GenerateCodeWithTagsService
 * on fixed sources. In simulation mode every variable name in an open editor is followed by a tag
 * holding its unique attribute. For a function variable that is unit and name, as "Scale.raw". For
 * a function block variable it is instance and index, as "7.2". The view models look variables up
 * by these attributes.
 */
using CommandProcessor;
using Jalmenex.STEditor.ApplicationLayer.BoundaryObjects;
using Jalmenex.STEditor.ApplicationLayer.Simulation;
using Jalmenex.STEditor.Infrastructure.Adapters;
using Jalmenex.STEditor.Infrastructure.Adapters.Simulation;
using Jalmenex.STEditor.Infrastructure.Adapters.Simulation.ViewModels;
using Jalmenex.STLanguage.Application.Adapters;
using Jalmenex.STLanguage.Domain;
using Jalmenex.STLanguage.Domain.Compilation;
using Jalmenex.STLanguage.Domain.Simulation;
using Jalmenex.STLanguage.Domain.SyntaxTree.Symbols;
using Jalmenex.STLanguage.Infrastructure.Adapters;
using Jalmenex.STLanguage.Infrastructure.Adapters.Compilation;
using StParser.Types;
using STContext.Messages.CommandResults;
using STContext.Messages.Commands;
using Xunit;

namespace Jalmenex.STEditor.Tests;

public class SimulationTests
{
    private const string Divide = """
        FUNCTION Divide : UDINT
        VAR_INPUT
            a : UDINT;
            b : UDINT;
        END_VAR
        Divide := a / b;
        END_FUNCTION
        """;

    [Fact]
    public void SimulationMode_StepsShowValues_FixedEditStays_ResetAndEditorModeRestore()
    {
        var host = new Host();
        var ids = host.Initialize([Sources.Scale], [Sources.Counter, Sources.Station]);
        // Only open editors receive tags and variable view models, so both units are opened first.
        host.Send(new OpenFunctionCommand(ids[0], 1, 1, 1, 1));
        host.Send(new OpenFunctionBlockCommand(ids[2], 1, 1, 1, 1));
        var (scale, station) = (Presenter(host, ids[0]), Presenter(host, ids[2]));

        host.Send<SuccessfulResult>(new SwitchToSimulationModeCommand());
        Assert.Contains("raw<UdintVariable>Scale.raw</UdintVariable>", scale.EditorText.Text);

        Edit(scale, "raw", 3u);
        Edit(scale, "factor", 4u);
        Step(host, ids[0]);
        // Scale = 3*4+1 = 13.
        Assert.Equal("13", Variable(scale, "Scale").DisplayedValue);

        Edit(station, "sensor", true);
        Variable(station, "seen").IsFixed = true;
        Edit(station, "seen", 9u);
        Step(host, ids[2]);
        // Sensor true gives Counter a rising edge, so count = 1 and total = Scale(1, 10) = 11.
        // Seen stays 9 because it is fixed. The inner instance's members are shown in Station's
        // editor.
        Assert.Equal(["9", "TRUE", "1", "11"], Shown(station, "seen", "pulse", "count", "total"));
        Assert.Equal(VariableValueState.Fixed, Variable(station, "seen").State);

        host.Send<SuccessfulResult>(new ResetSimulationCommand(ids[2]));
        // Reset returns each value to its default and also lifts the fixation of seen.
        Assert.Equal(["FALSE", "0", "FALSE", "0"], Shown(station, "sensor", "seen", "pulse", "count"));
        Edit(station, "sensor", true);
        Step(host, ids[2]);
        // After the reset the edge counts again from 0, and seen follows counter.count to 1. That
        // shows it is no longer fixed.
        Assert.Equal("1", Variable(station, "seen").DisplayedValue);

        host.Send<SuccessfulResult>(new SwitchToEditorModeCommand());
        Assert.Equal(Sources.Scale, scale.EditorText.Text);
        Assert.Equal(Sources.Station, station.EditorText.Text);
        // Switching back restores each source exactly and drops the variable view models.
        Assert.Empty(scale.SimulationVariablesViewModels);
    }

    [Fact]
    public void SimulationMode_RunTimeErrorReachesErrorListWithItsLine_NextGoodStepClearsIt()
    {
        var host = new Host();
        var id = host.Initialize([Divide], [])[0];
        host.Send(new OpenFunctionCommand(id, 1, 1, 1, 1));
        host.Send<SuccessfulResult>(new SwitchToSimulationModeCommand());
        var presenter = Presenter(host, id);
        var errors = host.Views.Opened[id.ToString()].ErrorsListViewModel;

        Edit(presenter, "a", 1u);
        // With b still 0 the step gives MakeSimulationStepErrorResult, not SuccessfulResult.
        host.Send<MakeSimulationStepErrorResult>(new MakeSimulationStepCommand(id.ToString(), 0, DateTime.Now));
        var error = Assert.Single(errors.Errors);
        Assert.Equal((6, "Divide", "Division by zero"), (error.Line, error.DocumentName, error.Message));

        Edit(presenter, "b", 2u);
        // 1 / 2 succeeds, and a good step clears the error list.
        Step(host, id);
        Assert.Empty(errors.Errors);
    }

    // the simulator's arrays, DT and TIME, and the reset of fixed elements

    [Fact]
    public void SimulationStep_ArraysHoldTheProductOfTheirRanges_DtAndTimeKeepTheirUnits_ResetUnfixesAPartlyFixedArray()
    {
        // Grid has 2 * 3 = 6 elements and cells 2 * 3 = 6. Grid[2, 2] and cells[1, 2] are each the
        // last element, position 5 in row-major order.
        const string stamp = """
            FUNCTION Stamp : DT
            VAR_INPUT
                at : DT;
                since : DT;
                grid : ARRAY[1..2, 0..2] OF UDINT;
            END_VAR
            VAR
                cells : ARRAY[0..1, 0..2] OF UDINT;
                gap : TIME;
            END_VAR
            grid[2, 2] := 5;
            cells[1, 2] := 7;
            gap := at - since;
            Stamp := at + T#2s;
            END_FUNCTION
            """;
        var host = new Host();
        var id = host.Initialize([stamp], [])[0];
        host.Send(new OpenFunctionCommand(id, 1, 1, 1, 1));
        host.Send<SuccessfulResult>(new SwitchToSimulationModeCommand());
        var presenter = Presenter(host, id);
        var grid = (ArrayVariableViewModel<uint>)Variable(presenter, "grid");

        grid.UpdateElementFixation(true, grid.ArrayStartIndex);
        host.Send<SuccessfulResult>(new ResetSimulationCommand(id));
        // Only the first element was fixed, and after the reset no element is.
        Assert.DoesNotContain(true, grid.Fixation);

        Edit(presenter, "at", 100u);
        Edit(presenter, "since", 40u);
        Step(host, id);
        Assert.Equal([0u, 0u, 0u, 0u, 0u, 5u], grid.Values);
        Assert.Equal([0u, 0u, 0u, 0u, 0u, 7u], ((ArrayVariableViewModel<uint>)Variable(presenter, "cells")).Values);
        // The gap is 100 - 40 = 60, shown as 60000, and Stamp is 100 + 2 = 102. So the expected
        // values read DT in seconds and TIME in milliseconds.
        Assert.Equal((60000u, 102u), (Value(presenter, "gap"), Value(presenter, "Stamp")));
    }

    // the error check before the switch

    [Fact]
    public void SwitchToSimulationMode_NestedUnitWithErrors_StopsTheSwitchNamingBoth()
    {
        var host = new Host();
        // Station itself is sound, but Counter it holds calls Scale, which was never loaded.
        var ids = host.Initialize([], [Sources.Counter, Sources.Station]); // Counter calls the missing Scale
        host.Send(new OpenFunctionBlockCommand(ids[1], 1, 1, 1, 1));

        var result = host.Send<SwitchToSimulationModeErrorResult>(new SwitchToSimulationModeCommand());

        // The failed switch is reported against the open unit, Station, and the message also names
        // the used unit.
        Assert.Equal(ids[1], result.SourceFileId);
        Assert.Equal("The simulation of Station cannot start because Counter, which it uses, has errors.",
            result.Exception.Message);
    }

    [Fact]
    public void SwitchToSimulationMode_UnitsThatInvokeEachOther_CheckEnds()
    {
        // The units and documents are loaded straight into the language layer, so the service can
        // be built with an editor that shows nothing.
        var units = new CompilationUnitsRepository();
        var documents = new SourceDocumentRepository();
        var (scale, counter) = (Guid.NewGuid().ToString(), Guid.NewGuid().ToString());
        new CompilationModule(units, documents, new EventStore()).InitialiseBySources(
            [new UserSourceDocument(Sources.Scale, scale, "Scale")],
            [new UserSourceDocument(Sources.Counter, counter, "Counter")], [], []);
        var service = new SwitchToSimulationModeService(new ProgramBuilder(units), new OpenEditors(scale, counter),
            new CyclicUnits(units), new SimulationEnvironmentRepository(), new GenerateCodeWithTagsService(),
            documents, new FbInstanceIdGenerator());

        // If the invocation check never ended, Wait would return false after ten seconds and fail
        // the test rather than block the run.
        Assert.True(Task.Run(service.SetSimulationMode).Wait(TimeSpan.FromSeconds(10)));
    }

    // UpdateSimulationVariableService's look-ups

    private const string SourceFileId = "3f2504e0-4f89-11d3-9a0c-0305e82c3301";
    /// <summary>
    /// One dimension from 1 to 3 gives three elements, matching the three-value arrays below.
    /// </summary>
    private static readonly ArrayType Udints = new(StType.Int, [new ArrayRange(1, 3)]);

    // Variables as SwitchToSimulationModeService creates them: the FB ones in instance 7, at indexes 2 and 3.
    private readonly SimulationFunctionVariable _raw = new(new VariableName("raw", "Scale"), 0u, StType.Int);
    private readonly SimulationFunctionArrayVariable _values = new(new VariableName("values", "Fill"), Udints, new uint[3]);
    private readonly SimulationFunctionBlockVariable _count = new(0u, new FbVariableIdentificator(variableIndex: 2,
        fbInstanceId: 7), StType.Int, new VariableName("count", "Counter"), SourceFileId);
    private readonly SimulationFunctionBlockArrayVariable _buffer = new(new object[] { 0u, 0u, 0u },
        new FbVariableIdentificator(variableIndex: 3, fbInstanceId: 7), Udints, new VariableName("buffer", "Holder"), SourceFileId);

    [Fact]
    public void UpdateSimulationVariable_FindsFunctionVariableByNameAndFbVariableByInstanceAndIndex()
    {
        var service = VariableService();

        // A function variable is named by "unit.name", and a function block variable by
        // "instance.index".
        service.SetNewUserValue(3u, SourceFileId, "Scale.raw");
        service.FixValue(SourceFileId, "Scale.raw");
        service.SetNewUserValue(5u, SourceFileId, "7.2");
        service.FixValue(SourceFileId, "7.2");

        // The assertions read the fields, so the service changed the very objects added to the
        // environment.
        Assert.Equal((3u, true), (_raw.UserValue, _raw.IsFixed));
        Assert.Equal((5u, true), (_count.DisplayedValue, _count.IsFixed));
    }

    [Fact]
    public void UpdateSimulationVariable_SetsAndFixesArrayElementsByIndex()
    {
        var service = VariableService();

        // The index is a zero-based position in the stored values, not the ST index, so index 1 of
        // the 1..3 array sets the second element.
        service.SetNewUserValueByIndex(4u, SourceFileId, "Fill.values", 1);
        service.FixElementValueByIndex(SourceFileId, "Fill.values", 1);
        service.SetNewUserValueByIndex(8u, SourceFileId, "7.3", 2);
        service.FixElementValueByIndex(SourceFileId, "7.3", 2);

        Assert.Equal([0u, 4u, 0u], _values.DisplayedValues);
        Assert.Equal([0u, 0u, 8u], _buffer.DisplayedValues);
        Assert.True(_values.IsElementFixed(1) && _buffer.IsElementFixed(2));
    }

    /// <summary>
    /// An unknown name, an instance with nothing at that index, an attribute with three parts and
    /// one with no unit part all fail the same way.
    /// </summary>
    [Theory]
    [InlineData("Scale.nope")]
    [InlineData("2.7")]
    [InlineData("Scale.raw.x")]
    [InlineData("raw")]
    public void UpdateSimulationVariable_UnknownAttributeThrows(string attribute) =>
        Assert.Throws<InvalidOperationException>(() => VariableService().SetNewUserValue(1u, SourceFileId, attribute));

    // GenerateCodeWithTagsService

    [Fact]
    public void TagsForFunction_VariablesAfterTheirNames_ArrayElements_CommentsUntouched()
    {
        // The line comment and the block comment both mention variables, and neither may be
        // tagged.
        const string code = "FUNCTION Fill : UDINT\r\nVAR_INPUT\r\n    i : UDINT;\r\nEND_VAR\r\n" +
                            "VAR\r\n    arr : ARRAY[1..3] OF UDINT;\r\nEND_VAR\r\n" +
                            "// i := arr[1]\r\narr[i] := 2; (* Fill := i *)\r\nFill := arr[2];\r\nEND_FUNCTION";
        var function = new SimulatedFunctionData(new SimulatedFunctionVariableData("Fill", StType.Int, "Fill.Fill", 0u),
            [new("i", StType.Int, "Fill.i", 0u), new("arr", Udints, "Fill.arr", new object[] { 0u, 0u, 0u })]);

        var result = new GenerateCodeWithTagsService().GenerateCodeWithTagsForFunction(code, function);

        // A variable index is shown by attribute, as Fill.arr[Fill.i], and a literal index stays
        // as written, as Fill.arr[2].
        Assert.Equal("FUNCTION Fill : UDINT\r\nVAR_INPUT\r\n    i<UdintVariable>Fill.i</UdintVariable> : UDINT;\r\nEND_VAR\r\n" +
                     "VAR\r\n    arr<UdintArrayVariable>Fill.arr</UdintArrayVariable> : ARRAY[1..3] OF UDINT;\r\nEND_VAR\r\n" +
                     "// i := arr[1]\r\n" +
                     "arr[i<UdintVariable>Fill.i</UdintVariable>]<UdintArrayElement>Fill.arr[Fill.i]</UdintArrayElement> := 2; (* Fill := i *)\r\n" +
                     "Fill<UdintVariable>Fill.Fill</UdintVariable> := arr[2]<UdintArrayElement>Fill.arr[2]</UdintArrayElement>;\r\nEND_FUNCTION",
            result.CodeWithTags);
        Assert.Equal([("Fill.arr", "Fill.i"), ("Fill.arr", "2")],
            result.ArrayElementInvocations.Select(e => (e.VariableUniqueAttribute, e.IndexerUniqueAttribute)));
    }

    [Fact]
    public void TagsForFb_OwnVariables_NestedInstanceMembers_NestedArrayElement()
    {
        // The instance 'inner' is tagged neither where it is declared nor where it is called.
        // Inner.z is absent from the data, so it stays untagged, and the inner.y inside the line
        // comment is left alone.
        const string code = "FUNCTION_BLOCK Holder\r\nVAR_INPUT\r\n    k : BOOL;\r\nEND_VAR\r\n" +
                            "VAR\r\n    inner : Inner;\r\nEND_VAR\r\n" +
                            "inner(x := k); // inner.y\r\nk := inner.z AND k OR inner.y OR inner.buf[1];\r\nEND_FUNCTION_BLOCK";
        var arrayType = new ArrayType(StType.Bool, [new ArrayRange(0, 1)]);
        var fb = new SimulatedFunctionBlockData([new("k", StType.Bool, "1.0", false)],
            new Dictionary<string, IReadOnlyList<SimulatedFbVariableData>>
            {
                ["inner"] = [new("x", StType.Bool, "2.0", false), new("y", StType.Bool, "2.1", false),
                    new("buf", arrayType, "2.2", new object[] { false, false })]
            });

        var result = new GenerateCodeWithTagsService().GenerateCodeWithTagsForFb(code, fb);

        Assert.Equal("FUNCTION_BLOCK Holder\r\nVAR_INPUT\r\n    k<BooleanVariable>1.0</BooleanVariable> : BOOL;\r\nEND_VAR\r\n" +
                     "VAR\r\n    inner : Inner;\r\nEND_VAR\r\n" +
                     "inner(x<BooleanVariable>2.0</BooleanVariable> := k<BooleanVariable>1.0</BooleanVariable>); // inner.y\r\n" +
                     "k<BooleanVariable>1.0</BooleanVariable> := inner.z AND k<BooleanVariable>1.0</BooleanVariable> OR inner.y<BooleanVariable>2.1</BooleanVariable> OR " +
                     "inner.buf[1]<BooleanArrayElement>2.2[1]</BooleanArrayElement>;\r\nEND_FUNCTION_BLOCK",
            result.CodeWithTags);
        // Only inner.buf[1] is an array element, so it is the single invocation listed.
        Assert.Equal(("2.2", "1"), result.ArrayElementInvocations.Select(e => (e.VariableUniqueAttribute, e.IndexerUniqueAttribute)).Single());
    }

    // helpers

    private static EditorPresenter Presenter(Host host, Guid id) => host.Views.Opened[id.ToString()].EditorPresenter;

    /// <summary>
    /// Takes the first variable with that name and throws if none exists.
    /// </summary>
    private static BaseVariableViewModel Variable(EditorPresenter presenter, string name) =>
        presenter.SimulationVariablesViewModels.First(variable => variable.VariableName == name);

    /// <summary>Enters a value as the value view model's editor does.</summary>
    private static void Edit<T>(EditorPresenter presenter, string name, T value) where T : struct =>
        ((VariableViewModel<T>)Variable(presenter, name)).UserValue = value;

    private static uint Value(EditorPresenter presenter, string name) => ((VariableViewModel<uint>)Variable(presenter, name)).Value;

    private static string[] Shown(EditorPresenter presenter, params string[] names) =>
        names.Select(name => Variable(presenter, name).DisplayedValue).ToArray();

    /// <summary>
    /// Asserts that the step succeeded, so a run-time error fails the calling test here.
    /// </summary>
    private static void Step(Host host, Guid id) =>
        host.Send<SuccessfulResult>(new MakeSimulationStepCommand(id.ToString(), 0, DateTime.Now));

    private UpdateSimulationVariableService VariableService()
    {
        // The environment starts with no variables. The function variables and the function block
        // variables are added through their own methods.
        var environment = new SimulationEnvironment([], new Dictionary<int, string>(), new Dictionary<int, string>(), SourceFileId);
        environment.AddVariable(_raw);
        environment.AddVariable(_values);
        environment.AddFunctionBlockVariable(_count);
        environment.AddFunctionBlockVariable(_buffer);
        var repository = new SimulationEnvironmentRepository();
        repository.Store(environment);
        return new UpdateSimulationVariableService(repository);
    }

    /// <summary>The editors of the given units are open; nothing is shown.</summary>
    private sealed class OpenEditors(params string[] ids) : ISimulationEditor
    {
        /// <summary>
        /// Only the given ids count as open. Every display method does nothing.
        /// </summary>
        public IEnumerable<string> GetOpenEditorCompilationUnitIds() => ids;
        public void SetTextToEditor(string text, string id) { }
        public void ShowSimulationFunctionVariableElements(IEnumerable<SimulatedFunctionVariableData> variables,
            IEnumerable<ArrayElementTagData> elements, string id) { }
        public void ShowSimulationFbVariableElements(IEnumerable<SimulatedFbVariableData> variables,
            IEnumerable<ArrayElementTagData> elements, string id) { }
        public void UpdateDisplayedVariableValues(SimulationVariablesValueData data) { }
        public void ResetDisplayedVariableValues(string id) { }
        public void SwitchToSimulationMode(ISwitchEditorToSimulationModeService service) { }
        public void SwitchToEditorMode() { }
    }

    /// <summary>The language's units, except that each unit invokes every other: a cycle the check must end.</summary>
    private sealed class CyclicUnits(CompilationUnitsRepository units) : IUnitRepository
    {
        /// <summary>
        /// Every unit except the one asked for, so each unit appears among the invoked units of
        /// every other.
        /// </summary>
        public IEnumerable<CompilationUnit> LoadNestedInvokedUnits(string id) => units.AllUnits.Where(unit => unit.SourceFileId != id);
        public CompilationUnit? LoadBySourceFileId(string id) => units.LoadBySourceFileId(id);
        public IEnumerable<CompilationUnit> LoadByName(string name) => units.LoadByName(name);
        public bool Contains(string id) => units.Contains(id);
        public bool ContainsSystemUnitBySourceFileId(string id) => units.ContainsSystemUnitBySourceFileId(id);
        public IEnumerable<CompilationUnit> LoadFunctionUsages(string name) => units.LoadFunctionUsages(name);
        public IEnumerable<CompilationUnit> LoadFunctionBlockUsages(string name) => units.LoadFunctionBlockUsages(name);
        public IEnumerable<ISymbol> GetFunctionInvocationSymbolsByName(string name) => units.GetFunctionInvocationSymbolsByName(name);
        public IEnumerable<ISymbol> GetFunctionBlockDeclarationSymbolsByTemplateName(string name) =>
            units.GetFunctionBlockDeclarationSymbolsByTemplateName(name);
    }
}
