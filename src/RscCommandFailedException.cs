/*
 * Exception for a box command that failed; the protected constructor lets it be rebuilt when it
 * crosses a remoting boundary.
 */
using System;

namespace RscOptimizedRmtIFace
{
    [Serializable()]
        public class RscCommandFailedException: Exception
    {
        public RscCommandFailedException(string msg) : base(msg)
        {
        }

        protected RscCommandFailedException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }
}
