/*
 * Carries drawing progress as a drawn count out of a total, with a Cancel flag a handler can set.
 * The base percentage is computed once in the constructor, so later changes to TotalCount or
 * DrawnCount leave ProgressPercentage unchanged.
 */
using System.ComponentModel;

namespace NorvoTix.MapKit.Symbologies
{
   public partial class DrawingProgressChangedEventArgs : ProgressChangedEventArgs
   {
      private bool cancel;
      private int drawnCount;
      private int totalCount;

      /// <summary>
      /// Reports 0 drawn out of 100, so the percentage is 0.
      /// </summary>
      public DrawingProgressChangedEventArgs()
         : this(100, 0)
      {
      }

      /// <summary>
      /// The base percentage is drawnCount out of totalCount; a zero total reports zero.
      /// </summary>
      public DrawingProgressChangedEventArgs(int totalCount, int drawnCount)
         : base(totalCount == 0 ? 0 : drawnCount * 100 / totalCount, null)
      {
         this.totalCount = totalCount;
         this.drawnCount = drawnCount;
      }

      public int TotalCount
      {
         get { return totalCount; }
         set { totalCount = value; }
      }

      public int DrawnCount
      {
         get { return drawnCount; }
         set { drawnCount = value; }
      }

      public bool Cancel
      {
         get { return cancel; }
         set { cancel = value; }
      }
   }
}
