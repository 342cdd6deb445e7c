// Stand-in for the host's ST-context message library: create a new function block with default code and open its editor.
using CommandProcessor;

namespace STContext.Messages.Commands;

public sealed class CreateFunctionBlockCommand : Command
{
}
