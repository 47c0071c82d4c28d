using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Simian.Core
{
	/// <summary>
	/// A small class for doing crude timing on code.
	/// </summary>
	public class PrecisionTimer
	{
		#region Fields

		/// <summary>
		/// Raw Stopwatch ticks, only meaningful relative to another GetTimestamp value.
		/// </summary>
		private long _startTime;
		private long _lastTimeTaken;

		private List<long> _times = new List<long>(60);

		#endregion

		#region Properties

		public long LastTimeTaken
		{
			get
			{
				return _lastTimeTaken;
			}
		}
		public bool RollingAverageEnabled
		{
			get;
			set;
		}

		#endregion

		#region Constructor

		public PrecisionTimer(bool rollingAverageEnabled)
		{
			RollingAverageEnabled = rollingAverageEnabled;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Call at the beginning of code you wish to time.
		/// </summary>
		public void Start()
		{
			_startTime = Stopwatch.GetTimestamp();
		}

		/// <summary>
		/// The time elapsed after start has been called.
		/// </summary>
		public long GetElapsedTime()
		{
			long elapsedTicks = Stopwatch.GetTimestamp() - _startTime;
			// Frequency / 100000 is ticks per 10 microseconds, so the result is in hundredths of a
			// millisecond; 150 means 1.5 ms.
			return elapsedTicks / (Stopwatch.Frequency / (1000L * 100L));
		}

		/// <summary>
		/// Call at the end of code you wish to time
		/// </summary>
		public void Stop()
		{
			_lastTimeTaken = Stopwatch.GetTimestamp() - _startTime;
			_lastTimeTaken = _lastTimeTaken / (Stopwatch.Frequency / (1000L * 100L));

			if (RollingAverageEnabled)
			{
				// Keeps at most the last 60 samples, dropping the oldest first.
				if (_times.Count >= 60)
				{
					_times.RemoveAt(0);
				}
				_times.Add(LastTimeTaken);
			}
		}

		/// <summary>
		/// Returns a rolling average of the time taken go the last 60 calls from Start to Stop.
		/// </summary>
		public long GetRollingAverage()
		{
			// Valid only when rolling averages were on, since otherwise no samples are stored.
			if (!RollingAverageEnabled)
			{
				throw new Exception("GetRollingAverage called on UnitTest with RollingAverageEnabled set to false");
			}

			if (_times.Count <= 0)
			{
				return 0;
			}
			else
			{
				long value = 0;
				foreach (long time in _times)
				{
					value += time;
				}
				// Integer division, so the average is rounded toward zero.
				return value / _times.Count;
			}
		}

		/// <summary>
		/// Returns the highest time of the last 60 calls.
		/// </summary>
		public long GetHighestValue()
		{
			if (!RollingAverageEnabled)
			{
				throw new Exception("GetRollingAverage called on UnitTest with RollingAverageEnabled set to false");
			}
			if (_times.Count <= 0)
			{
				return 0;
			}
			else
			{
				// Starting at 0 is fine because elapsed times are not negative.
				long value = 0;
				foreach (long time in _times)
				{
					if (time > value)
					{
						value = time;
					}
				}
				return value;
			}
		}

		#endregion
	}
}
