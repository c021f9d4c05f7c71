// Stand-in for the server API client library's exceptions (the library is not in the repo and no registry serves it).
using System;

namespace VelrivikApi
{
    /// <summary>Error codes of the server and of the client library (the values the app uses).</summary>
    public enum VelrivikApiExceptionCode
    {
        NONE = 0,
        Unspecified = NONE,
        InvalidLogin,
        WrongPassword,
        LoginTimeout,
        AccessDenied,
        ReadAccessDenied,
        ReadRightNotFound,
        SealedRight,
        Canceled,
        DatabaseNotSubscribedToVelrivikCore,
        JalrotorApi_BlockedEntity,
        MtoMissingCanAddTagRight,
        OfflineDatabaseExpired,
        PolicyRemainingCategoriesRequired,
        PwProtectedAndCallerIsNotOwner,
        PLAUSI_CONTAINER_DUBLICATED_ITEM_NAMES,
        PLAUSI_CONTAINER_DUPLICATED_ITEM_POSITION,
        PLAUSI_CONTAINER_ITEM_TOO_LONG,
        PLAUSI_CONTAINER_WITHOUT_TEXT_ITEM,
        PLAUSI_MAX_STRING_EXCEEDED,
        PLAUSI_OE_DATETIME_AFTER_MAX,
        PLAUSI_OE_DATETIME_BEFORE_MIN,
        PLAUSI_UIOPTION_CANT_USE_PRIVATE_DATA,
        PLAUSI_UIOPTION_NO_ADD_RIGHT,
        // The rules of a container item, under the names of MtoExceptionPlausibilityType.
        IsNull,
        TooFewChars,
        NotAllowedChars,
        RegexNotMatch
    }

    /// <summary>An error raised by the client library itself.</summary>
    public class VelrivikApiException : Exception
    {
        public VelrivikApiExceptionCode ExceptionCode { get; }

        public VelrivikApiException(VelrivikApiExceptionCode exceptionCode, string message = null, Exception innerException = null)
            : base(message ?? exceptionCode.ToString(), innerException)
        {
            ExceptionCode = exceptionCode;
        }
    }

    /// <summary>A fault answered by the server: its code, its fault code and the fault's extra data (JSON).</summary>
    public class VelrivikServiceException : Exception
    {
        public VelrivikApiExceptionCode ExceptionCode { get; }
        public string FaultCode { get; }
        public string FaultNameSpace { get; }

        public VelrivikServiceException(VelrivikApiExceptionCode exceptionCode, string message, string faultCode = null, string faultNameSpace = null)
            : base(message ?? exceptionCode.ToString())
        {
            ExceptionCode = exceptionCode;
            FaultCode = faultCode;
            FaultNameSpace = faultNameSpace;
        }
    }
}
