/*
 * Exception for a failed switch into simulation mode; it also records which source file id the
 * failure concerns.
 */
using System;

namespace Jalmenex.STEditor.ApplicationLayer.Simulation.Exceptions
{
    class SwitchToSimulationModeException : Exception
    {
        public string SourceFileId
        {
            get;
        }

        public SwitchToSimulationModeException(string message, string sourceFileId) : base(message)
        {
            SourceFileId = sourceFileId;
        }
    }
}
