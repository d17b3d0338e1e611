using System;

namespace PsfTooling.PeInfo
{
	/// <summary>
	/// NOTPEFORMAT uses 99 to stay clear of any added architecture values.
	/// </summary>
	public enum ExeBitType
	{
		Unknown = 0,
		x86 = 1,
		x64 = 2,
		AnyCPU = 3,
		NOTPEFORMAT = 99
	}

	public enum ExeWinType
	{
		Unknown = 0,
		Native = 1,
		Gui = 2,
		Console = 3,
		NOTPEFORMAT = 99
	}

	/// <summary>
	/// Both and External are never assigned in the manifest scanner; only None and Internal are
	/// produced.
	/// </summary>
	public enum ManifestTypes
	{
		None = 0,
		Internal = 1,
		External = 2,
		Both = 3,
	}

	public enum ManifestRunLevels
	{
		NotSpecified = 0,
		AsInvoker = 1,
		HighestAvailable = 2,
		RequireAdministrator = 3,
	}

	/// <summary>
	/// NotSpecified is 99 rather than 0 because False must be distinguishable from absent; fields
	/// of this type must be explicitly set to NotSpecified.
	/// </summary>
	public enum ManifestUIAcccesses
	{
		False = 0,
		True = 1,
		NotSpecified = 99
	}

	/// <summary>
	/// Values match the Flags field of the CLR header. 32BITPREFERRED is only meaningful together
	/// with ILONLY and without 32BITREQUIRED.
	/// </summary>
	[Flags]
	public enum COR20HEADER_FLAGS
	{
		// Characteristics.
		COMIMAGE_FLAGS_ILONLY = 0x00000001,
		COMIMAGE_FLAGS_32BITREQUIRED = 0x00000002,
		COMIMAGE_FLAGS_IL_LIBRARY = 0x00000004,
		COMIMAGE_FLAGS_STRONGNAMESIGNED = 0x00000008,
		COMIMAGE_FLAGS_NATIVE_ENTRYPOINT = 0x00000010,
		COMIMAGE_FLAGS_TRACKDEBUGDATA = 0x00010000,
		COMIMAGE_FLAGS_32BITPREFERRED = 0x00020000
	}

	[Flags]
	public enum IMAGE_CHARACTERISTICS
	{
		RELOCS_STRIPPED = 0x0001, /* This indicates that the file does not contain base relocations and must therefore be loaded at its preferred base address. If the base address is not available, the loader reports an error. The default behavior of the linker is to strip base relocations from EXEs. */
		EXECUTABLE_IMAGE = 0x0002, /* This flag is set if the file is an executable image. If it is not set, the linker failed with an unresolved symbol error.*/
		LINE_NUMS_STRIPPED = 0x0004,
		LOCAL_SYMS_STRIPPED = 0x0008,
		AGGRESSIVE_WS_TRIM = 0x0010,
		LARGE_ADDRESS_AWARE = 0x0020, /* Use of addresses greater than 2 GB is supported in WoW64*/
		RESERVED1 = 0x0040,
		BYTES_REVERSED_LO = 0x0080, /* Deprecated. The little endian numbering order of bytes no longer applies. */
		IS32BIT_MACHINE = 0x0100, /* Machine is based on a 32-bit word architecture. */
		DEBUG_STRIPPED = 0x0200, /* Debugging information is removed from the image file. */
		REMOVABLE_RUN_FROM_SWAP = 0x0400, /* If the image is on removable media, fully load it and copy it to the swap file. */
		NET_RUN_FROM_SWAP = 0x0800, /* If the image is on network media, fully load it and copy it to the swap file.*/
		SYSTEM = 0x1000, /* The image file is a system file, not a user program.*/
		DLL = 0x2000, /* This image is a dynamic link library (DLL). */
		UP_SYSTEM_ONLY = 0x4000, /* This file should be run only on a uniprocessor (single-processor) machine. */
		BYTES_REVERSED_HI = 0x8000 /* Deprecated. The big endian numbering order of bytes no longer applies.*/
	}

