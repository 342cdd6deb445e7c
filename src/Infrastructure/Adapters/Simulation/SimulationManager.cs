/*
 * Gives the simulation adapter a single object that passes each simulation command to its own
 * application-layer service. The commands are entering simulation mode, advancing one step,
 * resetting a file's simulation and returning to editor mode. It keeps no state beyond the four
 * injected services. Any order the calls need, such as switching to simulation mode before
 * stepping, is left to the caller and to those services.
 */
using Jalmenex.STEditor.ApplicationLayer;
using Jalmenex.STEditor.ApplicationLayer.BoundaryObjects;
using Jalmenex.STEditor.ApplicationLayer.Simulation;
using Jalmenex.STEditor.ApplicationLayer.Simulation.Results;
using System;

namespace Jalmenex.STEditor.Infrastructure.Adapters.Simulation
{
    internal class SimulationManager
    {
        /// <summary>
        /// Each service is stored once at construction and called for exactly one command below.
        /// </summary>
        private readonly SwitchToSimulationModeService _switchToSimulationModeService;
        private readonly SwitchToEditorModeService _switchToEditorModeService;
        private readonly MakeSimulationStepService _makeSimulationStepService;
        private readonly ResetSimulationService _resetSimulationService;

        public SimulationManager(
            SwitchToSimulationModeService switchToSimulationModeService,
            SwitchToEditorModeService switchToEditorModeService,
            MakeSimulationStepService makeSimulationStepService,
            ResetSimulationService resetSimulationService)
        {
            _switchToSimulationModeService = switchToSimulationModeService;
            _switchToEditorModeService = switchToEditorModeService;
            _makeSimulationStepService = makeSimulationStepService;
            _resetSimulationService = resetSimulationService;
        }

        public void SwitchToSimulationMode()
        {
            _switchToSimulationModeService.SetSimulationMode();
        }

        /// <summary>
        /// The source file id, the simulated time value and the wall-clock date and time go to the
        /// service unchanged, and its result is returned as is.
        /// </summary>
        public MakeSimulationStepResult MakeSimulationStep(string sourceFileId, uint currentTime, DateTime currentDateTime)
        {
            return _makeSimulationStepService.MakeSimulationStep(sourceFileId, currentTime, currentDateTime);
        }

        /// <summary>
        /// The reset is scoped to one source file, named by the same id that stepping uses.
        /// </summary>
        public void ResetSimulation(string sourceFileId)
        {
            _resetSimulationService.Reset(sourceFileId);
        }

        public void SwitchToEditorMode()
        {
            _switchToEditorModeService.SetEditorMode();
        }
    }
}
