/*
 * Tests the shell's view models without a window: logon checks, how the connection dialog builds
 * and saves strings, and side-bar navigation. RecordingRegionManager only records each navigation
 * request as a region and target pair, which the navigation test reads back.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Prism.Events;
using Prism.Regions;
using SolbeTo.Properties;
using SolbeTo.ViewModels;
using Xunit;

namespace AppManager.Tests
{
    internal class RecordingRegionManager : IRegionManager
    {
        /// <summary>
        /// Holds the requests in call order.
        /// </summary>
        public List<(string Region, string Target)> Requests { get; } = new List<(string, string)>();

        public void RequestNavigate(string regionName, string target, NavigationParameters parameters = null)
        {
            Requests.Add((regionName, target));
        }

        public void RequestNavigate(string regionName, Uri target, NavigationParameters parameters = null)
        {
            // A Uri target is stored by its original text, so a page named by string or by Uri
            // records the same pair.
            Requests.Add((regionName, target.OriginalString));
        }
    }

    public class ShellTests
    {
        private static LogonDialogViewModel Logon(string user, string pin)
        {
            return new LogonDialogViewModel(null, new EventAggregator()) { User = user, Password = pin };
        }

        [Fact]
        public void LogonValidatesUserAndNumericPin()
        {
            var vm = Logon("ABC", "1234");
            vm.ValidateLocally();
            Assert.True(vm.IsValid);
            Assert.Empty(vm.ErrorMessage);
        }

        [Fact]
        public void LogonRejectsMissingUser()
        {
            // A user made only of whitespace counts as missing.
            var vm = Logon(" ", "1234");
            vm.ValidateLocally();
            Assert.False(vm.IsValid);
            Assert.Equal(Resources.LogonUserRequired, vm.ErrorMessage);
        }

        [Fact]
        public void LogonRejectsPastedPinWithLetters()
        {
            // A PIN containing a letter fails with the PIN message, not the user message.
            var vm = Logon("ABC", "12a4");
            vm.ValidateLocally();
            Assert.False(vm.IsValid);
            Assert.Equal(Resources.InvalidPincode, vm.ErrorMessage);
        }

        private static ConnectionStringDialogViewModel Connection()
        {
            return new ConnectionStringDialogViewModel { Server = "db.example", Database = "Iris", UserId = "iris", Password = "secret" };
        }

        [Fact]
        public void ConnectionStringForSqlServerUsesTheSqlLogin()
        {
            // By default the string holds the server, the database and the SQL login, in that
            // order.
            var cs = Connection().BuildConnectionString();
            Assert.Equal("Data Source=db.example;Initial Catalog=Iris;User ID=iris;Password=secret", cs);
        }

        [Fact]
        public void ConnectionStringForSqlAzureIsEncrypted()
        {
            var vm = Connection();
            // Choosing the Azure type adds encryption and keeps the SQL login.
            vm.SqlAzureType = true;
            vm.SqlServer = false;
            Assert.Contains("Encrypt=True", vm.BuildConnectionString());
            Assert.Contains("User ID=iris", vm.BuildConnectionString());
        }

        [Fact]
        public void ConnectionStringWithIntegratedSecurityHasNoSqlLogin()
        {
            var vm = Connection();
            // Integrated security replaces the user and password keys.
            vm.UseIntegratedSecurity = true;
            Assert.Equal("Data Source=db.example;Initial Catalog=Iris;Integrated Security=True", vm.BuildConnectionString());
        }

        [Fact]
        public void CustomConnectionStringIsTakenAsTyped()
        {
            var vm = Connection();
            vm.SqlServer = false;
            // A custom string overrides the other fields and comes back unchanged.
            vm.UseCustomConnectionString = true;
            vm.CustomConnectionString = "Data Source=other;Initial Catalog=Garden;Integrated Security=True";
            Assert.Equal(vm.CustomConnectionString, vm.BuildConnectionString());
        }

        [Fact]
        public async Task SaveOfAnUnusableConnectionStringFailsWithItsReason()
        {
            var vm = Connection();
            vm.UseCustomConnectionString = true;
            vm.CustomConnectionString = "no such keyword=1";
            // An unknown keyword makes Save return false with a message, and the busy flag is
            // cleared after the failure.
            Assert.False(await vm.Save());
            Assert.False(string.IsNullOrEmpty(vm.ErrorMessage));
            Assert.False(vm.IsBusy);
        }

        [Fact]
        public void SideBarNavigatesTheContentRegionToThePage()
        {
            var regions = new RecordingRegionManager();
            var vm = new MainWindowViewModel(regions, null, null, null, null, new EventAggregator());
            vm.NavigateCommand.Execute("Licenses");
            // Assert.Single also checks that the command made exactly one request.
            Assert.Equal(("ContentRegion", "Licenses"), Assert.Single(regions.Requests));
        }
    }
}
