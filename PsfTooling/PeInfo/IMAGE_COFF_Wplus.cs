/*
 * Reads the Windows-specific fields of a 64-bit (PE32+) optional header from a byte buffer,
 * starting at a given offset, in the order the format lays them out. Each value is decoded with
 * BitConverter at a cursor that moves by the field's width. The offset just past the block is kept
 * in nextOffset so later parsing can carry on from there.
 */
using System;

namespace PsfTooling.PeInfo
{
    /// <summary>
    /// IMAGE_COFF_Wplus: El tamaño de la cabecera depende del tipo de ExE que estamos tratando
    /// se lee desde el byte en offset 64 (caputiMirized en variable 'exewintype')
    /// </summary>
    public class IMAGE_COFF_Wplus //A follow the NT Headers for the exe
    {

        /// <summary>
        /// Fields are declared in read order, and every one keeps its zero default unless the whole
        /// block fits in the buffer.
        /// </summary>
        public ulong Imagebase = 0;
        public uint SectionAlignment = 0;
        public uint FileAlignment = 0;
        public ushort MajorOperatingSystemVersion = 0;
        public ushort MinorOperatingSystemVersion = 0;
        public ushort MajorImageVersion = 0;
        public ushort MinorImageVersion = 0;
        public ushort MajorSubsystemVersion = 0;
        public ushort MinorSubsystemVersion = 0;
        public uint Win32VersionValue = 0;
        public uint SizeOfImage = 0;
        public uint SizeOfHeaders = 0;
        public uint Checksum = 0;
        public ushort Subsystem = 0;
        public ushort DllCharacteristics = 0;
        public ulong SizeOfStackReserve = 0;
        public ulong SizeofStackCommit = 0;
        public ulong SizeOfHeapReserve = 0;
        public ulong SizeOfHeapCommit = 0;
        public uint LoaderFlags = 0;
        public uint NumberOfRvaAndSizes = 0;
        /// <summary>
        /// Equals startOffset + 88 after a successful read, or stays 0 when the buffer is too
        /// short.
        /// </summary>
        public int nextOffset;

        /// <summary>
        /// LengthOfBuffer, not buffer.Length, decides whether reading happens, so callers must pass
        /// the real usable length.
        /// </summary>
        public IMAGE_COFF_Wplus(byte[] buffer, int LengthOfBuffer, int startOffset)
        {
            // The fields read below add up to exactly 88 bytes, so this guard covers them all; for
            // example, startOffset 24 needs a length of at least 112.
            if ((startOffset + 88) <= LengthOfBuffer)//the pe header offset+148 exist?
            {
                // s is the read cursor, and each step adds the size of the value just decoded.
                int s = startOffset;

                this.Imagebase = BitConverter.ToUInt64(buffer, s);
                s += 8;

                this.SectionAlignment = BitConverter.ToUInt32(buffer, s);
                s += 4;

                this.FileAlignment = BitConverter.ToUInt32(buffer, s);
                s += 4;

                this.MajorOperatingSystemVersion = BitConverter.ToUInt16(buffer, s);
                s += 2;

                this.MinorOperatingSystemVersion = BitConverter.ToUInt16(buffer, s);
                s += 2;

                this.MajorImageVersion = BitConverter.ToUInt16(buffer, s);
                s += 2;

                this.MinorImageVersion = BitConverter.ToUInt16(buffer, s);
                s += 2;

                this.MajorSubsystemVersion = BitConverter.ToUInt16(buffer, s);
                s += 2;

                this.MinorSubsystemVersion = BitConverter.ToUInt16(buffer, s);
                s += 2;

                this.Win32VersionValue = BitConverter.ToUInt32(buffer, s);
                s += 4;

                this.SizeOfImage = BitConverter.ToUInt32(buffer, s);
                s += 4;

                this.SizeOfHeaders = BitConverter.ToUInt32(buffer, s);
                s += 4;

                this.Checksum = BitConverter.ToUInt32(buffer, s);
                s += 4;

                this.Subsystem = BitConverter.ToUInt16(buffer, s);
                s += 2;

                this.DllCharacteristics = BitConverter.ToUInt16(buffer, s);
                s += 2;

                // The four stack and heap sizes are 8 bytes each here, which, together with the
                // 8-byte Imagebase, gives the 64-bit layout.
                this.SizeOfStackReserve = BitConverter.ToUInt64(buffer, s);
                s += 8;

                this.SizeofStackCommit = BitConverter.ToUInt64(buffer, s);
                s += 8;

                this.SizeOfHeapReserve = BitConverter.ToUInt64(buffer, s);
                s += 8;

                this.SizeOfHeapCommit = BitConverter.ToUInt64(buffer, s);
                s += 8;

                this.LoaderFlags = BitConverter.ToUInt32(buffer, s);
                s += 4;

                this.NumberOfRvaAndSizes = BitConverter.ToUInt32(buffer, s);
                s += 4;

                // This points to where the data directory entries begin in the PE format.
                nextOffset = s;
            }
        }

    }
}
