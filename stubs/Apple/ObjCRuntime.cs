// Stand-in for Apple's ObjCRuntime, written for this project: the base of the CoreGraphics
// objects, so that they can be disposed as the iOS code does.
using System;

namespace ObjCRuntime
{
	/// <summary>
	/// Base of the CoreGraphics objects; it holds no native handle.
	/// </summary>
	public abstract class NativeObject : IDisposable
	{
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
		}
	}
}
