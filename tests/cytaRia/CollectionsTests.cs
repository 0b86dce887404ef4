using System;
using System.Linq;
using cytaRia;
using Xunit;

namespace Tests.cytaRia
{
    public class DiffTests
    {
        [Theory]
        [InlineData("abcd", "abxd", "Common(2),Removed(1),New(1),Common(1)")]
        [InlineData("ab", "xy", "Removed(2),New(2)")]
        [InlineData("", "ab", "New(2)")]
        [InlineData("xaby", "ab", "Removed(1),Common(2),Removed(1)")]
        public void Compare_GivesSectionsThatReplayOldIntoNew(string oldText, string newText, string expected)
        {
            Assert.Equal(expected, string.Join(",", Diff.Compare(oldText.ToCharArray(), newText.ToCharArray())));
        }

        [Fact]
        public void Compare_MatchesNullOnlyWithNull()
        {
            Assert.Equal("Removed(1),Common(1)", string.Join(",", Diff.Compare(new[] { "a", null }, new string[] { null })));
        }
    }

    public class RingBufferTests
    {
        [Fact]
        public void Add_DropsTheOldest_AndBothEndsCanBeRemoved()
        {
            var buffer = new RingBuffer<int>(3);
            foreach (int i in new[] { 1, 2, 3, 4, 5 })
                buffer.Add(i);
            Assert.True(buffer.IsFull);
            Assert.Equal(new[] { 3, 4, 5 }, buffer.ToArray());
            Assert.Equal(1, buffer.IndexOf(4));
            Assert.False(buffer.Contains(2));

            buffer.RemoveAt(0);
            buffer.RemoveLast();
            buffer.Add(6);
            Assert.Equal(new[] { 4, 6 }, buffer.ToArray());
            Assert.Equal(6, buffer[1]);
            var copy = new int[3];
            buffer.CopyTo(copy, 1);
            Assert.Equal(new[] { 0, 4, 6 }, copy);
        }

        [Fact]
        public void OnlyTheEndsCanBeRemoved_AndNothingInserted()
        {
            var buffer = new RingBuffer<int>(3) { 1, 2, 3 };
            Assert.Throws<NotSupportedException>(() => buffer.RemoveAt(1));
            Assert.Throws<NotSupportedException>(() => buffer.Insert(0, 0));
            Assert.Throws<NotSupportedException>(() => buffer.Remove(1));

            buffer.Clear();
            buffer.RemoveFirst();
            buffer.RemoveLast();
            buffer.Add(7);
            Assert.Equal(new[] { 7 }, buffer.ToArray());
        }
    }
}
