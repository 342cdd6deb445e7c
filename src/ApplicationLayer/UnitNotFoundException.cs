using System;

namespace Jalmenex.STEditor.ApplicationLayer
{
    /// <summary>
    /// The exception that is thrown when a unit is not found.
    /// </summary>
    public class UnitNotFoundException : Exception
    {
        /// <summary>
        /// Initializes instance of <see cref="UnitNotFoundException"/>.
        /// </summary>
        public UnitNotFoundException()
        {
        }

        /// <summary>
        /// Initializes instance of <see cref="UnitNotFoundException"/>.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        public UnitNotFoundException(string message) : base(message)
        {
        }
    }
}
