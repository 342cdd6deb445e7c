// Stand-in for the host's ST-context message library: the program as loaded.
using CommandProcessor;

namespace STContext.Messages.CommandResults;

/// <summary>
/// Each user unit with the units it uses, the templates of the user functions and function blocks, and the
/// language's function block templates (the editor sends none). Every sequence is read once, when the result is
/// made.
/// </summary>
public sealed class InitializeProgramResult : CommandResult
{
    public InitializeProgramResult(IEnumerable<CompilationUnitWithInvocations> compilationUnits,
        IEnumerable<FunctionTemplateData> functions, IEnumerable<FunctionBlockTemplateData> functionBlocks,
        IEnumerable<object> functionBlockTemplates)
    {
        CompilationUnits = compilationUnits.ToArray();
        Functions = functions.ToArray();
        FunctionBlocks = functionBlocks.ToArray();
        FunctionBlockTemplates = functionBlockTemplates.ToArray();
    }

    public IReadOnlyList<CompilationUnitWithInvocations> CompilationUnits { get; }

    public IReadOnlyList<FunctionTemplateData> Functions { get; }

    public IReadOnlyList<FunctionBlockTemplateData> FunctionBlocks { get; }

    public IReadOnlyList<object> FunctionBlockTemplates { get; }
}
