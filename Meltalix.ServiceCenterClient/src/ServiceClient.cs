/*
 * Holds one SocketClient per configuration key, each created on first use from the "SocketClient"
 * config group and refreshed when that group changes. The indexer builds a missing client through
 * InitFromConfig, choosing a LocalSocketClient when LocalClass has text and a RemoteSocketClient
 * otherwise. The private constructor subscribes ConfigUpdated, which re-reads each cached key and
 * calls RenewConfig on the existing client, so a client never switches between local and remote
 * after creation. Instance exposes the shared default.
 */
using Meltalix.ConfigClient;
using Meltalix.ServiceCenter.SocketClient;
using Meltalix.ServiceCenter.SocketClient.Config;
using System.Collections.Concurrent;

namespace Meltalix.ServiceCenterClient
{
    /// <summary>
    /// 服务客户端, 服务客户端的默认使用单体实现，可适用于在一般使用场景中, 需手动创建的实例可以直接通过Init方法来调用实现
    /// </summary>
    public class ServiceClient
    {
        /// <summary>
        /// 服务客户端配置在配置中心的配置组
        /// </summary>
        private const string Config_Group = "SocketClient";

        private ConcurrentDictionary<string, SocketClient> clientDict;

        public static ServiceClient Instance { get { return defaultInstance; } }
        /// <summary>
        /// Creating this instance runs the constructor, which registers for config updates as soon
        /// as the type is first used.
        /// </summary>
        private static ServiceClient defaultInstance = new ServiceClient();

        private void ConfigUpdated(object sender, ConfigUpdateEventArgs e)
        {
            if (e.Group == Config_Group)
            {
                foreach (var key in clientDict.Keys)
                {
                    var config = ConfigClient.ConfigClient.Instance.Get(Config_Group, key, true);
                    var val = config.ParseValue<SocketClientSettings>();
                    // The existing object is renewed in place, so callers holding a reference see
                    // the new settings.
                    clientDict[key].RenewConfig(val);
                }
            }
        }

        private SocketClient InitFromConfig(string key)
        {
            var config = ConfigClient.ConfigClient.Instance.Get(Config_Group, key, true);
            var val = config.ParseValue<SocketClientSettings>();
            // A LocalClass of only spaces counts as empty, giving a remote client.
            if (!string.IsNullOrWhiteSpace(val.LocalClass))
            {
                return new LocalSocketClient(val);
            }
            else
            {
                return new RemoteSocketClient(val);
            }
        }

        private ServiceClient()
        {
            clientDict = new ConcurrentDictionary<string, SocketClient>();
            ConfigClient.ConfigClient.Instance.NotifyMe(Config_Group, ConfigUpdated);
        }

        public SocketClient this[string name]
        {
            get
            {
                // Double-checked locking: the inner check stops two threads from building two
                // clients for one name; if InitFromConfig throws, nothing is stored and the next
                // access tries again.
                if (!clientDict.ContainsKey(name))
                {
                    lock (clientDict)
                    {
                        if (!clientDict.ContainsKey(name))
                        {
                            clientDict[name] = InitFromConfig(name);
                        }
                    }
                }
                return clientDict[name];
            }
        }



    }
}
