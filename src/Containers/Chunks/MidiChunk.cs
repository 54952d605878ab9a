/*
 * Holds raw bytes, stored MIDI macro table, defaulting to empty.
 */
namespace Zenvorix.NostalgicPlayer.Agent.ModuleConverter.Mo3Converter.Containers.Chunks;

internal class MidiChunk : IChunk
{
    public byte[] Data { get; init; } = [];
}
