using System;
using System.Security.Permissions;
using System.Runtime.Serialization;

namespace NationalInstruments.VeriStand.Internal
{
    /// <summary>
    /// The exception thrown when an error occurs during the parsing of a formula string.
    /// </summary>
    [Serializable()]
    public class FormulaTokenizerException : Exception
    {
        /// <summary>
        /// Initializes a new isntance of FormulaTokenizerException by using the given information.
        /// </summary>
        public FormulaTokenizerException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new isntance of FormulaTokenizerException by using the given information.
        /// </summary>
        public FormulaTokenizerException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new isntance of FormulaTokenizerException.
        /// </summary>
        public FormulaTokenizerException()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new isntance of FormulaTokenizerException by using the given information.
        /// </summary>
        protected FormulaTokenizerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
