/*
 * Calls the shared id generator from four threads, alternating GetNextID and NextID, and expects
 * each thread's ids to rise strictly and all 20000 (4 × 5000) to be distinct.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Meltalix.YeeOffice.Context;
using Xunit;

namespace Backend.Tests
{
    public class IdUtilTests
    {
        [Fact]
        public void NextIdsAreUniqueAndIncreasingAcrossThreads()
        {
            var perThread = new List<long>[4];
            Parallel.For(0, perThread.Length, t =>
            {
                perThread[t] = Enumerable.Range(0, 5000).Select(i => i % 2 == 0 ? IdUtil.Instance.GetNextID() : IdUtil.Instance.NextID).ToList();
            });

            foreach (var ids in perThread)
            {
                Assert.True(ids.Zip(ids.Skip(1), (a, b) => a < b).All(x => x));
            }
            Assert.Equal(20000, perThread.SelectMany(x => x).Distinct().Count());
        }
    }
}
