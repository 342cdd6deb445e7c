/*
 * States a displayed simulation value can be in, including partial fixation.
 */
namespace Jalmenex.STEditor.Infrastructure.Adapters.Simulation.ViewModels
{
    public enum VariableValueState
    {
        Default,
        Fixed,
        PartiallyFixed,
        ChangedByUser,
        Incorrect
    }
}
