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
    }
}
