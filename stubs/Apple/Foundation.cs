// Stand-in for Apple's Foundation, written for this project. It holds only what the iOS views
// and renderer call: NSObject, NSData, NSString and NSTimer. Timers are kept by the run loop of
// the thread that schedules them and fire while the host runs that loop (NSRunLoop.RunUntil).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Foundation
{
	/// <summary>
	/// Base of the Foundation and UIKit objects; it holds no native handle.
	/// </summary>
	public class NSObject : IDisposable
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

	/// <summary>
	/// An immutable block of bytes.
	/// </summary>
	public class NSData : NSObject
	{
		private readonly byte[] bytes;

		private NSData(byte[] bytes)
		{
			this.bytes = bytes;
		}

		internal byte[] Bytes
		{
			get { return bytes; }
		}

		/// <summary>
		/// Reads the stream from its current position to its end.
		/// </summary>
		public static NSData FromStream(Stream stream)
		{
			var copy = new MemoryStream();
			stream.CopyTo(copy);
			return new NSData(copy.ToArray());
		}

		public Stream AsStream()
		{
			return new MemoryStream(bytes, false);
		}
	}

	public class NSString : NSObject
	{
		private readonly string value;

		public NSString(string value)
		{
			this.value = value;
		}

		public override string ToString()
		{
			return value;
		}
	}

	/// <summary>
	/// A point in time, as the run loop takes it.
	/// </summary>
	public class NSDate : NSObject
	{
		private NSDate(DateTime time)
		{
			Time = time;
		}

		internal DateTime Time { get; }

		public static NSDate FromTimeIntervalSinceNow(double seconds)
		{
			return new NSDate(DateTime.UtcNow.AddSeconds(seconds));
		}
	}

	/// <summary>
	/// A timer scheduled on the run loop of the thread that creates it.
	/// </summary>
	public class NSTimer : NSObject
	{
		private readonly TimeSpan interval;
		private readonly bool repeats;
		private readonly Action<NSTimer> action;

		private NSTimer(TimeSpan interval, bool repeats, Action<NSTimer> action)
		{
			this.interval = interval;
			this.repeats = repeats;
			this.action = action;
			FireDate = DateTime.UtcNow + interval;
			RunLoop = NSRunLoop.Current;
			RunLoop.Timers.Add(this);
		}

		internal DateTime FireDate { get; private set; }

		internal NSRunLoop RunLoop { get; }

		public static NSTimer CreateScheduledTimer(TimeSpan when, Action<NSTimer> action)
		{
			return new NSTimer(when, false, action);
		}

		public static NSTimer CreateRepeatingScheduledTimer(TimeSpan when, Action<NSTimer> action)
		{
			return new NSTimer(when, true, action);
		}

		public void Invalidate()
		{
			RunLoop.Timers.Remove(this);
		}

		internal void Fire()
		{
			if (repeats)
				FireDate += interval;
			else
				Invalidate();
			action(this);
		}
	}

	/// <summary>
	/// The timers of one thread. They fire, in the order of their fire dates, while the host runs
	/// the loop.
	/// </summary>
	public class NSRunLoop : NSObject
	{
		[ThreadStatic]
		private static NSRunLoop current;

		internal List<NSTimer> Timers { get; } = new List<NSTimer>();

		public static NSRunLoop Current
		{
			get { return current ?? (current = new NSRunLoop()); }
		}

		/// <summary>
		/// Fires the timers that fall due until the given date, waiting for each, then waits out
		/// the rest of the time.
		/// </summary>
		public void RunUntil(NSDate date)
		{
			NSTimer next;
			while ((next = Timers.OrderBy(t => t.FireDate).FirstOrDefault()) != null && next.FireDate <= date.Time)
			{
				Wait(next.FireDate);
				next.Fire();
			}
			Wait(date.Time);
		}

		private static void Wait(DateTime until)
		{
			var rest = until - DateTime.UtcNow;
			if (rest > TimeSpan.Zero)
				Thread.Sleep(rest);
		}
	}
}
