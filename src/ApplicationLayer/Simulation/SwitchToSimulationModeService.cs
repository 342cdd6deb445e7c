/*
 * Prepares the editor for simulation. It checks compilation units and every unit they invoke for
 * errors, then builds the program. For each function or function block it registers the variables
 * in a new SimulationEnvironment, replaces the editor text with tagged code and stores the
 * environment. SetSimulationMode does this for all units open in the editor, and
 * SwitchEditorToSimulationMode does it for one source file. Function blocks are walked together
 * with their nested instances, and each instance gets an id from the shared FbInstanceIdGenerator.
 * Both paths run the error check before building, so a unit with errors stops the switch before
 * anything is stored.
 */
using Jalmenex.STLanguage.Application;
using Jalmenex.STLanguage.Application.BoundaryObjects;
using StParser.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using Jalmenex.STEditor.ApplicationLayer.BoundaryObjects;
using Jalmenex.STEditor.ApplicationLayer.Simulation.Exceptions;
using Jalmenex.STLanguage;
using Jalmenex.STLanguage.Domain;
using Jalmenex.STLanguage.Domain.Compilation;
using Jalmenex.STLanguage.Domain.Simulation;
using Jalmenex.STLanguage.Domain.SyntaxTree;
using StParser;
using Jalmenex.STEditor.Properties;

namespace Jalmenex.STEditor.ApplicationLayer.Simulation
{
    public sealed class SwitchToSimulationModeService : ISwitchEditorToSimulationModeService
    {
        private readonly IProgramBuilder _programBuilder;
        private readonly ISimulationEditor _simulationEditor;
        private readonly IUnitRepository _unitRepository;
        private readonly ISimulationEnvironmentRepository _simulationEnvironmentRepository;
        private readonly IGenerateCodeWithTagsService _generateCodeWithTagsService;
        private readonly ISourceDocumentRepository _sourceDocumentRepository;
        /// <summary>
        /// Holds state across calls: only SetSimulationMode resets it, so the single-file path
        /// continues numbering from wherever the previous call left off.
        /// </summary>
        private readonly FbInstanceIdGenerator _fbInstanceIdGenerator;

        public SwitchToSimulationModeService(IProgramBuilder programBuilder, ISimulationEditor simulationEditor,
            IUnitRepository unitRepository, ISimulationEnvironmentRepository simulationEnvironmentRepository, IGenerateCodeWithTagsService generateCodeWithTagsService,
            ISourceDocumentRepository sourceDocumentRepository, FbInstanceIdGenerator fbInstanceIdGenerator)
        {
            _programBuilder = programBuilder;
            _simulationEditor = simulationEditor;
            _unitRepository = unitRepository;
            _simulationEnvironmentRepository = simulationEnvironmentRepository;
            _generateCodeWithTagsService = generateCodeWithTagsService;
            _sourceDocumentRepository = sourceDocumentRepository;
            _fbInstanceIdGenerator = fbInstanceIdGenerator;
        }

        public void SetSimulationMode()
        {
            // Open editor ids that have no compilation unit are dropped; the `unit!` projection
            // only narrows nullability and does not change the sequence.
            var compilationUnits = _simulationEditor.GetOpenEditorCompilationUnitIds().ToList()
                .Select(id => _unitRepository.LoadBySourceFileId(id)).Where(unit => unit != null)
                .Select(unit => unit!).ToArray();

            // Every open unit and its nested invocations is checked before the program is built,
            // so one faulty unit aborts the whole switch.
            CheckUnitsForErrors(compilationUnits);

            var buildingResult = _programBuilder.BuildProgram(true);
            // The reset comes before any function block is processed, so the instance ids of every
            // block in this batch come from one sequence started here.
            _fbInstanceIdGenerator.Reset();

            // Functions are processed before function blocks, and units of any other type are
            // silently skipped here, whereas the single-file path throws for them.
            var environments = compilationUnits.Where(unit => unit.Type == UnitType.Function)
                .Select(unit => ProcessFunction(unit, buildingResult)).ToList();
            environments.AddRange(compilationUnits.Where(unit => unit.Type == UnitType.FunctionBlock)
                .Select(unit => ProcessFunctionBlock(unit, buildingResult)));

            // Environments are stored only after the editor has been switched, so a failure in the
            // switch leaves nothing stored.
            _simulationEditor.SwitchToSimulationMode(this);

            environments.ForEach(environment => _simulationEnvironmentRepository.Store(environment));
        }

