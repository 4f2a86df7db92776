/* Plain stand-in for the audio device behind winmm.dll, for the five calls of
 * Framework.WaveOut.PlayWav. Nothing is played: waveOutOpen empties the file
 * waveout.raw in the current folder and waveOutWrite appends the block it is
 * handed, so that what was "played" can be read back. Every call returns 0
 * (MMSYSERR_NOERROR). Built as winmm.dll.so. */
#include <stdio.h>
#include <stdint.h>

typedef struct
{
	char *lpData;
	int dwBufferLength;
	int dwBytesRecorded;
	intptr_t dwUser;
	int dwFlags;
	int dwLoops;
	void *lpNext;
	int reserved;
} WAVEHDR;

int waveOutOpen(void **phwo, int uDeviceID, void *pwfx, void *dwCallback, void *dwInstance, unsigned int fdwOpen)
{
	FILE *f = fopen("waveout.raw", "wb");
	if (f != NULL)
		fclose(f);
	return (0);
}

int waveOutPrepareHeader(void *hwo, WAVEHDR *pwh, unsigned int cbwh)
{
	return (0);
}

int waveOutWrite(void *hwo, WAVEHDR *pwh, unsigned int cbwh)
{
	FILE *f = fopen("waveout.raw", "ab");
	if (f != NULL)
	{
		fwrite(pwh->lpData, 1, pwh->dwBufferLength, f);
		fclose(f);
	}
	return (0);
}

int waveOutUnprepareHeader(void *hwo, WAVEHDR *pwh, unsigned int cbwh)
{
	return (0);
}

int waveOutClose(void *hwo)
{
	return (0);
}
