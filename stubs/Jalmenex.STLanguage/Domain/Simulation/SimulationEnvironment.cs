// Stand-in for the ST language library's simulator: the program and variables of one simulated unit.
namespace Jalmenex.STLanguage.Domain.Simulation;

/// <summary>
/// What one open unit is simulated with: the built program (one network per unit), the variables of
/// the unit (and of its nested FB instances), and the run state of the step in progress: the unit and
/// line executing, which stay set after a run-time fault until Reset.
/// </summary>
public sealed class SimulationEnvironment
{
    private readonly List<BaseSimulationFunctionVariable> _functionVariables = new();
    private readonly List<BaseSimulationFunctionBlockVariable> _fbVariables = new();
    private string? _currentUnitSourceFileId;
    private int _currentLine;

    public SimulationEnvironment(IReadOnlyList<SimulationNetwork> programCode, IReadOnlyDictionary<int, string> networkToUnitName,
        IReadOnlyDictionary<int, string> networkLocatedFunctions, string sourceFileId)
    {
        ProgramCode = programCode;
        NetworkToUnitName = networkToUnitName;
        NetworkLocatedFunctions = networkLocatedFunctions;
        SourceFileId = sourceFileId;
    }

    /// <summary>The networks of the program, one per unit.</summary>
    public IReadOnlyList<SimulationNetwork> ProgramCode { get; }

    /// <summary>Network number to the name of the unit it holds.</summary>
    public IReadOnlyDictionary<int, string> NetworkToUnitName { get; }

    /// <summary>Network number to the source file id of the unit it holds.</summary>
    public IReadOnlyDictionary<int, string> NetworkLocatedFunctions { get; }

    /// <summary>The file of the simulated (open) unit.</summary>
    public string SourceFileId { get; }

    public void AddVariable(BaseSimulationFunctionVariable variable) => _functionVariables.Add(variable);

    public void AddFunctionBlockVariable(BaseSimulationFunctionBlockVariable variable) => _fbVariables.Add(variable);

    public IEnumerable<BaseSimulationFunctionVariable> LoadAllFunctionVariables() => _functionVariables.ToList();

    /// <summary>Every FB variable, nested instances included, in the order added.</summary>
    public IEnumerable<BaseSimulationFunctionBlockVariable> LoadAllFbVariables() => _fbVariables.ToList();

    /// <summary>Throws KeyNotFoundException when there is no such variable.</summary>
    public BaseSimulationFunctionVariable GetVariableByName(VariableName name) =>
        _functionVariables.FirstOrDefault(variable => variable.FullName.Equals(name))
        ?? throw new KeyNotFoundException($"No simulated variable {name}.");

    /// <summary>Throws KeyNotFoundException when there is no such variable.</summary>
    public BaseSimulationFunctionBlockVariable GetFbVariableByIdentifier(FbVariableIdentificator identifier) =>
        _fbVariables.FirstOrDefault(variable => variable.Identifier.Equals(identifier))
        ?? throw new KeyNotFoundException(
            $"No simulated variable {identifier.VariableIndex} in instance {identifier.FbInstanceId}.");

    /// <summary>The variables of one FB instance.</summary>
    internal IEnumerable<BaseSimulationFunctionBlockVariable> LoadFbInstanceVariables(int fbInstanceId) =>
        _fbVariables.Where(variable => variable.Identifier.FbInstanceId == fbInstanceId);

    /// <summary>Clears the run state of the last step.</summary>
    public void Reset()
    {
        _currentUnitSourceFileId = null;
        _currentLine = 0;
    }

    /// <summary>The file of the unit that was executing (after a fault, the faulting one; may be nested).</summary>
    public string GetSimulatedUnitSourceFileId() => _currentUnitSourceFileId ?? SourceFileId;

    /// <summary>The 1-based line that was executing, or 0 when none.</summary>
    public int GetCurrentSourceLine() => _currentLine;

    internal (string? SourceFileId, int Line) CurrentPosition => (_currentUnitSourceFileId, _currentLine);

    internal void SetCurrentPosition(string? sourceFileId, int line)
    {
        _currentUnitSourceFileId = sourceFileId;
        _currentLine = line;
    }
}
