// Stand-in for the ST language library's simulator: one network of the built program.
using Jalmenex.STLanguage.Application.Compilation;
using StParser.Statements;

namespace Jalmenex.STLanguage.Domain.Simulation;

/// <summary>One unit of the built program: its compiled network and the syntax the simulator runs.</summary>
public sealed record SimulationNetwork(CompiledNetwork Compiled, PouStatement Syntax);
