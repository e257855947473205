/*
 * Declares three internal sealed attribute types in System.Runtime.CompilerServices:
 * NullableAttribute, NullableContextAttribute and RefSafetyRulesAttribute. AttributeUsage limits
 * each to its listed targets, with no inheritance and one use per target. Every constructor takes
 * its argument and stores nothing, so no field or property exposes the value.
 */
namespace System.Runtime.CompilerServices
{
    [System.AttributeUsage(System.AttributeTargets.Class | System.AttributeTargets.Property | System.AttributeTargets.Field
        | System.AttributeTargets.Event | System.AttributeTargets.Parameter | System.AttributeTargets.ReturnValue
        | System.AttributeTargets.GenericParameter, Inherited = false, AllowMultiple = false)]
    internal sealed class NullableAttribute : System.Attribute
    {
        /// <summary>
        /// The single-byte and byte-array overloads both discard their flag data.
        /// </summary>
        public NullableAttribute(byte transformFlags) { }
        public NullableAttribute(byte[] transformFlags) { }
    }

    [System.AttributeUsage(System.AttributeTargets.Class | System.AttributeTargets.Struct | System.AttributeTargets.Method
        | System.AttributeTargets.Interface | System.AttributeTargets.Delegate, Inherited = false, AllowMultiple = false)]
    internal sealed class NullableContextAttribute : System.Attribute
    {
        public NullableContextAttribute(byte flags) { }
    }

    [System.AttributeUsage(System.AttributeTargets.Module, Inherited = false, AllowMultiple = false)]
    internal sealed class RefSafetyRulesAttribute : System.Attribute
    {
        public RefSafetyRulesAttribute(int version) { }
    }
}
