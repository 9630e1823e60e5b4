using System;

namespace EasyLink.Tests
{
    static class TestEnvironment
    {
        /// <summary>
        /// Registry.get reads the processor architecture, which Windows always sets.
        /// </summary>
        public static void Prepare()
        {
            if (Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE") == null)
                Environment.SetEnvironmentVariable("PROCESSOR_ARCHITECTURE", "AMD64");
        }
    }
}
