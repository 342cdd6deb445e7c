// Stand-in for the ST language library: the compilation module that keeps every unit compiled and checked.
using DomainTemplates;
using Jalmenex.STLanguage.Application;
using Jalmenex.STLanguage.Application.BoundaryObjects;
using Jalmenex.STLanguage.Application.Compilation;
using Jalmenex.STLanguage.Domain;
using Jalmenex.STLanguage.Domain.Compilation;
using Jalmenex.STLanguage.Domain.Documentation;
using Jalmenex.STLanguage.Infrastructure.Adapters.Compilation;
using StParser;

namespace Jalmenex.STLanguage.Infrastructure.Adapters;

/// <summary>
/// Compiles units from their source text and keeps them checked against each other. After any change every
/// unit is checked again; "updated" units are the changed ones plus every other unit whose errors or invoked
/// units changed. Event delivery is described on <see cref="ICompilationModule"/>; handlers run after the work
/// is done, outside the module's lock.
/// </summary>
public sealed class CompilationModule : ICompilationModule
{
    private const string NewLine = "\r\n";

    private readonly CompilationUnitsRepository _units;
    private readonly SourceDocumentRepository _documents;
    private readonly IEventStore _eventStore;
    private readonly object _gate = new();

    public CompilationModule(CompilationUnitsRepository units, SourceDocumentRepository documents, IEventStore eventStore)
    {
        _units = units;
        _documents = documents;
        _eventStore = eventStore;
    }

    /// <summary>The errors of every user unit (system units are left out), unit by unit in text order.</summary>
    public IEnumerable<ProgramError> Errors => _units.AllUnits.Where(unit => !unit.IsSystem).SelectMany(unit => unit.Errors).ToList();

    /// <summary>
    /// Drops every unit and document, then compiles the given ones (each sequence is enumerated once).
    /// The response lists the user units.
    /// </summary>
    public InitialiseBySourcesResponse InitialiseBySources(IEnumerable<UserSourceDocument> functions,
        IEnumerable<UserSourceDocument> functionBlocks, IEnumerable<UserSourceDocument> systemFunctions,
        IEnumerable<UserSourceDocument> systemFunctionBlocks)
    {
        var userFunctions = functions.ToList();
        var userFunctionBlocks = functionBlocks.ToList();
        var libraryFunctions = systemFunctions.ToList();
        var libraryFunctionBlocks = systemFunctionBlocks.ToList();
        lock (_gate)
        {
            _units.Clear();
            _documents.Clear();
            var created = userFunctions.Select(document => Create(document, UnitType.Function, false))
                .Concat(userFunctionBlocks.Select(document => Create(document, UnitType.FunctionBlock, false)))
                .Concat(libraryFunctions.Select(document => Create(document, UnitType.Function, true)))
                .Concat(libraryFunctionBlocks.Select(document => Create(document, UnitType.FunctionBlock, true)))
                .ToList();
            foreach (var unit in created)
            {
                unit.Compile(_documents.LoadByFileId(unit.SourceFileId)!.Code);
            }

            CheckAll(created);

            var functionUnits = userFunctions.Select(document => _units.LoadBySourceFileId(document.FileId)!).ToList();
            var functionBlockUnits = userFunctionBlocks.Select(document => _units.LoadBySourceFileId(document.FileId)!).ToList();
            return new InitialiseBySourcesResponse(
                functionUnits.Select(unit => unit.SourceFileId).ToList(),
                functionUnits.Select(FunctionDocumentationOf).ToList(),
                functionUnits.Select(FunctionPins).ToList(),
                functionBlockUnits.Select(unit => unit.SourceFileId).ToList(),
                functionBlockUnits.Select(FunctionBlockDocumentationOf).ToList(),
                functionBlockUnits.Select(FunctionBlockPins).ToList());
        }
    }

    /// <summary>A new function with a fresh name (Function1, Function2, ...) and default code that compiles cleanly.</summary>
    public FunctionData AddNewFunction(string sourceFileId, IDomainEventHandler<CompilationUnitUpdatedEvent> handler)
    {
        var (unit, code, updated) = AddNew(sourceFileId, UnitType.Function);
        Deliver(updated, handler);
        return new FunctionData(CompilationUnitData.Create(unit, code), FunctionDocumentationOf(unit), InvokedIds(unit));
    }

    /// <summary>A new function block with a fresh name (FunctionBlock1, ...) and default code that compiles cleanly.</summary>
    public FunctionBlockData AddNewFunctionBlock(string sourceFileId, IDomainEventHandler<CompilationUnitUpdatedEvent> handler)
    {
        var (unit, code, updated) = AddNew(sourceFileId, UnitType.FunctionBlock);
        Deliver(updated, handler);
        return new FunctionBlockData(CompilationUnitData.Create(unit, code), FunctionBlockDocumentationOf(unit), InvokedIds(unit));
    }

