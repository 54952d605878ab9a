/*
 * Pairs a plugin number with its bytes, defaulting to empty data.
 */
namespace Zenvorix.NostalgicPlayer.Agent.ModuleConverter.Mo3Converter.Containers.Plugins;

internal class FxPlugin : IPlugin
{
    public int Plugin { get; init; }
    public byte[] Data { get; init; } = [];
}
