using System.Diagnostics;
using nsEyesRaccoon;
using Xunit;

namespace nsRaccoonTests
{
    /// <summary>mEyesTest, on its own so that its pause runs beside the other tests.</summary>
    public class cEyesRaccoonTests
    {
        [Fact]
        public void TestAnswersZeroAfterItsPause()
        {
            var cvWatch = Stopwatch.StartNew();
            Assert.Equal("0", new cEyesRaccoon().mEyesTest("1", "2", "3", "4"));
            Assert.True(cvWatch.Elapsed.TotalSeconds >= 89);
        }
    }
}
