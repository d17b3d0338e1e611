/*
 * Checks AnalyzedPeInfo on the running test assembly, on a ".json" path, and on files the tests
 * write themselves: text with an embedded manifest, a minimal managed image built byte by byte,
 * and a script saved as ".exe". Each written file gets a fresh GUID name in the temp folder and is
 * deleted in finally, whether the assertions pass or not.
 */
using PsfTooling.PeInfo;
using Xunit;

namespace PsfTooling.Tests
{
    public class PeInfoTests
    {
        [Fact]
        public void ManagedAnyCpuDllIsDotNetAndAnyCpu()
        {
            // The test assembly serves as a managed AnyCPU sample; it is expected to read as the
            // console subsystem and not as a native image.
            AnalyzedPeInfo info = new AnalyzedPeInfo(typeof(PeInfoTests).Assembly.Location);
            Assert.True(info.isDotNet);
            Assert.Equal(ExeBitType.AnyCPU, info.bitwin.exebittype);
            Assert.Equal(ExeWinType.Console, info.bitwin.exewintype);
            Assert.False(info.isNativeImage);
        }

        [Fact]
        public void FileThatIsNotExeOrDllIsNotPeFormat()
        {
            // A path ending in ".json" is expected to give NOTPEFORMAT and no .NET flag.
            AnalyzedPeInfo info = new AnalyzedPeInfo(typeof(PeInfoTests).Assembly.Location + ".json");
            Assert.Equal(ExeBitType.NOTPEFORMAT, info.bitwin.exebittype);
            Assert.False(info.isDotNet);
        }

        /// <summary>
        /// The unprefixed manifest and the asmv1/asmv3 prefixed form must give the same run level
        /// and UI access.
        /// </summary>
        [Theory]
        [InlineData("<assembly xmlns=\"urn:schemas-microsoft-com:asm.v1\" manifestVersion=\"1.0\"><trustInfo><security><requestedPrivileges>" +
            "<requestedExecutionLevel level=\"requireAdministrator\" uiAccess=\"true\"/></requestedPrivileges></security></trustInfo></assembly>")]
        [InlineData("<asmv1:assembly xmlns:asmv1=\"urn:schemas-microsoft-com:asm.v1\" xmlns:asmv3=\"urn:schemas-microsoft-com:asm.v3\" manifestVersion=\"1.0\">" +
            "<asmv3:trustInfo><asmv3:security><asmv3:requestedPrivileges><asmv3:requestedExecutionLevel level=\"requireAdministrator\" uiAccess=\"true\"/>" +
            "</asmv3:requestedPrivileges></asmv3:security></asmv3:trustInfo></asmv1:assembly>")]
        public void EmbeddedManifestGivesRunLevelAndUiAccess(string manifest)
        {
            string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.Guid.NewGuid().ToString() + ".exe");
            try
            {
                // Only "MZ", padding and the manifest text, with no PE headers, so the assertions
                // expect the manifest to be found in the raw bytes and counted as Internal.
                System.IO.File.WriteAllText(path, "MZ" + new string('\0', 2000) + manifest + new string('\0', 100));
                AnalyzedPeInfo info = new AnalyzedPeInfo(path);
                Assert.Equal(ManifestTypes.Internal, info.AnalyzedExeManifest.ManifestType);
                Assert.Equal(ManifestRunLevels.RequireAdministrator, info.AnalyzedExeManifest.ManifestHasElevation);
                Assert.Equal(ManifestUIAcccesses.True, info.AnalyzedExeManifest.ManifestUIAccess);
            }
            finally
            {
                System.IO.File.Delete(path);
            }
        }