        public void SwitchEditorToSimulationMode(string sourceFileId)
        {
            // A source file with no compilation unit throws instead of being skipped, unlike the
            // batch path.
            var unit = _unitRepository.LoadBySourceFileId(sourceFileId) ?? throw new InvalidOperationException();
            CheckUnitsForErrors(unit);

            var buildingResult = _programBuilder.BuildProgram(false);

            // Only Function and FunctionBlock units are supported; any other type throws
            // ArgumentOutOfRangeException, and by that point the program has already been built.
            var environment = unit.Type switch
            {
                UnitType.Function => ProcessFunction(unit, buildingResult),
                UnitType.FunctionBlock => ProcessFunctionBlock(unit, buildingResult),
                _ => throw new ArgumentOutOfRangeException()
            };

            _simulationEnvironmentRepository.Store(environment);
        }

        /// <summary>
        /// Breadth-first walk over each given unit and everything it invokes, throwing
        /// SwitchToSimulationModeException for the first unit found with errors.
        /// </summary>
        private void CheckUnitsForErrors(params CompilationUnit[] units)
        {
            // The visited set is shared by all start units, so a unit reachable from several of
            // them is checked once; a start unit already reached from an earlier one is skipped
            // entirely.
            var visitedUnits = new HashSet<CompilationUnit>();

            var unitsToCheck = new Queue<CompilationUnit>();
            foreach (var firstUnit in units)
            {
                if (firstUnit is null) throw new InvalidOperationException();
                unitsToCheck.Enqueue(firstUnit);

                while (unitsToCheck.Count > 0)
                {
                    var unit = unitsToCheck.Dequeue();

                    // System units are neither checked nor expanded, so anything reachable only
                    // through them is never visited.
                    if (visitedUnits.Contains(unit) || unit.IsSystem) continue;

                    // The message depends on where the error is. If start unit Main has errors, it
                    // names only Main. If Main invokes Helper and Helper has errors, it names
                    // both. The exception carries the start unit's file id in either case.
                    if (unit.Errors.Any())
                        throw new SwitchToSimulationModeException(unit == firstUnit
                            ? string.Format(Resources.CantRunSimulatorBecauseComponentWithErrors,
                                firstUnit.Name)
                            : string.Format(Resources.CantRunSimulatorBecauseNestedComponentWithErrors,
                                firstUnit.Name, unit.Name),
                            firstUnit.SourceFileId);

                    visitedUnits.Add(unit);
                    // Units already visited are filtered out here; a unit queued twice before
                    // being visited is caught by the check at the top of the loop.
                    _unitRepository.LoadNestedInvokedUnits(unit.SourceFileId)
                        .Where(item => !visitedUnits.Contains(item)).ForEach(item => unitsToCheck.Enqueue(item));
                }
            }
        }

        private SimulationEnvironment ProcessFunction(CompilationUnit functionUnit,
            BuildProgramResult buildProgramResult)
        {
            // Each unit gets its own environment, but all of them share the same build result's
            // program code and network maps.
            var environment = CreateEnvironment(functionUnit.SourceFileId, buildProgramResult);

            var functionData = AddFunctionVariablesToEnvironment(functionUnit, environment);
            DisplayFunctionVariablesElements(functionUnit.SourceFileId, functionData);

            return environment;
        }

        private SimulationEnvironment ProcessFunctionBlock(CompilationUnit functionBlockUnit,
            BuildProgramResult buildProgramResult)
        {
            var environment = CreateEnvironment(functionBlockUnit.SourceFileId, buildProgramResult);

            var functionBlockData = AddFbVariablesToEnvironment(functionBlockUnit, environment);
            DisplayFunctionBlockVariablesElements(functionBlockUnit.SourceFileId, functionBlockData);

            return environment;
        }

        /// <summary>
        /// Copies the built program code, the network-to-unit-name map and the network-located
        /// functions into the environment, tagged with the unit's source file id.
        /// </summary>
        private static SimulationEnvironment CreateEnvironment(string sourceFileId, BuildProgramResult buildingResult)
            => new(buildingResult.ProgramCode, buildingResult.NetworkToUnitName, buildingResult.NetworkLocatedFunctions,
                sourceFileId);

