/*
 * Provides an Initialize entry point that other types call before setup; every method body here is
 * empty, so the calls have no effect.
 */
using System.Runtime.CompilerServices;

namespace Initialization
{
	internal class ModuleInitializer
	{
		private static bool initialized;

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void Initialize()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public ModuleInitializer()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		static ModuleInitializer()
		{
		}
	}
}
