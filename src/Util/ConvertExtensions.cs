using System;

namespace Ixtarex.Util
{
	/// <summary>
	/// The Mono Unicode encoder/decoder can fail with some characters, even using 2 bytes.
	/// This performs a direct copy (without any adjustment), which is usually what you want.
	/// </summary>
	public static class ConvertExtensions
	{
		public static byte[] GetBytes(this string str)
		{
			// Each char is copied as its two raw UTF-16 bytes, so "ab" yields 4 bytes and no
			// encoding is applied.
			var bytes = new byte[str.Length * sizeof(char)];
			System.Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
			return bytes;
		}
		
		public static string GetString(this byte[] bytes)
		{
			// An odd trailing byte is dropped: 5 bytes give 2 chars and the last byte is ignored.
			var chars = new char[bytes.Length / sizeof(char)];
			System.Buffer.BlockCopy(bytes, 0, chars, 0, chars.Length * sizeof(char));
			return new string(chars);
		}
	}
}
