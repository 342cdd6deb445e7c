// Stand-in for the ST language library: the results of initialising and of compiling the program.
using Jalmenex.STLanguage.Application.BoundaryObjects;
using Jalmenex.STLanguage.Domain.Documentation;
using StParser;

namespace Jalmenex.STLanguage.Application.Compilation;

/// <summary>
/// The user units after initialisation. The lists are index-aligned: item i of each function list belongs to
/// <c>FunctionSourceFileIds[i]</c>, and likewise for function blocks. Function pins are the inputs then the
/// output named after the function; function block pins are the inputs then the outputs.
/// </summary>
public sealed class InitialiseBySourcesResponse
{
    public InitialiseBySourcesResponse(IReadOnlyList<string> functionSourceFileIds, IReadOnlyList<FunctionDocumentation> functionDocumentations,
        IReadOnlyList<IReadOnlyList<Pin>> functionPins, IReadOnlyList<string> functionBlockSourceFileIds,
        IReadOnlyList<FunctionBlockDocumentation> functionBlockDocumentations, IReadOnlyList<IReadOnlyList<Pin>> functionBlockPins)
    {
        FunctionSourceFileIds = functionSourceFileIds;
        FunctionDocumentations = functionDocumentations;
        FunctionPins = functionPins;
        FunctionBlockSourceFileIds = functionBlockSourceFileIds;
        FunctionBlockDocumentations = functionBlockDocumentations;
        FunctionBlockPins = functionBlockPins;
    }

    public IReadOnlyList<string> FunctionSourceFileIds { get; }

    public IReadOnlyList<FunctionDocumentation> FunctionDocumentations { get; }

    public IReadOnlyList<IReadOnlyList<Pin>> FunctionPins { get; }

    public IReadOnlyList<string> FunctionBlockSourceFileIds { get; }

    public IReadOnlyList<FunctionBlockDocumentation> FunctionBlockDocumentations { get; }

    public IReadOnlyList<IReadOnlyList<Pin>> FunctionBlockPins { get; }
}

/// <summary>
/// One compiled user unit: its statements printed back from the syntax tree, one line per item, in the
/// normalized form of StParser.SyntaxPrinter.
/// </summary>
public sealed record CompiledNetwork(int Number, string SourceFileId, string UnitName, IReadOnlyList<string> Instructions);

/// <summary>The errors of every user unit, and one network per user unit when there are none.</summary>
public sealed class CompilationResult
{
    public CompilationResult(IReadOnlyList<ProgramError> errors, IReadOnlyList<CompiledNetwork> compiledNetworks)
    {
        Errors = errors;
        CompiledNetworks = compiledNetworks;
    }

    public IReadOnlyList<ProgramError> Errors { get; }

    public IReadOnlyList<CompiledNetwork> CompiledNetworks { get; }
}
