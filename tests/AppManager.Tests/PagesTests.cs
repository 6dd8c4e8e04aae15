/*
 * Tests view-model logic without a server. The column comparers of the statistics page order rows
 * by the parsed value of the chosen column. The licenses view model sorts its items, either
 * switching or keeping the direction. The offline maps view model hides deleted maps and searches
 * by collection name. Small fake services return fixed data and throw on any member a test should
 * not reach.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LorreLio.AppServer.ServiceModel.DataLayer;
using LorreLio.AppServer.ServiceModel.Services;
using Microsoft.WindowsAzure.Storage.Core.Util;
using Prism.Events;
using SolbeTo.Services;
using SolbeTo.Statistics;
using SolbeTo.ViewModels;
using TellaZo.DataLayer.Model;
using Xunit;

namespace AppManager.Tests
{
    public class PagesTests
    {
        /// <summary>
        /// The comparers are non-generic IComparer, so the rows go through ArrayList.Sort; the key
        /// of each row is returned in sorted order.
        /// </summary>
        private static List<string> SortedBy(IComparer comparer, Func<DataChangesStatisticsItem, string> key, params DataChangesStatisticsItem[] rows)
        {
            var list = new ArrayList(rows);
            list.Sort(comparer);
            return list.Cast<DataChangesStatisticsItem>().Select(key).ToList();
        }

        [Fact]
        public void IntComparer_orders_the_sorted_column_as_numbers()
        {
            // As strings "10" would sort before "9"; a numeric compare puts nine first. The
            // Changes values would give the opposite order, so the result shows that only the
            // named column is used.
            var order = SortedBy(new IntComparer(nameof(DataChangesStatisticsItem.Uploads), ListSortDirection.Ascending), r => r.UploadedBy,
                new DataChangesStatisticsItem { UploadedBy = "ten", Uploads = "10", Changes = "1" },
                new DataChangesStatisticsItem { UploadedBy = "nine", Uploads = "9", Changes = "50" });

            Assert.Equal(new[] { "nine", "ten" }, order);
        }

        [Fact]
        public void DoubleComparer_sorts_descending_when_the_column_is_descending()
        {
            // Average is Changes / Uploads: 7/2 = 3.5, 41/4 = 10.25 and 9/1 = 9, so descending
            // gives 10.25, 9, 3.5.
            var order = SortedBy(new DoubleComparer(nameof(DataChangesStatisticsItem.Average), ListSortDirection.Descending), r => r.Average.ToString(System.Globalization.CultureInfo.InvariantCulture),
                new DataChangesStatisticsItem { Uploads = "2", Changes = "7" },
                new DataChangesStatisticsItem { Uploads = "4", Changes = "41" },
                new DataChangesStatisticsItem { Uploads = "1", Changes = "9" });

            Assert.Equal(new[] { "10.25", "9", "3.5" }, order);
        }

        private static LicensesViewModel Licenses(params string[] deviceIds)
        {
            // Without access the refresh that the constructor starts returns before any server call.
            var vm = new LicensesViewModel(null, null, new EventAggregator(), null, null, new NoAccessUsers());
            // Items are set directly, with no load from a service.
            vm.Items = deviceIds.Select(d => new LicensesViewModel.LicenseItemViewModel { DeviceId = d }).ToList();
            return vm;
        }

        [Fact]
        public void Licenses_sort_toggles_the_direction_and_keeps_the_column()
        {
            var vm = Licenses("b", "c", "a");

            // With the toggle flag set, the passed Ascending is flipped to Descending, which is
            // both returned and stored with the column.
            var direction = vm.SortItems(nameof(LicensesViewModel.LicenseItemViewModel.DeviceId), ListSortDirection.Ascending, true);

            Assert.Equal(ListSortDirection.Descending, direction);
            Assert.Equal(new[] { "c", "b", "a" }, vm.Items.Select(i => i.DeviceId));
            Assert.Equal("DeviceId", vm.SortColumn);
            Assert.Equal(ListSortDirection.Descending, vm.SortDirection);
        }

        [Fact]
        public void Licenses_resort_after_a_reload_keeps_the_stored_direction()
        {
            var vm = Licenses("b", "c", "a");

            // Without the toggle the given direction is kept, as when items are sorted again after
            // a reload.
            var direction = vm.SortItems("DeviceId", ListSortDirection.Ascending, false);

            Assert.Equal(ListSortDirection.Ascending, direction);
            Assert.Equal(new[] { "a", "b", "c" }, vm.Items.Select(i => i.DeviceId));
        }

        [Fact]
        public void OfflineMaps_search_finds_maps_by_their_local_collection_name_and_hides_deleted_ones()
        {
            var maps = new FixedMaps(
                new OfflineMap { MapUuid = "1", CollId = 1, MapName = "North" },
                new OfflineMap { MapUuid = "2", CollId = 2, MapName = "South" },
                new OfflineMap { MapUuid = "3", CollId = 2, MapName = "Old", Deleted = true });
            var vm = new OfflineMapsViewModel(maps, null, new FixedCollections(), new RecordingLog());
            // Navigating loads the maps; the deleted one is left out, so two remain.
            vm.OnNavigatedTo(null);
            Assert.Equal(2, vm.Maps.Count);

            // The lower-case term matches the collection name "The Arboretum", so only the live
            // map of collection 2 is found, while the deleted "Old" stays hidden.
            vm.SearchString = "arboretum";
            vm.SearchCommand.Execute();

            Assert.Equal(new[] { "South" }, vm.Maps.Select(m => m.Map.MapName));
        }

        private class FixedCollections : ICollectionService
        {
            public Task<List<Collection>> GetAllCollectionsAsync() => Task.FromResult(new List<Collection>
            {
                new Collection { CollID = 1, CollName = "Main garden" },
                new Collection { CollID = 2, CollName = "The Arboretum" }
            });
        }

        /// <summary>
        /// Only the map list is served; the upload, register, delete and rename members throw, so
        /// any call to them fails the test.
        /// </summary>
        private class FixedMaps : IOfflineMapsService
        {
            private readonly List<OfflineMap> _maps;

            public FixedMaps(params OfflineMap[] maps) => _maps = maps.ToList();

            public Task<List<OfflineMap>> GetOffLineMapsAsync() => Task.FromResult(_maps);

            public Task<string> SendMapToCloud(string path, bool isPublicData, IProgress<StorageProgress> progress, CancellationToken token) => throw new NotSupportedException();

            public Task<bool> RegisterNewMapWithTheCloud(string originalFileName, string cloudFileName, int collectionId, string description, long fileSize, string attr, string attrExt, string attrUrl, bool isPublic) => throw new NotSupportedException();

            public Task<bool> DeleteMap(string mapUuid) => throw new NotSupportedException();

            public Task<bool> RenameMap(OfflineMap selectedMap, string newName) => throw new NotSupportedException();
        }

        /// <summary>
        /// Only IsUserAllowed answers, with false, which makes the licenses refresh stop early;
        /// every other member throws.
        /// </summary>
        private class NoAccessUsers : IUsersService
        {
            public bool IsUserAllowed() => false;

            public Task<List<Personnel>> GetAllUsersAsync() => throw new NotSupportedException();

            public Task<Personnel> GetUserByPerInitAsync(string persInit) => throw new NotSupportedException();

            public List<CustomerUser> GetHandheldUserList(int customerId) => throw new NotSupportedException();

            public bool IsUserAllowedDataImport(string logonInit, int collectionId) => throw new NotSupportedException();

            public bool IsUserAdmin() => throw new NotSupportedException();

            public bool HasAccountsRole() => throw new NotSupportedException();

            public string GetPersInitFromLogonInit(string user) => throw new NotSupportedException();
        }
    }
}
