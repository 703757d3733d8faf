/*
 * Wraps one ICacheClient behind a process-wide singleton with get, set, add, remove and expiry
 * helpers. It starts on the factory's shared default client and, when most write calls throw,
 * calls Renew to switch to a freshly created private client and retries the call once on it. Renew
 * swaps the field under a lock and disposes only clients it created itself, never the shared one.
 * Plain Get swallows errors and returns null, while the typed reads, Exists and GetAndTouch let
 * exceptions through without renewing.
 */
using System;
using System.Threading.Tasks;

namespace Meltalix.Cache.Client
{
    public class MemcachedClient
    {
        private static readonly LogHelper log = LogHelper.GetLogger(typeof(MemcachedClient));

        private static MemcachedClient _instance = new MemcachedClient();

        public static MemcachedClient Instance
        {
            get { return _instance; }
        }
        /// <summary>
        /// Current client used by every call; replaced by Renew, so a call may read either the old
        /// or the new one during a swap.
        /// </summary>
        private ICacheClient _client;
        /// <summary>
        /// The factory's cached default instance, kept to recognise it and avoid disposing it when
        /// it is replaced.
        /// </summary>
        private readonly ICacheClient _sharedClient;
        private readonly object _renewLock = new object();
        public MemcachedClient()
        {
            // Create() without arguments returns the factory's shared instance for the default
            // name, so other holders see the same object.
            _client = _sharedClient = CacheClientFactory.Instance.Create();
        }

        /// <summary>
        /// Builds the replacement before disposing the old one, so _client is never null here; the
        /// factory's shared client is left open for the other holders of it. Renewals run one at a
        /// time.
        /// </summary>
        public void Renew()
        {
            lock (_renewLock)
            {
                var old = _client;
                _client = CacheClientFactory.Instance.Create(true);
                if (old != null && old != _sharedClient)
                {
                    try
                    {
                        old.Dispose();
                        old = null;
                    }
                    catch (Exception ex)
                    {
                        log.Error("Dispose CacheClient error.", ex);
                    }
                }
            }
        }


        #region Get

        public object Get(string key)
        {
            try
            {
                // Any exception becomes null, which callers cannot tell apart from a missing key;
                // no Renew is attempted here.
                return _client.Get(key);
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        public object GetAndTouch(string key, int seconds)
        {
            var obj = _client.Get(key);
            if (obj != null)
            {
                // The refresh is fire-and-forget: the value is rewritten with a fresh lifetime of
                // the given seconds on a background task, and its result or exception is not
                // observed.
                Task.Factory.StartNew(() => Set(key, obj, seconds));
            }
            return obj;
        }

        public T Get<T>(string key)
        {
            return _client.Get<T>(key);
        }

        public T GetAndTouch<T>(string key, int seconds)
        {
            var obj = Get<T>(key);
            // For value types a stored default is not refreshed, e.g. an int of 0 is returned but
            // its expiry is left unchanged.
            if (obj != null && !obj.Equals(default(T)))
            {
                Task.Factory.StartNew(() => Set<T>(key, obj, seconds));
            }
            return obj;
        }

        #endregion

        #region Exists

        public bool Exists(string key)
        {
            object obj = null;
            // Relies on TryGet's return value alone; the fetched value is discarded.
            return _client.TryGet(key, out obj);
        }

        #endregion

        #region Set

        public bool Set(string key, string value)
        {
            try
            {
                return _client.Store(StoreMode.Set, key, value);
            }
            catch (Exception ex)
            {
                // Renew followed by one retry; if the retry also throws, that exception reaches
                // the caller.
                Renew();
                return _client.Store(StoreMode.Set, key, value);
            }
        }

        public bool Set(string key, string value, DateTime expire)
        {
            try
            {
                return _client.Store(StoreMode.Set, key, value, expire);
            }
            catch (Exception ex)
            {
                Renew();
                return _client.Store(StoreMode.Set, key, value, expire);
            }
        }

        public bool Set<T>(string key, T value)
        {
            try
            {
                return _client.Store<T>(StoreMode.Set, key, value);
            }
            catch (Exception ex)
            {
                Renew();
                return _client.Store<T>(StoreMode.Set, key, value);
            }
        }

        public bool Set<T>(string key, T value, DateTime expire)
        {
            try
            {
                return _client.Store(StoreMode.Set, key, value, expire);
            }
            catch (Exception ex)
            {
                Renew();
                return _client.Store<T>(StoreMode.Set, key, value, expire);
            }
        }

        public bool Set<T>(string key, T value, int seconds)
        {
            try
            {
                // The lifetime becomes an absolute local time, e.g. seconds = 60 expires one
                // minute after this call.
                return _client.Store(StoreMode.Set, key, value, DateTime.Now.AddSeconds(seconds));
            }
            catch (Exception ex)
            {
                Renew();
                return _client.Store<T>(StoreMode.Set, key, value, DateTime.Now.AddSeconds(seconds));
            }
        }

        #endregion

        #region Add

        public bool Add(string key, string value)
        {
            try
            {
                return _client.Store(StoreMode.Add, key, value);
            }
            catch (Exception ex)
            {
                Renew();
                return _client.Store(StoreMode.Add, key, value);
            }
        }

        public bool Add(string key, string value, DateTime expire)
        {
            try
            {
                return _client.Store(StoreMode.Add, key, value, expire);
            }
            catch (Exception ex)
            {
                Renew();
                return _client.Store(StoreMode.Add, key, value, expire);
            }
        }

        /// <summary>
        /// Converts the relative lifetime to an absolute time and reuses the DateTime overload,
        /// with its Renew-and-retry handling.
        /// </summary>
        public bool Add(string key, string value, int seconds)
        {
            return Add(key, value, DateTime.Now.AddSeconds(seconds));
        }

        public bool Add<T>(string key, T value)
        {
            try
            {
                return _client.Store<T>(StoreMode.Add, key, value);
            }
            catch (Exception ex)
            {
                Renew();
                return _client.Store<T>(StoreMode.Add, key, value);
            }
        }

        public bool Add<T>(string key, T value, int seconds)
        {
            return Add(key, value, DateTime.Now.AddSeconds(seconds));
        }

        public bool Add<T>(string key, T value, DateTime expire)
        {
            try
            {
                return _client.Store<T>(StoreMode.Add, key, value, expire);
            }
            catch (Exception ex)
            {
                Renew();
                return _client.Store<T>(StoreMode.Add, key, value, expire);
            }
        }

        public bool Delay<T>(string key, int seconds)
        {
            // The untyped read is only an existence check; a null result, including one from a
            // swallowed error, makes the call return false without writing.
            var obj = Get(key);
            if (obj == null)
                return false;
            // Reads the value again as T and rewrites it with a new lifetime of the given seconds,
            // so the stored expiry is replaced, not extended.
            return Set(key, Get<T>(key), seconds);
        }

        public bool Remove(string key)
        {
            try
            {
                // Remove gets the same single Renew-and-retry treatment as the write methods.
                return _client.Remove(key);
            }
            catch (Exception ex)
            {
                Renew();
                return _client.Remove(key);
            }
        }

        #endregion
    }
}
