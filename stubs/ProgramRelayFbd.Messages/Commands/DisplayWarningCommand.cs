// Stand-in for the host's logic-context message library: asks the host to show a warning.
using CommandProcessor;

namespace ProgramRelayFbd.Messages.Commands;

/// <summary>Asks the host to show <see cref="Message"/> as a warning; <see cref="Exception"/> is its cause, if any.</summary>
public sealed class DisplayWarningCommand : Command
{
    private DisplayWarningCommand(string message, Exception? exception)
    {
        Message = message;
        Exception = exception;
    }

    public string Message { get; }

    public Exception? Exception { get; }

    /// <summary>A warning for an exception that nothing else handled: its message, with the exception kept.</summary>
    public static DisplayWarningCommand FromUnhandledException(Exception exception)
    {
        ArgumentNullException.ThrowIfNull(exception);
        return new DisplayWarningCommand(exception.Message, exception);
    }
}
