using TabletHost;
using TelsaVia.Pages;
using Xunit;

namespace TelsaVia.Tests
{
    public class AppTests
    {
        [Fact]
        public void FirstPageIsLoginOnlyWithStoragePermission()
        {
            Run.App("Storage");
            Assert.IsType<Login>(Tablet.Shown);
            Run.App("");
            Assert.IsType<ForcePermission>(Tablet.Shown);
        }
    }
}
