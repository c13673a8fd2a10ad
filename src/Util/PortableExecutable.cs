using System.IO;

namespace Ixtarex.Util {
    public class PortableExecutable {
        private const uint MagicDos = 0x5A4D;
        private const int NewHeaderOffsetOffset = 60;
        // Offsets of the CLR runtime header RVA (data directory entry 14) in the optional header.
        private const int ComDataOffset32 = 208;
        private const int ComDataOffset64 = 224;
        private const uint NtSignature = 17744;

        private const uint OptionMagic32 = 0x010B;
        private const uint OptionMagic64 = 0x020B;

        private byte[] header;

        public PortableExecutable(string fileName) {
            using (var fileStream = File.OpenRead(fileName)) {
                using (var reader = new BinaryReader(fileStream)) {
                    try {
                        header = new byte[4096];
                        // Keeps the first 4096 bytes. The seek then rewinds so the reader parses
                        // from offset 0.
                        var readCount = fileStream.Read(header, 0, 4096); // read header and at least the beginning of the .text section
                        fileStream.Seek(0, SeekOrigin.Begin);
                        this.Valid = ParseHeader(reader);
                    } catch {
                        this.Valid = false;
                    }
                }
            }
        }

        private bool ParseHeader(BinaryReader reader) {
            // Dos magic
            var dosMagic = reader.ReadUInt16();
            if (dosMagic != MagicDos) {
                return false;
            }

            // Get new header offset
            reader.ReadBytes(58); // read all bytes till the new header offset offset
            var newHeaderOffset = reader.ReadInt32();

            // Read over Dos Stub
            reader.ReadBytes(newHeaderOffset - NewHeaderOffsetOffset - 4);

            // NT signature
            var ntSignature = reader.ReadUInt32();
            if (ntSignature != NtSignature) {
                return false;
            }

            // Machine type
            this.MachineType = (PortableExecutableMachineType)reader.ReadUInt16();

            // Skip till option header magic
            reader.ReadBytes(18);

            var optionMagic = reader.ReadUInt16();
            // The 2-byte magic is the start of the optional header.
            if (optionMagic == OptionMagic32) {
                // Strictly speaking, we should read a COM data header but we already know where it is...
                reader.ReadBytes(ComDataOffset32 - 2);
            }
            else if (optionMagic == OptionMagic64) {
                // Strictly speaking, we should read a COM data header but we already know where it is...
                reader.ReadBytes(ComDataOffset64 - 2);
            }
            else {
                return false;
            }

            // Read if there are headers for .NET
            var comDataRva = reader.ReadUInt32();
            this.Managed = comDataRva > 0;

            return true;
        }

        /// <summary>
        /// MachineType and Managed are only meaningful when Valid is true.
        /// </summary>
        public bool Valid { get; private set; }

        public PortableExecutableMachineType MachineType { get; private set; }

        public bool Managed { get; private set; }
    }
}
