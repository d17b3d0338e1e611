using System;
using System.Linq;

namespace PsfTooling.PeInfo
{
    /// <summary>
    /// Unknown is zero and the default; NOTPEFORMAT is fixed at 99 so later members added before it
    /// keep it unchanged.
    /// </summary>
    public enum ExeBitType
    {
        /// <summary>
        /// Default value for an unset ExeBitType.
        /// </summary>
        Unknown,
        x86,
        x64,
        AnyCPU,
        /// <summary>
        /// Explicit 99 keeps this value apart from the real bitness kinds.
        /// </summary>
        NOTPEFORMAT = 99
    }

    /// <summary>
    /// Same layout as ExeBitType: zero is Unknown and 99 marks a file that is not PE.
    /// </summary>
    public enum ExeWinType
    {
        /// <summary>
        /// Default value for an unset ExeWinType.
        /// </summary>
        Unknown,
        Native,
        Gui,
        Console,
        /// <summary>
        /// Explicit 99 matches ExeBitType.NOTPEFORMAT.
        /// </summary>
        NOTPEFORMAT = 99
    }

    /// <summary>
    /// Zero is None, so an unset value means no manifest found.
    /// </summary>
    public enum ManifestTypes
    {
        /// <summary>
        /// Default value for an unset ManifestTypes.
        /// </summary>
        None,
        Internal,
        External,
        /// <summary>
        /// Both covers a manifest present internally and externally.
        /// </summary>
        Both,
    }
    /// <summary>
    /// Zero is NotSpecified, so an unset value is distinct from an explicit asInvoker.
    /// </summary>
    public enum ManifestRunLevels
    {
        /// <summary>
        /// Default value for an unset ManifestRunLevels.
        /// </summary>
        NotSpecified,
        AsInvoker,
        HighestAvailable,
        RequireAdministrator,
    }

    /// <summary>
    /// False is zero, so an unset value reads as false, not as NotSpecified; NotSpecified must be
    /// set on purpose.
    /// </summary>
    public enum ManifestUIAcccesses
    {
        False,
        True,
        /// <summary>
        /// Explicit 99 keeps this apart from the false and true values.
        /// </summary>
        NotSpecified = 99
    }

    // https://www.pinvoke.net/default.aspx/Enums+and+Constants/IMAGE_SUBSYSTEM.html
    public enum IMAGE_WINDOWS_SUBSYSTEM
    {
        /// <summary>
        /// IMAGE_SUBSYSTEM_UNKNOWN
        /// specifies unknown subsystem. The default is GUI because of backwards compatibility.
        /// </summary>
        UNKNOWN = 0,

        /// <summary>
        /// IMAGE_SUBSYSTEM_NATIVE
        /// specifies no subsystem required (device drivers and native system processes).
        /// </summary>
        NATIVE = 1,

        /// <summary>
        /// IMAGE_SUBSYSTEM_WINDOWS_GUI
        /// specifies Windows graphical user interface (GUI) subsystem.
        /// </summary>
        WINDOWS_GUI = 2,

        /// <summary>
        /// IMAGE_SUBSYSTEM_WINDOWS_CUI
        /// specifies Windows character-mode user interface (CUI) subsystem, or a console application.
        /// </summary>
        WINDOWS_CUI = 3,

        /// <summary>
        /// IMAGE_SUBSYSTEM_POSIX_CUI
        /// specifies Posix character-mode user interface (CUI) subsystem.
        /// </summary>
        POSIX_CUI = 7,

        /// <summary>
        /// IMAGE_SUBSYSTEM_WINDOWS_CE_GUI
        /// specifies Windows Ce.
        /// </summary>
        WINDOWS_CE_GUI = 9,

        /// <summary>
        /// IMAGE_SUBSYSTEM_EFI_APPLICATION
        /// specifies an Extensible Firmware Interface (EFI) application.
        /// </summary>
        EFI_APPLICATION = 10,

