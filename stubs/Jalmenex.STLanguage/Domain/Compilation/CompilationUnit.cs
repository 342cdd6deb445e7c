// Stand-in for the ST language library: one compiled unit (a function or function block and its source file).
using Jalmenex.STLanguage.Application;
using Jalmenex.STLanguage.Domain.Documentation;
using Jalmenex.STLanguage.Domain.SyntaxTree;
using Jalmenex.STLanguage.Domain.SyntaxTree.Symbols;
using Jalmenex.STLanguage.SyntaxTree;
using StParser;
using StParser.Statements;
using StParser.Types;

namespace Jalmenex.STLanguage.Domain.Compilation;

/// <summary>
/// One unit, kept for the whole life of its source file id and updated in place when compiled again (it is
/// a HashSet key and the event-store aggregate). <see cref="Type"/> is fixed when the unit is created; the
/// name comes from the header (the last known name while the header has none).
/// </summary>
public sealed class CompilationUnit : ICompilationUnit
{
    private readonly IUnitLookup _lookup;
    private readonly IEventStore _eventStore;
    private IReadOnlyList<Variable> _variables = Array.Empty<Variable>();
    private ParseResult? _parse;

    internal CompilationUnit(string sourceFileId, UnitType type, bool isSystem, string name, IUnitLookup lookup, IEventStore eventStore)
    {
        SourceFileId = sourceFileId;
        Type = type;
        IsSystem = isSystem;
        Name = name;
        _lookup = lookup;
        _eventStore = eventStore;
        Environment = new UnitEnvironment(this, lookup);
        AST = new AbstractSyntaxTree(Array.Empty<ISyntaxNode>());
    }

    public string SourceFileId { get; }

    public UnitType Type { get; }

    /// <summary>True for the host's library units; they are compiled but not edited, and their errors are not reported.</summary>
    public bool IsSystem { get; }

    public string Name { get; private set; }

    /// <summary>The code last compiled.</summary>
    public string Code { get; private set; } = string.Empty;

    public IReadOnlyList<ProgramError> Errors { get; private set; } = Array.Empty<ProgramError>();

    public UnitEnvironment Environment { get; }

    public AbstractSyntaxTree AST { get; private set; }

    /// <summary>The parsed FUNCTION or FUNCTION_BLOCK (its sections, declarations and Body statements), or null.</summary>
    public PouStatement? Pou => _parse?.Unit;

    /// <summary>What other units see of this function; null unless the unit is a function written as one.</summary>
    public IFunction? Function { get; private set; }

    /// <summary>What other units see of this function block; null unless the unit is a function block written as one.</summary>
    public FunctionBlockTemplate? FunctionBlock { get; private set; }

    /// <summary>Every declared variable in declaration order (Index is the place in this list).</summary>
    public IReadOnlyList<Variable> Variables => _variables;

    /// <summary>Where names are declared and used in this unit, in text order (filled by the check).</summary>
    public IReadOnlyList<Symbol> Symbols { get; private set; } = Array.Empty<Symbol>();

    /// <summary>The existing units this one calls or instantiates, by their declared names (filled by the check).</summary>
    public IReadOnlyList<string> InvokedUnitNames { get; private set; } = Array.Empty<string>();

    /// <summary>True when an error lies in the header, the documentation or the declaration sections.</summary>
    public bool HasDeclarationErrors => Pou is null || Errors.Any(error => error.Offset < Pou.BodyStart);

    public Variable? GetVariable(string name) =>
        string.IsNullOrEmpty(name) ? null : _variables.FirstOrDefault(variable => string.Equals(variable.Name, name, StringComparison.OrdinalIgnoreCase));

    /// <summary>Checks the unit again against the other units and refreshes <see cref="Errors"/>.</summary>
    public void CheckDeclaration() => Check();

    public override string ToString() => $"{Type} {Name} ({SourceFileId})";

    /// <summary>Parses <paramref name="code"/> and builds the declarations; <see cref="Check"/> must follow.</summary>
    internal void Compile(string code)
    {
        Code = code;
        _parse = new Parser().Parse(code, SourceFileId);
        var pou = _parse.Unit;
        if (pou is { HasName: true })
        {
            Name = pou.Name;
        }

        AST = new AbstractSyntaxTree(_parse.RootNodes);
        _variables = pou is null ? Array.Empty<Variable>() : BuildVariables(pou);
        Function = null;
        FunctionBlock = null;
        if (Type == UnitType.Function && pou is FunctionStatement function)
        {
            Function = new FunctionDeclaration(pou.HasName ? pou.Name : string.Empty,
                function.ReturnType?.Type ?? ConstantValues.UnknownType,
                _variables.Where(variable => variable is not LocalVariable and not VariableAsFunctionBlockInstance
                                             && variable.Scope is VariableScope.Input or VariableScope.InOut).ToList(),
                _variables.OfType<LocalVariable>().ToList(),
                FunctionDocumentation.From(DocumentationTags.Read(pou.Documentation)));
        }
        else if (Type == UnitType.FunctionBlock && pou is FunctionBlockStatement)
        {
            FunctionBlock = new FunctionBlockTemplate(pou.HasName ? pou.Name : string.Empty,
                FunctionBlockDocumentation.From(DocumentationTags.Read(pou.Documentation)), _variables);
        }
    }

    /// <summary>
    /// Checks the unit against the other units. When the set of invoked unit names changes (also on the first
    /// check with a non-empty set), appends <see cref="UnitInvocationsChanged"/> to the event store.
    /// </summary>
    internal void Check()
    {
        var result = new UnitChecker(this, _parse, _lookup.AllUnits).Run();
        Errors = result.Errors;
        Symbols = result.Symbols;
        var before = new HashSet<string>(InvokedUnitNames, StringComparer.OrdinalIgnoreCase);
        InvokedUnitNames = result.InvokedUnitNames;
        if (!before.SetEquals(result.InvokedUnitNames))
        {
            _eventStore.AppendEventToStream(this, new UnitInvocationsChanged(InvokedUnitNames));
        }
    }

    private IReadOnlyList<Variable> BuildVariables(PouStatement pou)
    {
        var variables = new List<Variable>();
        foreach (var section in pou.VariableSections)
        {
            var scope = section.Type switch
            {
                DeclarationType.Input => VariableScope.Input,
                DeclarationType.Output => VariableScope.Output,
                DeclarationType.InOut => VariableScope.InOut,
                _ => VariableScope.Local
            };
            foreach (var declaration in section.Declarations)
            {
                var type = declaration.Type ?? ConstantValues.UnknownType;
                var tags = DocumentationTags.Read(declaration.Documentation);
                var description = tags.Get("Description") ?? tags.UntaggedText;
                var index = variables.Count;
                variables.Add(type switch
                {
                    FunctionBlockType functionBlockType => new VariableAsFunctionBlockInstance(declaration, functionBlockType, scope, index, description),
                    _ when Type == UnitType.FunctionBlock => new FunctionBlockTemplateVariable(declaration, type, scope, index, description),
                    _ when scope == VariableScope.Local => new LocalVariable(declaration, type, index, description),
                    _ => new Variable(declaration, type, scope, index, description)
                });
            }
        }

        return variables;
    }
}
