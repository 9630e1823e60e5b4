using System;
using EasyLink.Extra;
using EasyLink.Information;
using Microsoft.Win32;
using Xunit;

namespace EasyLink.Tests
{
    // The settings live in one store (under Mono, the registry's file store), so these tests run
    // one at a time.
    [Collection("Settings")]
    public class SettingsTests : IDisposable
    {
        public SettingsTests() { TestEnvironment.Prepare(); }

        public void Dispose() { DeleteUserValues("licensenumber"); }

        // Takes the values a test stored back out of the user's settings store (the registry).
        internal static void DeleteUserValues(params string[] names)
        {
            using (RegistryKey k = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\PriviBex\\EasyLink3\\RegData", true))
            {
                if (k == null) return;
                foreach (string n in names) k.DeleteValue(n, false);
            }
        }

        // The registration window's Validate button saves the number only through LicenseNumber.Save.
        [Fact]
        public void ValidateRefusesAnInvalidLicenceNumberAndKeepsTheStoredOne()
        {
            Info.set("licensenumber", "kept");
            string typed = "12 34 56 78";

            Assert.False(LicenseNumber.Check(ref typed));
            Assert.False(LicenseNumber.Save("12 34 56 78"));
            Assert.Equal("kept", Info.get("licensenumber"));
        }
    }
}
