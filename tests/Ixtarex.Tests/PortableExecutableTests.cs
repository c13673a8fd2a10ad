/*
 * Builds minimal PE images in memory, writes them to temporary files and checks that the reader
 * reports validity, machine type and whether the image is managed.
 */
using System;
using System.IO;
using Ixtarex.Util;
using Xunit;

namespace Ixtarex.Tests
{
	public class PortableExecutableTests
	{
		// A PE header at 64, the optional header at 88, and section data filled with 0xFF.
		static byte[] Header(ushort machine, ushort magic, uint clrRva)
		{
			var bytes = new byte[1024];
			for (int i = 328; i < bytes.Length; i++)
				bytes[i] = 0xFF;
			bytes[0] = (byte)'M';
			bytes[1] = (byte)'Z';
			// The DOS header field at 60 gives the PE header offset; the machine type follows the
			// four-byte signature, at 68.
			BitConverter.GetBytes(64).CopyTo(bytes, 60);
			bytes[64] = (byte)'P';
			bytes[65] = (byte)'E';
			BitConverter.GetBytes(machine).CopyTo(bytes, 68);
			BitConverter.GetBytes(magic).CopyTo(bytes, 88);
			// In a PE32+ optional header the CLR runtime header directory entry sits 224 bytes in;
			// a nonzero address marks the image managed.
			BitConverter.GetBytes(clrRva).CopyTo(bytes, 88 + 224);
			return bytes;
		}

		static PortableExecutable Read(byte[] bytes)
		{
			var path = Path.GetTempFileName();
			try
			{
				File.WriteAllBytes(path, bytes);
				// The file is deleted right after construction, so the reader must have taken
				// everything it needs by then.
				return new PortableExecutable(path);
			}
			finally
			{
				File.Delete(path);
			}
		}

		[Fact]
		public void ReadsMachineTypeAndManagedFlag()
		{
			var native = Read(Header(0x8664, 0x20B, 0));
			Assert.True(native.Valid);
			Assert.Equal(PortableExecutableMachineType.x64, native.MachineType);
			Assert.False(native.Managed);

			var managed64 = Read(Header(0x200, 0x20B, 0x2008));
			Assert.True(managed64.Valid);
			Assert.Equal(PortableExecutableMachineType.Itanium, managed64.MachineType);
			Assert.True(managed64.Managed);

			var self = new PortableExecutable(typeof(PortableExecutableTests).Assembly.Location);
			Assert.True(self.Valid);
			Assert.Equal(PortableExecutableMachineType.x86, self.MachineType);
			Assert.True(self.Managed);
		}

		[Fact]
		public void OtherFilesAreNotValid()
		{
			var notPe = Header(0x8664, 0x20B, 0);
			notPe[64] = (byte)'X';
			Assert.False(Read(notPe).Valid);
			// Magic 0x107 is not accepted as a valid optional header.
			Assert.False(Read(Header(0x8664, 0x107, 0)).Valid);
			Assert.False(Read(new byte[] { (byte)'M', (byte)'Z', 1 }).Valid);
			Assert.False(Read(System.Text.Encoding.ASCII.GetBytes("plain text, not a program")).Valid);
		}
	}
}
