/*
 * Implements the ICacheClient contract on top of StackExchange.Redis. It keeps string or JSON
 * values under keys, reads them back, deletes them, and keeps numeric counters. One
 * ConnectionMultiplexer is built lazily from a configuration string; the constructors take that
 * string from the config center, app settings or the caller. Typed reads and writes go through
 * SerializationService JSON. Counters are changed by a server-side Lua script, so each seed-or-add
 * step runs atomically.
 */
using StackExchange.Redis;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Meltalix.ConfigClient;
using Meltalix.Cache.Client;

namespace Meltalix.Cache.ClientRedis
{
    public class StackExchangeRedisClient : ICacheClient
    {
        /// <summary>
        /// Used both as the config-center group and, joined with the key by a dot, as the
        /// app-setting name.
        /// </summary>
        private const string CONFIG_GROUP = "RedisClient";
        private const string CONFIG_KEY_ConnectionConfiguration = "ConnectionConfiguration";



        /// <summary>
        /// Connection string handed to ConnectionMultiplexer.Connect when the lazy connection is
        /// first read.
        /// </summary>
        private string _configuration;

        public StackExchangeRedisClient()
            : this(ConfigClient.ConfigClient.Instance.GetValue(CONFIG_GROUP, CONFIG_KEY_ConnectionConfiguration))

        {
            
        }

        /// <summary>
        /// Defers connecting until Connection or Client is first read. A default Lazy runs its
        /// factory once even under concurrent access, so all callers share one multiplexer.
        /// </summary>
        private Lazy<ConnectionMultiplexer> lazyConnection;

        public ConnectionMultiplexer Connection { get { return lazyConnection.Value; } }

        /// <summary>
        /// Each access asks the multiplexer for its default database; nothing is cached here.
        /// </summary>
        public IDatabase Client { get { return Connection.GetDatabase();} }


        /// <summary>
        /// Used by CacheClientFactory: the connection configuration comes from app setting
        /// "RedisClient.ConnectionConfiguration" when the factory reads app settings, else from the
        /// config center as in the parameterless constructor.
        /// </summary>
        public StackExchangeRedisClient(bool loadConfigFromAppSetting)
            : this(loadConfigFromAppSetting
                  ? System.Configuration.ConfigurationManager.AppSettings[CONFIG_GROUP + "." + CONFIG_KEY_ConnectionConfiguration]
                  : ConfigClient.ConfigClient.Instance.GetValue(CONFIG_GROUP, CONFIG_KEY_ConnectionConfiguration))
        {
        }

        /// <summary>
        /// Cached master server, filled once by GetServer and reused for the object's lifetime.
        /// </summary>
        private IServer _server;
        private object _serverLock = new object();
        /// <summary>
        /// Only stores the configuration and builds the lazy factory; no network work happens until
        /// Connection is used.
        /// </summary>
        public StackExchangeRedisClient(string configuration)
        {
            _configuration = configuration;
            lazyConnection = new Lazy<ConnectionMultiplexer>(() =>
            {
                return ConnectionMultiplexer.Connect(_configuration);
            });
        }


        /// <summary>
        /// Uses double-checked locking, so the endpoint scan runs at most once after it first
        /// succeeds. Only connected, non-replica endpoints count. Zero or two or more such
        /// endpoints throw, and nothing is cached, so a later call scans again.
        /// </summary>
        protected IServer GetServer(ConnectionMultiplexer muxer)
        {
            if (_server == null)
            {
                lock (_serverLock)
                {
                    if (_server == null)
                    {
                        var endpoints = muxer.GetEndPoints();
                        IServer master = null;
                        foreach (var endpoint in endpoints)
                        {
                            var server = muxer.GetServer(endpoint);
                            if (server.IsSlave || !server.IsConnected) continue;
                            if (master != null) throw new InvalidOperationException(
                                "Requires exactly one master endpoint (found "
                                + server.EndPoint+ " and "+master.EndPoint+")");
                            master = server;
                        }
                        if (master == null) throw new InvalidOperationException(
                            "Requires exactly one master endpoint (found none)");

                        _server = master;
                    }
                }
            }
            return _server;
        }
        public void FlushAll()
        {
            // Flushes a database through the single master server found by GetServer, so it throws
            // when there is not exactly one connected master.
            GetServer(Connection).FlushDatabase();

        }

