using System;
using Foundation;
using UIKit;
using CoreGraphics;

namespace System.Runtime.CompilerServices
{
	/// <summary>
	/// Suppress Ildasm
	/// </summary>
	public sealed class SuppressIldasmAttribute : System.Attribute
	{
	}
}
