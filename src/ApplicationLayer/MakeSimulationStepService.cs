/*
 * Runs one simulation step for a function or function block unit and reports the outcome as a
 * result object. Both paths follow the same steps. They clear the shown errors, load the
 * simulation environment and hand it to the simulate service. A SimulationException becomes a
 * displayed program error and an error result. Any other exception is wrapped and returned, not
 * thrown. In every case the finally block pushes the variable values to the simulation editor and
 * then resets the environment. Only the function path resets variables to their user values before
 * the step.
 */
using CommunityToolkit.Mvvm.Messaging;
using Jalmenex.STEditor.ApplicationLayer.BoundaryObjects;
using Jalmenex.STEditor.ApplicationLayer.Simulation;
using Jalmenex.STEditor.ApplicationLayer.Simulation.Results;
using Jalmenex.STEditor.Messages;
using Jalmenex.STEditor.Properties;
using Jalmenex.STLanguage.Domain;
using Jalmenex.STLanguage.Domain.BoundaryObjects;
using Jalmenex.STLanguage.Domain.Compilation;
using Jalmenex.STLanguage.Domain.Simulation;
using StParser;

namespace Jalmenex.STEditor.ApplicationLayer
{
    public sealed class MakeSimulationStepService
    {
        private readonly IUnitRepository _unitRepository;
        private readonly ISimulationEnvironmentRepository _simulationEnvironmentRepository;
        private readonly ISimulationEditor _simulationEditor;
        private readonly ISimulateService _simulateService;
        private readonly IMessenger _messenger;

        public MakeSimulationStepService(
            IUnitRepository unitRepository,
            ISimulationEnvironmentRepository simulationEnvironmentRepository,
            ISimulateService simulateService,
            ISimulationEditor simulationEditor,
            IMessenger messenger)
        {
            _unitRepository = unitRepository;
            _simulationEnvironmentRepository = simulationEnvironmentRepository;
            _simulateService = simulateService;
            _simulationEditor = simulationEditor;
            _messenger = messenger;
        }

