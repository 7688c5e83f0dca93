using Xunit;

namespace VucemDLL.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void Placeholder() { Assert.True(true); }
    }
}