        private static SimulatedFunctionData AddFunctionVariablesToEnvironment(CompilationUnit functionUnit, SimulationEnvironment environment)
        {
            // Throws if the unit's environment has no function under the unit's own name.
            var function = functionUnit.Environment.GetFunction(functionUnit.Name) ??
                            throw new InvalidOperationException();

            // The return value is modelled as a variable whose name and owner are both the
            // function name; arrays start zero-filled with GetArrayElementsCount elements, and
            // scalars start at 0u.
            BaseSimulationFunctionVariable CreateOutputVariable(StType outputType, string functionName)
            {
                var name = new VariableName(functionName, functionName);

                return outputType is ArrayType arrayType
                    ? new SimulationFunctionArrayVariable(name, outputType,
                        Enumerable.Repeat(0u, GetArrayElementsCount(arrayType)).ToArray())
                    : new SimulationFunctionVariable(name, 0u, outputType);
            }

            // Converts a variable into display data with its name, type, unique attribute string
            // and displayed value or values; any other variable subtype throws.
            SimulatedFunctionVariableData From(BaseSimulationFunctionVariable variable) =>
                variable switch
                {
                    SimulationFunctionArrayVariable arrayVariable => new SimulatedFunctionVariableData(
                        variable.FullName.Name, variable.Type,
                        variable.GetUniqueAttributeAsString(),
                        arrayVariable.DisplayedValues),
                    SimulationFunctionVariable simulationVariable => new SimulatedFunctionVariableData(
                        variable.FullName.Name, variable.Type,
                        variable.GetUniqueAttributeAsString(),
                        simulationVariable.DisplayedValue),
                    _ => throw new InvalidOperationException(nameof(variable))
                };

            // Inputs start at zero via SpecifySimulationVariable, while locals take their declared
            // default values via ToSimulationVariable.
            var inputVariables = function.Arguments.Select(input =>
                SpecifySimulationVariable(input.Type, function.Name, input.Name));

            var localVariables = function.Locals.Select(variable =>
                ToSimulationVariable(variable, function.Name));

            var functionOutputVariable = CreateOutputVariable(function.Type, function.Name);

            // Union drops elements that compare equal, and ToList materializes the lazy selections
            // so the same objects are both added to the environment and converted for display.
            var functionVariables = inputVariables.Union(localVariables).ToList();

            // The output variable is added to the environment first, ahead of the inputs and
            // locals.
            environment.AddVariable(functionOutputVariable);
            foreach (var variable in functionVariables)
            {
                environment.AddVariable(variable);
            }

            return new SimulatedFunctionData(From(functionOutputVariable), functionVariables.Select(From).ToArray());
        }

