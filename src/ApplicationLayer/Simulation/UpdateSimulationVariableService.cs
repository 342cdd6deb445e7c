/*
 * Applies user edits from simulation, meaning new values and fix or unfix requests, to variables
 * in the SimulationEnvironment loaded for a source file. Each public operation loads that
 * environment and throws InvalidOperationException when there is none. It then resolves the dotted
 * unique attribute twice: first as a function block variable built from two integers, then as a
 * function variable built from a function name and an identifier. The change goes through
 * whichever lookup returns the expected scalar or array variable type; if neither does, the
 * operation throws InvalidOperationException.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Jalmenex.STLanguage.Domain.Simulation;

namespace Jalmenex.STEditor.ApplicationLayer.Simulation
{
    public sealed class UpdateSimulationVariableService
    {
        /// <summary>
        /// Unique attributes have exactly two parts joined by a dot, and GetAttributes enforces
        /// both constants.
        /// </summary>
        private const string AttributeSplitter = ".";
        private const int ExpectedVariableAttributesCount = 2;

        /// <summary>
        /// The repository is queried anew on every call; this service caches nothing.
        /// </summary>
        private readonly ISimulationEnvironmentRepository _environmentRepository;

        public UpdateSimulationVariableService(ISimulationEnvironmentRepository environmentRepository)
        {
            _environmentRepository = environmentRepository;
        }

        /// <summary>
        /// Sets a scalar value: a function block variable receives it as DisplayedValue, while a
        /// function variable receives it as UserValue.
        /// </summary>
        public void SetNewUserValue(object newValue, string sourceFileId, string variableUniqueAttribute)
        {
            var environment = _environmentRepository.LoadBySourceFileId(sourceFileId);
            if (environment == null)
            {
                throw new InvalidOperationException();
            }

            // A function block match of the wrong type, such as an array variable, is not an error
            // here. Control falls through to the function lookup, which reads "7.3" as function
            // "7" and identifier "3", and the exception below follows unless that lookup finds a
            // scalar function variable.
            if (TryLoadFunctionBlockVariable(environment, variableUniqueAttribute, out var fbVariable))
            {
                if (fbVariable is SimulationFunctionBlockVariable simpleFbVariable)
                {
                    simpleFbVariable.DisplayedValue = newValue;
                    return;
                }
            }

            if (TryLoadFunctionVariable(environment, variableUniqueAttribute, out var functionVariable))
            {
                if (functionVariable is SimulationFunctionVariable simpleFunctionVariable)
                {
                    simpleFunctionVariable.UserValue = newValue;
                    return;
                }
            }

            throw new InvalidOperationException();
        }

        /// <summary>
        /// Array counterpart of SetNewUserValue; elementIndex is passed through unchanged to the
        /// matched array variable.
        /// </summary>
        public void SetNewUserValueByIndex(object newValue, string sourceFileId, string variableUniqueAttribute, int elementIndex)
        {
            var environment = _environmentRepository.LoadBySourceFileId(sourceFileId);
            if (environment == null)
            {
                throw new InvalidOperationException();
            }

            if (TryLoadFunctionBlockVariable(environment, variableUniqueAttribute, out var fbVariable))
            {
                if (fbVariable is SimulationFunctionBlockArrayVariable fbArrayVariable)
                {
                    fbArrayVariable.UpdateDisplayedValueByIndex(newValue, elementIndex);
                    return;
                }
            }

            if (TryLoadFunctionVariable(environment, variableUniqueAttribute, out var functionVariable))
            {
                if (functionVariable is SimulationFunctionArrayVariable functionArrayVariable)
                {
                    functionArrayVariable.SetUserValueByIndex(newValue, elementIndex);
                    return;
                }
            }

            throw new InvalidOperationException();
        }

        /// <summary>
        /// These four wrappers only choose the isFixed flag and whether an element index is
        /// involved.
        /// </summary>
        public void FixValue(string sourceFileId, string variableUniqueAttribute)
        {
            SetValueFixation(sourceFileId, variableUniqueAttribute, isFixed: true);
        }

        public void UnfixValue(string sourceFileId, string variableUniqueAttribute)
        {
            SetValueFixation(sourceFileId, variableUniqueAttribute, isFixed: false);
        }

        public void FixElementValueByIndex(string sourceFileId, string variableUniqueAttribute, int elementIndex)
        {
            SetElementValueFixation(sourceFileId, variableUniqueAttribute, isFixed: true, elementIndex);
        }

        public void UnfixElementValueByIndex(string sourceFileId, string variableUniqueAttribute, int elementIndex)
        {
            SetElementValueFixation(sourceFileId, variableUniqueAttribute, isFixed: false, elementIndex);
        }

        /// <summary>
        /// Scalar fixation: function block and function variables both expose separate FixValue and
        /// UnfixValue methods, chosen here by isFixed.
        /// </summary>
        private void SetValueFixation(string sourceFileId, string variableUniqueAttribute, bool isFixed)
        {
            var environment = _environmentRepository.LoadBySourceFileId(sourceFileId);
            if (environment == null)
            {
                throw new InvalidOperationException();
            }

            if (TryLoadFunctionBlockVariable(environment, variableUniqueAttribute, out var fbVariable))
            {
                if (fbVariable is SimulationFunctionBlockVariable simpleFbVariable)
                {
                    if (isFixed)
                    {
                        simpleFbVariable.FixValue();
                    }
                    else
                    {
                        simpleFbVariable.UnfixValue();
                    }
                    return;
                }
            }

            if (TryLoadFunctionVariable(environment, variableUniqueAttribute, out var functionVariable))
            {
                if (functionVariable is SimulationFunctionVariable simpleFunctionVariable)
                {
                    if (isFixed)
                    {
                        simpleFunctionVariable.FixValue();
                    }
                    else
                    {
                        simpleFunctionVariable.UnfixValue();
                    }
                    return;
                }
            }

            throw new InvalidOperationException();
        }

        /// <summary>
        /// Element fixation: function block arrays use separate fix and unfix methods, while
        /// function arrays take the flag in a single UpdateValueFixationByIndex call.
        /// </summary>
        private void SetElementValueFixation(string sourceFileId, string variableUniqueAttribute, bool isFixed, int elementIndex)
        {
            var environment = _environmentRepository.LoadBySourceFileId(sourceFileId);
            if (environment == null)
            {
                throw new InvalidOperationException();
            }

            if (TryLoadFunctionBlockVariable(environment, variableUniqueAttribute, out var fbVariable))
            {
                if (fbVariable is SimulationFunctionBlockArrayVariable fbArrayVariable)
                {
                    if (isFixed)
                    {
                        fbArrayVariable.FixValueByIndex(elementIndex);
                    }
                    else
                    {
                        fbArrayVariable.UnfixValueByIndex(elementIndex);
                    }
                    return;
                }
            }

            if (TryLoadFunctionVariable(environment, variableUniqueAttribute, out var functionVariable))
            {
                if (functionVariable is SimulationFunctionArrayVariable functionArrayVariable)
                {
                    functionArrayVariable.UpdateValueFixationByIndex(elementIndex, isFixed);
                    return;
                }
            }

            throw new InvalidOperationException();
        }

        /// <summary>
        /// Reads the attribute as "fbInstanceId.variableIndex". For example, "7.3" looks up
        /// variable 3 of function block instance 7. Both parts must parse as int, so a name-based
        /// attribute such as "Main.x" returns false here.
        /// </summary>
        private static bool TryLoadFunctionBlockVariable(
            SimulationEnvironment environment,
            string variableUniqueAttribute,
            [NotNullWhen(returnValue: true)] out BaseSimulationFunctionBlockVariable? variable)
        {
            var attributes = GetAttributes(variableUniqueAttribute);

            // Short-circuiting keeps attributes[0] and attributes[1] from being read when
            // GetAttributes returned null, and both parts must parse as int.
            if (attributes != null && int.TryParse(attributes[0], out var fbInstanceId) && int.TryParse(attributes[1], out var variableIndex))
            {
                // The constructor takes the variable index first and the instance id second, the
                // reverse of the attribute text; "7.3" yields index 3 and instance 7.
                var identifier = new FbVariableIdentificator(variableIndex, fbInstanceId);
                // Any exception from the environment lookup, for example for an unknown
                // identifier, becomes false so the caller can try the function lookup.
                try
                {
                    variable = environment.GetFbVariableByIdentifier(identifier);
                    return true;
                }
                catch
                {
                    variable = null;
                    return false;
                }
            }
            else
            {
                variable = null;
                return false;
            }
        }

        /// <summary>
        /// Reads the attribute as "functionName.identifier". There is no numeric check, so any
        /// two-part attribute, including "7.3", is tried.
        /// </summary>
        private static bool TryLoadFunctionVariable(
            SimulationEnvironment environment,
            string variableUniqueAttribute,
            [NotNullWhen(returnValue: true)] out BaseSimulationFunctionVariable? variable)
        {
            var attributes = GetAttributes(variableUniqueAttribute);

            if (attributes != null)
            {
                // For "Main.x" this builds function name "Main" and identifier "x".
                var name = new VariableName(identifier: attributes[1], functionName: attributes[0]);
                // As in the block lookup, a failed lookup returns false instead of throwing, which
                // leaves the caller to throw InvalidOperationException.
                try
                {
                    variable = environment.GetVariableByName(name);
                    return true;
                }
                catch
                {
                    variable = null;
                    return false;
                }
            }
            else
            {
                variable = null;
                return false;
            }
        }

        /// <summary>
        /// Returns the two parts, or null. "Main.x" gives two parts. "a.b.c" gives three and "x"
        /// gives one, so both return null. "a." gives "a" plus an empty part and is accepted. A
        /// null attribute throws NullReferenceException from Split.
        /// </summary>
        private static string[]? GetAttributes(string variableUniqueAttribute)
        {
            var attributes = variableUniqueAttribute.Split(AttributeSplitter);
            if (attributes.Length != ExpectedVariableAttributesCount)
            {
                return null;
            }
            return attributes;
        }
    }
}