    /// <summary>
    /// Stores and compiles the documents (a known id is compiled again from the new text), checks every unit
    /// again, then raises <see cref="FunctionAdded"/> and <see cref="FunctionBlockAdded"/> through DomainEvents.
    /// </summary>
    public void AddUnitsBySources(IEnumerable<UserSourceDocument> functions, IEnumerable<UserSourceDocument> functionBlocks)
    {
        var newFunctions = functions.ToList();
        var newFunctionBlocks = functionBlocks.ToList();
        lock (_gate)
        {
            var changes = newFunctions.Select(document => (Unit: Create(document, UnitType.Function, false), document.Code))
                .Concat(newFunctionBlocks.Select(document => (Unit: Create(document, UnitType.FunctionBlock, false), document.Code)))
                .ToList();
            Recompile(changes);
        }

        foreach (var document in newFunctions)
        {
            DomainEvents.Raise(new FunctionAdded(document.FileId));
        }

        foreach (var document in newFunctionBlocks)
        {
            DomainEvents.Raise(new FunctionBlockAdded(document.FileId));
        }
    }

    /// <summary>Compiles the unit from <paramref name="sourceCode"/>; the handler gets the unit first, then every other updated unit.</summary>
    public Task<ICompilationUnit> UpdateUnit(string sourceFileId, string sourceCode,
        IDomainEventHandler<CompilationUnitUpdatedEvent> handler, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        CompilationUnit unit;
        IReadOnlyList<CompilationUnit> updated;
        lock (_gate)
        {
            unit = _units.LoadBySourceFileId(sourceFileId)
                   ?? throw new InvalidOperationException($"No unit has the source file id {sourceFileId}");
            updated = Recompile(new[] { (unit, sourceCode) });
        }

        Deliver(updated, handler);
        return Task.FromResult<ICompilationUnit>(unit);
    }

    /// <summary>Compiles the units again from their stored documents and raises CompilationUnitUpdatedEvent through DomainEvents.</summary>
    public void UpdateSources(IEnumerable<string> sourceFileIds)
    {
        IReadOnlyList<CompilationUnit> updated;
        lock (_gate)
        {
            var changes = sourceFileIds.Distinct()
                .Select(id => (Unit: _units.LoadBySourceFileId(id), Document: _documents.LoadByFileId(id)))
                .Where(pair => pair.Unit is not null && pair.Document is not null)
                .Select(pair => (pair.Unit!, pair.Document!.Code))
                .ToList();
            updated = Recompile(changes);
        }

        foreach (var unit in updated)
        {
            DomainEvents.Raise(new CompilationUnitUpdatedEvent(unit.SourceFileId));
        }
    }

    /// <summary>Removes the unit (not its document) and hands the handler every other unit whose errors or invocations changed.</summary>
    public void RemoveUnit(string sourceFileId, IDomainEventHandler<CompilationUnitUpdatedEvent> handler)
    {
        IReadOnlyList<CompilationUnit> updated;
        lock (_gate)
        {
            if (_units.LoadBySourceFileId(sourceFileId) is null)
            {
                return;
            }

            _units.Remove(sourceFileId);
            updated = Recompile(Array.Empty<(CompilationUnit, string)>());
        }

        Deliver(updated, handler);
    }

    /// <summary>
    /// The errors of every user unit; when there are none, one network per user unit (numbered from 1 in the
    /// order the units were added) with the unit's statements printed back from its syntax tree.
    /// </summary>
    public CompilationResult CompileProgram()
    {
        lock (_gate)
        {
            var userUnits = _units.AllUnits.Where(unit => !unit.IsSystem).ToList();
            var errors = userUnits.SelectMany(unit => unit.Errors).ToList();
            var networks = errors.Count > 0
                ? new List<CompiledNetwork>()
                : userUnits.Select((unit, index) => new CompiledNetwork(index + 1, unit.SourceFileId, unit.Name,
                    SyntaxPrinter.PrintStatements(unit.Pou?.Body ?? Array.Empty<StParser.Statements.Statement>()))).ToList();
            return new CompilationResult(errors, networks);
        }
    }

    /// <summary>
    /// The code actions for the name at <paramref name="caretOffset"/> in the unit: go to definition, go to each
    /// usage, rename. Empty for an unknown unit or when no name is at the caret.
    /// </summary>
    public IEnumerable<CodeAction> GetActionsForUnit(string sourceFileId, int caretOffset, int selectionLength)
    {
        lock (_gate)
        {
            var unit = _units.LoadBySourceFileId(sourceFileId);
            return unit is null ? Array.Empty<CodeAction>() : CodeActionFinder.Find(_units.AllUnits, unit, caretOffset);
        }
    }

    // ---------------------------------------------------------------- helpers

