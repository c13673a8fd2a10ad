using System.IO;

namespace Ixtarex.Util {
    public class PortableExecutable {
        private const uint MagicDos = 0x5A4D;
        private const int NewHeaderOffsetOffset = 60;
        private const int ComDataOffset32 = 520;
        private const int ComDataOffset64 = 548;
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
            if (dosMagic != 0x5A4D) {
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
            this.MachineType = (PortableExecutableMachineType)reader.ReadInt16();

            // Skip till option header magic
            reader.ReadBytes(18);

            var optionMagic = reader.ReadUInt16();
            // After the 2-byte magic, 516 + 2 reserved gives 520, matching ComDataOffset32. For
            // the other magic, 544 + 2 gives 548, matching ComDataOffset64.
            if (optionMagic == OptionMagic32) {
                // Strictly speaking, we should read a COM data header but we already know where it is...
                reader.ReadBytes(516);
            }
            else if (optionMagic == OptionMagic64) {
                // Strictly speaking, we should read a COM data header but we already know where it is...
                reader.ReadBytes(544);
            }
            else {
                return false;
            }

            // Skip reserved bits
            reader.ReadUInt16();

            // Read if there are headers for .NET
            var comDataRva = reader.ReadUInt16();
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
