/*
 * String tag constants wrapped around simulated array content in generated text, as open and close
 * pairs for the Udint, Boolean, Real, Time and DateTime kinds.
 */
namespace Jalmenex.STEditor.Infrastructure.Adapters.Simulation
{
    /// <summary>
    /// Tags placed around a single array element.
    /// </summary>
    internal static class SimulationArrayElementTag
    {
        public const string UdintOpen = "<UdintArrayElement>";
        public const string UdintClose = "</UdintArrayElement>";

        public const string BooleanOpen = "<BooleanArrayElement>";
        public const string BooleanClose = "</BooleanArrayElement>";

        public const string RealOpen = "<RealArrayElement>";
        public const string RealClose = "</RealArrayElement>";

        public const string TimeOpen = "<TimeArrayElement>";
        public const string TimeClose = "</TimeArrayElement>";

        public const string DateTimeOpen = "<DateTimeArrayElement>";
        public const string DateTimeClose = "</DateTimeArrayElement";
    }

    /// <summary>
    /// Tags placed around a whole array variable. Their names differ from the element tags by the
    /// Variable suffix, so a search for an opening tag of one kind does not match the other; for
    /// example, "&lt;UdintArrayVariable&gt;" never matches "&lt;UdintArrayElement&gt;".
    /// </summary>
    internal static class SimulationArrayVariableTag
    {
        public const string UdintOpen = "<UdintArrayVariable>";
        public const string UdintClose = "</UdintArrayVariable>";

        public const string BooleanOpen = "<BooleanArrayVariable>";
        public const string BooleanClose = "</BooleanArrayVariable>";

        public const string RealOpen = "<RealArrayVariable>";
        public const string RealClose = "</RealArrayVariable>";

        public const string TimeOpen = "<TimeArrayVariable>";
        public const string TimeClose = "</TimeArrayVariable>";

        public const string DateTimeOpen = "<DateTimeArrayVariable>";
        public const string DateTimeClose = "</DateTimeArrayVariable>";
    }
}