        private SimulatedFunctionBlockData AddFbVariablesToEnvironment(CompilationUnit functionBlockUnit,
            SimulationEnvironment environment)
        {
            // Each pending entry pairs a unit with the instance id its variables are keyed under;
            // the root block takes the next id from the generator.
            var units = new Stack<(CompilationUnit Unit, int InstanceId)>();
            units.Push((functionBlockUnit, _fbInstanceIdGenerator.GenerateNextId()));
            var isFirstUnit = true;
            var firstUnitVariables = new List<SimulatedFbVariableData>();
            // Only filled while processing the root, so it maps the ids of the root's direct
            // instances to their variable names.
            var nestedInstances = new Dictionary<int, string>();
            var nestedVariables = new Dictionary<string, IReadOnlyList<SimulatedFbVariableData>>();

            BaseSimulationFunctionBlockVariable CreateFbInstanceVariable(CompilationUnit unit, VariableAsFunctionBlockInstance variable,
                int variableFbInstanceId, int ownerFbInstanceId)
            => new SimulationFunctionBlockVariable((uint)variableFbInstanceId,
                new FbVariableIdentificator(variable.Index, ownerFbInstanceId), variable.Type,
                new VariableName(variable.Name, unit.Name), unit.SourceFileId);

            SimulatedFbVariableData From(BaseSimulationFunctionBlockVariable variable) =>
                variable switch
                {
                    SimulationFunctionBlockArrayVariable arrayVariable => new SimulatedFbVariableData(
                        variable.Name.Name, variable.Type,
                        variable.GetUniqueAttributeAsString(),
                        arrayVariable.DisplayedValues),
                    SimulationFunctionBlockVariable simulationVariable => new SimulatedFbVariableData(
                        variable.Name.Name, variable.Type,
                        variable.GetUniqueAttributeAsString(),
                        simulationVariable.DisplayedValue),
                    _ => throw new ArgumentOutOfRangeException(nameof(variable))
                };

            // Depth-first walk: popping the stack processes a unit, then pushes one entry per
            // nested instance it declares.
            while (units.Count > 0)
            {
                var (unit, instanceId) = units.Pop();

                var functionBlock = unit.Environment.GetFunctionBlockTemplate(unit.Name) ??
                                    throw new InvalidOperationException();

                // Inputs, outputs and locals are scoped by instance id through
                // FbVariableIdentificator, so two instances of the same block type keep separate
                // variables in the environment.
                var variables = functionBlock.InputVariables.Union(functionBlock.OutputVariables)
                    .Union(functionBlock.LocalVariables)
                    .Select(variable => variable.Type is ArrayType ?
                        CreateFbArrayVariable(unit, variable, instanceId) :
                        CreateFbVariable(unit, variable, instanceId)).ToList();
                variables.ForEach(environment.AddFunctionBlockVariable);
                if (isFirstUnit)
                {
                    firstUnitVariables.AddRange(variables.Select(From));
                }
                else
                {
                    // Instances below the root's direct children are absent from the map, so their
                    // variables are registered in the environment but not returned for display.
                    if (nestedInstances.TryGetValue(instanceId, out var instanceName))
                        nestedVariables[instanceName] = variables.Select(From).ToList();
                }

                foreach (var variable in functionBlock.FunctionBlockInstances)
                {
                    // Ids are assigned at push time, so stack order does not affect numbering. If
                    // the root declares A then B, A gets the id after the root's and B the next
                    // one, even though B's subtree is popped first.
                    var variableFbInstanceId = _fbInstanceIdGenerator.GenerateNextId();
                    // The instance variable's value is the child's instance id, and it is
                    // identified by its index inside the owner instance, which links owner and
                    // child in the environment.
                    environment.AddFunctionBlockVariable(CreateFbInstanceVariable(unit, variable, variableFbInstanceId, instanceId));
                    // Looks up the instance's block type by name; no match throws
                    // InvalidOperationException, and more than one match makes SingleOrDefault
                    // throw.
                    var fbUnit = _unitRepository.LoadByName(variable.Type.Name).SingleOrDefault() ?? throw new InvalidOperationException();
                    units.Push((fbUnit, variableFbInstanceId));
                    if (isFirstUnit) nestedInstances[variableFbInstanceId] = variable.Name;
                }

                if (isFirstUnit) isFirstUnit = false;
            }

            return new SimulatedFunctionBlockData(firstUnitVariables, nestedVariables);
        }

        /// <summary>
        /// Inputs are zero-initialized: arrays get one 0u per element from GetArrayElementsCount,
        /// and scalars get 0u.
        /// </summary>
        internal static BaseSimulationFunctionVariable SpecifySimulationVariable(StType inputType,
            string functionName, string inputName)
        {
            VariableName name = new(inputName, functionName);
            return inputType is ArrayType arrayType
                ? new SimulationFunctionArrayVariable(name, inputType,
                    Enumerable.Repeat(0u, GetArrayElementsCount(arrayType)).ToArray())
                : new SimulationFunctionVariable(name, 0u, inputType);
        }

        /// <summary>
        /// Locals use their declared default value, which for arrays is cast to object[] and for
        /// scalars is passed unchanged.
        /// </summary>
        internal static BaseSimulationFunctionVariable ToSimulationVariable(LocalVariable variable, string functionName)
        {
            VariableName name = new(variable.Name, functionName);

            var value = variable.GetVariableDefaultValue();

            return variable.Type is ArrayType
                ? new SimulationFunctionArrayVariable(name, variable.Type, (object[])value!)
                : new SimulationFunctionVariable(name, value, variable.Type);
        }

        /// <summary>
        /// The element count is the product of the range lengths. For [1..3, 0..4]
        /// it gives 3 * 5 = 15, and a single range 0..9 gives 10.
        /// </summary>
        internal static int GetArrayElementsCount(ArrayType arrayType) => arrayType.Ranges.Aggregate(1, (count, arrayRange) => count * (arrayRange.End - arrayRange.Start + 1));

