/*
 * Thin wrappers over File reading, plus a lazy line reader that opens the file only when
 * enumeration starts.
 */
using System.Collections.Generic;
using System.IO;

namespace Ixtarex.Util
{
	public static class FileExtensions
	{
		public static byte[] ReadAllBytes(string path)
		{
			return File.ReadAllBytes(path);
		}
		
		public static string ReadAllText(string path)
		{
			return File.ReadAllText(path);
		}
		
		public static IEnumerable<string> ReadAllLines(string path)
		{
			using(var reader = new StreamReader(path))
			{
				// Peek is negative at end of stream.
				while(reader.Peek() >= 0)
				{
					yield return reader.ReadLine();
				}
			}
		}
	}
}
