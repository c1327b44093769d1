using Android.Media;
using Java.Lang;
using System.IO;

namespace MediaStream {
	public class SoundStream : ISoundStream {
		// Class members
		public int SampleRate;
		public int ChannelCount;
		public int BitsPerSample;
		public AudioRecord? audioRecord;
		private bool isRecord = false;
		private System.Threading.Thread? threadReadData;
		private int byteBufferSize;
		public event EventHandler<SoundByteDataEventArgs>? SoundDataDetected;
		public void Init(int samplerate, int bitspersample, int channels, int buffermilliseconds) {
			// Save given values
			this.SampleRate = samplerate;
			this.BitsPerSample = bitspersample;
			this.ChannelCount = channels;

			// Determine bits encoding
			Android.Media.Encoding eBitsEncoding;
			// Only 16 and 32 bits map to an encoding; any other value records as 16-bit PCM while
			// BitsPerSample keeps the value given.
			if (bitspersample == 16) eBitsEncoding = Android.Media.Encoding.Pcm16bit;
			else if (bitspersample == 32) eBitsEncoding = Android.Media.Encoding.Pcm32bit;
			else eBitsEncoding = Android.Media.Encoding.Pcm16bit;

			// Determine channels count encoding
			ChannelIn eChannels;
			// Only 1 and 2 map to a channel mask; any other count records mono while ChannelCount
			// keeps the value given.
			if (channels == 1) eChannels = Android.Media.ChannelIn.Mono;
			else if (channels == 2) eChannels = Android.Media.ChannelIn.Stereo;
			else eChannels = Android.Media.ChannelIn.Mono;

			// Calculate optimum size of buffer
			double bufferSize_Seconds = buffermilliseconds / 1000.0;
			// Bytes per second times the buffer length in seconds, counted for one channel only.
			// Example: 44100 Hz, 16 bits, 100 ms gives 44100 * 2 * 0.1 = 8820 bytes. Bit depths
			// below 8 make the product zero.
			double bufferSize = samplerate * (bitspersample / 8) * bufferSize_Seconds;
			this.byteBufferSize = (int)(bufferSize);

			// Prepare for microphone capture
			audioRecord = new Android.Media.AudioRecord(AudioSource.Mic, samplerate, eChannels, eBitsEncoding, byteBufferSize);

			// Prepare recording routine
			threadReadData = new System.Threading.Thread(ReadData);

			return;
		}

		/// <summary>
		/// Being async void, callers cannot await the permission check, and recording may begin
		/// after this method has returned.
		/// </summary>
		public async void StartWaveIn() {
			Microsoft.Maui.ApplicationModel.Permissions.Microphone microphone = new Microsoft.Maui.ApplicationModel.Permissions.Microphone();
			Microsoft.Maui.ApplicationModel.PermissionStatus status = await microphone.CheckStatusAsync();
			// A request is made only when the status is Denied and no rationale is due; in every
			// other non-granted case nothing starts.
			if (status == Microsoft.Maui.ApplicationModel.PermissionStatus.Denied && !Microsoft.Maui.ApplicationModel.Permissions.ShouldShowRationale<Microsoft.Maui.ApplicationModel.Permissions.Microphone>()) {
				status = await microphone.RequestAsync();
			}
			if (status == Microsoft.Maui.ApplicationModel.PermissionStatus.Granted) {
				if (audioRecord != null) {
					if (audioRecord.State == State.Initialized) {
						audioRecord.StartRecording();
						isRecord = true;
						// A thread can be started only once: the one created in Init is started here,
						// and a later start on the same instance, after a stop, needs a new one.
						if (threadReadData.ThreadState == System.Threading.ThreadState.Stopped) {
							threadReadData = new System.Threading.Thread(ReadData);
						}
						if (threadReadData.ThreadState == System.Threading.ThreadState.Unstarted) {
							threadReadData.Start();
						}
					}
				}
			}
			return;
		}

		private void ReadData() {
			// Each pass allocates a new array, so listeners may keep a chunk without it being
			// overwritten. Length holds the Read result, which may be smaller than the array.
			while (isRecord) {
				byte[] chunk = new byte[byteBufferSize];
				int bytesRead = audioRecord.Read(chunk, 0, chunk.Length);
				OnSoundDataDetected(this, new SoundByteDataEventArgs(bytesRead, chunk));
			}
		}