        /// <summary>
        /// The unit must be in the repository, or an ArgumentException carrying the id is thrown.
        /// Unit types other than Function and FunctionBlock throw ArgumentOutOfRangeException.
        /// </summary>
        public MakeSimulationStepResult MakeSimulationStep(string sourceFileId, uint currentTime, DateTime currentDateTime)
        {
            var unit = _unitRepository.LoadBySourceFileId(sourceFileId) ?? throw new ArgumentException(sourceFileId);

            return unit.Type switch
            {
                UnitType.Function => SimulateFunction(sourceFileId, currentTime, currentDateTime),
                UnitType.FunctionBlock => SimulateFunctionBlock(sourceFileId, currentTime, currentDateTime),
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        private MakeSimulationStepResult SimulateFunction(string sourceFileId, uint currentTime, DateTime currentDateTime)
        {
            // Errors are cleared before anything else, so a successful step leaves none shown and
            // a failing one replaces them.
            ClearDisplayedErrors(sourceFileId);

            // A missing environment throws InvalidOperationException after the errors have already
            // been cleared.
            var environment = _simulationEnvironmentRepository.LoadBySourceFileId(sourceFileId) ?? throw new InvalidOperationException();
            // One array serves the reset before the step and the value display in finally, so both
            // cover the same variables.
            var variables = environment.LoadAllFunctionVariables().ToArray();

            // Every function variable goes back to its user value before the step; the function
            // block path has no such step.
            ResetVariablesToUserValue(variables);

            var simulationData = new SimulationData(environment, currentTime, currentDateTime);
            try
            {
                _simulateService.SimulateFunction(simulationData, sourceFileId);
                return new MakeSimulationStepSuccessfulResult();
            }
            catch (SimulationException ex)
            {
                DisplayError(ex.Message, environment);
                return new MakeSimulationStepErrorResult();
            }
            catch (Exception ex)
            {
                return new MakeSimulationStepResultWithException(new Exception(Resources.SystemErrorDuringSimulation, ex));
            }
            finally
            {
                UpdateDisplayedVariableValues(sourceFileId, variables);
                environment.Reset();
            }
        }

        private static void ResetVariablesToUserValue(IReadOnlyCollection<BaseSimulationFunctionVariable> variables)
        {
            foreach (var variable in variables)
            {
                variable.ResetToUserValue();
            }
        }

        /// <summary>
        /// Builds two parallel arrays, so values[i] and uniqueAttributes[i] both come from
        /// variables[i]. Array variables give DisplayedValues, scalar ones DisplayedValue, and any
        /// other subtype throws.
        /// </summary>
        private void UpdateDisplayedVariableValues(string sourceFileId, BaseSimulationFunctionVariable[] variables)
        {
            var values = variables.Select(GetVariableValue).ToArray();
            var uniqueAttributes = variables.Select(item => item.GetUniqueAttributeAsString()).ToArray();
            var data = new SimulationVariablesValueData(sourceFileId, values, uniqueAttributes);
            _simulationEditor.UpdateDisplayedVariableValues(data);

            object GetVariableValue(BaseSimulationFunctionVariable variable)
            {
                return variable switch
                {
                    SimulationFunctionArrayVariable arrayVariable => arrayVariable.DisplayedValues,
                    SimulationFunctionVariable standardVariable => standardVariable.DisplayedValue,
                    _ => throw new ArgumentOutOfRangeException(nameof(variable))
                };
            }
        }

        private MakeSimulationStepResult SimulateFunctionBlock(string sourceFileId, uint currentTime, DateTime currentDateTime)
        {
            ClearDisplayedErrors(sourceFileId);

            var environment = _simulationEnvironmentRepository.LoadBySourceFileId(sourceFileId) ?? throw new InvalidOperationException();
            var variables = environment.LoadAllFbVariables().ToArray();

            // First throws InvalidOperationException if no variable belongs to the simulated file.
            // Otherwise the first match supplies the function block instance to simulate.
            var fbInstanceId = variables.First(item => item.SourceFileId.Equals(sourceFileId)).Identifier.FbInstanceId;

            var simulationData = new SimulationData(environment, currentTime, currentDateTime);
            try
            {
                _simulateService.SimulateFunctionBlock(simulationData, sourceFileId, fbInstanceId);

                return new MakeSimulationStepSuccessfulResult();
            }
            catch (SimulationException ex)
            {
                DisplayError(ex.Message, environment);
                return new MakeSimulationStepErrorResult();
            }
            catch (Exception ex)
            {
                return new MakeSimulationStepResultWithException(new Exception(Resources.SystemErrorDuringSimulation, ex));
            }
            finally
            {
                UpdateDisplayedVariableValues(sourceFileId, variables);
                environment.Reset();
            }
        }

        /// <summary>
        /// Same parallel-array scheme as the function overload, applied to the function block
        /// variable types.
        /// </summary>
        private void UpdateDisplayedVariableValues(string sourceFileId, BaseSimulationFunctionBlockVariable[] variables)
        {
            var values = variables.Select(GetVariableValue).ToArray();
            var uniqueAttributes = variables.Select(item => item.GetUniqueAttributeAsString()).ToArray();
            var data = new SimulationVariablesValueData(sourceFileId, values, uniqueAttributes);
            _simulationEditor.UpdateDisplayedVariableValues(data);

            object GetVariableValue(BaseSimulationFunctionBlockVariable variable)
            {
                return variable switch
                {
                    SimulationFunctionBlockArrayVariable arrayVariable => arrayVariable.DisplayedValues,
                    SimulationFunctionBlockVariable standardVariable => standardVariable.DisplayedValue,
                    _ => throw new ArgumentOutOfRangeException(nameof(variable))
                };
            }
        }

        /// <summary>
        /// Sends an empty error list for the file, which replaces any errors shown before.
        /// </summary>
        private void ClearDisplayedErrors(string sourceFileId)
        {
            _messenger.Send(new SimulationErrorsChangedMessage(sourceFileId, Array.Empty<ProgramError>()));
        }

        private void DisplayError(string message, SimulationEnvironment environment)
        {
            var unitSourceFileId = environment.GetSimulatedUnitSourceFileId();
            var line = _unitRepository.ContainsSystemUnitBySourceFileId(unitSourceFileId) ? 0 : environment.GetCurrentSourceLine();
            var error = new ProgramError(0, line, 0, 0, message, unitSourceFileId);

            _messenger.Send(new SimulationErrorsChangedMessage(environment.SourceFileId, new[] { error }));
        }
    }
}