        // A one-section managed image whose CLI header lies cliOffset bytes into .text (RVA 0x2000,
        // file offset 0x200), as found through the CLR data directory.
        [Theory]
        [InlineData(0x8664, true, 0, 0x1u, ExeBitType.x64)]        // x64 platform: PE32+, ILONLY, header at the section start
        [InlineData(0x14c, false, 0x48, 0x3u, ExeBitType.x86)]     // x86 platform: ILONLY and 32BITREQUIRED, header past other data
        public void ManagedImageBitnessComesFromItsCliHeader(int machine, bool pe32Plus, int cliOffset, uint flags, ExeBitType expected)
        {
            // The 0x400 bytes hold the headers below 0x200 and the .text section from 0x200; for
            // PE32+ the section header ends at 0x1B0, so nothing overlaps.
            byte[] b = new byte[0x400];
            // The optional header starts at 0x98, its data directories begin 96 (PE32) or 112
            // (PE32+) bytes in, and the section header follows the 16 directories, 0xE0 or 0xF0
            // in; e.g. x86 gives dirs 0xF8, sec 0x178 and cli 0x248.
            int opt = 0x98, dirs = opt + (pe32Plus ? 112 : 96), sec = opt + (pe32Plus ? 0xF0 : 0xE0), cli = 0x200 + cliOffset;
            // e_lfanew at 0x3C points to the "PE" signature at 0x80, so the COFF header starts at
            // 0x84 with the machine field.
            b[0] = (byte)'M'; b[1] = (byte)'Z'; b[0x3C] = 0x80; b[0x80] = (byte)'P'; b[0x81] = (byte)'E';
            System.BitConverter.GetBytes((ushort)machine).CopyTo(b, 0x84);
            b[0x86] = 1;                                                   // one section
            b[0x94] = (byte)(sec - opt);                                   // size of optional header
            b[0x96] = 0x02; b[0x97] = 0x20;                                // executable dll
            System.BitConverter.GetBytes((ushort)(pe32Plus ? 0x20B : 0x10B)).CopyTo(b, opt);
            b[opt + 68] = 3;                                               // console subsystem
            // NumberOfRvaAndSizes sits 4 bytes before the first directory.
            b[dirs - 4] = 16;                                              // number of data directories
            // Directory 14 is the CLR header; its RVA 0x2000 + cliOffset maps to file offset 0x200
            // + cliOffset through the section set below.
            System.BitConverter.GetBytes(0x2000 + cliOffset).CopyTo(b, dirs + 14 * 8);
            b[dirs + 14 * 8 + 4] = 72;
            System.Text.Encoding.ASCII.GetBytes(".text").CopyTo(b, sec);
            // Virtual size, raw size and raw pointer are all 0x200; the virtual address at offset
            // 12 is 0x2000.
            foreach (int i in new[] { 8, 16, 20 }) System.BitConverter.GetBytes(0x200).CopyTo(b, sec + i);
            System.BitConverter.GetBytes(0x2000).CopyTo(b, sec + 12);
            b[cli] = 72; b[cli + 4] = 2; b[cli + 6] = 5;                   // header size, runtime 2.5
            // Flags at offset 16: 0x1 is ILONLY and 0x2 is 32BITREQUIRED.
            System.BitConverter.GetBytes(flags).CopyTo(b, cli + 16);
            System.BitConverter.GetBytes(0x06000001).CopyTo(b, cli + 20); // entry point token
            string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.Guid.NewGuid().ToString() + ".dll");
            try
            {
                System.IO.File.WriteAllBytes(path, b);
                AnalyzedPeInfo info = new AnalyzedPeInfo(path);
                Assert.True(info.isDotNet);
                Assert.Equal(expected, info.bitwin.exebittype);
                Assert.Equal(ExeWinType.Console, info.bitwin.exewintype);
            }
            finally
            {
                System.IO.File.Delete(path);
            }
        }

        [Fact]
        public void ExeWithoutPeHeaderIsNotPeFormat()
        {
            string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.Guid.NewGuid().ToString() + ".exe");
            try
            {
                // Text with no "MZ" start under an ".exe" name, so both bit type and window type
                // are expected as NOTPEFORMAT.
                System.IO.File.WriteAllText(path, "echo this is a script, not a program");
                AnalyzedPeInfo info = new AnalyzedPeInfo(path);
                Assert.Equal(ExeBitType.NOTPEFORMAT, info.bitwin.exebittype);
                Assert.Equal(ExeWinType.NOTPEFORMAT, info.bitwin.exewintype);
            }
            finally
            {
                System.IO.File.Delete(path);
            }
        }
    }
}
