/*
 * Process-wide singleton around one IdWorker, created on first use of Instance; GetNextID and
 * NextID both take a new ID from it.
 */
using Meltalix.Core;
using System;

namespace Meltalix.YeeOffice.Context
{
    public class IdUtil
    {
        /// <summary>
        /// Lazy&lt;T&gt; in its default mode runs this factory only once, even if several threads
        /// read Instance at the same time.
        /// </summary>
        private static Lazy<IdUtil> _defaultInstance = new Lazy<IdUtil>(() =>
        {
            return new IdUtil();
        });
        private IdWorker idWorker;
        private IdUtil()
        {
            idWorker = new IdWorker();
        }

        public static IdUtil Instance
        {
            get
            {
                return _defaultInstance.Value;
            }
        }


        public long GetNextID()
        {
            return idWorker.NextId();
        }

        /// <summary>
        /// Each read calls NextId again rather than returning a stored value.
        /// </summary>
        public long NextID
        {
            get
            {
                return idWorker.NextId();
            }
        }
    }
}
