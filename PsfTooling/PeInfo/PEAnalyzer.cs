/*
 * Reads up to the first 0x4000 bytes of a file into one buffer and decodes PE/COFF header
 * structures from it. The PEAnalyzer constructor drives the parse: the DOS header is read at
 * offset 0, the four-byte "PE\0\0" signature is checked at e_lfanew, and then the COFF header is
 * read. The COFF header reader in turn builds the optional-header Windows fields, the data
 * directories, the section headers and, when present, the CLR header. Each record class receives
 * the same buffer, its valid length and a start offset. It reads its fixed-size fields only when
 * that range fits in the buffer and otherwise keeps its zero or null defaults, so anything lying
 * past the first 16 KiB reads as zeros.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace PsfTooling.PeInfo
{
    /// <summary>
    /// Entry point for the parse; all results are exposed through public fields that are filled
    /// during construction, and there is nothing more to call afterwards.
    /// </summary>
    public class PEAnalyzer
    {
        //Grab backing byte[] buffer from FileStream and stash keep it stashed here
        List<byte[]> barr = new List<byte[]>();

        //Main elements of PE
        public IMAGE_DOS_HEADER ImageDosHeader = null;
        /// <summary>
        /// True only when the DOS magic matched and the four signature bytes at e_lfanew lay inside
        /// the buffer and equalled "PE\0\0".
        /// </summary>
        public Boolean PESignatureVerified = false;
        /// <summary>
        /// Stays null unless PESignatureVerified was set, so callers must check it before reading
        /// any COFF data.
        /// </summary>
        public IMAGE_PECOFF_HEADER pecoff_header = null;


        /// <summary>
        /// Opens the file, reads its head into a single buffer and runs the header chain on that
        /// buffer. Exceptions from FileInfo or File.OpenRead, such as a missing file, propagate to
        /// the caller.
        /// </summary>
        public PEAnalyzer(string filepath)
        {

            FileInfo nfo = new FileInfo(filepath);
            using (BinaryReader r = new BinaryReader(File.OpenRead(filepath)))
            {
                // Caps the read at 0x4000 (16384) bytes; a 1000-byte file gives read = 1000, and
                // every later bounds check uses this value as the buffer length.
                int read = 0x4000;
                if (nfo.Length < 0x4000) read = (int)nfo.Length;

                byte[] b = new byte[read];
                barr.Add(b);
                // The buffer is kept in barr, so it stays referenced for as long as this object
                // lives.
                r.Read(b, 0, read);

                // The DOS header always starts at offset 0; a buffer of 64 bytes or fewer leaves
                // every field at default and HeaderValidated false, which ends the parse here.
                ImageDosHeader = new IMAGE_DOS_HEADER(b, read, 0);
                if (ImageDosHeader.HeaderValidated)
                {
                    int ih = ImageDosHeader.e_lfanew;

                    //PE Signature check follows and PE header after that
                    if( ImageDosHeader.e_lfanew >= 0
                        && ImageDosHeader.e_lfanew + 3 < read
                        && b[ImageDosHeader.e_lfanew]==0x50
                        && b[ImageDosHeader.e_lfanew+1]==0x45
                        && b[ImageDosHeader.e_lfanew+2]==0x00
                        && b[ImageDosHeader.e_lfanew+3]==0x00)
                    {

                        // Reached only when e_lfanew is non-negative and all four signature bytes
                        // fall inside the buffer; for example, e_lfanew = 0x80 needs read of at
                        // least 0x84.
                        PESignatureVerified = true;

                        // The COFF file header begins directly after the 4-byte signature.
                        pecoff_header = new IMAGE_PECOFF_HEADER(b, read, ImageDosHeader.e_lfanew + 4);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Decodes the 20-byte COFF file header and, for executable images, the optional header, data
    /// directories, section table and CLR header, all from one running offset into the shared
    /// buffer.
    /// </summary>
    public class IMAGE_PECOFF_HEADER
    {

        /// <summary>
        /// Set only when the EXECUTABLE_IMAGE bit is present in Characteristics; when it is clear,
        /// nothing after the 20-byte header is parsed.
        /// </summary>
        public Boolean HasValidImage = false;
        /// <summary>
        /// Becomes true whenever SizeOfOptionalHeader is non-zero, even if the optional header then
        /// fails to fit in the buffer and none of its fields are read.
        /// </summary>
        public Boolean HasOptionalHeader = false;
        public ushort machine = 0;
        public ushort NumberOfSections = 0;
        public UInt32 TimeDateStamp = 0;
        public UInt32 PointerToSymbolTable = 0;
        public UInt32 NumberOfSymbols = 0;
        public ushort SizeOfOptionalHeader = 0;
        public ushort Characteristics = 0;


        //Optional header standard fields
        public Boolean HasPE32Plus = false;
        /// <summary>
        /// Only the value 0x020B selects the PE32+ layout; any other value, zero included, is
        /// parsed with the PE32 layout.
        /// </summary>
        public ushort OH_S_PE32Magic = 0;
        public byte OH_S_MajorLinkerVersion = 0;
        public byte OH_S_MinorLinkerVersion = 0;
        public UInt32 OH_S_SizeOfCode = 0;
        public UInt32 OH_S_SizeOfInitializedData = 0;
        public UInt32 OH_S_SizeOfUnintializedData = 0;
        public UInt32 OH_S_AddressOfEntryPoint = 0;
        public UInt32 OH_S_BaseOfCode = 0;
        /// <summary>
        /// Filled only for the PE32 layout, because the PE32+ optional header has no BaseOfData
        /// field.
        /// </summary>
        public UInt32 OH_Sn_BaseOfData = 0;

        //Optional header windows specific fields
        public IMAGE_COFF_Wplus OH_Wplus = null;
        /// <summary>
        /// When the optional header is parsed, exactly one of OH_Wplus and OH_Wnotplus is created,
        /// depending on HasPE32Plus; the other stays null.
        /// </summary>
        public IMAGE_COFF_OH_Wnotplus OH_Wnotplus = null;

        //Data directory headers
        public List<IMAGE_DATA_DIRECTORY> datadirs = new List<IMAGE_DATA_DIRECTORY>();

        //Section Headers
        public List<IMAGE_SECTION_HEADER> SectionHeaders = new List<IMAGE_SECTION_HEADER>();

        //CLR Headers
        public IMAGE_COR20HEADER Cor20 = null;

        /// <summary>
        /// Fields are decoded with BitConverter, which uses the host byte order, so the values
        /// match the file's little-endian layout on little-endian machines.
        /// </summary>
        public IMAGE_PECOFF_HEADER(byte[] buffer, int LengthOfBuffer, int startOffset)
        {
            // Requires at least 21 bytes from startOffset; otherwise the object keeps all defaults
            // and HasValidImage stays false.
            if (startOffset + 20 < LengthOfBuffer)
            {
                int offset = startOffset;

                this.machine = BitConverter.ToUInt16(buffer, offset);
                offset += 2;
                this.NumberOfSections = (BitConverter.ToUInt16(buffer, offset));
                offset += 2;
                this.TimeDateStamp = BitConverter.ToUInt32(buffer, offset);
                offset += 4;
                this.PointerToSymbolTable = BitConverter.ToUInt32(buffer, offset);
                offset += 4;
                this.NumberOfSymbols = BitConverter.ToUInt32(buffer, offset);
                offset += 4;
                this.SizeOfOptionalHeader = BitConverter.ToUInt16(buffer, offset);
                offset += 2;
                this.Characteristics = BitConverter.ToUInt16(buffer, offset);
                offset += 2;

                // IMAGE_CHARACTERISTICS is used here only as a bit mask over the Characteristics
                // word.
                if ((Characteristics & (ushort)IMAGE_CHARACTERISTICS.EXECUTABLE_IMAGE) != 0)
                {
                    //File is executable or dll
                    HasValidImage = true;

                    if (SizeOfOptionalHeader > 0)
                    {
                        HasOptionalHeader = true;
                        // The entire declared optional header must end before the buffer does; for
                        // example, startOffset 0x84 with size 0xE0 needs a buffer longer than
                        // 0x178 bytes.
                        if (startOffset + 20 + SizeOfOptionalHeader < LengthOfBuffer)
                        {
                            this.OH_S_PE32Magic = BitConverter.ToUInt16(buffer, offset);
                            offset += 2;
                            if (OH_S_PE32Magic == 0x020B)
                                HasPE32Plus = true;
                            this.OH_S_MajorLinkerVersion = buffer[offset++];
                            this.OH_S_MinorLinkerVersion = buffer[offset++];
                            this.OH_S_SizeOfCode = BitConverter.ToUInt32(buffer, offset);
                            offset += 4;
                            this.OH_S_SizeOfInitializedData = BitConverter.ToUInt32(buffer, offset);
                            offset += 4;
                            this.OH_S_SizeOfUnintializedData = BitConverter.ToUInt32(buffer, offset);
                            offset += 4;
                            this.OH_S_AddressOfEntryPoint = BitConverter.ToUInt32(buffer, offset);
                            offset += 4;
                            this.OH_S_BaseOfCode = BitConverter.ToUInt32(buffer, offset);
                            offset += 4;
                            UInt32 dirCount = 0;
                            // The PE32 layout has 4 extra bytes of BaseOfData before the
                            // Windows-specific fields; the PE32+ layout goes straight to them.
                            if (!HasPE32Plus)
                            {
                                this.OH_Sn_BaseOfData = BitConverter.ToUInt32(buffer, offset);
                                offset += 4;
                                this.OH_Wnotplus = new IMAGE_COFF_OH_Wnotplus(buffer, LengthOfBuffer, offset);
                                // If the Windows fields did not fit, nextOffset and
                                // NumberOfRvaAndSizes are left at 0, so the offset becomes 0 and
                                // no directories are read.
                                offset = OH_Wnotplus.nextOffset;
                                dirCount = OH_Wnotplus.NumberOfRvaAndSizes;
                            }
                            else
                            {
                                this.OH_Wplus = new IMAGE_COFF_Wplus(buffer, LengthOfBuffer, offset);
                                offset = OH_Wplus.nextOffset;
                                dirCount = OH_Wplus.NumberOfRvaAndSizes;
                            }


                            // Each directory is 8 bytes, and the loop stops at dirCount or at the
                            // buffer end, whichever comes first; for example, 16 directories
                            // starting at offset 0xF8 end at 0x178.
                            for (UInt32 i = 0; i < dirCount && offset >= 0 && offset + 8 < LengthOfBuffer; i++)
                            {
                                this.datadirs.Add(new IMAGE_DATA_DIRECTORY(buffer, LengthOfBuffer, offset));
                                offset += 8;
                            }
                        }
                    }

                    //Get section headers

                    for (int i = 0; i < NumberOfSections; i++)
                    {
                        // The section table is read from wherever the running offset stopped:
                        // after the last directory read, or right after the COFF header if there
                        // was no optional header. A header that does not fit in the buffer is
                        // still added, with all fields at zero.
                        IMAGE_SECTION_HEADER sh = new IMAGE_SECTION_HEADER(buffer, LengthOfBuffer, offset);
                        this.SectionHeaders.Add(sh);
                        // Each section header occupies 40 bytes, so the offset advances by exactly
                        // that amount whether or not the record was actually read.
                        offset += 40;
                    }

                    foreach(IMAGE_SECTION_HEADER sh in this.SectionHeaders)
                    {
                        // Matches the exact name ".text" by also requiring a NUL at index 5;
                        // headers left at zero, having an all-zero Name, never match.
                        if (   sh.Name[0]==0x2e &&
                            sh.Name[1] == 0x74 &&
                            sh.Name[2] == 0x65 &&
                            sh.Name[3] == 0x78 &&
                            sh.Name[4] == 0x74 &&
                            sh.Name[5] == 0x00)
                        {

                            // A Count above 14 means at least 15 directories were read, so index
                            // 14 exists.
                            if(datadirs.Count > 14 && datadirs[14].Size!=0   /*CLR Runtime Header component size*/ )
                            {
                                // The header sits at the directory's address mapped to the file through
                                // this section; the constructor reads the 8 bytes before it first.
                                Cor20 = new IMAGE_COR20HEADER(buffer, LengthOfBuffer, (int)(datadirs[14].VirtualAddress - sh.Virtualaddress + sh.PointerToRawData) - 8);
                            }
                            // Only the first matching section is examined, whether or not a CLR
                            // header was built from it.
                            break;
                        }
                            
                    }

                }
                
            }
        }
    }


    /// <summary>
    /// Holds the CLR header as an 8-byte lead-in followed by 76 bytes of fields and raw data, 84
    /// bytes in total, read at a file offset computed by the caller.
    /// </summary>
    public class IMAGE_COR20HEADER
    {
        public byte[] clrloaderstub = new byte[8];  //Null or Kernel32 section entry, apparently
        public UInt32 clrHeaderSize = 0;  //Must be 72

        public UInt16 ClrMajorVersion = 0;
        public UInt16 ClrMinorVersion = 0;

        public UInt32 RVAMetadata = 0;  //Metadata section location
        public UInt32 SizeMetadata = 0; //Size of metadata section

        public UInt32 Flags = 0;
        public UInt32 Token = 0;

        public UInt32 Reserved1 = 0;
        public UInt32 Reserved2 = 0;
        public UInt32 RVAstrongsighash = 0;

        public byte[] Unknown = new byte[40];  //IL Sections, etc and Win32 Versioning load location

        /// <summary>
        /// For example, with a directory RVA of 0x2008, a section address of 0x2000 and a
        /// PointerToRawData of 0x200, the caller passes 0x208 - 8 = 0x200, and clrHeaderSize is
        /// read from 0x208.
        /// </summary>
        public IMAGE_COR20HEADER(byte[] buffer, int LengthOfBuffer, int startOffset)
        {

            // Needs more than 84 bytes from startOffset; otherwise every field stays zero and both
            // arrays stay zero-filled.
            if (startOffset + 84 < LengthOfBuffer)
            {
                int offset = startOffset;

                for (int i = 0; i < 8; i++)
                    this.clrloaderstub[i] = buffer[startOffset + i];
                offset += 8;
                this.clrHeaderSize = BitConverter.ToUInt32(buffer, offset);
                offset += 4;
                this.ClrMajorVersion = BitConverter.ToUInt16(buffer, offset);
                offset += 2;
                this.ClrMinorVersion = BitConverter.ToUInt16(buffer, offset);
                offset += 2;
                this.RVAMetadata = BitConverter.ToUInt32(buffer, offset);
                offset += 4; ;
                this.SizeMetadata = BitConverter.ToUInt32(buffer, offset);
                offset += 4;
                this.Flags = BitConverter.ToUInt32(buffer, offset);
                offset += 4;
                this.Token = BitConverter.ToUInt32(buffer, offset);
                offset += 4;
                this.Reserved1 = BitConverter.ToUInt32(buffer, offset);
                offset += 4;
                this.Reserved2 = BitConverter.ToUInt32(buffer, offset);
                offset += 4;
                this.RVAstrongsighash = BitConverter.ToUInt32(buffer, offset);
                offset += 4;

                // The last 40 bytes are copied as-is without being split into fields.
                for (int i = 0; i < 40; i++)
                    this.Unknown[i] = buffer[offset + i];
                offset += 40;
            }
        }
    }

    /// <summary>
    /// One 40-byte section table record, decoded in table order.
    /// </summary>
    public class IMAGE_SECTION_HEADER
    {
        /// <summary>
        /// Raw name bytes as stored in the record; these stay all zero when the record is out of
        /// range.
        /// </summary>
        public Byte[] Name = new byte[8];
        public UInt32 VirtualSize = 0;
        public UInt32 Virtualaddress = 0;
        public UInt32 SizeOfRawData = 0;
        public UInt32 PointerToRawData = 0;
        public UInt32 PointerToRelocations = 0;
        public UInt32 PointerToLineNumbers = 0;
        public ushort NumberOfRelocations = 0;
        public ushort NumberOfLineNumbers = 0;
        public UInt32 Characteristics = 0;

        public IMAGE_SECTION_HEADER(byte[] buffer, int LengthOfBuffer, int startOffset)
        {
            // The strict comparison means a record ending exactly at the buffer end is not read.
            if (startOffset + 40 < LengthOfBuffer)
            {
                int offset = startOffset;

                for (int i = 0; i < 8; i++)
                    this.Name[i] = buffer[startOffset + i];
                offset += 8;
                this.VirtualSize = BitConverter.ToUInt32(buffer, offset);
                offset += 4;
                this.Virtualaddress = BitConverter.ToUInt32(buffer, offset);
                offset += 4;
                this.SizeOfRawData = BitConverter.ToUInt32(buffer, offset);
                offset += 4;
                this.PointerToRawData = BitConverter.ToUInt32(buffer, offset);
                offset += 4; ;
                this.PointerToRelocations = BitConverter.ToUInt32(buffer, offset);
                offset += 4;
                this.PointerToLineNumbers = BitConverter.ToUInt32(buffer, offset);
                offset += 4;
                this.NumberOfRelocations = BitConverter.ToUInt16(buffer, offset);
                offset += 2;
                this.NumberOfLineNumbers = BitConverter.ToUInt16(buffer, offset);
                offset += 2;
                this.Characteristics = BitConverter.ToUInt32(buffer, offset);
                offset += 4;
            }
        }
    }



    /// <summary>
    /// One 8-byte pair of address and size taken from the optional header's directory array.
    /// </summary>
    public class IMAGE_DATA_DIRECTORY
    {
        public UInt32 VirtualAddress = 0;
        public UInt32 Size = 0;

        public IMAGE_DATA_DIRECTORY(byte[] buffer, int LengthOfBuffer, int startOffset)
        {
            // This matches the caller's own bound, so every directory the loop adds has actually
            // been read.
            if (startOffset + 8 < LengthOfBuffer)
            {
                int offset = startOffset;

                this.VirtualAddress = BitConverter.ToUInt32(buffer, offset);
                offset += 4;
                this.Size = BitConverter.ToUInt32(buffer, offset);
                offset += 4;

            }
        }
    }

    /// <summary>
    /// The 64-byte DOS header at the start of the file; only the magic and e_lfanew are used by the
    /// rest of the parse.
    /// </summary>
    public class IMAGE_DOS_HEADER
    {
        public byte[] e_magic_byte = new byte[2];
        public ushort e_cblp;
        public ushort e_cp;
        public ushort e_crlc;
        public ushort e_cparhdr;
        public ushort e_minalloc;
        public ushort e_maxalloc;
        public ushort e_ss;
        public ushort e_sp;
        public ushort e_csum;
        public ushort e_ip;
        public ushort e_cs;
        public ushort e_lfarlc;
        public ushort e_ovno;
        public ushort[] e_res1 = new ushort[4];
        public ushort e_oemid;
        public ushort e_oeminfo;
        public ushort[] e_res2 = new ushort[10];
        /// <summary>
        /// Signed, so a value with the high bit set comes out negative, which the caller's
        /// non-negative check then rejects.
        /// </summary>
        public int e_lfanew;
        /// <summary>
        /// Reflects only the two magic bytes; the remaining fields are decoded even when it stays
        /// false.
        /// </summary>
        public Boolean HeaderValidated = false;


        public IMAGE_DOS_HEADER(byte[] buffer, int LengthOfBuffer, int startOffset)
        {

            // Needs more than 64 bytes of buffer, so a file of exactly 64 bytes is not parsed.
            if (startOffset + 64 < LengthOfBuffer)
            {
                int offset = startOffset;

                //Read initial magic bytes
                this.e_magic_byte[0] = buffer[offset];
                offset++;
                this.e_magic_byte[1] = buffer[offset];
                offset++;
                // 0x4D 0x5A is the ASCII "MZ" signature.
                if (e_magic_byte[0] == 0x4D && e_magic_byte[1] == 0x5A)
                    HeaderValidated = true;

                e_cblp = BitConverter.ToUInt16(buffer, offset);
                offset += 2;
                e_cp = BitConverter.ToUInt16(buffer, offset);
                offset += 2;
                e_crlc = BitConverter.ToUInt16(buffer, offset);
                offset += 2;
                e_cparhdr = BitConverter.ToUInt16(buffer, offset);
                offset += 2;
                e_minalloc = BitConverter.ToUInt16(buffer, offset);
                offset += 2;
                e_maxalloc = BitConverter.ToUInt16(buffer, offset);
                offset += 2;
                e_ss = BitConverter.ToUInt16(buffer, offset);
                offset += 2;
                e_sp = BitConverter.ToUInt16(buffer, offset);
                offset += 2;
                e_csum = BitConverter.ToUInt16(buffer, offset);
                offset += 2;
                e_ip = BitConverter.ToUInt16(buffer, offset);
                offset += 2;
                e_cs = BitConverter.ToUInt16(buffer, offset);
                offset += 2;
                e_lfarlc = BitConverter.ToUInt16(buffer, offset);
                offset += 2;
                e_ovno = BitConverter.ToUInt16(buffer, offset);
                offset += 2;

                e_res1[0] = BitConverter.ToUInt16(buffer, offset);
                offset += 2;
                e_res1[1] = BitConverter.ToUInt16(buffer, offset);
                offset += 2;
                e_res1[2] = BitConverter.ToUInt16(buffer, offset);
                offset += 2;
                e_res1[3] = BitConverter.ToUInt16(buffer, offset);
                offset += 2;
                e_oemid = BitConverter.ToUInt16(buffer, offset);
                offset += 2;
                e_oeminfo = BitConverter.ToUInt16(buffer, offset);
                offset += 2;

                for (int x = 0; x < 10; x++)
                {
                    e_res2[x] = BitConverter.ToUInt16(buffer, offset);
                    offset += 2;
                }
                // After 2 magic bytes, 29 ushort fields (58 bytes) and the reserved arrays,
                // e_lfanew sits at offset 60 (0x3C) and ends the header at 64.
                e_lfanew = BitConverter.ToInt32(buffer, offset);
                offset += 4;
            }
        }
    }

    /// <summary>
    /// Decodes the 68 bytes of PE32 Windows-specific optional-header fields and reports where the
    /// data directories begin.
    /// </summary>
    public class IMAGE_COFF_OH_Wnotplus
    {
        public UInt32 Imagebase = 0;
        public UInt32 SectionAlignment = 0;
        public UInt32 FileAlignment = 0;
        public UInt16 MajorOperatingSystemVersion = 0;
        public UInt16 MinorOperatingSystemVersion = 0;
        public UInt16 MajorImageVersion = 0;
        public UInt16 MinorImageVersion = 0;
        public UInt16 MajorSubsystemVersion = 0;
        public UInt16 MinorSubsystemVersion = 0;
        public UInt32 Win32VersionValue = 0;
        public UInt32 SizeOfImage = 0;
        public UInt32 SizeOfHeaders = 0;
        public UInt32 Checksum = 0;
        public UInt16 Subsystem = 0;
        public UInt16 DllCharacteristics = 0;
        public UInt32 SizeOfStackReserve = 0;
        public UInt32 SizeofStackCommit = 0;
        public UInt32 SizeOfHeapReserve = 0;
        public UInt32 SizeOfHeapCommit = 0;
        public UInt32 LoaderFlags = 0;
        public UInt32 NumberOfRvaAndSizes = 0;
        /// <summary>
        /// Set to startOffset + 68 after a successful read; otherwise it stays 0.
        /// </summary>
        public Int32 nextOffset;

        public IMAGE_COFF_OH_Wnotplus(byte[] buffer, int LengthOfBuffer, int startOffset)
        {
            // Unlike the other records, this check is inclusive, so the 68 bytes may end exactly
            // at the buffer end.
            if (startOffset + 68 <= LengthOfBuffer)
            {
                int offset = startOffset;
                Imagebase = BitConverter.ToUInt32(buffer, offset);
                offset += 4;
                SectionAlignment = BitConverter.ToUInt32(buffer, offset);
                offset += 4;
                FileAlignment = BitConverter.ToUInt32(buffer, offset);
                offset += 4;
                MajorOperatingSystemVersion = BitConverter.ToUInt16(buffer, offset);
                offset += 2;
                MinorOperatingSystemVersion = BitConverter.ToUInt16(buffer, offset);
                offset += 2;
                MajorImageVersion = BitConverter.ToUInt16(buffer, offset);
                offset += 2;
                MinorImageVersion = BitConverter.ToUInt16(buffer, offset);
                offset += 2;
                MajorSubsystemVersion = BitConverter.ToUInt16(buffer, offset);
                offset += 2;
                MinorSubsystemVersion = BitConverter.ToUInt16(buffer, offset);
                offset += 2;
                Win32VersionValue = BitConverter.ToUInt32(buffer, offset);
                offset += 4;
                SizeOfImage = BitConverter.ToUInt32(buffer, offset);
                offset += 4;
                SizeOfHeaders = BitConverter.ToUInt32(buffer, offset);
                offset += 4;
                Checksum = BitConverter.ToUInt32(buffer, offset);
                offset += 4;
                Subsystem = BitConverter.ToUInt16(buffer, offset);
                offset += 2;
                DllCharacteristics = BitConverter.ToUInt16(buffer, offset);
                offset += 2;
                SizeOfStackReserve = BitConverter.ToUInt32(buffer, offset);
                offset += 4;
                SizeofStackCommit = BitConverter.ToUInt32(buffer, offset);
                offset += 4;
                SizeOfHeapReserve = BitConverter.ToUInt32(buffer, offset);
                offset += 4;
                SizeOfHeapCommit = BitConverter.ToUInt32(buffer, offset);
                offset += 4;
                LoaderFlags = BitConverter.ToUInt32(buffer, offset);
                offset += 4;
                // The caller uses this count as the upper bound of its data directory loop.
                NumberOfRvaAndSizes = BitConverter.ToUInt32(buffer, offset);
                offset += 4;
                nextOffset = offset;

            }
        }
    }
}
