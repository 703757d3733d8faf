/*
 * xUnit tests of the cache library against Redis. They cover the factory's shared and separate
 * clients, CacheHelper's stores, reads, expiry and counters, the MemcachedClient wrapper, and
 * StackExchangeRedisClient used directly. Each test works on fresh GUID keys, so tests don't see
 * each other's data. The expiry checks set one-second lifetimes and sleep 1.6 seconds.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Meltalix.Cache.Client;
using Meltalix.Cache.ClientRedis;
using Xunit;

namespace Backend.Tests
{
    public class CacheTests
    {
        private static string NewKey()
        {
            // Gives "cache-test-" plus 32 hex digits, a different key on each call.
            return "cache-test-" + Guid.NewGuid().ToString("N");
        }

        private class Item
        {
            /// <summary>
            /// A small typed value whose Name shows that it was serialized and read back.
            /// </summary>
            public string Name { get; set; }
        }

        [Fact]
        public void FactoryCreatesTheTypeBoundToTheNameAndRefusesAnUnboundName()
        {
            // With no name the factory answers its shared client, the same object it gives for
            // "Redis".
            var shared = CacheClientFactory.Instance.Create();
            Assert.IsType<StackExchangeRedisClient>(shared);
            Assert.Same(shared, CacheClientFactory.Instance.Create("Redis"));
            // Passing true gives a separate client rather than the shared one.
            Assert.NotSame(shared, CacheClientFactory.Instance.Create("Redis", true));
            Assert.ThrowsAny<ArgumentException>(() => CacheClientFactory.Instance.Create("Unbound"));

            // The bool constructor reads app setting RedisClient.ConnectionConfiguration when told to.
            var fromAppSettings = new StackExchangeRedisClient(true);
            string key = NewKey();
            Assert.True(fromAppSettings.Store(StoreMode.Set, key, "v"));
            // A value written by one client and read by another shows that both reach the same
            // store.
            Assert.Equal("v", shared.Get(key).ToString());
        }

        [Fact]
        public void CacheHelperStoresReadsAndRemoves()
        {
            var cache = CacheHelper.Instance;
            string key = NewKey();
            Assert.True(cache.Set(key, "one"));
            Assert.Equal("one", cache.Get(key).ToString());
            // Add on an existing key answers false.
            Assert.False(cache.Add(key, "two"));
            Assert.True(cache.Exists(key));
            Assert.True(cache.Remove(key));
            Assert.False(cache.Exists(key));
            Assert.Null(cache.Get(key));

            Assert.True(cache.Add<Item>(key, new Item { Name = "typed" }));
            Assert.Equal("typed", cache.Get<Item>(key).Name);
            // The key already holds an Item, so GetOrSet answers it and the "unused" factory is
            // not taken.
            Assert.Equal("typed", cache.GetOrSet(key, () => new Item { Name = "unused" }).Result.Name);

            string other = NewKey();
            Assert.Equal("made", cache.GetOrSet(other, () => new Item { Name = "made" }, TimeSpan.FromMinutes(1)).Result.Name);
            // Polls for up to 50 × 50 ms, 2.5 seconds, in case the store lands after GetOrSet has
            // answered.
            for (int i = 0; i < 50 && !cache.Exists(other); i++)
            {
                Thread.Sleep(50);
            }
            Assert.Equal("made", cache.Get<Item>(other).Name);
        }

        [Fact]
        public void CacheHelperExpiresTouchesAndDelays()
        {
            var cache = CacheHelper.Instance;
            string expiring = NewKey(), touched = NewKey(), delayed = NewKey();
            cache.Set<Item>(expiring, new Item { Name = "short" }, 1);
            cache.Set<Item>(touched, new Item { Name = "touched" }, 1);
            cache.Set<Item>(delayed, new Item { Name = "delayed" }, 1);

            // GetAndTouch and Delay move two of the three one-second keys to 60 seconds. After the
            // sleep, only the untouched key is gone.
            Assert.Equal("touched", cache.GetAndTouch<Item>(touched, 60).Name);
            Assert.True(cache.Delay<Item>(delayed, 60));
            // Delay on a key that doesn't exist answers false.
            Assert.False(cache.Delay<Item>(NewKey(), 60));
            Thread.Sleep(1600);

            Assert.False(cache.Exists(expiring));
            Assert.True(cache.Exists(touched));
            Assert.True(cache.Exists(delayed));
        }

        [Fact]
        public void CountersSeedAddAndExpire()
        {
            var cache = CacheHelper.Instance;
            string key = NewKey(), expiring = NewKey();
            // A missing key takes the seed, 10, and ignores the delta. The next call adds 5 to
            // give 15, and subtracting 3 gives 12.
            Assert.Equal(10UL, cache.Increment(key, 10, 5));
            Assert.Equal(15UL, cache.Increment(key, 10, 5));
            Assert.Equal(12UL, cache.Decrement(key, 10, 3));
            // Subtracting 100 from 12 stops at 0 rather than wrapping the unsigned value.
            Assert.Equal(0UL, cache.Decrement(key, 10, 100));
            Assert.Equal(7UL, cache.Decrement(NewKey(), 7, 1));

            // The expiry can be given as seconds or as an absolute DateTime. Both give one second
            // here.
            Assert.Equal(1UL, cache.Increment(expiring, 1, 1, 1));
            Assert.Equal(2UL, cache.Increment(expiring, 1, 1, DateTime.Now.AddSeconds(1)));
            Thread.Sleep(1600);
            Assert.False(cache.Exists(expiring));
        }

        [Fact]
        public void MemcachedClientRunsTheSameOperationsOnTheSharedClient()
        {
            var cache = MemcachedClient.Instance;
            string key = NewKey();
            Assert.True(cache.Add<Item>(key, new Item { Name = "m" }, 60));
            Assert.False(cache.Add(key, "again"));
            Assert.Equal("m", cache.Get<Item>(key).Name);
            // The wrapper's writes are visible through the factory's shared client.
            Assert.Equal("m", CacheClientFactory.Instance.Create().Get<Item>(key).Name);
            Assert.True(cache.Set(key, "raw"));
            Assert.Equal("raw", cache.Get(key).ToString());

            // Renew gives this client a fresh one and leaves the factory's shared client working.
            cache.Renew();
            Assert.True(cache.Set(key, "renewed"));
            Assert.Equal("renewed", CacheClientFactory.Instance.Create().Get(key).ToString());
            Assert.True(cache.Remove(key));
            Assert.False(cache.Exists(key));
        }

        [Fact]
        public void RedisClientStoreModesMultiGetAndFlush()
        {
            // A separate client is used because this test flushes and disposes it. The shared
            // client stays open for the other tests.
            var redis = (StackExchangeRedisClient)CacheClientFactory.Instance.Create("Redis", true);
            string a = NewKey(), b = NewKey();
            // Replace fails on a missing key, and Add fails on an existing one.
            Assert.False(redis.Store(StoreMode.Replace, a, "x"));
            Assert.True(redis.Store(StoreMode.Add, a, "1"));
            Assert.False(redis.Store(StoreMode.Add, a, "2"));
            Assert.True(redis.Store(StoreMode.Replace, a, "3"));
            Assert.True(redis.Store(StoreMode.Set, b, "4", TimeSpan.FromMinutes(1)));
            // An absolute expiry already in the past throws ArgumentException.
            Assert.Throws<ArgumentException>(() => redis.Store(StoreMode.Set, b, "5", DateTime.Now.AddSeconds(-1)));

            // The multi-get answers an entry for every requested key, null for one that is
            // missing.
            IDictionary<string, object> values = redis.Get(new[] { a, b, "missing-" + a });
            Assert.Equal("3", values[a].ToString());
            Assert.Equal("4", values[b].ToString());
            Assert.Null(values["missing-" + a]);
            Assert.Equal("3", redis.GetAsync(a).Result.ToString());

            // FlushAll removes every key, so the later Get of a answers null.
            redis.FlushAll();
            Assert.Null(redis.Get(a));
            redis.Dispose();
        }
    }
}