        /// <summary>
        /// Issues one StringGet per key rather than a batch. Missing keys map to null, and a
        /// repeated key just overwrites its own entry.
        /// </summary>
        public IDictionary<string, object> Get(IEnumerable<string> keys)
        {
            var result=new Dictionary<string, object>();
            foreach (var k in keys)
            {
                var v = Get(k);
                result[k] = v;
            }
            return result;
        }

        /// <summary>
        /// Returns the RedisValue boxed as object, or null when the key is absent. Callers that
        /// compare the result to null rely on this.
        /// </summary>
        public object Get(string key)
        {
            var lvalue = Client.StringGet(key);
            if (lvalue.HasValue && !lvalue.IsNull)
            {
                return lvalue;
            }
            return null;
        }
        /// <summary>
        /// Reading d.Result inside the continuation rethrows any failure of the Redis call, wrapped
        /// by the task.
        /// </summary>
        public Task<object> GetAsync(string key)
        {
           return Client.StringGetAsync(key).ContinueWith(d =>
           {
               if (d.Result.HasValue)
               {
                   return (object)d.Result;
               }
               return null;
           });
            
        }

        public Task<T> GetAsync<T>(string key)
        {
            // Appending "" turns the boxed RedisValue into its string form before JSON
            // deserialization; a missing key yields default(T).
            return GetAsync(key).ContinueWith<T>(d =>
            {
                if (d.Result == null)
                {
                    return default(T);
                }
                return SerializationService.DeserializeJsonTo<T>(d.Result + "");
            }
              );
        }


        /// <summary>
        /// Synchronous twin of GetAsync&lt;T&gt;. It reads the raw value through Get and parses its
        /// string form as JSON.
        /// </summary>
        public T Get<T>(string key)
        {
            var lvalue = Get(key);
            if (lvalue == null)
            {
                return default(T);
            }
            return SerializationService.DeserializeJsonTo<T>(lvalue + "");
        }


        /// <summary>
        /// Reports true only when Get found a value; value is null on every false return.
        /// </summary>
        public bool TryGet(string key, out object value)
        {
            var lvalue = Get(key);
            if (lvalue != null)
            {
                value = lvalue;
                return true;
            }
            value = null;
            return false;
        }

        public bool Remove(string key)
        {
            return Client.KeyDelete(key);
        }
        /// <summary>
        /// Set writes always, Add only if the key is absent, Replace only if present. Any other
        /// mode falls back to an unconditional write.
        /// </summary>
        private When Parse(StoreMode mode)
        {
            switch (mode)
            {
                case StoreMode.Set:
                    return When.Always;
                case StoreMode.Add:
                    return When.NotExists;
                case StoreMode.Replace:
                    return When.Exists;
                default:
                    return When.Always;
            }
        }


        public bool Store(StoreMode mode, string key, string value)
        {

            // Returns false when the When condition blocks the write, for example Add on a key
            // that already exists.
            return Client.StringSet(key, value, when: Parse(mode));

        }

        public bool Store(StoreMode mode, string key, string value, DateTime expiresAt)
        {
            // Until turns the absolute time into a span measured from the local clock; a time not
            // in the future throws before Redis is called.
            return Store(mode, key, value, Until(expiresAt));

        }

        public bool Store(StoreMode mode, string key, string value, TimeSpan validFor)
        {

            
            return Client.StringSet(key, value, validFor, when: Parse(mode));
        }

