/*
 * Holds a raw OMPT chunk's bytes, defaulting to an empty array.
 */
namespace Zenvorix.NostalgicPlayer.Agent.ModuleConverter.Mo3Converter.Containers.Chunks;

internal class OmptChunk : IChunk
{
    public byte[] Data { get; init; } = [];
}
