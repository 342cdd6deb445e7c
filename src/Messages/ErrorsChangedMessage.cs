namespace Jalmenex.STEditor.Messages;

/// <summary>
/// Sent when the compilation errors may have changed; receivers read the errors again from the
/// compilation module.
/// </summary>
public class ErrorsChangedMessage
{
}
