// Stand-in for the host's command-processing library: the result of a command that failed.
namespace CommandProcessor;

/// <summary>A command failed; <see cref="Exception"/> says why.</summary>
public class ErrorResult : CommandResult
{
    public ErrorResult(Exception exception)
    {
        Exception = exception ?? throw new ArgumentNullException(nameof(exception));
    }

    public Exception Exception { get; }
}
