using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Globalization;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Leaf record of the tree: a header, a bounding box, and a 32-bit Data value that the
	/// three-argument constructor fills with an index.
	/// </summary>
	internal class RTRectangleRecord : RTRecord
	{
		#region Data members
		/// <summary>
		/// Extent of the record
		/// </summary>
		protected RTRectangle rectangle_D;
		#endregion
		
		#region Constructor
		/// <summary>
		/// Initializes a new instance of the RTRectangleRecord class
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public RTRectangleRecord()
		{
		}

		/// <summary>
		/// Initializes a new instance of the RTRectangleRecord class
		/// </summary>
		/// <param name="rh">Header to assign</param>
		/// <param name="rt">Rect to assign</param>
		/// <param name="idx">Index to assign</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public RTRectangleRecord(RTRecordHeader rh, RTRectangle rt, int idx)
		{
			recordHeader = rh;
			Rectangle_D = rt;
			// Negative indices wrap around to large unsigned values when cast to uint.
			this.Data = (uint) idx;
		}
		#endregion

		#region Public methods
		/// <summary>
		/// Gets or sets extent of the node
		/// </summary>
		public RTRectangle Rectangle_D
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get	{ return rectangle_D; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set { rectangle_D = value; }
		}

		/// <summary>
		/// Reads a RTRectangleRecord from a stream via a BinaryReader.
		/// </summary>
		/// <param name="r">The BinaryReader to use</param>
		/// <param name="isFloat">Determines whether the coordinate values are single precision</param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal override bool Read( BinaryReader r, bool isFloat )
		{
			bool bRetVal = true;

			//First, read record header
			bRetVal = recordHeader.Read( r );

			//Now read extent of the
			bRetVal = bRetVal ? rectangle_D.Read(r, isFloat) : bRetVal;

			// Read the Data
			Data = r.ReadUInt32();

			// Read the cookie
			if ( r.ReadUInt32() != 0x0F0F0F0F )
			{
				// The trailing marker has to match the one Write emits. A mismatch means the
				// stream is out of step with the record layout; this throws rather than returning
				// false.
				throw ( new InvalidOperationException("Read and write not equal!") );
			}
			//Return the status
			return ( bRetVal );
		}

		/// <summary>
		/// Writes a RTRectangleRecord to a stream via a BinaryWriter.
		/// </summary>
		/// <param name="w">The BinaryWriter to use</param>
		/// <returns>Status of method execution</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal override bool Write( BinaryWriter w, bool isFloat )
		{
			// Field order must mirror Read: header, rectangle, Data, then cookie.
			bool bRetVal = true;

			//First, write record header
			bRetVal = recordHeader.Write( w );

			//Then, write out the extent
			bRetVal = bRetVal ? rectangle_D.Write(w, isFloat) : bRetVal;

			//Finally, write out the Data value
			w.Write( Data );

			//Write out the cookie
			UInt32 nCookie = 0x0F0F0F0F;
			// The sentinel is checked by Read to detect records that are misaligned or truncated.
			w.Write( nCookie );

			//Return the status
			return ( bRetVal );
		}

		/// <summary>
		/// Whether the inpute rect is contained by rectangle of this record
		/// </summary>
		/// <param name="rect">Input rect</param>
		/// <returns>True if contained</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal override bool IsContained(RTRectangle rect)
		{
			// Asks whether this record's box lies inside rect. Normalize calls inside the struct
			// methods may reorder rectangle_D in place.
			return rectangle_D.IsContained(rect);
		}

		/// <summary>
		/// Whether the inpute rect is contains rectangle of this record
		/// </summary>
		/// <param name="rect">Input rect</param>
		/// <returns>True if contains</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal override bool IsContains( RTRectangle rect )
		{
			return rectangle_D.IsContains( rect );
		}

		/// <summary>
		/// Whether the inpute rect is overlaps rectangle of this record
		/// </summary>
		/// <param name="rect">Input rect</param>
		/// <returns>True if overlaps</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal override bool IsOverlaps( RTRectangle rect )
		{
			return rectangle_D.IsOverlaps( rect );
		}

		/// <summary>
		/// Get the byte size of this record
		/// </summary>
		/// <param name="isFloat">If it is float</param>
		/// <returns>Size value</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal override int GetSize(bool isFloat)
		{
			// Header + coordinates + Data + cookie. For double precision this is the header size +
			// 32 + 4 + 4.
			return RTRecordHeader.GetSize() + RTRectangle.GetSize(isFloat) + sizeof(UInt32) + sizeof(UInt32);
		}
		
		/// <summary>
		/// Get the rectangle of this record
		/// </summary>
		/// <returns>Rectangle value</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]		
		internal override RTRectangle GetRectangle()
		{
			// Returns a copy of the struct, so normalizing or changing the result does not affect
			// the record.
			return rectangle_D;
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]		
		internal override double GetArea()
		{
			return rectangle_D.GetArea();
		}

		/// <summary>
		/// Converts the value of this instance to its equivalent string
		/// representation.
		/// </summary>
		/// <returns>A string that represents this instance.</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override string ToString()
		{
			return String.Format( CultureInfo.InvariantCulture, "RECORD_HEADER: {0}", recordHeader ) + "\r\n" +
				String.Format( CultureInfo.InvariantCulture, "RECTANGLE_D: {0}", rectangle_D ) + "\r\n" +
				String.Format( CultureInfo.InvariantCulture, "Data: {0}", Data );
		}
		#endregion
	}
}