        /// <summary>
        /// IMAGE_SUBSYSTEM_EFI_BOOT_SERVICE_DRIVER
        /// specifies an Extensible Firmware Interface (EFI) driver with boot services.
        /// </summary>
        EFI_BOOT_SERVICE_DRIVER = 11,

        /// <summary>
        /// IMAGE_SUBSYSTEM_EFI_RUNTIME_DRIVER
        /// specifies an Extensible Firmware Interface (EFI) driver with run-time services.
        /// </summary>
        EFI_RUNTIME_DRIVER = 12,

        /// <summary>
        /// IMAGE_SUBSYSTEM_EFI_ROM
        /// specifies an Extensible Firmware Interface (EFI) ROM image.
        /// </summary>
        EFI_ROM = 13,

        /// <summary>
        /// IMAGE_SUBSYSTEM_XBOX
        /// specifies XBOX.
        /// </summary>
        XBOX = 14
    }

    /// <summary>
    /// Flags: values combine with bitwise OR, so one field may hold several set bits at once.
    /// </summary>
    [Flags]
    public enum IMAGE_DLL_CHARACTERISTICS
    {
        // reserved
        RESERVED1 = 0x0001,
        // reserved
        RESERVED2 = 0x0002,
        // reserved
        RESERVED3 = 0x0004,
        // reserved
        RESERVED4 = 0x0008,
        // The DLL can be relocated at load time.
        DYNAMIC_BASE = 0x0040,
        // Code integrity checks are enforced.
        FORCE_INTEGRETY = 0x0080,
        // The image is compatible with data execution prevention (DEP).
        NX_COMPAT = 0x0100,
        // The image is isolation aware, but should not be isolated.
        NO_ISOLATION = 0x0200,
        // The image does not use structured exception handling (SEH).
        NO_SEH = 0x0400,
        // Do not bind this image.
        NO_BIND = 0x0800,
        // reserved
        RESERVED5 = 0x1000,
        // A WDM driver.
        WDM_DRIVER = 0x2000,
        // Terminal Server aware.
        TERMINAL_SERVER_AWARE = 0x8000
    }

    /// <summary>
    /// Flags: values combine with bitwise OR; each member's comment sits below it.
    /// </summary>
    [Flags]
    public enum IMAGE_CHARACTERISTICS
    {
        /// <summary>
        /// Relocation info stripped from file; the comment below describes the next member.
        /// </summary>
        RELOCS_STRIPPED = 0x0001,
        // Relocation info stripped from file.
        EXECUTABLE_IMAGE = 0x0002,
        // File is executable  (i.e. no unresolved externel references).
        LINE_NUMS_STRIPPED = 0x0004,
        // Line nunbers stripped from file.
        LOCAL_SYMS_STRIPPED = 0x0008,
        // Local symbols stripped from file.
        AGGRESSIVE_WS_TRIM = 0x0010,
        // Agressively trim working set
        LARGE_ADDRESS_AWARE = 0x0020,
        // App can handle >2gb addresses
        RESERVED1 = 0x0040,
        // Use LARGE_ADDRESS_ADDRESSWARE instead.
        BYTES_REVERSED_LO = 0x0080,
        // Bytes of machine word are reversed.
        IS32BIT_MACHINE = 0x0100,
        // 32 bit word machine.
        DEBUG_STRIPPED = 0x0200,
        // Debugging info stripped from file in .DBG file
        REMOVABLE_RUN_FROM_SWAP = 0x0400,
        // If Image is on removable media, copy and run from the swap file.
        NET_RUN_FROM_SWAP = 0x0800,
        // If Image is on Net, copy and run from the swap file.
        SYSTEM = 0x1000,
        // System File.
        DLL = 0x2000,
        // File is a DLL.
        UP_SYSTEM_ONLY = 0x4000,
        // File should only be run on a UP machine.
        BYTES_REVERSED_HI = 0x8000
        // Bytes of machine word are reversed.
    }

