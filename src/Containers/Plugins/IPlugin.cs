namespace Zenvorix.NostalgicPlayer.Agent.ModuleConverter.Mo3Converter.Containers.Plugins;

/// <summary>
/// A plugin block of a MO3 file, found by its type.
/// </summary>
internal interface IPlugin
{
}
