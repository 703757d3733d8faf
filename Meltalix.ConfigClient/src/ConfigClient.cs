/*
 * Keeps one process-wide client that fetches config entries from the config server over a socket
 * client and holds them in a concurrent local cache. Reads go through Get, which returns a cached
 * entry when present and otherwise calls GetConfig; GetConfig and successful add, update and
 * remove calls write the result back into the cache. A background loop started by the constructor
 * sends the group, key and hash of every cached entry in a CheckUpdates request. The reply arrives
 * in _socketClient_RequestCompleted, which refetches each reported entry and then raises the
 * GroupNotifier of each changed group once. The constructor must build the socket client and
 * attach the handler before the loop starts, so no reply is missed.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using System.Configuration;
using System.Threading;
using System.Net.Sockets;
using System.Collections;
using System.Threading.Tasks;
using Meltalix.ServiceCenter.SocketClient;
using Meltalix.ServiceCenter.SocketClient.Config;
using Meltalix.Core.SocketModel;

namespace Meltalix.ConfigClient
{
    public class ConfigClient
    {
        static LogHelper log = LogHelper.GetLogger(typeof(ConfigClient));

        /// <summary>
        /// Guards only the creation of the singleton.
        /// </summary>
        private static object _lock = new object();
        private readonly object _requestLock = new object();

        /// <summary>
        /// Read and written both by callers and by the polling task.
        /// </summary>
        private ConcurrentDictionary<string, ConfigEntity> _localCache;
        private SocketClient _socketClient;
        /// <summary>
        /// Maps group name to GroupNotifier; NotifyMe writes under a lock on this table, and the
        /// reply handler reads it without one.
        /// </summary>
        private Hashtable _groupNotifiers;
        /// <summary>
        /// Milliseconds between checks, set once in the constructor.
        /// </summary>
        private int _configCheckFrequency = 0;

        #region Singleton
        private static ConfigClient _default;

        public static ConfigClient Instance
        {
            get
            {
                // The outer check skips the lock once the instance exists; the inner check stops
                // two threads that both saw null from each creating a client.
                if (_default == null)
                {
                    lock (_lock)
                    {
                        if (_default == null)
                        {
                            _default = new ConfigClient();
                        }
                    }
                }

                return _default;
            }
        }

        private ConfigClient()
        {
            _localCache = new ConcurrentDictionary<string, ConfigEntity>();
            _groupNotifiers = new Hashtable();
            InitialSocketClient();

            // Replies to the asynchronous Request calls from the poller come back through this
            // event.
            this._socketClient.RequestCompleted += new EventHandler<SocketResponseEventArgs>(_socketClient_RequestCompleted);

            // A missing or non-integer setting makes TryParse fail, and the interval falls back to
            // 60000; a setting of "0" parses and makes the loop poll with no pause.
            if (!int.TryParse(ConfigurationManager.AppSettings[Common.Config_ConfigCheckFrequency], out this._configCheckFrequency))
            {
                _configCheckFrequency = Common.Default_CheckFrequency;
            }
            // The loop never returns, so this task runs for the life of the process.
            Task.Factory.StartNew(() => CacheUpdater());
        }

        private void InitialSocketClient()
        {
            // The socket settings come from the "ConfigServer" entry of the service center client
            // section.
            SocketServerElement config = ServiceCenterClientSection.Instance.SocketServers.Get(Common.Server_ConfigServer);
            SocketClientSettings setting = new SocketClientSettings(config.Address, config.Port, config.MaxSimultaneousConnectOps, config.MaxConnections, config.ReceivePrefixLength, config.SendPrefixLength, config.BufferSize, config.RetryTimes, config.LocalClass);

            // An empty LocalClass selects the remote client; any other value selects the local
            // one.
            if (String.IsNullOrWhiteSpace(setting.LocalClass))
            {
              this._socketClient=  new RemoteSocketClient(setting);
            }
            else
            {
                this._socketClient = new LocalSocketClient(setting);
            }
        }

        private void _socketClient_RequestCompleted(object sender, SocketResponseEventArgs e)
        {
            switch (e.Response.Method)
            {
                // Replies to this method are ignored.
                case Common.Method_GetConfigUpdates:
                    break;
                case Common.Method_CheckUpdates:
                    {
                        // Only successful replies are processed; a failed status is dropped
                        // without a log, and empty data on success logs the warning below.
                        if (e.Response.Status == (int)SocketResponseStatusEnum.Success)
                        {
                            HashSet<string> updatedGroups = new HashSet<string>();
                            string data = e.Response.Data;

                            if (!string.IsNullOrEmpty(data))
                            {
                                // The reply lists changed entries as "group,key" separated by ";":
                                // "db,conn;web,port" yields two entries, and an entry without
                                // exactly two fields is skipped.
                                string[] updatedConfigs = data.Split(Common.StringSplit_Config.ToArray(), StringSplitOptions.RemoveEmptyEntries);

                                foreach (string config in updatedConfigs)
                                {
                                    string[] configParts = config.Split(Common.StringSplit_Word.ToArray(), StringSplitOptions.RemoveEmptyEntries);

                                    if (configParts.Length == 2)
                                    {
                                        string group = configParts[0];
                                        string key = configParts[1];

                                        // Refetches synchronously, which also refreshes the cache;
                                        // a null result leaves the old cached entry in place.
                                        ConfigEntity c = GetConfig(group, key);

                                        // Null when the key was deleted on the server.
                                        log.DebugFormat("Config changed:{0}", c);

                                        // The set keeps each group once, so a group with several
                                        // changed keys is notified a single time.
                                        if (updatedGroups.Contains(group) == false)
                                        {
                                            updatedGroups.Add(group);
                                        }
                                    }
                                }

                                // Notifications run only after every entry is refetched, so
                                // handlers read new values; groups with no subscriber are skipped.
                                foreach (string group in updatedGroups)
                                {
                                    if (_groupNotifiers.ContainsKey(group))
                                    {
                                        (_groupNotifiers[group] as GroupNotifier).OnConfigUpdated();
                                    }
                                }
                            }
                            else
                            {
                                log.WarnFormat("Get config updates failed:{0}", e.Response);
                            }
                        }
                    }
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Creates the group's notifier on first use under the table lock, then subscribes the
        /// handler; adding the same handler twice makes it run twice.
        /// </summary>
        public void NotifyMe(string group, EventHandler<ConfigUpdateEventArgs> handler)
        {
            if (_groupNotifiers.ContainsKey(group) == false)
            {
                lock (_groupNotifiers)
                {
                    if (_groupNotifiers.ContainsKey(group) == false)
                    {
                        _groupNotifiers[group] = new GroupNotifier(group, this);
                    }
                }
            }

            (_groupNotifiers[group] as GroupNotifier).ConfigUpdated += handler;
        }

        /// <summary>
        /// To get config from server
        /// </summary>
        public ConfigEntity Get(string group, string key)
        {
            ConfigEntity c = null;

            string cacheKey = GetCacheKey(group, key);

            if (_localCache.ContainsKey(cacheKey))
            {
                c = _localCache[cacheKey];
            }
            else
            {
                c = GetConfig(group, key);
            }

            return c;
        }

        /// <param name="useLocalCache">if set to true, please make sure you are registered a listener to get updated notification.</param>
        public ConfigEntity Get(string group, string key, bool useLocalCache)
        {
            ConfigEntity c = null;

            string cacheKey = GetCacheKey(group, key);

            if (useLocalCache && _localCache.ContainsKey(cacheKey))
            {
                c = _localCache[cacheKey];
            }
            else
            {
                c = GetConfig(group, key);
            }          

            return c;
        }

        /// <summary>
        /// Returns null when the entry does not exist.
        /// </summary>
        public string GetValue(string group, string key)
        {
            string value = null;

            ConfigEntity c = Get(group, key);

            if(c!=null)
            {
                value = c.Value;
            }

            return value;
        }

        #region Typed API
        /// <summary>
        /// A missing, empty or whitespace value gives default(T); anything else is read as JSON.
        /// </summary>
        public T Get<T>(string group, string key)
        {
            T value=default(T);
            string sValue = GetValue(group, key);
            if (!string.IsNullOrWhiteSpace(sValue))
            {
                value = SerializationService.DeserializeJsonTo<T>(sValue);
            }
            
            return value;
        }

        /// <summary>
        /// Missing entries and unparsable values both give 0; the long and double versions below
        /// work the same way.
        /// </summary>
        public int GetValueInt(string group, string key)
        {
            int value = 0;
            ConfigEntity c = Get(group, key);
            if (c != null)
            {
                value = c.GetValueInt();
            }

            return value;
        }

        public long GetValueLong(string group, string key)
        {
            long value = 0;
            ConfigEntity c = Get(group, key);

            if (c != null)
            {
                value = c.GetValueLong();
            }
            
            return value;
        }

        public double GetValueDouble(string group, string key)
        {
            double value = 0;
            ConfigEntity c = Get(group, key);

            if (c != null)
            {
                value = c.GetValueDouble();
            }
            
            return value;
        }

        #endregion


        /// <summary>
        /// The TranID carries the combined key, so group "db" and key "conn" send "conn/db"; a
        /// non-null parsed entry is written to the cache.
        /// </summary>
        public ConfigEntity GetConfig(string group, string key)
        {

            SocketRequest request = new SocketRequest();
            request.TranID = Common.MakeCombinedKey(group, key);
            request.Method = Common.Method_GetConfig;

            //get result and return it
            SocketResponse response= _socketClient.RequestSync(request);
            ConfigEntity config = response.ParseData<ConfigEntity>();

            UpdateLocalCache(config);

            return config;
        }

        /// <summary>
        /// The cached copy has no ValueHash, so the next check sends its hash field empty.
        /// </summary>
        public bool AddConfig(string group, string key, string value)
        {
            ConfigEntity config = new ConfigEntity();
            config.Group = group;
            config.Key = key;
            config.Value = value;

            SocketRequest request = new SocketRequest();
            request.Method = Common.Method_AddConfig;
            request.SetData(config);
            SocketResponse response = _socketClient.RequestSync(request);
            if (response.IsSuccess)
            {
                UpdateLocalCache(config);
            }
            return response.IsSuccess;
        }

        public bool UpdateConfig(string group, string key, string value)
        {
            ConfigEntity config = new ConfigEntity();
            config.Group = group;
            config.Key = key;
            config.Value = value;

            SocketRequest request = new Meltalix.Core.SocketModel.SocketRequest();
            request.Method = Common.Method_UpdateConfig;
            request.SetData(config);

            SocketResponse response = _socketClient.RequestSync(request);
            if (response.IsSuccess)
            {
                UpdateLocalCache(config);
            }
            return response.IsSuccess;
        }

        /// <summary>
        /// The cache entry is dropped only after the server confirms the removal.
        /// </summary>
        public bool RemoveConfig(string group, string key)
        {
            ConfigEntity config = new ConfigEntity();
            config.Group = group;
            config.Key = key;

            SocketRequest request = new SocketRequest();
            request.Method = Common.Method_RemoveConfig;
            request.SetData(config);

            SocketResponse response = _socketClient.RequestSync(request);
            if (response.IsSuccess)
            {
                RemoveLocalCache(group,key);
            }
            return response.IsSuccess;
        }

        /// <summary>
        /// On failure the error is logged and an empty list is returned.
        /// </summary>
        public List<string> GetGroups()
        {
            List<string> groups = new List<string>();

            SocketRequest request = new Meltalix.Core.SocketModel.SocketRequest();
            request.Method = Common.Method_GetConfigGroups;

            //get result and return it
            SocketResponse response = _socketClient.RequestSync(request);

            if (response.Status == (int)SocketResponseStatusEnum.Success)
            {
                groups = response.ParseData<List<string>>();
            }
            else
            {
                log.ErrorFormat("Get config groups failed {0}", response);
            }

            return groups;
        }

        /// <summary>
        /// The group name travels in the TranID; failure logs and returns an empty list.
        /// </summary>
        public List<string> GetKeysByGroup(string group)
        {
            List<string> configs = new List<string>();
            SocketRequest request = new Meltalix.Core.SocketModel.SocketRequest();
            request.TranID = group;
            request.Method = Common.Method_GetConfigKeysByGroup;

            //get result and return it
            SocketResponse response = _socketClient.RequestSync(request);

            if (response.Status == (int)SocketResponseStatusEnum.Success)
            {
                configs = response.ParseData<List<string>>();
            }
            else
            {
                log.ErrorFormat("Get config groups failed {0}", response);
            }
            return configs;
        }
          
        /// <summary>
        /// Sent without waiting; a reply for this method, if one comes, has no case in the reply
        /// handler.
        /// </summary>
        public void UpdateCache(string group)
        {
            SocketRequest request = new Meltalix.Core.SocketModel.SocketRequest();
            request.Method = Common.Method_UpdateCache;
            request.TranID = group;

            //no response
            _socketClient.Request(request);
        }

        /// <summary>
        /// One request lists the keys, then each key is read through Get, so cached keys cost no
        /// request when useLocalCache is true; a key listed twice makes Dictionary.Add throw.
        /// </summary>
        public Dictionary<string, ConfigEntity> GetByGroup(string group, bool useLocalCache=true)
        {
            Dictionary<string, ConfigEntity> configs = new Dictionary<string, ConfigEntity>();
            List<string> keys = GetKeysByGroup(group);
            foreach (string key in keys)
            {
                configs.Add(key,Get(group, key,useLocalCache));
            }
                
            return configs;
        }


        /// <summary>
        /// Group and key are joined with the "," of the check request, which neither may hold, so
        /// group "a_b" with key "c" and group "a" with key "b_c" stay apart.
        /// </summary>
        private string GetCacheKey(string group, string key)
        {
            // Group "db" with key "conn" gives "ConfigServer_db,conn".
            return string.Format("{0}_{1}{2}{3}", Common.Server_ConfigServer, group, Common.StringSplit_Word, key);
        }

        /// <summary>
        /// Null results are ignored, and an existing entry for the same group and key is
        /// overwritten.
        /// </summary>
        private void UpdateLocalCache(ConfigEntity config)
        {
            if (config != null)
            {
                string cacheKey = GetCacheKey(config.Group,config.Key);
                _localCache[cacheKey] = config;
            }
        }

        private void RemoveLocalCache(string group, string key)
        {
            string cacheKey = GetCacheKey(group, key);
            // Removing a key that is not cached does nothing.
            _localCache.TryRemove(cacheKey, out _);              
        }

        /// <summary>
        /// Each round builds "group,key,hash;" for every cached entry, for example "db,conn,h1;",
        /// and sends it without waiting; changes come back through the reply handler.
        /// </summary>
        private void CacheUpdater()
        {
            while (true)
            {
                try
                {
                    // No request is sent while the cache is empty.
                    if (_localCache.Count > 0)
                    {
                        StringBuilder tranIdBuilder = new StringBuilder();

                        // Values returns a snapshot, so entries cached meanwhile are checked in
                        // the next round.
                        foreach (ConfigEntity config in _localCache.Values)
                        {
                            tranIdBuilder.Append(config.Group).Append(Common.StringSplit_Word);
                            tranIdBuilder.Append(config.Key).Append(Common.StringSplit_Word);
                            tranIdBuilder.Append(config.ValueHash).Append(Common.StringSplit_Config);
                        }

                        SocketRequest request = new Meltalix.Core.SocketModel.SocketRequest();
                        request.Method = Common.Method_CheckUpdates;
                        request.TranID = tranIdBuilder.ToString();
                        _socketClient.Request(request);
                    }
                }
                catch (System.Exception ex)
                {
                    // Logging instead of throwing keeps the loop alive after a failed round.
                    log.Error(ex);
                }

                // The pause sits outside the try, so it follows every round, failed or not.
                Thread.Sleep(_configCheckFrequency);
            }
        }
    }
}
