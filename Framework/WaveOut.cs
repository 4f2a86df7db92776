using System;
using System.Runtime.InteropServices;

namespace Framework
{
	public class WaveOut
	{
		#region DLL Imports

		/// <summary>The waveOutOpen function opens a waveform-audio output device for playback.</summary>
		/// <param name="hWaveOut">Handle identifies the open waveform-audio output device.</param>
		/// <param name="uDeviceID">Identifier of the waveform-audio output device to open.</param>
		/// <param name="lpFormat">Pointer to a WAVEFORMATEX structure that identifies the format of the waveform-audio data.</param>
		/// <param name="dwCallback">Address of a fixed callback function, an event handle, a handle to a window, or the identifier of a thread to be called during waveform-audio playback to process messages related to the progress of the playback.</param>
		/// <param name="dwInstance">User-instance data passed to the callback mechanism.</param>
		/// <param name="dwFlags">Flags for opening the device.</param>
		/// <returns>MMSYSERR_NOERROR if successful or an error otherwise.</returns>
		[DllImport("winmm.dll", SetLastError=true,CharSet=CharSet.Auto)]
		public static extern MMSYSERR waveOutOpen(ref IntPtr hWaveOut, int uDeviceID, ref WAVEFORMATEX lpFormat, IntPtr dwCallback, IntPtr dwInstance, uint dwFlags);

		/// <summary>The waveOutClose function closes the specified waveform-audio output device.</summary>
		/// <param name="hwo">Handle identifies the open waveform-audio output device.</param>
		/// <returns></returns>
		[DllImport("winmm.dll", SetLastError=true,CharSet=CharSet.Auto)]
		public static extern MMSYSERR waveOutClose(IntPtr hwo);

		/// <summary>The waveOutUnprepareHeader function cleans up the preparation performed by waveOutPrepareHeader. This function must be called after the device is finished with the data in the specified waveform-audio data block.</summary>
		/// <param name="hwo">Handle identifies the waveform-audio output device.</param>
		/// <param name="pwh">Pointer to a WAVEHDR structure identifying the data block to be cleaned up.</param>
		/// <param name="cbwh">Size, in bytes, of the WAVEHDR structure.</param>
		/// <returns></returns>
		[DllImport("winmm.dll", SetLastError=true,CharSet=CharSet.Auto)]
		public static extern MMSYSERR waveOutUnprepareHeader(IntPtr hwo, ref WAVEHDR pwh, uint cbwh); 

		/// <summary>The waveOutPrepareHeader function prepares a waveform-audio data block for playback.</summary>
		/// <param name="hwo">Handle identifies the waveform-audio output device.</param>
		/// <param name="pwh">Pointer to a WAVEHDR structure that identifies the data block to be prepared.</param>
		/// <param name="cbwh">Size, in bytes, of the WAVEHDR structure.</param>
		/// <returns></returns>
		[DllImport("winmm.dll", SetLastError=true,CharSet=CharSet.Auto)]
		public static extern MMSYSERR waveOutPrepareHeader(IntPtr hwo, ref WAVEHDR pwh, uint cbwh);

		/// <summary>The waveOutWrite function sends a data block to the specified waveform-audio output device.</summary>
		/// <param name="hwo">Handle identifies the waveform-audio output device.</param>
		/// <param name="pwh">Pointer to a WAVEHDR structure containing information about the data block.</param>
		/// <param name="cbwh">Size, in bytes, of the WAVEHDR structure.</param>
		/// <returns></returns>
		[DllImport("winmm.dll", SetLastError=true,CharSet=CharSet.Auto)]
		public static extern MMSYSERR waveOutWrite(IntPtr hwo, ref WAVEHDR pwh, uint cbwh);
	
		/// <summary>Creates or opens a named or unnamed event object.</summary>
		/// <param name="lpEventAttributes">Points to a SECURITY_ATTRIBUTES structure. If this parameter is NULL, the handle returned by CreateEvent cannot be inherited by any child processes the application may create.</param>
		/// <param name="bManualReset">Specifies whether a manual-reset or auto-reset event object is created. If TRUE, then you must use the ResetEvent function to set the event state to non-signaled. </param>
		/// <param name="bInitialState">Specifies the initial state of the event object. If TRUE, the initial state is signaled; otherwise, it is nonsignaled.</param>
		/// <param name="lpName">Pointer to a null-terminated string specifying the name of the event object. If lpName is NULL, the event object is created without a name.</param>
		/// <returns></returns>
		[DllImport("kernel32.dll")]
		public static extern IntPtr CreateEvent(  
			IntPtr lpEventAttributes, bool bManualReset, bool bInitialState,  string lpName);
	
