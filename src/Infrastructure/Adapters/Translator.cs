/*
 * Maps the language's boundary and documentation objects onto the host's message types through
 * static overloads. Every string source file id goes through Guid.Parse, so an id that is not a
 * GUID throws FormatException instead of being mapped. Functions and function blocks follow the
 * same path: unit data, documentation and pins are copied field by field, and pins keep their
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalmenex.STLanguage.Application.BoundaryObjects;
using Jalmenex.STLanguage.Application.Compilation;
using Jalmenex.STLanguage.Domain.Documentation;
using Jalmenex.STLanguage.Domain.SyntaxTree.Symbols;
using STContext.Messages;
using STContext.Messages.Events;
using FunctionData = Jalmenex.STLanguage.Application.BoundaryObjects.FunctionData;
using FunctionBlockData = Jalmenex.STLanguage.Application.BoundaryObjects.FunctionBlockData;

namespace Jalmenex.STEditor.Infrastructure.Adapters;

/// <summary>
/// Maps the language's objects onto the host's messages.
/// </summary>
internal static class Translator
{
    /// <summary>
    /// A usage of a unit; the symbol's column is 1-based, the usage's position 0-based.
    /// </summary>
    public static CompilationUnitUsage To(ISymbol symbol, string textLine) =>
        new(Guid.Parse(symbol.ParentSourceFileId), symbol.Line, symbol.Column - 1, symbol.Length, textLine);

    /// <summary>
    /// Pins become PinData one by one in their given order; an empty list gives an empty array.
    /// </summary>
    public static FunctionTemplateData To(string sourceFileId, FunctionDocumentation documentation, IReadOnlyList<Pin> pins) =>
        new(Guid.Parse(sourceFileId), To(documentation), pins.Select(To).ToArray());

    public static FunctionBlockTemplateData To(string sourceFileId, FunctionBlockDocumentation documentation, IReadOnlyList<Pin> pins) =>
        new(Guid.Parse(sourceFileId), To(documentation), pins.Select(To).ToArray());

    /// <summary>
    /// The network's instructions are passed on unchanged, together with its number and unit name.
    /// </summary>
    public static NetworkData To(CompiledNetwork network) =>
        new(network.Number, Guid.Parse(network.SourceFileId), network.UnitName, network.Instructions);

    /// <summary>
    /// Named ToFunction, not To, because To(FunctionData) already returns the changed event, which
    /// wraps this result.
    /// </summary>
    public static STContext.Messages.FunctionData ToFunction(FunctionData data) =>
        new(Guid.Parse(data.UnitData.SourceFileId), data.UnitData.Name, data.UnitData.SourceCode,
            To(data.Documentation), ToIds(data.InvokedUnitSourceFileIds));

    public static STContext.Messages.FunctionBlockData ToFunctionBlock(FunctionBlockData data) =>
        new(Guid.Parse(data.UnitData.SourceFileId), data.UnitData.Name, data.UnitData.SourceCode,
            To(data.Documentation), ToIds(data.InvokedUnitSourceFileIds));

    public static FunctionChangedEvent To(FunctionData data) => new(ToFunction(data));

    public static FunctionBlockChangedEvent To(FunctionBlockData data) => new(ToFunctionBlock(data));

    private static DocumentationData To(FunctionDocumentation documentation) =>
        new(documentation.Author, documentation.Description, documentation.GroupName,
            documentation.OutputDescription, documentation.Password);

    /// <summary>
    /// A function block has no output description, so the host receives an empty string in that
    /// field.
    /// </summary>
    private static DocumentationData To(FunctionBlockDocumentation documentation) =>
        new(documentation.Author, documentation.Description, documentation.GroupName, string.Empty,
            documentation.Password);

    /// <summary>
    /// Each pin field maps one to one, and the name keeps its case.
    /// </summary>
    private static PinData To(Pin pin) => new(pin.Name, pin.Type, pin.IsInput, pin.Description);

    /// <summary>
    /// Null stays null: the invocations are unknown when they did not change.
    /// </summary>
    private static IReadOnlyList<Guid>? ToIds(IEnumerable<string>? sourceFileIds) =>
        sourceFileIds?.Select(Guid.Parse).ToArray();
}
