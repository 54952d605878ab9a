/*
 * Distinguishes IT from XM modules, which get different behaviour records.
 */
namespace Zenvorix.NostalgicPlayer.Agent.ModuleConverter.Mo3Converter.Containers;

internal enum ModuleType
{
    It,
    Xm,
}
