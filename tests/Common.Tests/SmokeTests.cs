using Xunit;

namespace Common.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void Md5()
        {
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", NewC.Get_MD5("abc", false));
        }
    }
}
