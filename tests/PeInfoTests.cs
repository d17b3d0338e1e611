using PsfTooling.PeInfo;
using Xunit;

namespace PsfTooling.Tests
{
    public class PeInfoTests
    {
        [Fact]
        public void ManagedAnyCpuDllIsDotNetAndAnyCpu()
        {
            AnalyzedPeInfo info = new AnalyzedPeInfo(typeof(PeInfoTests).Assembly.Location);
            Assert.True(info.isDotNet);
            Assert.Equal(ExeBitType.AnyCPU, info.bitwin.exebittype);
            Assert.Equal(ExeWinType.Console, info.bitwin.exewintype);
            Assert.False(info.isNativeImage);
        }

        [Fact]
        public void FileThatIsNotExeOrDllIsNotPeFormat()
        {
            AnalyzedPeInfo info = new AnalyzedPeInfo(typeof(PeInfoTests).Assembly.Location + ".json");
            Assert.Equal(ExeBitType.NOTPEFORMAT, info.bitwin.exebittype);
            Assert.False(info.isDotNet);
        }

        [Fact]
        public void EmbeddedManifestGivesRunLevelAndUiAccess()
        {
            string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.Guid.NewGuid().ToString() + ".exe");
            try
            {
                System.IO.File.WriteAllText(path, "MZ" + new string('\0', 2000) +
                    "<assembly xmlns=\"urn:schemas-microsoft-com:asm.v1\" manifestVersion=\"1.0\"><trustInfo><security><requestedPrivileges>" +
                    "<requestedExecutionLevel level=\"requireAdministrator\" uiAccess=\"true\"/></requestedPrivileges></security></trustInfo></assembly>" +
                    new string('\0', 100));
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

        [Fact]
        public void ExeWithoutPeHeaderIsNotPeFormat()
        {
            string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.Guid.NewGuid().ToString() + ".exe");
            try
            {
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
