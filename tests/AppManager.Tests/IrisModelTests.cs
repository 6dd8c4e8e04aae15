/*
 * Checks the change tracking of Iris row objects: a row built inside a SuspendChangeTracking scope
 * starts unchanged, one built outside starts changed until AcceptChanges is called, and later
 * edits mark either one as changed again, including an edit inside a nested StringDate.
 */
using TellaZo.DataLayer;
using TellaZo.DataLayer.Model;
using TellaZo.DataLayer2.Utils;
using Xunit;

namespace AppManager.Tests
{
    public class IrisModelTests
    {
        [Fact]
        public void RowsLoadedUnderSuspendedTrackingStartUnchanged()
        {
            CollItem item;
            using (new SuspendChangeTracking())
            {
                item = new CollItem { ItemID = 1, PlaceRef = "Row 1", StatusDate = new StringDate("2024") };
            }

            Assert.False(item.IsChanged);

            item.StatusDate.DateString = "2025";
            Assert.True(item.IsChanged);

            var other = new CollItem { ItemID = 2 };
            Assert.True(other.IsChanged);
            other.AcceptChanges();
            Assert.False(other.IsChanged);
            other.PlaceRef = "Row 2";
            Assert.True(other.IsChanged);
        }
    }
}
