/*
 * Saves a user-defined shaft tolerance through ShaftTolerances.SaveUserToleranceToRegistry,
 * reloads the table and checks the entry. It then deletes the entry in a finally block, so the
 * shared tolerance table ends without it even if an assert fails.
 */
using System.Linq;
using Measurements.Shaft;
using Xunit;

namespace Measurements.Tests
{
    public class ShaftTolerancesTests
    {
        [Fact]
        public void UserTolerance_SavedToRegistry_LoadsAndDeletes()
        {
            const string name = "measurements-tests tolerance";
            // Counted before saving; the table is expected to hold six entries that are not
            // user-defined.
            int presets = ShaftTolerances.ToleranceTable.Count(t => !t.IsUserDefined);
            try
            {
                ShaftTolerances.SaveUserToleranceToRegistry(new ShaftToleranceSetting(name, 0.0005, 0.05, true));
                ShaftTolerances.LoadUserTolerances();

                ShaftToleranceSetting loaded = ShaftTolerances.ToleranceTable.Last(t => t.Name == name);
                Assert.True(loaded.IsUserDefined);
                Assert.Equal(0.0005, loaded.Tolerances.AngularTolerance);
                Assert.Equal(0.05, loaded.Tolerances.OffsetTolerance);
                Assert.Equal(6, presets);
            }
            finally
            {
                ShaftTolerances.DeleteUserTolerance(name);
                // The second delete targets a name that is already gone, and the test passes only
                // if that call does not throw.
                ShaftTolerances.DeleteUserTolerance(name);
            }

            Assert.DoesNotContain(ShaftTolerances.ToleranceTable, t => t.Name == name);
            // Reloading after the delete shows the setting was removed from storage, not only from
            // the in-memory table.
            ShaftTolerances.LoadUserTolerances();
            Assert.DoesNotContain(ShaftTolerances.ToleranceTable, t => t.Name == name);
        }
    }
}
