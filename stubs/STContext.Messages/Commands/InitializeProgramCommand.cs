// Stand-in for the host's ST-context message library: load every unit of the program.
using CommandProcessor;

namespace STContext.Messages.Commands;

/// <summary>
/// The user's functions and function blocks with their ids, and the system units (which have no id); the lists are
/// copied when it is made.
/// </summary>
public sealed class InitializeProgramCommand : Command
{
    public InitializeProgramCommand(IEnumerable<UnitSourceCode> functions, IEnumerable<UnitSourceCode> functionBlocks,
        IEnumerable<UserSourceDocument> systemFunctions, IEnumerable<UserSourceDocument> systemFunctionBlocks)
    {
        Functions = functions.ToArray();
        FunctionBlocks = functionBlocks.ToArray();
        SystemFunctions = systemFunctions.ToArray();
        SystemFunctionBlocks = systemFunctionBlocks.ToArray();
    }

    public IReadOnlyList<UnitSourceCode> Functions { get; }

    public IReadOnlyList<UnitSourceCode> FunctionBlocks { get; }

    public IReadOnlyList<UserSourceDocument> SystemFunctions { get; }

    public IReadOnlyList<UserSourceDocument> SystemFunctionBlocks { get; }
}
