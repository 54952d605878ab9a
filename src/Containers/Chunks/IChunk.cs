namespace Zenvorix.NostalgicPlayer.Agent.ModuleConverter.Mo3Converter.Containers.Chunks;

/// <summary>
/// A chunk of a MO3 file, found by its type.
/// </summary>
internal interface IChunk
{
}
