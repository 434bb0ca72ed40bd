/*
 * Holds event data for the progress of a drawing pass. Besides the inherited percentage and user
 * state, it carries counts of drawn and total items and a Cancel flag that a handler can set. Each
 * property only stores and returns its own field.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace NorvoTix.MapKit.Symbologies {
  public partial class DrawingProgressChangedEventArgs : ProgressChangedEventArgs {
    private bool cancel;
    private int drawnCount;
    private int totalCount;

    /// <summary>
    /// Chains to this class's two-integer constructor with 100 and 0.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public DrawingProgressChangedEventArgs()
      : this(100, 0) {}

    public int TotalCount {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get {
        return this.totalCount;
      }
      [MethodImpl(MethodImplOptions.NoInlining)]
      set {
        this.totalCount = value;
      }
    }

    public int DrawnCount {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get {
        return this.drawnCount;
      }
      [MethodImpl(MethodImplOptions.NoInlining)]
      set {
        this.drawnCount = value;
      }
    }

    public bool Cancel {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get {
        return this.cancel;
      }
      [MethodImpl(MethodImplOptions.NoInlining)]
      set {
        this.cancel = value;
      }
    }
  }
}
