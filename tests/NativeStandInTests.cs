using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using Framework;
using Xunit;

namespace Tests
{
	// Run through the stand-ins in stubs/ (Kernel32.dll.so, winmm.dll.so).
	public class NativeStandInTests
	{
		[Fact]
		public void TimerCountsFromThePreviousCall()
		{
			QueryPerformanceTimer timer = new QueryPerformanceTimer();
			Thread.Sleep(300);
			double first = timer.GetElapsedSeconds();
			Assert.True(first >= 0.3);
			Thread.Sleep(20);
			double second = timer.GetElapsedSeconds();
			Assert.True(second >= 0.02);
			// Counted from the previous call: counted from the start, it would exceed the first.
			Assert.True(second < first);
		}

		[Fact]
		public void PlayWavHandsTheBufferToTheDevice()
		{
			File.Delete("waveout.raw");
			WaveOut.PlayWav(1, 16, 8000, null);
			Assert.False(File.Exists("waveout.raw"));

			byte[] pcm = { 0, 1, 2, 3, 250, 251, 252, 253 };
			WaveOut.PlayWav(1, 16, 8000, pcm);
			Assert.Equal(pcm, File.ReadAllBytes("waveout.raw"));

			// Once played, the buffer is no longer pinned and can be collected.
			WeakReference played = Play();
			GC.Collect();
			GC.WaitForPendingFinalizers();
			GC.Collect();
			Assert.False(played.IsAlive);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static WeakReference Play()
		{
			byte[] pcm = new byte[64];
			WaveOut.PlayWav(1, 16, 8000, pcm);
			return (new WeakReference(pcm));
		}
	}
}
