using System;
using System.IO;

namespace Measurements.Tests
{
    /// <summary>Writes test XML into a temporary file and removes it afterwards.</summary>
    internal sealed class TestFile : IDisposable
    {
        public string Path { get; private set; }

        public TestFile(string xml)
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(Path, xml);
        }

        public void Dispose()
        {
            if (File.Exists(Path)) File.Delete(Path);
        }
    }
}
