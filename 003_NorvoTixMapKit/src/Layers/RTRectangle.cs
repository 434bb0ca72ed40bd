using System;
using System.IO;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Globalization;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Axis-aligned box stored as two corners. Most methods assume leftBottomPoint holds the
	/// minimum X and Y and rightTopPoint the maximum; the constructor and Normalize establish that.
	/// </summary>
	internal struct RTRectangle
	{
		public RTPoint leftBottomPoint;
		public RTPoint rightTopPoint;
		
		#region Constructor with properties
		[MethodImpl(MethodImplOptions.NoInlining)]
		public RTRectangle(double x1, double y1, double x2, double y2)
		{
			// Sorts the corners so that any two opposite corners give the same box. For example,
			// (5, 1, 2, 4) is stored as (2, 1) to (5, 4).
			RTHelpFunc.NormalizeToArea_D(ref x1, ref y1, ref x2, ref y2);
			leftBottomPoint.X = x1;
			leftBottomPoint.Y = y1;
			rightTopPoint.X = x2;
			rightTopPoint.Y = y2;
		}
		#endregion

		/// <summary>
		/// Returns the Euclidean distance from p to the nearest point of the box, or 0 when p is
		/// inside or on an edge. It does not call Normalize, so the corners must already be
		/// ordered.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public double GetMinDist(RTPoint p)
		{
			// The four corner regions come first: a point that lies outside in both X and Y is
			// nearest to a corner, not to an edge.
			if(p.X < leftBottomPoint.X && p.Y > rightTopPoint.Y)
			{
				// Point is above and to the left, so the nearest point is the top-left corner
				// (leftBottom.X, rightTop.Y).
				return Math.Sqrt(Math.Pow((leftBottomPoint.X - p.X), 2) + Math.Pow((p.Y - rightTopPoint.Y), 2));
			}					
			else if(p.X > rightTopPoint.X && p.Y > rightTopPoint.Y)
			{
				return Math.Sqrt(Math.Pow((p.X - rightTopPoint.X), 2) + Math.Pow((p.Y - rightTopPoint.Y), 2));
			}					
			else if(p.X > rightTopPoint.X && p.Y < leftBottomPoint.Y)
			{
				return Math.Sqrt(Math.Pow((p.X - rightTopPoint.X), 2) + Math.Pow((leftBottomPoint.Y - p.Y), 2));
			}					
			else if(p.X < leftBottomPoint.X && p.Y < leftBottomPoint.Y)
			{
				return Math.Sqrt(Math.Pow((leftBottomPoint.X - p.X), 2) + Math.Pow((leftBottomPoint.Y - p.Y), 2));
			}					
			else if(p.X < leftBottomPoint.X || p.X > rightTopPoint.X)
			{
				// Point is outside in X only. The nearer vertical edge is the smaller of the two
				// gaps. For example, with X from 2 to 5 and p.X = 0, this returns min(2, 5) = 2.
				return Math.Min(Math.Abs(leftBottomPoint.X - p.X), Math.Abs(p.X - rightTopPoint.X));
			}					
			else if(p.Y < leftBottomPoint.Y || p.Y > rightTopPoint.Y)
			{
				return Math.Min(Math.Abs(leftBottomPoint.Y - p.Y), Math.Abs(p.Y - rightTopPoint.Y));
			}					
			else
			{
				return 0;
			}			
		}

		/// <summary>
		/// Normalizes the coordinate values in order to uphold the rule that
		/// X1 and Y1 are always the more bottom left ones and that X2 and Y2
		/// are always the more top right ones.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Normalize()
		{
			double normX1 = leftBottomPoint.X;
			double normY1 = leftBottomPoint.Y;
			double normX2 = rightTopPoint.X;
			double normY2 = rightTopPoint.Y;

			RTHelpFunc.NormalizeToArea_D(ref normX1, ref normY1, ref normX2, ref normY2);

			leftBottomPoint.X = normX1;
			leftBottomPoint.Y = normY1;
			rightTopPoint.X = normX2;
			rightTopPoint.Y = normY2;
		}

		/// <summary>
		/// Gets the size that one Rect has
		/// </summary>
		/// <param name="isFloat">Determines whether the coordinate values are single precision</param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static int GetSize(bool isFloat)
		{
			// On-disk size of the four coordinates: 16 bytes as float and 32 bytes as double. This
			// must match what Read and Write actually consume and produce.
			if (isFloat)
				return sizeof(Single) * 4;
			else
				return sizeof(Double) * 4;
		}

		/// <summary>
		/// Reads a RTree node from a stream via a BinaryReader.
		/// </summary>
		/// <param name="r">The BinaryReader to use</param>
		/// <param name="isFloat">Determines whether the coordinate values are single precision</param>
		/// <returns>Status of method execution</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool Read( BinaryReader r, bool isFloat )
		{
			bool bRetVal = true;

			//Determine whether we have Single precision or Double precision
			//values.
			if (isFloat)
			{
				//Each value is Single precision
				double ReadX1, ReadY1, ReadX2, ReadY2;
				// The file stores minX, maxX, minY, maxY in the order Write emits them. The local
				// names do not follow that order, which is why the assignments below cross over.
				ReadX1 = r.ReadSingle();
				ReadY1 = r.ReadSingle();
				ReadX2 = r.ReadSingle();
				ReadY2 = r.ReadSingle();

				leftBottomPoint.X = ReadX1;
				// The second value read is maxX and the third is minY, so the names ReadX2 and
				// ReadY1 refer to minY and maxX here.
				leftBottomPoint.Y = ReadX2;
				rightTopPoint.X = ReadY1;
				rightTopPoint.Y = ReadY2;
			}
			else
			{
				//Each value is Double precision
				double ReadX1, ReadY1, ReadX2, ReadY2;
				ReadX1 = r.ReadDouble();
				ReadY1 = r.ReadDouble();
				ReadX2 = r.ReadDouble();
				ReadY2 = r.ReadDouble();

				leftBottomPoint.X = ReadX1;
				leftBottomPoint.Y = ReadX2;
				rightTopPoint.X = ReadY1;
				rightTopPoint.Y = ReadY2;
			}

			return bRetVal;
		}

		/// <summary>
		/// Writes a Rect to a stream via a BinaryWriter.
		/// </summary>
		/// <param name="w">The BinaryWriter to use</param>
		/// <param name="isFloat">Determines whether the coordinate values are single precision</param>
		/// <returns>Status of method execution</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool Write( BinaryWriter w, bool isFloat )
		{
			bool bRetVal = true;

			//Before we do anything, we need to normalize the coordinates
			Normalize();
			//Determine whether we need to write the values as Double or
			//Single values.
			if ( isFloat )
			{
				//Since we're working with Single values, cast each Double
				//value to a Single and write it to the stream
				w.Write( (float) leftBottomPoint.X);
				// Field order on disk is minX, maxX, minY, maxY. Read depends on exactly this
				// order.
				w.Write( (float) rightTopPoint.X);
				w.Write( (float) leftBottomPoint.Y);
				w.Write( (float) rightTopPoint.Y);
			}
			else
			{
				//Since we're working with Double values, we simply write
				//out the value to the stream.
				w.Write( leftBottomPoint.X);
				w.Write( rightTopPoint.X);
				w.Write( leftBottomPoint.Y);
				w.Write( rightTopPoint.Y);
			}
			return bRetVal;
		}

		/// <summary>
		/// Determines whether a Rectangle is contained in this Rectangle
		/// </summary>
		/// <param name="testRect">The Rectangle to test</param>
		/// <returns>true when the specified Rect is contained in this
		/// Rect; false otherwise</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool IsContains( RTRectangle testRect )
		{
			//Make sure that coordinates are normalized
			Normalize();
			// testRect is a copy because this is a struct, so normalizing it does not change the
			// caller's value. Normalize() on this does modify the instance it is called on.
			testRect.Normalize();

			bool bRetVal = false;

			// Comparisons are inclusive, so a rectangle that shares an edge with this one, or is
			// equal to it, still counts as contained.
			if ( this.leftBottomPoint.X <= testRect.leftBottomPoint.X &&
				this.leftBottomPoint.Y <= testRect.leftBottomPoint.Y &&
				this.rightTopPoint.X >= testRect.rightTopPoint.X &&
				this.rightTopPoint.Y >= testRect.rightTopPoint.Y )
			{
				bRetVal = true;
			}
			return bRetVal;
		}
		
		/// <summary>
		/// Determines whether a Point lies in this Rectangle
		/// </summary>
		/// <param name="testPoint">The Point to test</param>
		/// <returns>true when the specified Point lays in
		/// this Rect; false otherwise</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool IsContains( RTPoint testPoint )
		{
			//Make sure that coordinates are normalized
			Normalize();
			//Tru until proven wrong
			bool bRetVal = true;

			//Test X and Y values
			if ( testPoint.X < leftBottomPoint.X ||
			    testPoint.X > rightTopPoint.X ||
			    testPoint.Y < leftBottomPoint.Y ||
			    testPoint.Y > rightTopPoint.Y )
			{
				//Nope, no luck. Point ain't in here
				bRetVal = false;
			}

			// Edges are inclusive: a point lying on the boundary counts as inside.
			return bRetVal;
		}
		
		/// <summary>
		/// Determines whether this Rectangle is contained in another
		/// Rectangle
		/// </summary>
		/// <param name="testRect">The Rectangle to test</param>
		/// <returns>true when this Rect is contained in the
		/// specified Rect; false otherwise</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool IsContained( RTRectangle testRect )
		{
			//Make sure that coordinates are normalized
			Normalize();
			// Containment is delegated to testRect.IsContains, which normalizes both sides again.
			testRect.Normalize();

			//Just use our IsContains method to return the value
			return ( testRect.IsContains( this ) );
		}
		
		/// <summary>
		/// Returns true when the two boxes intersect on both axes. Inclusive bounds mean that boxes
		/// which only touch at an edge or corner count as overlapping.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool IsOverlaps( RTRectangle testRect )
		{
			//Make sure that coordinates are normalized
			Normalize();
			// Each axis passes when either box has an endpoint within the other's interval, which
			// covers partial overlap and full nesting.
			testRect.Normalize();

			//Default return value
			bool bRetVal = false;

			//Check whether the X dimensions overlap
			if (	( ( this.leftBottomPoint.X >= testRect.leftBottomPoint.X ) &&
				    ( this.leftBottomPoint.X <= testRect.rightTopPoint.X ) ) ||
				(   ( this.rightTopPoint.X >= testRect.leftBottomPoint.X ) &&
					( this.rightTopPoint.X <= testRect.rightTopPoint.X ) ) ||
				(   ( testRect.leftBottomPoint.X >= this.leftBottomPoint.X ) &&
					( testRect.leftBottomPoint.X <= this.rightTopPoint.X ) ) ||
				(   ( testRect.rightTopPoint.X >= this.leftBottomPoint.X ) &&
					( testRect.rightTopPoint.X <= this.rightTopPoint.X ) ) )
			{
				// The Y axis is tested only after X has passed. Both axes must overlap for the
				// result to be true.
				if (	( ( this.leftBottomPoint.Y >= testRect.leftBottomPoint.Y ) &&
					    ( this.leftBottomPoint.Y <= testRect.rightTopPoint.Y ) ) ||
					(   ( this.rightTopPoint.Y >= testRect.leftBottomPoint.Y ) &&
						( this.rightTopPoint.Y <= testRect.rightTopPoint.Y ) ) ||
					(   ( testRect.leftBottomPoint.Y >= this.leftBottomPoint.Y ) &&
						( testRect.leftBottomPoint.Y <= this.rightTopPoint.Y ) ) ||
					(   ( testRect.rightTopPoint.Y >= this.leftBottomPoint.Y ) &&
						( testRect.rightTopPoint.Y <= this.rightTopPoint.Y ) ) )
				{
					bRetVal = true;
				}
			}

			return bRetVal;
		}

		/// <summary>
		/// Returns the Width of this rectangle
		/// </summary>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public double Width()
		{
			// Math.Abs keeps Width, Height and GetArea non-negative even when the corners are not
			// normalized.
			return Math.Abs( this.rightTopPoint.X - this.leftBottomPoint.X );
		}

		/// <summary>
		/// Returns the Height of this rectangle
		/// </summary>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public double Height()
		{
			return Math.Abs( this.rightTopPoint.Y - this.leftBottomPoint.Y );
		}
		
		/// <summary>
		/// Get area of mbb
		/// </summary>
		/// <returns>Area value</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public double GetArea()
		{
			return this.Width() * this.Height();
		}

		/// <summary>
		/// Tests this Rectangle and another Rectangle for equality
		/// </summary>
		/// <param name="testRt">The Rectangle to test</param>
		/// <returns>true when the values of the specified
		/// rectangle are the same as this rectangle; false otherwise</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool IsEquals( RTRectangle testRt )
		{
			bool bRetVal = true;

			// Compares the raw stored corners without normalizing first. The same box stored with
			// swapped corners therefore compares as unequal.
			if ( leftBottomPoint.X != testRt.leftBottomPoint.X ||
			    leftBottomPoint.Y != testRt.leftBottomPoint.Y ||
			    rightTopPoint.X != testRt.rightTopPoint.X ||
			    rightTopPoint.Y != testRt.rightTopPoint.Y )
			{
				bRetVal = false;
			}

			return bRetVal;
		}

		/// <summary>
		/// Get RectangelF value
		/// </summary>
		/// <returns>Rectangle f.</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public RectangleF GetRectangleF()
		{
			// The origin is the left-bottom corner. Casting to float can lose precision for large
			// coordinates.
			return new RectangleF( (float)this.leftBottomPoint.X, (float)this.leftBottomPoint.Y, (float)this.Width(), (float)this.Height() );
		}
		
		/// <summary>
		/// Get the union mbb of two rects
		/// </summary>
		/// <param name="rt">Another rect</param>
		/// <returns>The union mbb</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public RTRectangle GetUnionMbb(RTRectangle rt)
		{			
			// Takes the minimum and maximum over all four corners of both boxes, so neither box
			// needs to be normalized. maxX and maxY start from a left-bottom value and are raised
			// below.
			double minX = this.leftBottomPoint.X;
			double minY = this.leftBottomPoint.Y;
			double maxX = this.leftBottomPoint.X;
			double maxY = this.leftBottomPoint.Y;

			if (minX > this.rightTopPoint.X)
			{
				minX = this.rightTopPoint.X;
			}					
			
			if (minX > rt.leftBottomPoint.X)
			{
				minX = rt.leftBottomPoint.X;
			}		
			
			if (minX > rt.rightTopPoint.X)
			{
				minX = rt.rightTopPoint.X;
			}			

			if (minY > this.rightTopPoint.Y)
			{
				minY = this.rightTopPoint.Y;
			}		
			
			if (minY > rt.leftBottomPoint.Y)
			{
				minY = rt.leftBottomPoint.Y;
			}		
			
			if (minY > rt.rightTopPoint.Y)
			{
				minY = rt.rightTopPoint.Y;
			}			

			if (maxX < this.rightTopPoint.X)
			{
				maxX = this.rightTopPoint.X;
			}		
			
			if (maxX < rt.leftBottomPoint.X)
			{
				maxX = rt.leftBottomPoint.X;
			}		
			
			if (maxX < rt.rightTopPoint.X)
			{
				maxX = rt.rightTopPoint.X;
			}			

			if (maxY < this.rightTopPoint.Y)
			{
				maxY = this.rightTopPoint.Y;
			}		
			
			if (maxY < rt.leftBottomPoint.Y)
			{
				maxY = rt.leftBottomPoint.Y;
			}		
			
			if (maxY < rt.rightTopPoint.Y)
			{
				maxY = rt.rightTopPoint.Y;
			}
			
			// The Y values are passed in swapped order (maxY before minY); the constructor's
			// normalization sorts them back into left-bottom and right-top.
			return new RTRectangle(minX, maxY, maxX, minY);
		}
		
		/// <summary>
		/// Get an union mbb's area
		/// </summary>
		/// <param name="rt">Another rect</param>
		/// <returns>Area value</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public double GetUnionMbbArea(RTRectangle rt)
		{
			// Uses the same extremes as GetUnionMbb without building a rectangle. For example,
			// (0,0)-(2,1) combined with (1,3)-(4,4) gives 4 × 4 = 16.
			double minX = this.leftBottomPoint.X;
			double minY = this.leftBottomPoint.Y;
			double maxX = this.leftBottomPoint.X;
			double maxY = this.leftBottomPoint.Y;		
			
			if (minX > this.rightTopPoint.X)
			{
				minX = this.rightTopPoint.X;
			}					
			
			if (minX > rt.leftBottomPoint.X)
			{
				minX = rt.leftBottomPoint.X;
			}		
			
			if (minX > rt.rightTopPoint.X)
			{
				minX = rt.rightTopPoint.X;
			}			

			if (minY > this.rightTopPoint.Y)
			{
				minY = this.rightTopPoint.Y;
			}		
			
			if (minY > rt.leftBottomPoint.Y)
			{
				minY = rt.leftBottomPoint.Y;
			}		
			
			if (minY > rt.rightTopPoint.Y)
			{
				minY = rt.rightTopPoint.Y;
			}			

			if (maxX < this.rightTopPoint.X)
			{
				maxX = this.rightTopPoint.X;
			}		
			
			if (maxX < rt.leftBottomPoint.X)
			{
				maxX = rt.leftBottomPoint.X;
			}		
			
			if (maxX < rt.rightTopPoint.X)
			{
				maxX = rt.rightTopPoint.X;
			}			

			if (maxY < this.rightTopPoint.Y)
			{
				maxY = this.rightTopPoint.Y;
			}		
			
			if (maxY < rt.leftBottomPoint.Y)
			{
				maxY = rt.leftBottomPoint.Y;
			}		
			
			if (maxY < rt.rightTopPoint.Y)
			{
				maxY = rt.rightTopPoint.Y;
			}
			
			return (maxX - minX) * (maxY - minY);
		}

		/// <summary>
		/// Converts the value of this instance to its equivalent string
		/// representation.
		/// </summary>
		/// <returns>A string that represents this instance.</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override string ToString()
		{
			// InvariantCulture keeps the decimal separator the same regardless of device locale.
			return string.Format( CultureInfo.InvariantCulture, "X1: {0} Y1: {1} X2: {2} Y2: {3}", leftBottomPoint.X, leftBottomPoint.Y, rightTopPoint.X, rightTopPoint.Y );
		}
	}
}
