/*
 * Result hierarchy for one simulation step: a success, an error without details, and a variant
 * that carries the thrown exception.
 */
using System;

namespace Jalmenex.STEditor.ApplicationLayer.Simulation.Results
{
    public abstract class MakeSimulationStepResult
    {
        /// <summary>
        /// The protected constructor stops the abstract base from being built outside subclasses,
        /// so callers match on the concrete result types.
        /// </summary>
        protected MakeSimulationStepResult()
        {
        }
    }

    public sealed class MakeSimulationStepSuccessfulResult : MakeSimulationStepResult
    {
        public MakeSimulationStepSuccessfulResult() : base()
        {
        }
    }

    public sealed class MakeSimulationStepErrorResult : MakeSimulationStepResult
    {
        public MakeSimulationStepErrorResult() : base()
        {
        }
    }

    public sealed class MakeSimulationStepResultWithException : MakeSimulationStepResult
    {
        public Exception Exception { get; }

        public MakeSimulationStepResultWithException(Exception exception) : base()
        {
            Exception = exception;
        }
    }
}
