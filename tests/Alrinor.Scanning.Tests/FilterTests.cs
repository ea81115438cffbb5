using System.Linq;
using Alrinor.Scanning.Measurement;
using Xunit;

namespace Alrinor.Scanning.Tests
{
    public class FilterTests
    {
        [Fact]
        public void SortBy_SortsWithinItsBufferAndFlushesTheRest()
        {
            // The last key comes out of the buffer at the end: the flush must stop after it.
            var sorted = BufferedSorter.SortBy(new[] { 3, 1, 2, 0 }, x => x).ToList();
            Assert.Equal(new[] { 0, 1, 2, 3 }, sorted);
        }

        [Fact]
        public void PriorityQueue_DequeuesInAscendingOrder()
        {
            var queue = new PriorityQueue<int>();
            foreach (var x in new[] { 5, 1, 4, 2, 3, 1 })
            {
                queue.Enqueue(x);
            }
            Assert.True(queue.IsConsistent());
            var result = Enumerable.Range(0, 6).Select(i => queue.Dequeue()).ToList();
            Assert.Equal(new[] { 1, 1, 2, 3, 4, 5 }, result);
            Assert.Equal(0, queue.Count());
        }
    }
}
