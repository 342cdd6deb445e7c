/*
 * Builds the view models that show and edit simulated variables of a function or function block.
 * Each variable is first mapped by its ST type to a scalar or array view model, which carries the
 * shared update service and the converter for that type. Each array element reference then becomes
 * an element view model. It is bound to the array view model it belongs to and, when its index is
 * another variable, to that variable's view model. The element step searches the view models built
 * in the first step, so variables must be created before elements. Both sets are returned as one
 * sequence.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Jalmenex.STEditor.ApplicationLayer.BoundaryObjects;
using Jalmenex.STEditor.ApplicationLayer.Simulation;
using Jalmenex.STEditor.Infrastructure.Adapters.Converters;
using Jalmenex.STEditor.Infrastructure.Adapters.Simulation.ViewModels;
using StParser.Types;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalmenex.STEditor.Infrastructure.Adapters.Simulation
{
    public sealed class SimulationVariableViewModelFactory
    {
        /// <summary>
        /// Every view model the factory creates receives this same service instance.
        /// </summary>
        private readonly UpdateSimulationVariableService _updateSimulationVariableService;
        /// <summary>
        /// The converters are handed out by value type: time, date-and-time, unsigned integer, real
        /// and boolean. Scalar and element view models reuse the factory's instances.
        /// </summary>
        private readonly TimeValueConverter _timeValueConverter;
        private readonly DateTimeValueConverter _dateTimeValueConverter;
        private readonly UdintValueConverter _udintValueConverter;
        private readonly RealValueConverter _realValueConverter;
        private readonly BooleanValueConverter _booleanValueConverter;

        public SimulationVariableViewModelFactory(
            UpdateSimulationVariableService updateSimulationVariableService,
            TimeValueConverter timeValueConverter,
            DateTimeValueConverter dateTimeValueConverter,
            UdintValueConverter udintValueConverter,
            RealValueConverter realValueConverter,
            BooleanValueConverter booleanValueConverter)
        {
            _updateSimulationVariableService = updateSimulationVariableService;
            _timeValueConverter = timeValueConverter;
            _dateTimeValueConverter = dateTimeValueConverter;
            _udintValueConverter = udintValueConverter;
            _realValueConverter = realValueConverter;
            _booleanValueConverter = booleanValueConverter;
        }

        /// <summary>
        /// Builds the function's variables in a first pass and its array element references in a
        /// second. The result is a lazy Union of the two arrays, so it yields the same objects on
        /// every enumeration. Union drops any item that compares equal to one already yielded, by
        /// the view models' own equality.
        /// </summary>
        public IEnumerable<BaseVariableViewModel> CreateFunctionVariablesViewModels(
            IEnumerable<SimulatedFunctionVariableData> functionVariables,
            IEnumerable<ArrayElementTagData> arrayElementInvocations,
            string sourceFileId)
        {
            // ToArray runs the Select once. Element view models then bind to these exact
            // instances, rather than to fresh ones that a re-enumerated Select would create.
            var variableViewModels = functionVariables.Select(
                functionVariable => CreateViewModel(
                    functionVariable.Type,
                    functionVariable.DefaultValue,
                    functionVariable.UniqueAttribute,
                    sourceFileId,
                    functionVariable.Name)).ToArray();

            // Each reference names the array variable and the indexer by their unique attributes.
            // If the array is not among the variables built above, First throws
            // InvalidOperationException.
            var arrayElementViewModels = arrayElementInvocations.Select(invocation =>
                CreateArrayElementViewModel(variableViewModels, invocation.VariableUniqueAttribute, invocation.IndexerUniqueAttribute)).ToArray();

            return variableViewModels.Union(arrayElementViewModels);
        }

        /// <summary>
        /// Follows the same two-pass order as the function version, taking its names, types and
        /// defaults from function-block variable data.
        /// </summary>
        public IEnumerable<BaseVariableViewModel> CreateFbVariablesViewModels(
            IEnumerable<SimulatedFbVariableData> functionBlockVariables,
            IEnumerable<ArrayElementTagData> arrayElementInvocations,
            string sourceFileId)
        {
            var variableViewModels = functionBlockVariables.Select(
                fbVariable => CreateViewModel(
                    fbVariable.Type,
                    fbVariable.DefaultValue,
                    fbVariable.UniqueAttribute,
                    sourceFileId,
                    fbVariable.Name)).ToArray();

            var arrayElementViewModels = arrayElementInvocations.Select(invocation =>
                CreateArrayElementViewModel(variableViewModels, invocation.VariableUniqueAttribute, invocation.IndexerUniqueAttribute)).ToArray();

            return variableViewModels.Union(arrayElementViewModels);
        }

        /// <summary>
        /// Scalar types are matched by equality in when-guards, because they are compared as values
        /// of StType. Arrays are matched by the ArrayType pattern. The default value must be boxed
        /// as exactly the type it is cast to. For example, a boxed int unboxed as uint throws
        /// InvalidCastException. Any other type throws NotSupportedException.
        /// </summary>
        private BaseVariableViewModel CreateViewModel(StType type, object defaultValue, string variableUniqueAttribute, string sourceFileId, string variableName)
        {
            switch (type)
            {
                case var _ when type == StType.Bool:
                    return new VariableViewModel<bool>(
                        sourceFileId,
                        variableUniqueAttribute,
                        variableName,
                        StType.Bool,
                        _updateSimulationVariableService,
                        _booleanValueConverter,
                        (bool)defaultValue);
                // Int variables are stored as uint and shown through the unsigned integer
                // converter, so their default has to arrive boxed as uint.
                case var _ when type == StType.Int:
                    return new VariableViewModel<uint>(
                        sourceFileId,
                        variableUniqueAttribute,
                        variableName,
                        StType.Int,
                        _updateSimulationVariableService,
                        _udintValueConverter,
                        (uint)defaultValue);
                case var _ when type == StType.Real:
                    return new VariableViewModel<float>(
                        sourceFileId,
                        variableUniqueAttribute,
                        variableName,
                        StType.Real,
                        _updateSimulationVariableService,
                        _realValueConverter,
                        (float)defaultValue);
                // Time and date-and-time values are also stored as uint. They differ from Int and
                // from each other only in the StType they report and the converter that turns the
                // number into display text.
                case var _ when type == StType.Time:
                    return new VariableViewModel<uint>(
                        sourceFileId,
                        variableUniqueAttribute,
                        variableName,
                        StType.Time,
                        _updateSimulationVariableService,
                        _timeValueConverter,
                        (uint)defaultValue);
                case var _ when type == StType.DateTimeSince2000:
                    return new VariableViewModel<uint>(
                        sourceFileId,
                        variableUniqueAttribute,
                        variableName,
                        StType.DateTimeSince2000,
                        _updateSimulationVariableService,
                        _dateTimeValueConverter,
                        (uint)defaultValue);
                // Array defaults arrive as an object[]. Each element is cast later to the element
                // type the array view model expects.
                case ArrayType arrayType:
                    return CreateArrayVariableViewModel(
                        arrayType,
                        (object[])defaultValue,
                        variableUniqueAttribute,
                        sourceFileId,
                        variableName);
                default:
                    // nameof yields the literal text "type" as the exception message, not the
                    // unsupported type's name.
                    throw new NotSupportedException(nameof(type));
            }
        }

        /// <summary>
        /// Only the first range is read, and its Start becomes the array's start index. For
        /// ARRAY[1..5] the first default value sits at index 1. An ArrayType with no ranges makes
        /// First throw. Cast unboxes every default element and throws InvalidCastException on the
        /// first one whose boxed type does not match.
        /// </summary>
        private BaseVariableViewModel CreateArrayVariableViewModel(
            ArrayType arrayType,
            object[] defaultValue,
            string variableUniqueAttribute,
            string sourceFileId,
            string variableName)
        {
            var elementType = arrayType.ElementType;
            var startIndex = arrayType.Ranges.First().Start;

            switch (elementType)
            {
                // The lowercase text passed after the StType ("bool", "udint", "real", "time",
                // "dt") is handed to the array view model together with it.
                case var _ when elementType == StType.Bool:
                    return new ArrayVariableViewModel<bool>(
                        sourceFileId,
                        variableUniqueAttribute,
                        _updateSimulationVariableService,
                        variableName,
                        StType.Bool,
                        "bool",
                        defaultValue.Cast<bool>().ToArray(),
                        startIndex);
                case var _ when elementType == StType.Int:
                    return new ArrayVariableViewModel<uint>(
                        sourceFileId,
                        variableUniqueAttribute,
                        _updateSimulationVariableService,
                        variableName,
                        StType.Int,
                        "udint",
                        defaultValue.Cast<uint>().ToArray(),
                        startIndex);
                // An AnyNumber element type is given the same uint storage, StType.Int and "udint"
                // text as Int, so the two are treated alike from here on.
                case var _ when elementType == StType.AnyNumber:
                    return new ArrayVariableViewModel<uint>(
                        sourceFileId,
                        variableUniqueAttribute,
                        _updateSimulationVariableService,
                        variableName,
                        StType.Int,
                        "udint",
                        defaultValue.Cast<uint>().ToArray(),
                        startIndex);
                case var _ when elementType == StType.Real:
                    return new ArrayVariableViewModel<float>(
                        sourceFileId,
                        variableUniqueAttribute,
                        _updateSimulationVariableService,
                        variableName,
                        StType.Real,
                        "real",
                        defaultValue.Cast<float>().ToArray(),
                        startIndex);
                case var _ when elementType == StType.Time:
                    return new ArrayVariableViewModel<uint>(
                        sourceFileId,
                        variableUniqueAttribute,
                        _updateSimulationVariableService,
                        variableName,
                        StType.Time,
                        "time",
                        defaultValue.Cast<uint>().ToArray(),
                        startIndex);
                // Date-and-time arrays store uint values like time and integer arrays, and are
                // told apart only by their StType.
                case var _ when elementType == StType.DateTimeSince2000:
                    return new ArrayVariableViewModel<uint>(
                        sourceFileId,
                        variableUniqueAttribute,
                        _updateSimulationVariableService,
                        variableName,
                        StType.DateTimeSince2000,
                        "dt",
                        defaultValue.Cast<uint>().ToArray(),
                        startIndex);
                default:
                    throw new NotSupportedException(nameof(elementType));
            }
        }

        /// <summary>
        /// Finds the array by a case-insensitive match on its unique attribute. If the indexer text
        /// parses as an int, it is a literal index: "3" gives element 3 and no indexer view model.
        /// Otherwise the indexer is looked up the same way and must be a
        /// VariableViewModel&lt;uint&gt;. Any other type makes the as-cast give null, and the
        /// element then uses elementIndex, which a failed TryParse leaves at 0. First throws when
        /// either name is missing.
        /// </summary>
        private BaseVariableViewModel CreateArrayElementViewModel(BaseVariableViewModel[] variableViewModels, string variableUniqueAttribute, string indexerUniqueAttribute)
        {
            var arrayVariableViewModel = variableViewModels.First(item =>
                item.VariableUniqueAttribute.Equals(variableUniqueAttribute, StringComparison.InvariantCultureIgnoreCase));

            VariableViewModel<uint> indexerVariableViewModel = null;
            if (!int.TryParse(indexerUniqueAttribute, out int elementIndex))
            {
                indexerVariableViewModel = variableViewModels.First(item =>
                    item.VariableUniqueAttribute.Equals(indexerUniqueAttribute, StringComparison.InvariantCultureIgnoreCase)) as VariableViewModel<uint>;
            }

            // Keeps the indexer text as written, so a reference may be named "arr[3]" or "arr[i]".
            // This text becomes the element's unique attribute.
            var elementName = $"{variableUniqueAttribute}[{indexerUniqueAttribute}]";

            // Integer, time and date-and-time arrays all share ArrayVariableViewModel<uint>, so
            // their arms are separated by VariableType in the guards. Real and bool arrays need no
            // guard. A uint array reporting any other type reaches the default arm and throws. The
            // element receives the array's name as its variable name, while elementName goes into
            // the unique-attribute slot.
            return arrayVariableViewModel switch
            {
                ArrayVariableViewModel<uint> udintArrayVariableViewModel when udintArrayVariableViewModel.VariableType == StType.Int =>
                    new ArrayElementViewModel<uint>(
                        udintArrayVariableViewModel.SourceFileId,
                        elementName,
                        arrayVariableViewModel.VariableName,
                        StType.Int,
                        _updateSimulationVariableService,
                        _udintValueConverter,
                        udintArrayVariableViewModel,
                        indexerVariableViewModel,
                        elementIndex),
                ArrayVariableViewModel<uint> dateTimeArrayVariableViewModel when dateTimeArrayVariableViewModel.VariableType == StType.DateTimeSince2000 =>
                    new ArrayElementViewModel<uint>(
                        dateTimeArrayVariableViewModel.SourceFileId,
                        elementName,
                        arrayVariableViewModel.VariableName,
                        StType.DateTimeSince2000,
                        _updateSimulationVariableService,
                        _dateTimeValueConverter,
                        dateTimeArrayVariableViewModel,
                        indexerVariableViewModel,
                        elementIndex),
                ArrayVariableViewModel<uint> timeArrayVariableViewModel when timeArrayVariableViewModel.VariableType == StType.Time =>
                    new ArrayElementViewModel<uint>(
                        timeArrayVariableViewModel.SourceFileId,
                        elementName,
                        arrayVariableViewModel.VariableName,
                        StType.Time,
                        _updateSimulationVariableService,
                        _timeValueConverter,
                        timeArrayVariableViewModel,
                        indexerVariableViewModel,
                        elementIndex),
                ArrayVariableViewModel<float> realArrayVariableViewModel =>
                    new ArrayElementViewModel<float>(
                        realArrayVariableViewModel.SourceFileId,
                        elementName,
                        arrayVariableViewModel.VariableName,
                        StType.Real,
                        _updateSimulationVariableService,
                        _realValueConverter,
                        realArrayVariableViewModel,
                        indexerVariableViewModel,
                        elementIndex),
                ArrayVariableViewModel<bool> boolArrayVariableViewModel =>
                    new ArrayElementViewModel<bool>(
                        boolArrayVariableViewModel.SourceFileId,
                        elementName,
                        arrayVariableViewModel.VariableName,
                        StType.Bool,
                        _updateSimulationVariableService,
                        _booleanValueConverter,
                        boolArrayVariableViewModel,
                        indexerVariableViewModel,
                        elementIndex),
                _ => throw new NotSupportedException(nameof(arrayVariableViewModel))
            };
        }
    }
}