    // https://docs.microsoft.com/en-us/windows/win32/debug/pe-format#machine-types
    public enum IMAGE_MACHINETYPES
    {
        /// <summary>
        /// Unknown
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// AM33
        /// </summary>
        AM33 = 0x1d3,
        /// <summary>
        /// AMD64
        /// </summary>
        AMD64 = 0x8664,
        /// <summary>
        /// ARM
        /// </summary>
        ARM = 0x1c0,
        /// <summary>
        /// ARMNT
        /// </summary>
        ARMNT = 0x1c4,
        /// <summary>
        /// ARM64
        /// </summary>
        ARM64 = 0xaa64,
        /// <summary>
        /// EBC
        /// </summary>
        EBC = 0xebc,
        /// <summary>
        /// I386
        /// </summary>
        I386 = 0x14c,
        /// <summary>
        /// IA64
        /// </summary>
        IA64 = 0x200,
        /// <summary>
        /// M32R
        /// </summary>
        M32R = 0x9041,
        /// <summary>
        /// MIPS16
        /// </summary>
        MIPS16 = 0x266,
        /// <summary>
        /// MIPSFPU
        /// </summary>
        MIPSFPU = 0x366,
        /// <summary>
        /// MIPSFPU16
        /// </summary>
        MIPSFPU16 = 0x466,
        /// <summary>
        /// POWERPC
        /// </summary>
        POWERPC = 0x1f0,
        /// <summary>
        /// POWERPCCFP
        /// </summary>
        POWERPCCFP = 0x1f1,
        /// <summary>
        /// R4000
        /// </summary>
        R4000 = 0x166,
        /// <summary>
        /// SH3
        /// </summary>
        SH3 = 0x1a2,
        /// <summary>
        /// SH3DSP
        /// </summary>
        SH3DSP = 0x1a3,
        /// <summary>
        /// SH4
        /// </summary>
        SH4 = 0x1a6,
        /// <summary>
        /// SH5
        /// </summary>
        SH5 = 0x1a8,
        /// <summary>
        /// THUMB
        /// </summary>
        THUMB = 0x1c2,
        /// <summary>
        /// WCEMIPSV2
        /// </summary>
        WCEMIPSV2 = 0x169,
    };

    /// <summary>
    /// Flags: the low bits and the 0x10000 and 0x20000 bits can be set together in one header
    /// value.
    /// </summary>
    [Flags]
    public enum COR20HEADER_FLAGS
    {
        /// <summary>
        /// The module contains only the CIL and thus is platform independent
        /// </summary>
        COMIMAGE_FLAGS_ILONLY = 0x00000001,
        /// <summary>
        /// The module can only be loaded into a 32bit process.
        /// </summary>
        COMIMAGE_FLAGS_32BITREQUIRED = 0x00000002,
        /// <summary>
        // Used when building an IJW image where the final entire image is either
        // 32 bit or 64 bit.
        /// </summary>
        COMIMAGE_FLAGS_IL_LIBRARY = 0x00000004,
        /// <summary>
        /// The module has a strong-name signed hash
        /// </summary>
        COMIMAGE_FLAGS_STRONGNAMESIGNED = 0x00000008,
        /// <summary>
        /// The module has an entry point that is native
        /// </summary>
        COMIMAGE_FLAGS_NATIVE_ENTRYPOINT = 0x00000010,
        /// <summary>
        /// The module contains TRACKDEBUGDATA tokens
        /// </summary>
        COMIMAGE_FLAGS_TRACKDEBUGDATA = 0x00010000,
        /// <summary>
        /// The module is bit-agnostic and can only be executed by 64bit
        /// processes, useful for JIT CPU implementations and is not supported
        /// by older Operating Systems in WoW64.
        /// </summary>
        COMIMAGE_FLAGS_32BITPREFERRED = 0x00020000
    };


}
