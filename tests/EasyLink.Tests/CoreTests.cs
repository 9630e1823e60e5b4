/*
 * Tests the settings lookup, the compiled startup page, the factory reset and moving the data
 * folder, calling Info, Customization, Directories and FactoryReset the way the application does.
 * Each test instance makes its own temporary data folder in the constructor. Dispose sets the two
 * customization entries the tests touch back to null, reloads the directory table and then deletes
 * the folder. The Settings collection stops these tests from running in parallel with the others
 * in it, because they all change static settings.
 */
using System;
using System.Collections;
using System.IO;
using System.Resources;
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
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder; the N
        /// format gives the GUID without hyphens.
        /// </summary>
        private readonly string dataTop = Path.Combine(Path.GetTempPath(), "el-core-" + Guid.NewGuid().ToString("N"));

        public CoreTests()
        {
            TestEnvironment.Prepare();
            Directory.CreateDirectory(dataTop);
        }

        public void Dispose()
        {
            EasyLink.Information.Customization.set("companyhomepage", null);
            EasyLink.Information.Customization.set(Directories.DATATOPDIR, null);
            // The reload comes after both entries are set back, so the directory table is rebuilt
            // before its folder is deleted on the next line.
            Directories.ReLoadRunTimeData();
            if (Directory.Exists(dataTop)) Directory.Delete(dataTop, true);
        }

        [Fact]
        public void InfoGet_TakesCustomizationOverRegistryOverDefault()
        {
            Assert.Equal("register@instruments.example", Info.get("companyregisteremail"));

            // Written with the USER type, which the test name calls the registry level; no
            // customization entry exists yet, so this value must come back.
            Info.set(Info.COMPANYHOMEPAGE, "http://registry.example", Info.TYPE.USER);
            Assert.Equal("http://registry.example", Info.get(Info.COMPANYHOMEPAGE));

            EasyLink.Information.Customization.set(Info.COMPANYHOMEPAGE, "http://customized.example");
            // A customization entry for the same key must win over the value written just above.
            Assert.Equal("http://customized.example", Info.get(Info.COMPANYHOMEPAGE));

            // A key with no entry anywhere returns the second argument.
            Assert.Equal("fallback", Info.get("nosuchsetting", "fallback"));
        }

        [Fact]
        public void StartupPage_IsCompiledWhereAppXamlNamesIt()
        {
            // App.xaml: StartupUri="MainWindow.xaml", resolved against the program's root.
            var names = new System.Collections.Generic.List<string>();
            // WPF compiles each XAML page into the assembly's <name>.g.resources under a
            // lower-cased .baml key, so MainWindow.xaml must appear as mainwindow.baml.
            using (Stream s = typeof(Info).Assembly.GetManifestResourceStream("EasyLink.g.resources"))
            using (var reader = new ResourceReader(s))
                foreach (DictionaryEntry entry in reader) names.Add((string)entry.Key);

            Assert.Contains("mainwindow.baml", names);
        }

        [Fact]
        public void FactoryReset_RemovesDataFoldersAndClearsFlag()
        {
            // Every Directories.get below must resolve under the temp folder, so the reload
            // follows the new top folder before any path is read.
            Directories.SetDataTopDir(dataTop);
            Directories.ReLoadRunTimeData();
            string[] removed = { Directories.get("earlierdbdir"), Directories.get("dseriedir"), Directories.get("datatempdir"), Directories.get("flatnesstemplatedir") };
            string kept = Directories.get("datafactorydir");
            string shipped = Path.Combine(Directories.get("flatnesstemplatedefaultdir"), "default.xls");
            foreach (string dir in removed) Directory.CreateDirectory(dir);
            Directory.CreateDirectory(kept);
            // The shipped template must exist before the reset, so the later check shows the reset
            // kept it; the path is the failure message.
            Assert.True(File.Exists(shipped), shipped);
            FactoryReset.FactoryResetNextStart = true;

            FactoryReset.DoFactoryReset();

            foreach (string dir in removed) Assert.False(Directory.Exists(dir), dir);
            Assert.True(Directory.Exists(kept));
            Assert.True(File.Exists(shipped));
            // The flag set before the reset must be cleared by the reset itself.
            Assert.False(FactoryReset.FactoryResetNextStart);
        }

        [Fact]
        public void CustomizeIniDataDir_LastsThroughTheReload()
        {
            // What Extra.Customization.Init does for a "datadir=" line naming a folder, and at its
            // end (Init itself also reaches App.SetLanguage, which needs WPF).
            Directories.SetDataTopDir(dataTop);
            Directories.ReLoadRunTimeData();

            // After the reload, Info reports the new top folder under the DATATOPDIR key, and the
            // template and D-series folders are built from it.
            Assert.Equal(dataTop, Info.get(Directories.DATATOPDIR));
            Assert.Equal(Path.Combine(dataTop, "template"), Directories.get("templatedir"));
            Assert.StartsWith(dataTop, Directories.get("dseriedir"));
        }
    }
}
