/*
 * Carries a chunk of audio bytes to event listeners, with its byte count and local creation time.
 */
namespace MediaStream {
	public class SoundByteDataEventArgs : EventArgs {

		#region Class variables
		private int length;
		private byte[] data;
		private DateTime dt;
		#endregion

		#region Accessors
		public byte[] Data { get { return data; } }
		/// <summary>
		/// Set by the caller apart from Data, so it can differ from Data.Length.
		/// </summary>
		public int Length { get { return length; } }
		public DateTime DataDateTime { get { return dt; } }
		#endregion


		#region Class constructor
		public SoundByteDataEventArgs(int length, byte[] data) {
			this.length = length;
			// The array is kept by reference, not copied.
			this.data = data;
			this.dt = DateTime.Now;
		}
		#endregion
	}
}
