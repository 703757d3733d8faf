using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Meltalix.Cache.Client
{
    /// <summary>
    /// Add writes only if the key is absent, Replace only if present, Set always.
    /// </summary>
    public enum StoreMode
    {
        Add = 1,
        Replace = 2,
        Set = 3
    }

    public interface ICacheClient
    {
        void FlushAll();


        /// <summary>
        /// Pipeline
        /// </summary>
        /// <param name="keys"></param>
        /// <returns></returns>
        IDictionary<string, object> Get(IEnumerable<string> keys);

        Task<object> GetAsync(string key);
        Task<T> GetAsync<T>(string key);
        object Get(string key);
        T Get<T>(string key);
        /// <summary>
        /// Returns true when the key was found; Exists relies on this result alone.
        /// </summary>
        bool TryGet(string key, out object value);

        /// <summary>
        /// defaultValue seeds a missing counter; delta is added to an existing one.
        /// </summary>
        ulong Increment(string key, ulong defaultValue, ulong delta);
        ulong Increment(string key, ulong defaultValue, ulong delta, DateTime expiresAt);
        ulong Increment(string key, ulong defaultValue, ulong delta, TimeSpan validFor);

        ulong Decrement(string key, ulong defaultValue, ulong delta);
        ulong Decrement(string key, ulong defaultValue, ulong delta, DateTime expiresAt);
        ulong Decrement(string key, ulong defaultValue, ulong delta, TimeSpan validFor);

        /// <summary>
        /// 删除数据
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        bool Remove(string key);

        /// <summary>
        /// 写入数据(不过期)
        /// </summary>
        /// <param name="mode">写入模式</param>
        /// <param name="key">Key</param>
        /// <param name="value">Value</param>
        /// <returns></returns>
        bool Store(StoreMode mode, string key, string value);

        /// <summary>
        /// 写入数据
        /// </summary>
        /// <param name="mode">写入模式</param>
        /// <param name="key">Key</param>
        /// <param name="value">Value</param>
        /// <param name="expiresAt">失效时间</param>
        /// <returns></returns>
        bool Store(StoreMode mode, string key, string value, DateTime expiresAt);

        /// <summary>
        /// 写入数据
        /// </summary>
        /// <param name="mode">写入模式</param>
        /// <param name="key">Key</param>
        /// <param name="value">Value</param>
        /// <param name="validFor">有效期时长</param>
        /// <returns></returns>
        bool Store(StoreMode mode, string key, string value, TimeSpan validFor);

        /// <summary>
        /// 写入数据(不过期)
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="mode">写入模式</param>
        /// <param name="key">Key</param>
        /// <param name="value">Value</param>
        /// <returns></returns>
        bool Store<T>(StoreMode mode, string key, T value);

        /// <summary>
        /// 写入数据
        /// </summary>
        /// <param name="mode">写入模式</param>
        /// <param name="key">Key</param>
        /// <param name="value">Value</param>
        /// <param name="expiresAt">失效时间</param>
        /// <returns></returns>
        bool Store<T>(StoreMode mode, string key, T value, DateTime expiresAt);

        /// <summary>
        /// 写入数据
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="mode">写入模式</param>
        /// <param name="key">Key</param>
        /// <param name="value">Value</param>
        /// <param name="validFor">有效期时长</param>
        /// <returns></returns>
        bool Store<T>(StoreMode mode, string key, T value, TimeSpan validFor);

        /// <summary>
        /// 释放连接等资源
        /// </summary>
        void Dispose();
    }
}
