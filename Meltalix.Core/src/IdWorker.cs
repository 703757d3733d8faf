using System;

namespace Meltalix.Core
{
    /// <summary>
    /// 64-bit ids ordered by time: milliseconds since 2020-01-01 in the high bits, then a worker
    /// number (10 bits) and a sequence within the millisecond (12 bits).
    /// </summary>
    public class IdWorker
    {
        private static readonly DateTime Epoch = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private const int WorkerBits = 10;
        private const int SequenceBits = 12;
        private const long SequenceMask = (1L << SequenceBits) - 1;

        private readonly long workerId;
        private readonly object sync = new object();
        private long lastTimestamp = -1;
        private long sequence;

        public IdWorker() : this(0)
        {
        }

        public IdWorker(long workerId)
        {
            this.workerId = workerId & ((1L << WorkerBits) - 1);
        }

        public long NextId()
        {
            lock (sync)
            {
                long timestamp = CurrentMillis();
                if (timestamp < lastTimestamp)
                {
                    // The clock went back: keep issuing from the last time seen so ids still grow.
                    timestamp = lastTimestamp;
                }
                if (timestamp == lastTimestamp)
                {
                    sequence = (sequence + 1) & SequenceMask;
                    if (sequence == 0)
                    {
                        while (timestamp <= lastTimestamp)
                        {
                            timestamp = CurrentMillis();
                        }
                    }
                }
                else
                {
                    sequence = 0;
                }
                lastTimestamp = timestamp;
                return (timestamp << (WorkerBits + SequenceBits)) | (workerId << SequenceBits) | sequence;
            }
        }

        private static long CurrentMillis()
        {
            return (long)(DateTime.UtcNow - Epoch).TotalMilliseconds;
        }
    }
}
