/*
 * Wraps one shared ICacheClient behind a lazily created singleton and passes reads, writes,
 * counters and removals through to it. The client comes from
 * CacheClientFactory.Instance.Create(true), and Renew disposes and replaces it under the same lock
 * used to build the singleton. Set, Add and Remove try once, and on any exception renew the client
 * and try a second time. Non-generic Get hides failures as null, while the other reads and the
 * counters let exceptions through. GetAndTouch and GetOrSet return their value at once and do
 * their cache writes on background tasks, all through the same mutable _client field.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Meltalix.Cache.Client
{
    /// <summary>
    /// 对CacheClientFactory的封装，和原MemCache函数签名保持一致，降低改造成本
    /// </summary>
    public class CacheHelper
    {
        /// <summary>
        /// Used only by Renew, to record a failed dispose.
        /// </summary>
        private static LogHelper log = LogHelper.GetLogger(typeof(CacheHelper));

        /// <summary>
        /// Set lazily by Instance and assigned again inside Renew.
        /// </summary>
        private static CacheHelper defaultInstance = null;

        /// <summary>
        /// Guards both singleton creation and Renew, so a renewal cannot interleave with the first
        /// construction or with another renewal.
        /// </summary>
        private static object _lock = new object();

        public static CacheHelper Instance
        {
            get
            {
                // The outer check skips the lock once the instance exists. The inner check stops
                // two threads that both saw null from each building a helper and a client.
                if (defaultInstance == null)
                {
                    lock (_lock)
                    {
                        if (defaultInstance == null)
                            defaultInstance = new CacheHelper(CacheClientFactory.Instance.Create(true));
                    }
                }
                return defaultInstance;
            }
        }
        /// <summary>
        /// Every operation reads this field without the lock, so a call running during Renew can
        /// see the old client, null, or the new one.
        /// </summary>
        private ICacheClient _client;

        /// <summary>
        /// Private, so the only instance is the one Instance builds.
        /// </summary>
        private CacheHelper(ICacheClient client)
        {
            _client = client;
        }

        /// <summary>
        /// Disposes the current client before creating the next, so calls on other threads can meet
        /// a disposed or null client in between; a dispose error is logged and replacement still
        /// happens. Renewals run one at a time, so no new client is overwritten undisposed.
        /// </summary>
        public void Renew()
        {
            lock (_lock)
            {
                if (_client != null)
                {
                    try
                    {
                        _client.Dispose();
                        // Reached only if Dispose succeeded; if it threw, the field keeps the old
                        // client until the next line replaces it.
                        _client = null;
                    }
                    catch (Exception ex)
                    {
                        log.Error("Dispose CacheClient error.", ex);
                    }
                }
                _client = CacheClientFactory.Instance.Create(true);
                // Only reassigns the singleton to itself; it does not create another helper.
                defaultInstance = Instance;
            }
        }


        #region Get

        /// <summary>
        /// Any exception becomes null, so a failed read looks the same as a missing key. Unlike the
        /// writes, there is no renew or retry here.
        /// </summary>
        public object Get(string key)
        {
            try
            {
                return _client.Get(key);
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// The read is returned at once while the refresh write runs on another task, so a failure
        /// of that write is not seen by the caller.
        /// </summary>
        public object GetAndTouch(string key, int seconds)
        {
            // This read is not wrapped, so a client exception reaches the caller.
            var obj = _client.Get(key);
            if (obj != null)
            {
                // obj is typed object, so this resolves to Set<object>(key, obj, seconds). The
                // rewrite therefore gets the renew-and-retry path, and its lifetime counts from
                // when the task runs.
                Task.Factory.StartNew(() => Set(key, obj, seconds));
            }
            return obj;
        }

        /// <summary>
        /// No exception handling, unlike the non-generic Get above.
        /// </summary>
        public T Get<T>(string key)
        {
            return _client.Get<T>(key);
        }

        public T GetAndTouch<T>(string key, int seconds)
        {
            var obj = Get<T>(key);
            // Values equal to default(T), such as 0 or false, are treated as missing and not
            // refreshed.
            if (obj != null && !obj.Equals(default(T)))
            {
                // Same refresh path as the non-generic version, but with the typed Set<T>
                // overload.
                Task.Factory.StartNew(() => Set<T>(key, obj, seconds));
            }
            return obj;
        }

        #endregion

        #region Exists

        public bool Exists(string key)
        {
            object obj = null;
            // Only the success flag is used; the value read is discarded. Client exceptions
            // propagate.
            return _client.TryGet(key, out obj);
        }

        #endregion

        #region Set

        /// <summary>
        /// The Set, Add and Remove methods with a try block share one pattern. On the first
        /// exception, Renew swaps in a new client, and the same store is then attempted on it.
        /// </summary>
        public bool Set(string key, string value)
        {
            try
            {
                return _client.Store(StoreMode.Set, key, value);
            }
            catch (Exception ex)
            {
                // One retry on a new client; a second exception propagates to the caller.
                Renew();
                return _client.Store(StoreMode.Set, key, value);
            }
        }

        /// <summary>
        /// The absolute expiry is passed through unchanged, and the retry reuses the same instant.
        /// </summary>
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
                // Relative expiry turns into a local-time absolute: 60 seconds at 10:00:00 expires
                // at 10:01:00.
                return _client.Store(StoreMode.Set, key, value, DateTime.Now.AddSeconds(seconds));
            }
            catch (Exception ex)
            {
                Renew();
                // The expiry is recomputed at retry time, so the lifetime counts from the second
                // attempt, not the first.
                return _client.Store<T>(StoreMode.Set, key, value, DateTime.Now.AddSeconds(seconds));
            }
        }

        #endregion

        #region Add

        public bool Add(string key, string value)
        {
            try
            {
                // StoreMode.Add leaves the outcome of an existing key to the client; its bool
                // result is returned as given.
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

        public bool Add(string key, string value, int seconds)
        {
            // Converts seconds to an absolute time and forwards to the DateTime overload, which
            // supplies the retry.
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
            // Resolves to Add<T> with a DateTime, so it gets that overload's retry.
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

        /// <summary>
        /// Returns false when the key is missing or unreadable; otherwise reads the value again as
        /// T and rewrites it with the new lifetime.
        /// </summary>
        public bool Delay<T>(string key, int seconds)
        {
            // The untyped Get turns read errors into null, so an unreadable key also gives false.
            var obj = Get(key);
            if (obj == null)
                return false;
            // Example: Delay<int>("k", 30) called at 10:00:00 reads the int and stores it again to
            // expire at 10:00:30 local time.
            return Set(key, Get<T>(key), seconds);
        }

        #endregion

        #region Increment & Decrement


        /// <summary>
        /// Counter calls have no retry and no exception handling.
        /// </summary>
        public ulong Increment(string key, ulong defaultValue, ulong delta)
        {
            return _client.Increment(key, defaultValue, delta);
        }

        public ulong Increment(string key, ulong defaultValue, ulong delta, DateTime expiresAt)
        {
            return _client.Increment(key, defaultValue, delta, expiresAt);
        }

        public ulong Increment(string key, ulong defaultValue, ulong delta, int seconds)
        {
            // As with Set, seconds become a local-time absolute expiry computed at call time.
            return _client.Increment(key, defaultValue, delta, DateTime.Now.AddSeconds(seconds));
        }


        public ulong Decrement(string key, ulong defaultValue, ulong delta)
        {
            // Decrement mirrors Increment: a direct pass-through with no retry.
            return _client.Decrement(key, defaultValue, delta);
        }
        public ulong Decrement(string key, ulong defaultValue, ulong delta, DateTime expiresAt)
        {
            return _client.Decrement(key, defaultValue, delta, expiresAt);
        }
        public ulong Decrement(string key, ulong defaultValue, ulong delta, int seconds)
        {
            return _client.Decrement(key, defaultValue, delta, DateTime.Now.AddSeconds(seconds));
        }
        #endregion



        public bool Remove(string key)
        {
            try
            {
                // Same single renew-and-retry as the writes; a second failure propagates.
                return _client.Remove(key);
            }
            catch (Exception ex)
            {
                Renew();
                return _client.Remove(key);
            }
        }


        #region IDisposable




        public void Dispose()
        {
            // Disposes the shared client but leaves both the field and the singleton pointing at
            // it, so later calls use the disposed client until Renew runs.
            _client.Dispose();
        }
        #endregion

        /// <summary>
        /// A null cached value runs func; a non-null result is returned at once and written in the
        /// background without waiting, so concurrent misses may each call func.
        /// </summary>
        public Task<T> GetOrSet<T>(string key, Func<T> func, TimeSpan timeSpan)
        {
            // If GetAsync faults, reading d.Result inside the continuation throws, so the returned
            // task faults instead of calling func.
            return _client.GetAsync<T>(key).ContinueWith(d =>
            {
                // For a non-nullable value type T this test is never true, so func never runs and
                // the cached or default value is returned.
                if (d.Result == null)
                {
                    var rs = func();
                    if (rs != null)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            // The TimeSpan goes to the client as a relative lifetime. This
                            // background write has no renew or retry, and its exception is never
                            // observed.
                            _client.Store(StoreMode.Set, key, rs, timeSpan);
                        });
                    }
                    return rs;
                }
                return d.Result;
            });
        }

        public Task<T> GetOrSet<T>(string key, Func<T> func, DateTime expiresAt)
        {
            return _client.GetAsync<T>(key).ContinueWith(d =>
            {
                if (d.Result == null)
                {
                    var rs = func();
                    if (rs != null)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            // Same flow as the TimeSpan overload, but the expiry is an absolute
                            // time fixed by the caller.
                            _client.Store(StoreMode.Set, key, rs, expiresAt);
                        });
                    }
                    return rs;
                }
                return d.Result;
            });
        }

        public Task<T> GetOrSet<T>(string key, Func<T> func)
        {
            return _client.GetAsync<T>(key).ContinueWith(d =>
            {
                if (d.Result == null)
                {
                    var rs = func();
                    if (rs != null)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            // No expiry is given here, so the lifetime is whatever the client
                            // applies to a plain Set.
                            _client.Store(StoreMode.Set, key, rs);
                        });
                    }
                    return rs;
                }
                return d.Result;
            });
        }
    }
}
