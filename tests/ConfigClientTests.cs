/*
 * xUnit tests of ConfigClient.Instance against the config center service. Each test works in its
 * own GUID-suffixed group, so it starts from entries it made itself. ChangeOnServer writes
 * straight into ConfigCenterService's static entries, and the tests read those through the client
 * to show which calls use the client's cache and which go to the server.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Meltalix.ConfigClient;
using Meltalix.Core.SocketModel;
using Stubs.ConfigCenter;
using Xunit;

namespace Backend.Tests
{
    public class ConfigClientTests
    {
        private static ConfigClient Client
        {
            get { return ConfigClient.Instance; }
        }

        /// <summary>Changes a value on the server as another client would.</summary>
        internal static void ChangeOnServer(string group, string key, string value)
        {
            // UpdateConfig reads only the request's data, and it fails for a group/key the server
            // doesn't hold. So ChangeOnServer needs an entry that already exists.
            var request = new SocketRequest();
            request.SetData(new ConfigEntry { Group = group, Key = key, Value = value });
            Assert.True(ConfigCenterService.UpdateConfig(request).IsSuccess);
        }

        [Fact]
        public void ReadsValuesInEveryForm()
        {
            string group = "ReadTest" + Guid.NewGuid().ToString("N");
            Assert.True(Client.AddConfig(group, "Int", "42"));
            Assert.True(Client.AddConfig(group, "Double", "2.5"));
            Assert.True(Client.AddConfig(group, "Json", "{\"a\":\"b\"}"));

            Assert.Equal("42", Client.Get(group, "Int").Value);
            Assert.Equal("42", Client.GetValue(group, "Int"));
            Assert.Equal(42, Client.GetValueInt(group, "Int"));
            Assert.Equal(42L, Client.GetValueLong(group, "Int"));
            Assert.Equal(2.5, Client.GetValueDouble(group, "Double"));
            var culture = CultureInfo.CurrentCulture;
            // de-DE uses a comma as its decimal separator. Reading "2.5" as 2.5 under it shows the
            // value is not parsed with the current culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(2.5, Client.GetValueDouble(group, "Double"));
            }
            finally
            {
                // Restores the culture in finally, so a failed assert doesn't leave de-DE on this
                // thread for later tests.
                CultureInfo.CurrentCulture = culture;
            }
            Assert.Equal("b", Client.Get<Dictionary<string, string>>(group, "Json")["a"]);
            Assert.Null(Client.GetValue(group, "Missing"));
            // A value that is not a number gives 0 rather than throwing.
            Assert.Equal(0, Client.GetValueInt(group, "Json"));

            ChangeOnServer(group, "Int", "43");
            // Get with true answers the value the client already holds, 42. Get with false and
            // GetConfig ask the server and see 43.
            Assert.Equal("42", Client.Get(group, "Int", true).Value);
            Assert.Equal("43", Client.Get(group, "Int", false).Value);
            Assert.Equal("43", Client.GetConfig(group, "Int").Value);
        }

        [Fact]
        public void WritesFollowTheServersAnswer()
        {
            string group = "WriteTest" + Guid.NewGuid().ToString("N");
            Assert.True(Client.AddConfig(group, "Key", "one"));
            // Each write answers what the server answered. A duplicate add, an update of an
            // unknown key and a second remove all give false.
            Assert.False(Client.AddConfig(group, "Key", "two"));
            Assert.Equal("one", Client.GetValue(group, "Key"));

            Assert.True(Client.UpdateConfig(group, "Key", "three"));
            Assert.Equal("three", Client.GetValue(group, "Key"));
            Assert.False(Client.UpdateConfig(group, "Other", "x"));
            Assert.Null(Client.GetValue(group, "Other"));

            Assert.True(Client.RemoveConfig(group, "Key"));
            Assert.Null(Client.GetValue(group, "Key"));
            Assert.False(Client.RemoveConfig(group, "Key"));
        }

        [Fact]
        public void ListsGroupsAndKeys()
        {
            string group = "ListTest" + Guid.NewGuid().ToString("N");
            Client.AddConfig(group, "A", "1");
            Client.AddConfig(group, "B", "2");

            Assert.Contains(group, Client.GetGroups());
            // AuthCenter comes from the server's data file, not from this test.
            Assert.Contains("AuthCenter", Client.GetGroups());
            // The keys come back in the order they were added.
            Assert.Equal(new[] { "A", "B" }, Client.GetKeysByGroup(group));
            var byGroup = Client.GetByGroup(group, false);
            Assert.Equal("2", byGroup["B"].Value);
            Assert.Empty(Client.GetKeysByGroup(group + "-none"));
        }

        [Fact]
        public void NotifyMeFiresAfterTheValueChangesOnTheServer()
        {
            string group = "NotifyTest" + Guid.NewGuid().ToString("N");
            Client.AddConfig(group, "Key", "before");
            // Reads the entry first so that the client holds its value and hash before
            // subscribing.
            Client.GetConfig(group, "Key");
            var notified = new ManualResetEventSlim();
            string notifiedGroup = null;
            Client.NotifyMe(group, (s, e) => { notifiedGroup = e.Group; notified.Set(); });
            // Settles the hash the client holds after its own write before the change under test.
            Thread.Sleep(1000);
            notified.Reset();

            ChangeOnServer(group, "Key", "after");

            // Waits up to five seconds for the callback raised by the server-side change.
            Assert.True(notified.Wait(5000));
            Assert.Equal(group, notifiedGroup);
            Assert.Equal("after", Client.Get(group, "Key", true).Value);
        }

        [Fact]
        public void UpdateCacheReloadsTheGroupFromTheServersDataFile()
        {
            // The server now differs from its data file. UpdateCache reloads the Flowcraft group
            // from that file, and the wait passes once the file's value "Flowcraft" is read back.
            // This also leaves the entry as the file has it for other tests.
            ChangeOnServer("Flowcraft", "WorkFlowAppKey", "Changed");
            Client.UpdateCache("Flowcraft");
            Assert.True(TestSupport.Eventually(() => Client.GetConfig("Flowcraft", "WorkFlowAppKey").Value == "Flowcraft"));
        }
    }
}
