/*
 * Open and close tag constants for scalar simulated variables, one pair per value kind. They
 * differ from the array tags, for example "<UdintVariable>" against "<UdintArrayVariable>", so
 * searches for scalar and array tags match separately.
 */
namespace Jalmenex.STEditor.Infrastructure.Adapters.Simulation
{
    internal static class SimulationVariableTag
    {
        public const string UdintOpen = "<UdintVariable>";
        public const string UdintClose = "</UdintVariable>";

        public const string BooleanOpen = "<BooleanVariable>";
        public const string BooleanClose = "</BooleanVariable>";

        public const string RealOpen = "<RealVariable>";
        public const string RealClose = "</RealVariable>";

        public const string TimeOpen = "<TimeVariable>";
        public const string TimeClose = "</TimeVariable>";

        public const string DateTimeOpen = "<DateTimeVariable>";
        public const string DateTimeClose = "</DateTimeVariable>";
    }
}
