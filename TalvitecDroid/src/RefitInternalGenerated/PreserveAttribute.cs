/*
 * Marker attribute with no logic of its own, applicable to most kinds of declarations. Its two
 * public fields are flags that callers set through named arguments, such as [Preserve(AllMembers =
 * true)].
 */
#pragma warning disable
namespace Talvitec.Droid.RefitInternalGenerated
{
    using global::System;
    using global::System.Net.Http;
    using global::System.Collections.Generic;

    [global::System.AttributeUsage(global::System.AttributeTargets.Class | global::System.AttributeTargets.Struct | global::System.AttributeTargets.Enum | global::System.AttributeTargets.Constructor | global::System.AttributeTargets.Method | global::System.AttributeTargets.Property | global::System.AttributeTargets.Field | global::System.AttributeTargets.Event | global::System.AttributeTargets.Interface | global::System.AttributeTargets.Delegate)]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    sealed class PreserveAttribute : global::System.Attribute
    {
        /// <summary>
        /// Only settable flags; nothing here reads them, so their effect depends on whatever tool
        /// inspects the attribute.
        /// </summary>
        public bool AllMembers;
        public bool Conditional;
    }
}
#pragma warning restore