		public void StopWaveIn() {
			// Stop capturing data
			if (audioRecord != null) {
				if (audioRecord.State == State.Initialized) {
					audioRecord.Stop();
				}
			}
			// The loop ends only after its current Read returns, so one more chunk may still be
			// raised after this call.
			isRecord = false;
		}

		public void Dispose() {
			// Recording stops and the read thread is let finish its last Read, so the record object
			// is not disposed under it (unless Dispose is called from that thread, by a listener).
			StopWaveIn();
			if (threadReadData != null && threadReadData.IsAlive && threadReadData != System.Threading.Thread.CurrentThread) {
				threadReadData.Join();
			}
			threadReadData = null;
			audioRecord?.Dispose();
			audioRecord = null;
		}

		protected void OnSoundDataDetected(object sender, SoundByteDataEventArgs e) {
			if (SoundDataDetected != null) { SoundDataDetected(this, e); }
		}
		// Playback routine using byte array
		[Obsolete]
		public async void PlayByteArrayAsync(byte[] pcmData) {
			// The sample count covers every channel, so the sizes below take it once, in samples
			// of BitsPerSample.
			int numberSamples = pcmData.Length / (this.BitsPerSample / 8);
			MemoryStream ms = new MemoryStream();
			BinaryWriter bw = new BinaryWriter(ms, System.Text.Encoding.ASCII);
			// RIFF header
			bw.Write(new[] { 'R', 'I', 'F', 'F' });
			bw.Write(36 + numberSamples * this.BitsPerSample / 8);
			bw.Write(new[] { 'W', 'A', 'V', 'E' });
			// Wav format
			bw.Write(new[] { 'f', 'm', 't', ' ' });
			bw.Write(16);
			bw.Write((short)1);
			bw.Write((short)this.ChannelCount);
			bw.Write(SampleRate);
			bw.Write(this.SampleRate * this.ChannelCount * this.BitsPerSample / 8);
			bw.Write((short)(this.ChannelCount * this.BitsPerSample / 8));
			bw.Write((short)this.BitsPerSample);
			// Wav chunk
			bw.Write(new[] { 'd', 'a', 't', 'a' });
			bw.Write(numberSamples * this.BitsPerSample / 8);
			bw.Write(pcmData, 0, pcmData.Length);
			// Output: just the bytes written, the header, then the data.
			byte[] buffer = ms.ToArray();
			// Playback takes the channel count and bit depth Init set, mapped as Init maps them.
			ChannelOut eChannels = this.ChannelCount == 2 ? ChannelOut.Stereo : ChannelOut.Mono;
			Android.Media.Encoding eBitsEncoding = this.BitsPerSample == 32 ? Android.Media.Encoding.Pcm32bit : Android.Media.Encoding.Pcm16bit;
			// AudioTrack plays raw PCM, so it is given the data after the WAV header.
			int header = buffer.Length - pcmData.Length;
			AudioTrack newAudio = new AudioTrack(Android.Media.Stream.Music, this.SampleRate, eChannels, eBitsEncoding, pcmData.Length, AudioTrackMode.Static);
			await newAudio.WriteAsync(buffer, header, pcmData.Length);
			newAudio.Play();
			// Play returns at once: the track is stopped and released once its sound has played.
			await Task.Delay(TimeSpan.FromSeconds((double)pcmData.Length / (this.SampleRate * this.ChannelCount * this.BitsPerSample / 8)));
			newAudio.Stop();
			newAudio.Release();
		}
		// Playback routine using Stream
		[Obsolete]
		public async void PlayStreamAsync(System.IO.Stream stream) {
			stream.Position = 0;
			MemoryStream ms = new MemoryStream();
			stream.CopyTo(ms);
			byte[] buffer = ms.ToArray();
			ChannelOut eChannels = this.ChannelCount == 2 ? ChannelOut.Stereo : ChannelOut.Mono;
			Android.Media.Encoding eBitsEncoding = this.BitsPerSample == 32 ? Android.Media.Encoding.Pcm32bit : Android.Media.Encoding.Pcm16bit;
			AudioTrack newAudio = new AudioTrack(Android.Media.Stream.Music, this.SampleRate, eChannels, eBitsEncoding, buffer.Length, AudioTrackMode.Static);
			await newAudio.WriteAsync(buffer, 0, buffer.Length);
			newAudio.Play();
			await Task.Delay(TimeSpan.FromSeconds((double)buffer.Length / (this.SampleRate * this.ChannelCount * this.BitsPerSample / 8)));
			newAudio.Stop();
			newAudio.Release();
		}
	}
}