		/// <summary>Sets the state of the specified event object to nonsignaled.</summary>
		/// <param name="hEvent"> Hanlde of event to set to nonsignaled state.</param>
		/// <returns></returns>
		[DllImport("kernel32.dll")]
		public static extern bool ResetEvent(IntPtr hEvent);
	
		/// <summary>Waits until the specified object is in the signaled state or the time-out interval elapses.</summary>
		/// <param name="hHandle">Handle to the object.</param>
		/// <param name="dwMilliseconds">Specifies the time-out interval, in milliseconds.</param>
		/// <returns>If the function succeeds, the return value indicates the event that caused the function to return. </returns>
		[DllImport("kernel32", ExactSpelling=true, CharSet=CharSet.Ansi, SetLastError=true)]
		public static extern int WaitForSingleObject(IntPtr hHandle, int dwMilliseconds);
		#endregion // DLL Imports

		#region Structures
		[StructLayout(LayoutKind.Sequential, Size=44, Pack=1)]
		public struct WAVHEADER
		{
			public int lHeaderTag;
			public int lFileLength;
			public int lHeaderTag2;
			public int lHeaderTag3;
			public int lFMTSize;
			public Int16 iWAVEFileEncodingTag;
			public Int16 iChannels;
			public int lSampleRate;
			public int lBytesPerSecond;
			public Int16 iBlockAlign;
			public Int16 iBitsSample;
			public int lHeaderTagData;
			public int lDataSize;
		} 

		public enum MMSYSERR
		{
			MMSYSERR_BASE			=0,
			NOERROR					=MMSYSERR_BASE+0,
			ERROR					=MMSYSERR_BASE+1,
			BADDEVICEID				=MMSYSERR_BASE+2,
			NOTENABLED				=MMSYSERR_BASE+3,
			ALLOCATED				=MMSYSERR_BASE+4,
			INVALHANDLE				=MMSYSERR_BASE+5,
			NODRIVER				=MMSYSERR_BASE+6,
			NOMEM					=MMSYSERR_BASE+7,
			NOTSUPPORTED			=MMSYSERR_BASE+8,
			BADERRNUM				=MMSYSERR_BASE+9,

			INVALFLAG				=MMSYSERR_BASE+10,
			INVALPARAM				=MMSYSERR_BASE+11,
			HANDLEBUSY				=MMSYSERR_BASE+12,
			INVALIDALIAS			=MMSYSERR_BASE+13,
			BADDB					=MMSYSERR_BASE+14,
			KEYNOTFOUND				=MMSYSERR_BASE+15,
			READERROR				=MMSYSERR_BASE+16,
			WRITEERROR				=MMSYSERR_BASE+17,
			DELETEERROR				=MMSYSERR_BASE+18,
			VALNOTFOUND				=MMSYSERR_BASE+19,

			NODRIVERCB				=MMSYSERR_BASE+20,
			LASTERROR				=MMSYSERR_BASE+20,
			BADFORMAT               =MMSYSERR_BASE+32,
			STILLPLAYING            =MMSYSERR_BASE+33,
		}


		public struct WAVEFORMATEX
		{
			public ushort  wFormatTag;         /* format type */
			public ushort  nChannels;          /* number of channels (i.e. mono, stereo...) */
			public uint nSamplesPerSec;      /* sample rate */
			public uint nAvgBytesPerSec;     /* for buffer estimation */
			public ushort  nBlockAlign;        /* block size of data */
			public ushort  wBitsPerSample;     /* number of bits per sample of mono data */
			public ushort  cbSize;             /* the count in bytes of the size of extra information (after cbSize) */
		}


		public struct WAVEHDR
		{
			public IntPtr lpData;                 /* pointer to locked data block */
			public int dwBufferLength;        /* length of data block */
			public int dwBytesRecorded;       /* used for input only */
			public IntPtr dwUser;         /* for client's use */
			public int dwFlags;               /* assorted flags (see defines) */
			public int dwLoops;               /* loop control counter */
			public IntPtr lpNext;           /* reserved for driver */
			public int reserved;              /* reserved for driver */
		}
		#endregion // Structures

