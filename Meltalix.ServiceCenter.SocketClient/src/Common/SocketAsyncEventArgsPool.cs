namespace Meltalix.ServiceCenter.SocketClient.Common
{
    using System;
    using System.Collections.Generic;
    using System.Net.Sockets;

    /// <summary>
    /// Represents a collection of reusable SocketAsyncEventArgs objects.
    /// </summary>
    internal sealed class SocketAsyncEventArgsPool
    {
        /// <summary>Pool of SocketAsyncEventArgs objects.</summary>
        private Stack<SocketAsyncEventArgs> pool;

        /// <summary>
        /// Initializes the object pool to the specified size.
        /// The "capacity" parameter is the initial capacity of the pool.
        /// </summary>
        /// <param name="capacity">   capacity.</param>
        internal SocketAsyncEventArgsPool(int capacity)
        {
            // capacity only presizes the stack. Push can grow the pool beyond it.
            this.pool = new Stack<SocketAsyncEventArgs>(capacity);
        }

        /// <summary>
        /// Gets Count.
        /// </summary>
        /// <value> The count.</value>
        internal int Count
        {
            // Read without the lock, so under concurrent Pop or Push the value is only a snapshot.
            get { return this.pool.Count; }
        }

        /// <summary>   Removes and returns the object at the top of the pool,
        ///             or null if the pool is empty.</summary>
        /// <returns>   A SocketAsyncEventArgs.</returns>
        internal SocketAsyncEventArgs Pop()
        {
            // Pop and Push lock the same stack object, so concurrent callers never interleave
            // stack operations.
            lock (this.pool)
            {
                if (this.pool.Count > 0)
                {
                    return this.pool.Pop();
                }

                // An empty pool returns null instead of throwing, so callers must check the
                // result.
                return null;
            }
        }

        /// <summary>
        /// Push a SocketAsyncEventArg into the pool, to reuse existing SocketAsyncEventArgs object.
        /// </summary>
        /// <param name="item">item.</param>
        internal void Push(SocketAsyncEventArgs item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("Items added to a SocketAsyncEventArgsPool cannot be null");
            }

            lock (this.pool)
            {
                this.pool.Push(item);
            }
        }
    }
}
