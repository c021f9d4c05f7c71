/*
 * Carries the details of a failed plausibility check: the rejected type, field and value, the kind
 * of rejection, and an optional list of per-field items. The exception round-trips through
 * SerializationInfo. GetObjectData writes each property under its own name, and the serialization
 * constructor reads them back under the same keys, so both sides must change together when a
 * property is added or renamed. The Type travels as its assembly-qualified name string.
 */
using VelrivikApi;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace AppUtils.Exceptions
{
    [Serializable]
    public class MtoExceptionPlausibility : MtoException
    {

        public MtoExceptionPlausibility(string errorMessage, VelrivikApiExceptionCode code) : base(errorMessage, code) { }

        #region serialization seit .Net 8 --> https://learn.microsoft.com/de-de/dotnet/standard/serialization/binary/binary-serialization 

        /// <summary>
        /// Restores the properties that GetObjectData wrote. A null info returns early and leaves
        /// the property initializers in place.
        /// </summary>
        public MtoExceptionPlausibility(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            if (info == null)
            {
                return;
            }

            var objType = info.GetString(nameof(PlausibilityObjectType));
            // Type.GetType resolves the stored assembly-qualified name and yields null instead of
            // throwing when the type cannot be found.
            this.PlausibilityObjectType = objType != null ? Type.GetType(objType) : null;

            this.PlausibilityField = info.GetString(nameof(PlausibilityField));

            this.PlausibilityFieldValue = info.GetString(nameof(PlausibilityFieldValue));

            this.PlausibilityType = (MtoExceptionPlausibilityType)info.GetValue(nameof(PlausibilityType), typeof(MtoExceptionPlausibilityType));

            this.PlausibilityFields = (List<MtoExceptionPlausibilityItem>)info.GetValue(nameof(PlausibilityFields), typeof(List<MtoExceptionPlausibilityItem>));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            // A null type is stored as a null string, which the constructor maps back to a null
            // Type.
            info.AddValue(nameof(PlausibilityObjectType), this.PlausibilityObjectType != null ? this.PlausibilityObjectType.AssemblyQualifiedName : null);
            info.AddValue(nameof(PlausibilityField), this.PlausibilityField);
            info.AddValue(nameof(PlausibilityFieldValue), this.PlausibilityFieldValue);
            info.AddValue(nameof(PlausibilityType), this.PlausibilityType);
            info.AddValue(nameof(PlausibilityFields), this.PlausibilityFields, typeof(List<MtoExceptionPlausibilityItem>));
        }
        #endregion

        public Type PlausibilityObjectType { get; set; } = null;
        public string PlausibilityField { get; set; } = null;
        public string PlausibilityFieldValue { get; set; } = null;
        public MtoExceptionPlausibilityType PlausibilityType { get; set; }
        public List<MtoExceptionPlausibilityItem> PlausibilityFields { get; set; } = null;
    }

    /// <summary>
    /// One rejected field within PlausibilityFields. The constructor sets only the code and the
    /// info text, so PlausibilityType defaults to IsNull, its first member, until it is assigned.
    /// </summary>
    public class MtoExceptionPlausibilityItem
    {
        public MtoExceptionPlausibilityItem(string info, VelrivikApiExceptionCode code)
        {
            PlausibilityCode = code;
            PlausibilityInfo = info;
        }

        public VelrivikApiExceptionCode PlausibilityCode { get; set; }
        public string PlausibilityInfo { get; set; }
        public string PlausibilityObjectName { get; set; }
        public MtoExceptionPlausibilityType PlausibilityType { get; set; }
    }

    public enum MtoExceptionPlausibilityType
    {
        IsNull,
        TooFewChars,
        TooMuchChars,
        NotAllowedChars,
        RegexNotMatch,
        DuplicateEntries,
        NoChanges,
        ValueOutOfExpectedRange,
        NoTextItems,
        RegexNotComplete,
        InvalidValue,
        Duplicate,
        Max_Value,
        No_Value_No_Default_Value
    }
}
