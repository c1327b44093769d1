/*
 * Declares a contract for capturing audio, reported through SoundDataDetected, and playing PCM
 * data given as a byte array or a stream.
 */
using System;

namespace MediaStream {
	public interface ISoundStream {
		#region Class event
		/// <summary>
		/// Listeners receive each chunk as bytes with its length and creation time.
		/// </summary>
		event EventHandler<SoundByteDataEventArgs> SoundDataDetected;
		#endregion

		#region Class methods

		// Initialisation
		void Init(int samplerate, int bitspersample, int channels, int buffermilliseconds);
		// Recording
		void StartWaveIn();
		void StopWaveIn();
		// Destroy object
		void Dispose();
		// Playback

		void PlayByteArrayAsync(byte[] pcmData);
		void PlayStreamAsync(System.IO.Stream stream);
		#endregion
	}
}
