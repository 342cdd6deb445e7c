// The host's part, for a try on a machine without WPF: it prints what reaches the host, starts the
// editor and sends it the commands that need no window, for the units in the .st files named on the
// command line (a file whose code starts with FUNCTION_BLOCK is a function block, any other a function).
using System.Collections;
using System.Text.RegularExpressions;
using CommandProcessor;
using Jalmenex.STEditor;
using STContext.Messages;
using STContext.Messages.CommandResults;
using STContext.Messages.Commands;

var functions = new List<UnitSourceCode>();
var functionBlocks = new List<UnitSourceCode>();
foreach (string path in args)
{
    string code = File.ReadAllText(path);
    var unit = new UnitSourceCode(Guid.NewGuid(), new UserSourceDocument(code, Path.GetFileNameWithoutExtension(path)));
    bool isFunctionBlock = Regex.IsMatch(code, @"^\s*FUNCTION_BLOCK\b", RegexOptions.IgnoreCase | RegexOptions.Multiline);
    (isFunctionBlock ? functionBlocks : functions).Add(unit);
}

var host = new PrintingHost();
var editor = new EditorStartup(host, host);

var initialized = (InitializeProgramResult)Send(new InitializeProgramCommand(functions, functionBlocks, [], []));
foreach (UnitSourceCode function in functions)
{
    Send(new GetFunctionUsagesCommand(function.SourceFileId));
}

foreach (UnitSourceCode functionBlock in functionBlocks)
{
    Send(new GetFunctionBlockUsagesCommand(functionBlock.SourceFileId));
}

Send(new CompileProgramCommand());
foreach (UnitSourceCode unit in functions.Concat(functionBlocks))
{
    Send(new VerifyCompilationUnitBeforeExportingCommand(unit.SourceFileId));
}

// One simulation step of each unit, with a sample value for each input pin.
foreach (FunctionTemplateData function in initialized.Functions)
{
    Send(new SimulateFunctionCommand(function.Pins.Where(p => p.IsInput).Select(SampleValue).ToArray(),
        function.Id, 100, DateTime.Now));
}

foreach (FunctionBlockTemplateData functionBlock in initialized.FunctionBlocks)
{
    Send(new SimulateFunctionBlockCommand(
        functionBlock.Pins.Where(p => p.IsInput).ToDictionary(p => p.Name.ToLowerInvariant(), SampleValue),
        functionBlock.Id, 1, 100, DateTime.Now));
}

CommandResult Send(Command command)
{
    Console.WriteLine($"> {command.GetType().Name}");
    CommandResult result = editor.Host.Handle(command);
    Console.WriteLine($"< {Describe(result, 1)}");
    return result;
}

static object SampleValue(PinData pin) => pin.Type.ToUpperInvariant() switch
{
    "BOOL" => true,
    "REAL" => 1.5f,
    "TIME" => 1000u,
    "DT" => 0u,
    _ => 3u,
};

static string Describe(object? value, int depth)
{
    string indent = new(' ', depth * 2);
    return value switch
    {
        null => "null",
        string text => text.Contains('\n') ? "\n" + indent + text.Replace("\n", "\n" + indent) : text,
        Exception exception => exception.Message,
        IDictionary dictionary => "{" + string.Join(", ", dictionary.Keys.Cast<object>()
            .Select(key => $"{key}: {Describe(dictionary[key], depth + 1)}")) + "}",
        IEnumerable items => "[" + string.Join(",", items.Cast<object>()
            .Select(item => "\n" + indent + "  " + Describe(item, depth + 1))) + "]",
        _ when value.GetType().IsPrimitive || value is Guid || value is DateTime => value.ToString()!,
        _ => value.GetType().Name + " " + string.Join(", ", value.GetType().GetProperties()
            .Select(p => $"{p.Name} = {Describe(p.GetValue(value), depth + 1)}")),
    };
}

/// <summary>
/// Stands for the host: prints every event the editor publishes and every command it sends to the
/// host's logic context, and answers those commands with success.
/// </summary>
internal sealed class PrintingHost : IEventAggregator, ICommandProcessor
{
    public void Publish(Event @event) => Console.WriteLine($"  event {@event.GetType().Name}");

    public CommandResult Handle(Command command)
    {
        Console.WriteLine($"  logic context {command.GetType().Name}");
        return SuccessfulResult.Instance;
    }
}