		public const int WOM_OPEN = 955;
		public const int WOM_CLOSE = 956;
		public const int WOM_DONE = 957;

			
		/// <summary>Writes the PCM-WAV data to an output file.</summary>
		public static bool  WriteWAV(string strFileName, ushort numChannels, ushort bitsPerSample, uint samplesPerSecond, byte[] buffer) 
		{
			// Put our values into a wav header so the file can be read as a WAV
			WAVHEADER header = new WAVHEADER();

			header.lHeaderTag		= 1179011410;// "RIFF" 
			header.lFileLength		= buffer.Length+44-8;
			header.lHeaderTag2		= 1163280727;// WAVE"
			header.lHeaderTag3		= 544501094; // "fmt"
			header.lFMTSize			= 16;
			header.iWAVEFileEncodingTag= 1; 
			header.iChannels		= (Int16)numChannels; 
			header.lSampleRate		= (int)samplesPerSecond; 
			header.iBitsSample		= (Int16)bitsPerSample; 
			header.iBlockAlign		= (Int16)(header.iChannels*header.iBitsSample/8); 
			header.lBytesPerSecond	= header.lSampleRate * header.iBlockAlign; 
			header.lHeaderTagData	= 1635017060;// "data" 
			header.lDataSize		= buffer.Length; 

			// Open the output file
			System.IO.BinaryWriter bw = new System.IO.BinaryWriter(System.IO.File.Create(strFileName));
			// Get the size of the header for the object
			int size = Marshal.SizeOf(typeof(WAVHEADER));
			// Create our bytes array based on that size
			byte[] headerBuffer = new byte[size];
			// Copy header object into buffer
			GCHandle hHeader = GCHandle.Alloc(header, GCHandleType.Pinned);
			IntPtr ptr = hHeader.AddrOfPinnedObject();
			Marshal.Copy(ptr, headerBuffer, 0, size);
			hHeader.Free();
			// Write it to the file
			bw.BaseStream.Write(headerBuffer, 0, headerBuffer.Length);
			// Write the array to the file
			bw.BaseStream.Write(buffer, 0, buffer.Length);
			// Flush the buffer
			bw.Flush();
			// Close our file
			bw.Close();

			return(true);
		}

		/// <summary>Plays a buffer of audio in PCM-WAV format.</summary>
		/// <param name="numChannels">Number of channels in the PCM-WAV buffer.</param>
		/// <param name="bitsPerSample">Bits per sample in the PCM-WAV buffer.</param>
		/// <param name="samplesPerSecond">Number of samples per second in the PCM-WAV buffer.</param>
		/// <param name="buffer">Buffer of audio in PCM-WAV format.</param>
		public static void PlayWav(ushort numChannels, ushort bitsPerSample, uint samplesPerSecond, byte [] buffer)
		{
			// Check for valid buffer
			if (buffer == null){
				return; 
			}

			// Create our handle for the wave out
			IntPtr hWaveOut	= System.IntPtr.Zero;

			// Create our wave format for our wav file.
			WAVEFORMATEX format			= new WAVEFORMATEX();
  
			// Create our header based on our parameters in the function
			WAVEHDR WaveHeader			= new WAVEHDR();

  
			// Initialize the format structure
			format.wFormatTag			= 1;
			format.nChannels			= numChannels;
			format.wBitsPerSample		= bitsPerSample;
			format.nSamplesPerSec		= samplesPerSecond;
			format.nBlockAlign			= (ushort)(format.nChannels*format.wBitsPerSample/8);
			format.nAvgBytesPerSec		= format.nSamplesPerSec*format.nBlockAlign;
			format.cbSize				= 0;

			if(waveOutOpen(ref hWaveOut, 0, ref format, (IntPtr)0, (IntPtr)0, 0) != MMSYSERR.NOERROR)
			{
				return;
			}
    
			// Fill in the header information
			GCHandle hBuffer			= GCHandle.Alloc(buffer, GCHandleType.Pinned);
			WaveHeader.lpData			= hBuffer.AddrOfPinnedObject();
			WaveHeader.dwBufferLength	= buffer.Length;
			WaveHeader.dwFlags			= 0;
			WaveHeader.dwLoops			= 0;
  
			// Prepare the wave header
			if(waveOutPrepareHeader(hWaveOut, ref WaveHeader, (uint)Marshal.SizeOf(WaveHeader)) != MMSYSERR.NOERROR)
			{
				waveOutClose(hWaveOut);
				hBuffer.Free();
				return;
			}

			// Play the sound
			if(waveOutWrite(hWaveOut, ref WaveHeader, (uint)Marshal.SizeOf(WaveHeader)) != MMSYSERR.NOERROR)
			{
				waveOutClose(hWaveOut);
				hBuffer.Free();
				return;
			}
			// Wait until we are done playing
			while (waveOutUnprepareHeader(hWaveOut, ref WaveHeader, (uint)Marshal.SizeOf(WaveHeader)) == MMSYSERR.STILLPLAYING)
			{
				System.Threading.Thread.Sleep(25);
			}

			waveOutClose(hWaveOut);
			hBuffer.Free();
		}
	}
}
