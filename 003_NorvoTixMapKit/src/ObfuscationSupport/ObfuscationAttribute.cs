/*
 * Declares a sealed attribute in the global namespace that can be placed on assemblies, types and
 * most kinds of member, may appear several times on one target, and is not inherited by derived
 * types. It holds four settings in private fields: a flag for applying to members, an exclusion
 * flag, a feature string and a strip flag, which the constructor sets to true, true, "all" and
 * true. A companion internal class in its own namespace supplies the Initialize call that the
 * constructor makes first.
 */
using System;

[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Struct |
   AttributeTargets.Enum | AttributeTargets.Method | AttributeTargets.Property |
   AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface |
   AttributeTargets.Parameter | AttributeTargets.Delegate,
   AllowMultiple = true, Inherited = false)]
public sealed class ObfuscationAttribute : Attribute
{

    #region Fields

    private bool m_applyToMembers;
    private bool m_exclude;
    private string m_feature;
    private bool m_strip;

    #endregion

    #region Public Properties

    public bool ApplyToMembers
    {
        // NoInlining on each accessor and constructor stops the JIT from inlining it, so each one
        // stays a separate method call.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        get { return m_applyToMembers; }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        set { m_applyToMembers = value; }
    }

    public bool Exclude
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        get { return m_exclude; }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        set { m_exclude = value; }
    }

    public string Feature
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        get { return m_feature; }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        set { m_feature = value; }
    }

    public bool StripAfterObfuscation
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        get { return m_strip; }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        set { m_strip = value; }
    }

    #endregion

    #region Constructors

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public ObfuscationAttribute()
        : base()
    {
        // Initialize has an empty body, as do both constructors of the runtime class, so this call
        // changes no state.
        ObfuscationSupport.ObfuscationRuntime.Initialize();
        m_applyToMembers = true;
        m_exclude = true;
        m_feature = "all";
        m_strip = true;
    }

    #endregion

}

namespace ObfuscationSupport
{
    /// <summary>
    /// Static holder whose members all have empty bodies; its Initialize method is what the
    /// attribute's constructor calls.
    /// </summary>
    internal class ObfuscationRuntime
    {
        #region Fields (1) 

        private static bool initialized;

        #endregion Fields 

        #region Constructors (2) 

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ObfuscationRuntime()
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static ObfuscationRuntime()
        {
        }

        #endregion Constructors 

        #region Methods (1) 

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void Initialize()
        {
        }
        #endregion Methods 
    }
}