	/// <summary>
	/// Values are the COFF Machine field; the decimal in each comment is the same number.
	/// </summary>
	public enum IMAGE_MACHINETYPES
	{
		// ARM next generation  https://en.wikipedia.org/wiki/Surface_2
		ARM64 = 0xAA64,               // ARM64 Little-Endian  43620

		// ARM very 1st gen is ARM (32bit little endianess) https://en.wikipedia.org/wiki/Surface_(1st_gen)
		ARM = 0x01C0,               // 00448  ARM Little-Endian

		// x86 generation x64 https://en.wikipedia.org/wiki/Portable_Executable
		AMD64 = 0x8664,// x64  34404

		// x86 generation x32   https://en.wikipedia.org/wiki/Intel_80386
		I386 = 0x14c,

		/* list of "rare" IMAGE_FILE_MACHINE codes */
		AM33 = 0x1d3,  // Matsushita AM33 466
		ARMNT = 0x1c4,  // ARM Thumb-2 Little-Endian 452
		EBC = 0x0ebc, //  EFI Byte Code	3772
		IA64 = 0x200, /* Intel Itanium */ // 512
		M32R = 0x9041, /* Mitsubishi M32R little endian*/ //36929
		MIPS16 = 0x266, /* MIPS16 */
		MIPSFPU = 0x366, /* MIPS with FPU */
		MIPSFPU16 = 0x466, /* MIPS16 with FPU*/
		POWERPC = 0x1F0, /* Power PC little endian */
		POWERPCCFP = 0x1F1, /* Power PC with floating point support */
		R4000 = 0x166, // MIPS little endian	358
		SH3 = 0x1a2, // Hitachi SH3	418
		SH3DSP = 0x1a3, // Hitachi SH3 DSP	419
		SH4 = 0x1a6, // Hitachi SH4	422
		SH5 = 0x1a8, // Hitachi SH5	424
		THUMB = 0x1c2, // ARM or Thumb ("interworking")	450
		WCEMIPSV2 = 0x169, // MIPS little-endian WCE v2	361

		Unknown = 0,
	}

	/// <summary>
	/// Values of the optional header Subsystem field; only NATIVE, WINDOWS_GUI and WINDOWS_CUI are
	/// mapped to ExeWinType.
	/// </summary>
	public enum IMAGE_WINDOWS_SUBSYSTEM
	{
		UNKNOWN = 0,
		NATIVE = 1,   // Image doesn't require a subsystem.
		WINDOWS_GUI = 2,  // Image runs in the Windows GUI subsystem.
		WINDOWS_CUI = 3,  // Image runs in the Windows character subsystem.
		POSIX_CUI = 7,  // image runs in the Posix character subsystem.
		WINDOWS_CE_GUI = 9,  // image is a Windows CE subsystem.
		EFI_APPLICATION = 10,
		EFI_BOOT_SERVICE_DRIVER = 11,
		EFI_RUNTIME_DRIVER = 12,
		EFI_ROM = 13,
		XBOX = 14,
	}

	[Flags]
	public enum IMAGE_DLL_CHARACTERISTICS
	{
		RESERVED1 = 0x0001, // Reserved.
		RESERVED2 = 0x0002, // Reserved.
		RESERVED3 = 0x0004, // Reserved.
		RESERVED4 = 0x0008, // Reserved.
		DYNAMIC_BASE = 0x0040, // DLL can be relocated at load time.
		FORCE_INTEGRETY = 0x0080, // Code integrity checks are forced. 
								  // If you set this flag and a section contains only uninitialized data, 
								  // set the PointerToRawData member of IMAGE_SECTION_HEADER for that section to zero; 
								  // otherwise, the image will fail to load because the digital signature cannot be verified.
		NX_COMPAT = 0x0100, // Image is NX compatible.
		NO_ISOLATION = 0x0200, // Isolation aware, but do not isolate the image.
		NO_SEH = 0x0400, // Image does not use SEH. No SE handler may reside in this image.
		NO_BIND = 0x0800, // Do not bind this image.
		RESERVED5 = 0x1000, // Reserved.
		WDM_DRIVER = 0x2000, // Driver uses WDM model.
		TERMINAL_SERVER_AWARE = 0x8000 // Terminal Server aware.
	}
}
