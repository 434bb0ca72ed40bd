/*
 * Declares an internal sealed attribute carrying two boolean flags, Exclude and ApplyToMembers; it
 * may be applied several times to assemblies, types, members and parameters and is not inherited
 * by derived types.
 */
using System.Runtime.CompilerServices;

namespace System.Reflection
{
    [AttributeUsage(AttributeTargets.Assembly
        | AttributeTargets.Class
        | AttributeTargets.Delegate
        | AttributeTargets.Enum
        | AttributeTargets.Event
        | AttributeTargets.Field
        | AttributeTargets.Interface
        | AttributeTargets.Method
        | AttributeTargets.Parameter
        | AttributeTargets.Property
        | AttributeTargets.Struct,
        Inherited = false,
        AllowMultiple = true)]
    sealed class ObfuscationAttribute : Attribute
    {
        /// <summary>
        /// Both flags default to false, so an attribute written without named arguments leaves them
        /// unset.
        /// </summary>
        bool exclude;
        bool applyToMembers;

        public bool Exclude
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return exclude; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { exclude = value; }
        }

        public bool ApplyToMembers
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return applyToMembers; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { applyToMembers = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ObfuscationAttribute()
        {
        }
    }
}