    /// <summary>Stores the document and gives the unit of its id, creating it when new.</summary>
    private CompilationUnit Create(UserSourceDocument document, UnitType type, bool isSystem)
    {
        _documents.Store(document);
        var unit = _units.LoadBySourceFileId(document.FileId);
        if (unit is null)
        {
            unit = new CompilationUnit(document.FileId, type, isSystem, document.Name, _units, _eventStore);
            _units.Add(unit);
        }

        return unit;
    }

    private (CompilationUnit Unit, string Code, IReadOnlyList<CompilationUnit> Updated) AddNew(string sourceFileId, UnitType type)
    {
        lock (_gate)
        {
            if (_units.Contains(sourceFileId))
            {
                throw new InvalidOperationException($"A unit with the source file id {sourceFileId} already exists");
            }

            var name = FreshName(type == UnitType.Function ? "Function" : "FunctionBlock");
            var code = type == UnitType.Function ? DefaultFunctionCode(name) : DefaultFunctionBlockCode(name);
            var unit = Create(new UserSourceDocument(code, sourceFileId, name), type, false);
            return (unit, code, Recompile(new[] { (unit, code) }));
        }
    }

    private string FreshName(string prefix)
    {
        var names = new HashSet<string>(_units.AllUnits.Select(unit => unit.Name), StringComparer.OrdinalIgnoreCase);
        var number = 1;
        while (names.Contains(prefix + number))
        {
            number++;
        }

        return prefix + number;
    }

    private static string DefaultFunctionCode(string name) => string.Join(NewLine,
        $"FUNCTION {name} : UDINT", "VAR_INPUT", "END_VAR", "VAR", "END_VAR", $"    {name} := 0;", "END_FUNCTION");

    private static string DefaultFunctionBlockCode(string name) => string.Join(NewLine,
        $"FUNCTION_BLOCK {name}", "VAR_INPUT", "END_VAR", "VAR_OUTPUT", "END_VAR", "VAR", "END_VAR", string.Empty, "END_FUNCTION_BLOCK");

    /// <summary>
    /// Compiles the changed units, checks every unit again and gives the changed units followed by every other
    /// unit whose errors or invoked units changed.
    /// </summary>
    private IReadOnlyList<CompilationUnit> Recompile(IReadOnlyCollection<(CompilationUnit Unit, string Code)> changes)
    {
        var all = _units.AllUnits;
        var before = all.ToDictionary(unit => unit, unit => (unit.Errors, unit.InvokedUnitNames));
        foreach (var (unit, code) in changes)
        {
            unit.Compile(code);
        }

        var changed = changes.Select(change => change.Unit).Distinct().ToList();
        CheckAll(changed.Concat(all.Except(changed)).ToList());
        return changed.Concat(all.Except(changed).Where(unit =>
                !unit.Errors.SequenceEqual(before[unit].Errors)
                || !new HashSet<string>(unit.InvokedUnitNames, StringComparer.OrdinalIgnoreCase).SetEquals(before[unit].InvokedUnitNames)))
            .ToList();
    }

    /// <summary>Checks twice, so that cycles between units are seen whatever the order.</summary>
    private static void CheckAll(IReadOnlyList<CompilationUnit> units)
    {
        foreach (var unit in units) unit.Check();
        foreach (var unit in units) unit.Check();
    }

    private static void Deliver(IEnumerable<CompilationUnit> updated, IDomainEventHandler<CompilationUnitUpdatedEvent> handler)
    {
        foreach (var unit in updated)
        {
            handler.Handle(new CompilationUnitUpdatedEvent(unit.SourceFileId));
        }
    }

    private string[] InvokedIds(CompilationUnit unit) =>
        unit.InvokedUnitNames.SelectMany(_units.LoadByName).Select(invoked => invoked.SourceFileId).Distinct().ToArray();

    private static FunctionDocumentation FunctionDocumentationOf(CompilationUnit unit) =>
        unit.Function?.Documentation ?? new FunctionDocumentation();

    private static FunctionBlockDocumentation FunctionBlockDocumentationOf(CompilationUnit unit) =>
        unit.FunctionBlock?.Documentation ?? new FunctionBlockDocumentation();

    private static IReadOnlyList<Pin> FunctionPins(CompilationUnit unit)
    {
        if (unit.Function is not { } function)
        {
            return Array.Empty<Pin>();
        }

        return function.Arguments.Select(argument => new Pin(argument.Name, argument.Type.ToString(), true, argument.Description))
            .Append(new Pin(function.Name, function.Type.ToString(), false, function.Documentation.OutputDescription))
            .ToList();
    }

    private static IReadOnlyList<Pin> FunctionBlockPins(CompilationUnit unit)
    {
        if (unit.FunctionBlock is not { } template)
        {
            return Array.Empty<Pin>();
        }

        return template.InputVariables.Select(variable => new Pin(variable.Name, variable.Type.ToString(), true, variable.Description))
            .Concat(template.OutputVariables.Select(variable => new Pin(variable.Name, variable.Type.ToString(), false, variable.Description)))
            .ToList();
    }
}
