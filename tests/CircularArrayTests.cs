/*
 * Checks that a circular window over a list wraps past both ends when it is stepped forwards and
 * backwards.
 */
using System.Collections.Generic;
using GLRendering.GLComponents;
using Xunit;

namespace Tests
{
    public class CircularArrayTests
    {
        [Fact]
        public void WindowWrapsAroundBothWays()
        {
            // Over {0, 1, 2}, the first view starts at index 2 and takes five items. GetNext moves
            // the start to 0, and GetPrevious moves it back to 2 and then to 1.
            var ring = new CircularArray<int>(new List<int> { 0, 1, 2 }, 2, 5);
            Assert.Equal(new[] { 2, 0, 1, 2, 0 }, ring.GetActual());
            Assert.Equal(new[] { 0, 1, 2, 0, 1 }, ring.GetNext());
            Assert.Equal(new[] { 2, 0, 1, 2, 0 }, ring.GetPrevious());
            Assert.Equal(new[] { 1, 2, 0, 1, 2 }, ring.GetPrevious());
        }
    }
}
