/*
 * Resolves a configured cache client name to an ICacheClient implementation type and creates
 * instances of it, reusing one instance per name unless a fresh one is requested. At construction
 * it decides once whether settings come from the application's appSettings, with keys prefixed
 * "CacheClient.", or from ConfigClient's "CacheClient" group, and every later lookup follows that
 * choice. Create resolves a blank or omitted name to the configured default, GetClientType maps
 * the name to a type, and GetInstance builds the object with the same source flag as its
 * constructor argument.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Meltalix.Cache.Client
{
    /// <summary>
    /// 缓存客户端工厂
    /// </summary>
    public class CacheClientFactory
    {
        /// <summary>
        /// Shared instances keyed by the resolved client name, so Create() and Create with the
        /// default name explicitly return the same object.
        /// </summary>
        private ConcurrentDictionary<string, ICacheClient> _cachedInstances = new ConcurrentDictionary<string, ICacheClient>();

        /// <summary>
        /// Serializes creation of shared instances only; reads go straight to the concurrent
        /// dictionary.
        /// </summary>
        private readonly object _lockObj = new object();
        public const string CONFIG_GROUP_CacheClient = "CacheClient";
        //缓存客户端标识
        public const string CONFIG_KEY_DefaultClient = "DefaultClient";

        public const string APPCONFIG_PREFIX = "CacheClient.";
        private static readonly LogHelper log = LogHelper.GetLogger(typeof(CacheClientFactory));
        /// <summary>
        /// Initialized after the static log field above, so the constructor can already log through
        /// it.
        /// </summary>
        private static CacheClientFactory instance = new CacheClientFactory();
        /// <summary>
        /// Set once in the constructor and never changed, so a later appSettings change has no
        /// effect until the process restarts.
        /// </summary>
        private bool loadConfigFromAppSetting = false;
        private CacheClientFactory()
        {
            loadConfigFromAppSetting = IsLoadConfigFromAppSetting();
            log.DebugFormat("Load cache settings from AppConfig: {0}", loadConfigFromAppSetting);
        }
        public static CacheClientFactory Instance
        {
            get { return instance; }
        }
        private void ConfigUpdated(object sender, ConfigClient.ConfigUpdateEventArgs e)
        {
            if (e.Group == CONFIG_GROUP_CacheClient)
            {
            }
        }

        private bool IsLoadConfigFromAppSetting()
        {
            // For example, a non-empty "CacheClient.DefaultClient" app setting switches all
            // lookups to appSettings, and an empty or missing one leaves them on ConfigClient.
            var v = System.Configuration.ConfigurationManager.AppSettings.Get(APPCONFIG_PREFIX + CONFIG_KEY_DefaultClient);
            return !string.IsNullOrEmpty(v);
        }

        private String getDefaultClient()
        {
            return loadConfigFromAppSetting ? System.Configuration.ConfigurationManager.AppSettings.Get(APPCONFIG_PREFIX + CONFIG_KEY_DefaultClient) : ConfigClient.ConfigClient.Instance.GetValue(CONFIG_GROUP_CacheClient, CONFIG_KEY_DefaultClient);
        }

        private String getClientType(String client)
        {
            // The client name is itself the key, e.g. name "main" reads app setting
            // "CacheClient.main" or key "main" in the "CacheClient" group; the value is a type
            // name.
            return loadConfigFromAppSetting ? System.Configuration.ConfigurationManager.AppSettings.Get(APPCONFIG_PREFIX + client) : ConfigClient.ConfigClient.Instance.GetValue(CONFIG_GROUP_CacheClient, client);
        }

        /// <summary>
        /// 获取绑定的类型，如果找不到或未实现ICacheClient接口，则返回null
        /// </summary>
        /// <param name="client"></param>
        /// <returns></returns>
        private Type GetClientType(string client = null)
        {
            if (string.IsNullOrWhiteSpace(client))
            {
                client = getDefaultClient();
            }
            var typeName = getClientType(client);
            if (string.IsNullOrEmpty(typeName))
            {
                log.ErrorFormat("Please make sure the key {1} has been configured in {0}", CONFIG_GROUP_CacheClient, client);
                return null;
            }
            // Type.GetType needs an assembly-qualified name for types outside the calling assembly
            // and mscorlib, otherwise it returns null.
            Type imp = Type.GetType(typeName);
            if (imp == null)
            {
                log.ErrorFormat("Cannot find class {0}!", typeName);
                return null;
            }
            if (!Common.IsImplementInterface(imp, typeof(ICacheClient)))
            { 
                log.ErrorFormat("Class {0} did not implement ICacheClient!", typeName);
                return null;
            }
            return imp;
        }

        /// <summary>
        /// With newInstance false the result is stored and shared; with true a new object is built
        /// each call and never cached, so its owner is responsible for it.
        /// </summary>
        private ICacheClient GetInstance(string client, bool newInstance = false)
        {
            ICacheClient cacheClient = null;
            if (string.IsNullOrWhiteSpace(client))
            {
                client = getDefaultClient();
            }
            if (!newInstance)
            {
                if (!TryGetInstance(client, out cacheClient))
                {
                    // Double-checked: the second TryGetInstance inside the lock stops two threads
                    // that both missed the cache from each creating and storing an instance for
                    // the same name.
                    lock (_lockObj)
                    {
                        if (!TryGetInstance(client, out cacheClient))
                        {
                            // The resolved type must have a public constructor taking a single
                            // bool, which receives whether settings come from appSettings.
                            cacheClient = (ICacheClient)Activator.CreateInstance(GetClientType(client), loadConfigFromAppSetting);
                            _cachedInstances[client] = cacheClient;
                        }
                    }
                }
            }
            else
            {
                cacheClient = (ICacheClient)Activator.CreateInstance(GetClientType(client), loadConfigFromAppSetting);
            }
            return cacheClient;
        }

        private bool TryGetInstance(string client, out ICacheClient cacheClient)
        {
            return _cachedInstances.TryGetValue(client, out cacheClient);
        }

        public ICacheClient Create(bool newInstance = false)
        {
            return Create(getDefaultClient(), newInstance);
        }
        public ICacheClient Create(string client, bool newInstance = false)
        {
            return this.GetInstance(client, newInstance);
        }
    }
}
