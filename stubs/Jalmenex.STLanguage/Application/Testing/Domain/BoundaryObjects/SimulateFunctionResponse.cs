// Stand-in for the ST language library's simulator: the result of one host step of a function.
namespace Jalmenex.STLanguage.Application.Testing.Domain.BoundaryObjects;

/// <summary>The function's result first, then the argument values in declaration order.</summary>
public sealed class SimulateFunctionResponse
{
    public SimulateFunctionResponse(object[] stack)
    {
        Stack = stack;
    }

    public object[] Stack { get; }
}
