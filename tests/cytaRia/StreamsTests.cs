using System;
using System.IO;
using cytaRia;
using Xunit;

namespace Tests.cytaRia
{
    public class MemoryStreamBagTests
    {
        [Fact]
        public void Release_ReturnsTheBytes_AndAReusedWriterStartsEmpty()
        {
            BinaryWriter writer = MemoryStreamBag.AquireWriter();
            writer.Write(7);
            writer.Write("é");
            Assert.Equal(new byte[] { 7, 0, 0, 0, 2, 0xC3, 0xA9 }, MemoryStreamBag.Release(writer));

            BinaryWriter again = MemoryStreamBag.AquireWriter();
            Assert.Equal(0, again.BaseStream.Length);
            again.Write((byte)1);
            Assert.Equal(new byte[] { 1 }, MemoryStreamBag.Release(again));
        }
    }

    public class NonClosingStreamWrapperTests
    {
        [Fact]
        public void Dispose_ClosesOnlyTheWrapper()
        {
            var inner = new MemoryStream();
            var wrapper = new NonClosingStreamWrapper(inner);
            using (var writer = new BinaryWriter(wrapper))
                writer.Write((short)0x0102);

            Assert.Equal(2, inner.Position);
            Assert.Equal(new byte[] { 2, 1 }, inner.ToArray());
            Assert.False(wrapper.CanRead || wrapper.CanWrite || wrapper.CanSeek);
            Assert.Throws<InvalidOperationException>(() => wrapper.WriteByte(3));
            Assert.Throws<InvalidOperationException>(() => wrapper.Position);
            wrapper.Close();
        }
    }
}