        /// <summary>
        /// A scalar block variable keyed by its template index and the owning instance id, and
        /// initialized with its default value.
        /// </summary>
        internal static BaseSimulationFunctionBlockVariable CreateFbVariable(CompilationUnit unit, FunctionBlockTemplateVariable variable, int fbInstanceId)
            => new SimulationFunctionBlockVariable(variable.GetVariableDefaultValue()!,
                new FbVariableIdentificator(variable.Index, fbInstanceId), variable.Type,
                new VariableName(variable.Name, unit.Name), unit.SourceFileId);

        internal static BaseSimulationFunctionBlockVariable CreateFbInstanceVariable(CompilationUnit unit, VariableAsFunctionBlockInstance variable,
            int variableFbInstanceId, int ownerFbInstanceId)
            => new SimulationFunctionBlockVariable((uint)variableFbInstanceId,
                new FbVariableIdentificator(variable.Index, ownerFbInstanceId), variable.Type,
                new VariableName(variable.Name, unit.Name), unit.SourceFileId);

        /// <summary>
        /// The array variant casts both the default value to object[] and the type to ArrayType, so
        /// it must only be given array-typed variables.
        /// </summary>
        internal static BaseSimulationFunctionBlockVariable CreateFbArrayVariable(CompilationUnit unit, FunctionBlockTemplateVariable variable, int fbInstanceId)
            => new SimulationFunctionBlockArrayVariable((object[])variable.GetVariableDefaultValue()!,
                new FbVariableIdentificator(variable.Index, fbInstanceId), (ArrayType)variable.Type,
                new VariableName(variable.Name, unit.Name), unit.SourceFileId);
        /// <summary>
        /// Converts a block variable into display data, with arrays contributing their displayed
        /// values and scalars a single displayed value; other subtypes throw.
        /// </summary>
        internal static SimulatedFbVariableData From(BaseSimulationFunctionBlockVariable variable) =>
            variable switch
            {
                SimulationFunctionBlockArrayVariable arrayVariable => new SimulatedFbVariableData(
                    variable.Name.Name, variable.Type,
                    variable.GetUniqueAttributeAsString(),
                    arrayVariable.DisplayedValues),
                SimulationFunctionBlockVariable simulationVariable => new SimulatedFbVariableData(
                    variable.Name.Name, variable.Type,
                    variable.GetUniqueAttributeAsString(),
                    simulationVariable.DisplayedValue),
                _ => throw new ArgumentOutOfRangeException(nameof(variable))
            };

        private void DisplayFunctionVariablesElements(string sourceFileId, SimulatedFunctionData functionData)
        {
            // Throws if the source document for the file is missing, after the environment has
            // already been built.
            var document = _sourceDocumentRepository.LoadByFileId(sourceFileId) ?? throw new InvalidOperationException();

            var generateResult = _generateCodeWithTagsService.GenerateCodeWithTagsForFunction(document.Code, functionData);

            // The output goes first, followed by the inputs and locals in the order they were
            // added to the environment.
            List<SimulatedFunctionVariableData> variablesData = new(){functionData.Output};
            variablesData.AddRange(functionData.Variables);

            _simulationEditor.ShowSimulationFunctionVariableElements(variablesData, generateResult.ArrayElementInvocations, sourceFileId);
            // The element panel is filled before the tagged code replaces the editor text.
            _simulationEditor.SetTextToEditor(generateResult.CodeWithTags, sourceFileId);
        }

        private void DisplayFunctionBlockVariablesElements(string sourceFileId, SimulatedFunctionBlockData functionBlockData)
        {
            var document = _sourceDocumentRepository.LoadByFileId(sourceFileId) ?? throw new InvalidOperationException();

            var generateResult = _generateCodeWithTagsService.GenerateCodeWithTagsForFb(document.Code, functionBlockData);

            List<SimulatedFbVariableData> variablesData = new();
            variablesData.AddRange(functionBlockData.Variables);
            // Root variables come first, then each direct nested instance's variables in the
            // dictionary's enumeration order.
            functionBlockData.NestedVariables.Values.ForEach(variablesData.AddRange);

            _simulationEditor.ShowSimulationFbVariableElements(variablesData, generateResult.ArrayElementInvocations, sourceFileId);
            _simulationEditor.SetTextToEditor(generateResult.CodeWithTags, sourceFileId);
        }

    }
}
