/*
 * Converts a SecureString into a pinned UTF-8 byte array, optionally wrapped in
 * UnsignedCharVector_t, and wipes that copy on Dispose. The plaintext passes through an unmanaged
 * BSTR and a native buffer, both zeroed and freed before the constructor returns. EncodedBytes is
 * pinned so the garbage collector cannot move it and leave stray copies.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace Passwarden.App.Helpers
{
	public class DisposableString : IDisposable
	{
		[DllImport("kernel32.dll", EntryPoint = "RtlZeroMemory", SetLastError = false)]
		private static extern void RtlZeroMemory(IntPtr destination, int length);
		private GCHandle encodedBytesPin;
		public UnsignedCharVector_t Password { get; private set; }
		public byte[] EncodedBytes { get; private set; }

		public DisposableString(SecureString secureString, bool initializeCharVector = false)
		{
			this.InitializeByteArray(secureString, initializeCharVector);
		}

		private unsafe void InitializeByteArray(SecureString secureString, bool initializeCharVector)
		{
			var pUnencryptedString = IntPtr.Zero;
			var pNewString = IntPtr.Zero;
			var encodedSize = 0;
			try
			{
				pUnencryptedString = Marshal.SecureStringToBSTR(secureString);
				// GetMaxByteCount gives the worst case of 3 × (length + 1) bytes, for example 30
				// for 9 characters. GetBytes returns the size actually used.
				var maximumEncodedSize = Encoding.UTF8.GetMaxByteCount(secureString.Length);
				pNewString = Marshal.AllocHGlobal(maximumEncodedSize);
				var charPointer = (char*)pUnencryptedString.ToPointer();
				var bytePointer = (byte*)pNewString.ToPointer();
				encodedSize = Encoding.UTF8.GetBytes(charPointer, secureString.Length, bytePointer, maximumEncodedSize);
				this.EncodedBytes = new byte[encodedSize];
				// Pinned before the copy, so the plaintext is never written into an array that the
				// collector could relocate.
				this.encodedBytesPin = GCHandle.Alloc(this.EncodedBytes, GCHandleType.Pinned);
				Marshal.Copy(pNewString, this.EncodedBytes, 0, encodedSize);
				if (initializeCharVector)
				{
					this.Password = new UnsignedCharVector_t(this.EncodedBytes);
				}
			}
			finally
			{
				Marshal.ZeroFreeBSTR(pUnencryptedString);
				pUnencryptedString = IntPtr.Zero;
				// Only the encodedSize bytes written are zeroed. If encoding failed, encodedSize
				// is still 0 and nothing is wiped.
				RtlZeroMemory(pNewString, encodedSize);
				Marshal.FreeHGlobal(pNewString);
				pNewString = IntPtr.Zero;
			}
		}

		public void Dispose()
		{
			this.Password?.Dispose();
			// Zeroes the managed copy before unpinning it, so no readable bytes remain once the
			// collector may move or reuse the array.
			for (var i = 0; i < this.EncodedBytes.Length; ++i)
			{
				this.EncodedBytes[i] = 0;
			}
			if (this.encodedBytesPin.IsAllocated)
			{
				this.encodedBytesPin.Free();
			}
		}
	}
}
