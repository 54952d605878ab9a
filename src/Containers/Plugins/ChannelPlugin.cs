namespace Zenvorix.NostalgicPlayer.Agent.ModuleConverter.Mo3Converter.Containers.Plugins;

internal class ChannelPlugin : IPlugin
{
    /// <summary>
    /// One value a channel.
    /// </summary>
    public uint[] Plugins { get; init; } = [];
}
