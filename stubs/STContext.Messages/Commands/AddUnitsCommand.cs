// Stand-in for the host's ST-context message library: add user units to the program.
using CommandProcessor;

namespace STContext.Messages.Commands;

/// <summary>Functions and function blocks to add, with their ids; the lists are copied when it is made.</summary>
public sealed class AddUnitsCommand : Command
{
    public AddUnitsCommand(IEnumerable<UnitSourceCode> functions, IEnumerable<UnitSourceCode> functionBlocks)
    {
        Functions = functions.ToArray();
        FunctionBlocks = functionBlocks.ToArray();
    }

    public IReadOnlyList<UnitSourceCode> Functions { get; }

    public IReadOnlyList<UnitSourceCode> FunctionBlocks { get; }
}
