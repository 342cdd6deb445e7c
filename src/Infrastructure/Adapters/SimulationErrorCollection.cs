using System.Collections.Generic;
using System.Linq;
using StParser;

namespace Jalmenex.STEditor.Infrastructure.Adapters;

/// <summary>
/// Класс хранит ошибки сгропуированными по <see cref="string"/> идентификатору.
/// </summary>
public sealed class SimulationErrorCollection
{
    /// <summary>
    /// Возвращает колекцию ошибок.
    /// </summary>
    public IEnumerable<ProgramError> GetAllErrors()
    {
        return _errors.Values.SelectMany(item => item);
    }

    /// <summary>
    /// Возвращает колекцию ошибок по <see cref="string"/> идентификатору.
    /// </summary>
    /// <param name="sourceFileId">Идентификатор.</param>
    public IEnumerable<ProgramError> GetErrorsByOwnerSourceFileId(string sourceFileId)
    {
        // An unknown file id yields an empty sequence rather than an exception.
        return _errors.TryGetValue(sourceFileId, out var errors)
            ? errors
            : Enumerable.Empty<ProgramError>();
    }

    /// <summary>
    /// Обновляинт коллекцию ошибок.
    /// </summary>
    /// <param name="sourceFileId">Идентификатор.</param>
    /// <param name="errors">Коллекция ошибок.</param>
    public void UpdateErrors(string sourceFileId, IReadOnlyCollection<ProgramError> errors)
    {
        // Replaces, not merges, the errors for this file. The given collection is stored as is, so
        // later changes to it show through.
        _errors[sourceFileId] = errors;
    }

    private readonly Dictionary<string, IReadOnlyCollection<ProgramError>> _errors = new();
}
