/*
 * Assigns delegates to the public fields of a type resolved by metadata token from this assembly's
 * manifest module. For each field, a method token derived from the field's token is resolved and
 * bound as a delegate of the resolved type, so that type must be a delegate type with static
 * fields.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace ProxyDelegates
{
	internal class DelegateBinder
	{
		internal static Module manifestModule;

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void BindDelegateFields(int typemdt)
		{
			// Adds a fixed offset to the argument to form the type token, using manifestModule set
			// by the static constructor.
			Type type = manifestModule.ResolveType(33554432 + typemdt);
			foreach (FieldInfo fieldInfo in type.GetFields())
			{
				MethodInfo methodInfo = (MethodInfo)manifestModule.ResolveMethod(fieldInfo.MetadataToken + 100663296);
				fieldInfo.SetValue(null, (MulticastDelegate)System.Delegate.CreateDelegate(type, methodInfo));
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public DelegateBinder()
		{
			Initialization.ModuleInitializer.Initialize();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		static DelegateBinder()
		{
			Initialization.ModuleInitializer.Initialize();
			manifestModule = typeof(DelegateBinder).Assembly.ManifestModule;
		}

		internal delegate void ObjectAction(object o);
	}
}
