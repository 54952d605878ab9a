// Stand-in for the player kit's ConverterStream, which is outside code: only the members that the
// converter calls, writing little-endian through the framework's BinaryWriter to the given stream.
using System.IO;
using System.Text;

namespace Zenvorix.NostalgicPlayer.Kit.Streams;

internal class ConverterStream
{
    private readonly BinaryWriter writer;

    public ConverterStream(Stream stream)
    {
        writer = new BinaryWriter(stream);
    }

    public void Write_UINT8(byte data) => writer.Write(data);

    public void Write_L_UINT16(ushort data) => writer.Write(data);

    public void Write_L_UINT32(uint data) => writer.Write(data);

    public void WriteArray_L_UINT32s(uint[] array, int count)
    {
        for (var i = 0; i < count; i++)
            writer.Write(array[i]);
    }

    /// <summary>
    /// Writes the mark's four characters as bytes, in order.
    /// </summary>
    public void WriteMark(string mark) => writer.Write(Encoding.Latin1.GetBytes(mark));

    public void Write(byte[] buffer, int offset, int count) => writer.Write(buffer, offset, count);
}
