namespace CodeTiming {
	/// <summary>
	/// This class provides a decent high-resolution timer for
	/// Compact Framework applications. Accuracy varies based on
	/// the hardware on which it is running, so be sure to always
	/// use ElapsedMilliseconds and not just ElapsedSeconds!
	/// </summary>
	public class ExecutionTimer {
		/// <summary>
		/// Counts per second, refreshed on every Reset; stays zero if the call fails, which makes
		/// every elapsed value divide by zero.
		/// </summary>
		private long					_timerFreq;
		private long					_timerStartCount;
		private	long					_lastCount;

		[System.Runtime.InteropServices.DllImport("CoreDll.dll", EntryPoint = "QueryPerformanceFrequency", SetLastError = true)]
		private static extern int QueryPerformanceFrequency(ref long lpFrequency);

		[System.Runtime.InteropServices.DllImport("CoreDll.dll", EntryPoint = "QueryPerformanceCounter", SetLastError = true)]
		private static extern int QueryPerformanceCounter(ref long lpPerformanceCount);

		/// <summary>
		/// Creates the timer and resets its zero value.
		/// </summary>
		public ExecutionTimer() {
			Reset();
		}

		/// <summary>
		/// Gets the number of microseconds elapsed since the timer was
		/// last reset.
		/// </summary>
		public double ElapsedMicroseconds {
			get {
				// Each read takes a fresh counter sample, so two elapsed properties read in a row
				// never give the same instant.
				QueryPerformanceCounter(ref _lastCount);
				long elapsedTime = _lastCount;
				elapsedTime -= _timerStartCount;
				// Ticks are divided by the frequency before scaling to avoid overflowing a long;
				// e.g. 3,000 ticks at 1,000,000 per second gives 3,000 microseconds.
				return elapsedTime/(double)_timerFreq * 1000000;
			}
		}

		/// <summary>
		/// Gets the number of milliseconds elapsed since the timer was
		/// last reset.
		/// </summary>
		public double ElapsedMilliseconds {
			get { return ElapsedMicroseconds / 1000.0; }
		}

		/// <summary>
		/// Gets the number of seconds elapsed since the timer was
		/// last reset. Please see the comments for the class above
		/// on accuracy when using this function.
		/// </summary>
		public double ElapsedSeconds {
			get { return ElapsedMicroseconds/1000000.0; }
		}

		/// <summary>
		/// Resets the timer's zero value.
		/// </summary>
		public void Reset() {
			// The frequency is read first so a start count is never paired with a stale rate.
			QueryPerformanceFrequency(ref _timerFreq);
			QueryPerformanceCounter(ref _timerStartCount);
		}
	}
}
