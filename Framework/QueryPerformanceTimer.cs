using System.Runtime.InteropServices;
using System.ComponentModel;

namespace Framework
{
	// high resolution CPU timer

	public class QueryPerformanceTimer
	{
		// Win32 Direct Query call for Performance Counter
		[DllImport("Kernel32.dll")]
		private static extern bool QueryPerformanceCounter(
			out long lpPerformanceCount);

		// Win32 Direct Query for counter frequency.
		[DllImport("Kernel32.dll")]
		private static extern bool QueryPerformanceFrequency(out long lpFrequency);

		// Start time, last update time and counter frequency - high resolution.
		private long startTime, lastTime, freq;

		public QueryPerformanceTimer()
		{
			// If there is no performance counter, then throw error.
			if (!QueryPerformanceFrequency(out freq))
				throw new Win32Exception();

			// Get intial CPU counter value and set our second value to the same value.
			QueryPerformanceCounter(out startTime);
			lastTime = startTime;
		}

		// Gets the amount of FPS since the update was last called
		private float CalcFPS(float secondsElapsed) {
			// A value of 0.02 seconds gives 50; zero gives infinity rather than throwing.
			return (1.0f / secondsElapsed);
		}

		// Get Current Seconds and return the answer (Based on freq).
		// Quickly also sets the last value with the current so each Update can be this easy.
		public double GetElapsedSeconds()
		{

			long curTime;
			QueryPerformanceCounter(out curTime);

			// Ticks over ticks per second; 30,000 ticks at a freq of 10,000,000 give 0.003
			// seconds.
			double secsElapsed = (double)(curTime - lastTime)/freq;

			// Each call measures only the span since the previous call, or since construction for
			// the first.
			lastTime = curTime;

			return secsElapsed;
		}
	
	} // QueryPerformanceTimer
} // Framework
