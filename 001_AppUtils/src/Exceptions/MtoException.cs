using System;
using System.Runtime.Serialization;
using VelrivikApi;

namespace AppUtils.Exceptions
{
    /// <summary>
    /// Base of the app's own errors; ExceptionCode names the text the app shows for it.
    /// </summary>
    [Serializable]
    public class MtoException : Exception
    {
        public MtoException(string message) : this(message, VelrivikApiExceptionCode.Unspecified) { }

        public MtoException(string message, Exception innerException) : this(message, VelrivikApiExceptionCode.Unspecified, innerException) { }

        public MtoException(string message, VelrivikApiExceptionCode exceptionCode, Exception innerException = null) : base(message, innerException)
        {
            ExceptionCode = exceptionCode;
        }

        protected MtoException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            ExceptionCode = (VelrivikApiExceptionCode)info.GetValue(nameof(ExceptionCode), typeof(VelrivikApiExceptionCode));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(nameof(ExceptionCode), ExceptionCode);
        }

        public VelrivikApiExceptionCode ExceptionCode { get; }
    }

    /// <summary>A right that does not verify against its signature or key.</summary>
    public class ManipulatedRightException : MtoException
    {
        public ManipulatedRightException(string message) : base(message, VelrivikApiExceptionCode.AccessDenied) { }
    }

    /// <summary>The user lacks the right the operation needs.</summary>
    public class InsufficientRightsException : MtoException
    {
        public InsufficientRightsException(string message) : base(message, VelrivikApiExceptionCode.AccessDenied) { }
    }
}
