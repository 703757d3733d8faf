// Stand-in for the config center server, which is not available here. It holds config entries
// (group, key, value, a hash of the value, modified time) loaded from configcenter.json beside the
// assembly, and answers the requests ConfigClient sends through its public static handlers, so
// LocalSocketClient can host it in-process and the socket server stand-in can host it over TCP.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Meltalix;
using Meltalix.Core.SocketModel;

namespace Stubs.ConfigCenter
{
    public class ConfigEntry
    {
        public string Group { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
        public string ValueHash { get; set; }
        public DateTime Modified { get; set; }
    }

    public static class ConfigCenterService
    {
        public static readonly string DataFile = Path.Combine(AppContext.BaseDirectory, "configcenter.json");

        private static readonly object sync = new object();
        private static readonly List<ConfigEntry> entries = Load().ToList();

        private static IEnumerable<ConfigEntry> Load()
        {
            return File.ReadAllText(DataFile).DeserializeJsonTo<List<ConfigEntry>>().Select(e => Stamp(e, e.Value));
        }

        private static ConfigEntry Stamp(ConfigEntry entry, string value)
        {
            entry.Value = value;
            entry.ValueHash = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(value ?? "")));
            entry.Modified = DateTime.Now;
            return entry;
        }

        private static ConfigEntry Find(string group, string key)
        {
            return entries.FirstOrDefault(e => e.Group == group && e.Key == key);
        }

        /// <summary>
        /// TranID is "key/group"; an unknown entry answers success with no data.
        /// </summary>
        public static SocketResponse GetConfig(SocketRequest request)
        {
            int split = request.TranID.LastIndexOf('/');
            lock (sync)
            {
                var entry = Find(request.TranID.Substring(split + 1), request.TranID.Substring(0, split));
                return entry == null ? SocketResponse.SuccessResponse() : SocketResponse.SuccessResponse(entry);
            }
        }

        public static SocketResponse AddConfig(SocketRequest request)
        {
            var entry = request.ParseData<ConfigEntry>();
            lock (sync)
            {
                if (Find(entry.Group, entry.Key) != null)
                {
                    return SocketResponse.ErrorResponse("Config exists: " + entry.Group + "/" + entry.Key);
                }
                entries.Add(Stamp(entry, entry.Value));
                return SocketResponse.SuccessResponse();
            }
        }

        public static SocketResponse UpdateConfig(SocketRequest request)
        {
            var sent = request.ParseData<ConfigEntry>();
            lock (sync)
            {
                var entry = Find(sent.Group, sent.Key);
                if (entry == null)
                {
                    return SocketResponse.ErrorResponse("Config not found: " + sent.Group + "/" + sent.Key);
                }
                Stamp(entry, sent.Value);
                return SocketResponse.SuccessResponse();
            }
        }

        public static SocketResponse RemoveConfig(SocketRequest request)
        {
            var sent = request.ParseData<ConfigEntry>();
            lock (sync)
            {
                return entries.RemoveAll(e => e.Group == sent.Group && e.Key == sent.Key) > 0
                    ? SocketResponse.SuccessResponse()
                    : SocketResponse.ErrorResponse("Config not found: " + sent.Group + "/" + sent.Key);
            }
        }

        public static SocketResponse GetConfigGroups(SocketRequest request)
        {
            lock (sync)
            {
                return SocketResponse.SuccessResponse(entries.Select(e => e.Group).Distinct().ToList());
            }
        }

        /// <summary>
        /// TranID is the group.
        /// </summary>
        public static SocketResponse GetConfigKeysByGroup(SocketRequest request)
        {
            lock (sync)
            {
                return SocketResponse.SuccessResponse(entries.Where(e => e.Group == request.TranID).Select(e => e.Key).ToList());
            }
        }

        /// <summary>
        /// Reloads the group named in TranID from the data file.
        /// </summary>
        public static SocketResponse UpdateCache(SocketRequest request)
        {
            var fresh = Load().Where(e => e.Group == request.TranID).ToList();
            lock (sync)
            {
                foreach (var loaded in fresh)
                {
                    var entry = Find(loaded.Group, loaded.Key);
                    if (entry == null)
                    {
                        entries.Add(loaded);
                    }
                    else if (entry.Value != loaded.Value)
                    {
                        Stamp(entry, loaded.Value);
                    }
                }
            }
            return SocketResponse.SuccessResponse();
        }

        /// <summary>
        /// TranID lists "group,key,hash;" per entry the client holds; Data answers "group,key;" for
        /// each held entry whose value hash is now different.
        /// </summary>
        public static SocketResponse CheckUpdates(SocketRequest request)
        {
            var changed = new StringBuilder();
            lock (sync)
            {
                foreach (var item in request.TranID.Split(';', StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] parts = item.Split(',');
                    var entry = parts.Length == 3 ? Find(parts[0], parts[1]) : null;
                    if (entry != null && entry.ValueHash != parts[2])
                    {
                        changed.Append(entry.Group).Append(',').Append(entry.Key).Append(';');
                    }
                }
            }
            return new SocketResponse { Data = changed.ToString() };
        }
    }
}
