using System;
using System.IO;
using EasyLink.Information;
using Xunit;

namespace EasyLink.Tests
{
    /// <summary>
    /// Settings and factory reset, as App and the settings windows call them.
    /// The registry is Mono's file store here.
    /// </summary>
    [Collection("Settings")]
    public class CoreTests : IDisposable
    {
        private readonly string dataTop = Path.Combine(Path.GetTempPath(), "el-core-" + Guid.NewGuid().ToString("N"));

        public CoreTests()
        {
            TestEnvironment.Prepare();
        }

        public void Dispose()
        {
            EasyLink.Information.Customization.set("companyhomepage", null);
            if (Directory.Exists(dataTop)) Directory.Delete(dataTop, true);
        }

        [Fact]
        public void InfoGet_TakesCustomizationOverRegistryOverDefault()
        {
            Assert.Equal("register@instruments.example", Info.get("companyregisteremail"));

            Info.set(Info.COMPANYHOMEPAGE, "http://registry.example", Info.TYPE.USER);
            Assert.Equal("http://registry.example", Info.get(Info.COMPANYHOMEPAGE));

            EasyLink.Information.Customization.set(Info.COMPANYHOMEPAGE, "http://customized.example");
            Assert.Equal("http://customized.example", Info.get(Info.COMPANYHOMEPAGE));

            Assert.Equal("fallback", Info.get("nosuchsetting", "fallback"));
        }

        [Fact]
        public void FactoryReset_RemovesDataFoldersAndClearsFlag()
        {
            Directories.SetDataTopDir(dataTop);
            string[] removed = { Directories.get("earlierdbdir"), Directories.get("dseriedir"), Directories.get("datatempdir") };
            string kept = Directories.get("datafactorydir");
            foreach (string dir in removed) Directory.CreateDirectory(dir);
            Directory.CreateDirectory(kept);
            FactoryReset.FactoryResetNextStart = true;

            FactoryReset.DoFactoryReset();

            foreach (string dir in removed) Assert.False(Directory.Exists(dir), dir);
            Assert.True(Directory.Exists(kept));
            Assert.False(FactoryReset.FactoryResetNextStart);
        }
    }
}