        /// <summary>
        /// The JSON text written here is what Get&lt;T&gt; and GetAsync&lt;T&gt; later deserialize.
        /// </summary>
        public bool Store<T>(StoreMode mode, string key, T value)
        {
            return Store(mode, key, SerializationService.SerializationToJson(value));
        }

        public bool Store<T>(StoreMode mode, string key, T value, DateTime expiresAt)
        {
            return Store(mode, key, SerializationService.SerializationToJson(value), expiresAt);
        }

        public bool Store<T>(StoreMode mode, string key, T value, TimeSpan validFor)
        {
            return Store(mode, key, SerializationService.SerializationToJson(value), validFor);
        }

        public void Dispose()
        {
            // Skips disposal when no connection was ever made, so disposing never opens one.
            if (lazyConnection.IsValueCreated)
            {
                lazyConnection.Value.Dispose();
            }
        }
        /// <summary>
        /// Seeds a missing counter with defaultValue, else adds delta (a decrement stops at 0);
        /// a given expiry is set on the counter in the same step.
        /// </summary>
        private const string CounterScript = @"
if redis.call('EXISTS', KEYS[1]) == 0 then
    redis.call('SET', KEYS[1], ARGV[1])
else
    local v = redis.call('INCRBY', KEYS[1], ARGV[2])
    if v < 0 then redis.call('SET', KEYS[1], 0, 'KEEPTTL') end
end
if tonumber(ARGV[3]) > 0 then redis.call('PEXPIRE', KEYS[1], ARGV[3]) end
return redis.call('GET', KEYS[1])";

        /// <summary>
        /// Sends the key as KEYS[1], with ARGV[1] the seed, ARGV[2] the signed delta and ARGV[3]
        /// the expiry in milliseconds. A zero or negative expiry leaves any existing TTL alone. For
        /// example, seeding 5 on a missing key returns 5, and a later decrement by 7 makes INCRBY
        /// give -2, which the script resets to 0. The GET reply is parsed as ulong.
        /// </summary>
        private ulong Count(string key, ulong defaultValue, long delta, TimeSpan validFor)
        {
            var result = Client.ScriptEvaluate(CounterScript, new RedisKey[] { key },
                new RedisValue[] { defaultValue, delta, (long)validFor.TotalMilliseconds });
            return ulong.Parse((string)result);
        }

        /// <summary>
        /// Reads DateTime.Now, so expiresAt is taken as local time. Ten minutes ahead gives about a
        /// 10-minute span.
        /// </summary>
        private static TimeSpan Until(DateTime expiresAt)
        {
            if (expiresAt <= DateTime.Now)
            {
                throw new ArgumentException("expiresAt must after submit time");
            }
            return expiresAt - DateTime.Now;
        }

        public ulong Increment(string key, ulong defaultValue, ulong delta)
        {
            // TimeSpan.Zero becomes 0 ms, which tells the script not to touch the key's expiry.
            return Count(key, defaultValue, (long)delta, TimeSpan.Zero);
        }

        public ulong Increment(string key, ulong defaultValue, ulong delta, DateTime expiresAt)
        {
            return Count(key, defaultValue, (long)delta, Until(expiresAt));
        }

        public ulong Increment(string key, ulong defaultValue, ulong delta, TimeSpan validFor)
        {
            return Count(key, defaultValue, (long)delta, validFor);
        }

        public ulong Decrement(string key, ulong defaultValue, ulong delta)
        {
            // The delta is negated here; the script clamps the stored result at 0, so a counter
            // never goes below zero.
            return Count(key, defaultValue, -(long)delta, TimeSpan.Zero);
        }

        public ulong Decrement(string key, ulong defaultValue, ulong delta, DateTime expiresAt)
        {
            return Count(key, defaultValue, -(long)delta, Until(expiresAt));
        }

        public ulong Decrement(string key, ulong defaultValue, ulong delta, TimeSpan validFor)
        {
            return Count(key, defaultValue, -(long)delta, validFor);
        }
    }
}
