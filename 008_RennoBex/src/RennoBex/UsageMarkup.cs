/*
 * Flag enums naming kinds of implicit use and the targets they apply to.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace RennoBex {
    [Flags]
    public enum ImplicitUseKindFlags {
        /// <summary>
        /// Default is 1|2|4 = 7, which leaves out InstantiatedNoFixedConstructorSignature (8).
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        Access = 1,
        Assign = 2,
        InstantiatedWithFixedConstructorSignature = 4,
        InstantiatedNoFixedConstructorSignature = 8,
    }

    [Flags]
    public enum ImplicitUseTargetFlags {
        Default = Itself,
        Itself = 1,
        Members = 2,
        /// <summary>
        /// WithMembers is 1|2 = 3.
        /// </summary>
        WithMembers = Itself | Members,
    }
}
