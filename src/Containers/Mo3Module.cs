using System.Collections.Generic;
using System.Linq;
using Zenvorix.NostalgicPlayer.Agent.ModuleConverter.Mo3Converter.Containers.Chunks;
using Zenvorix.NostalgicPlayer.Agent.ModuleConverter.Mo3Converter.Containers.Plugins;

namespace Zenvorix.NostalgicPlayer.Agent.ModuleConverter.Mo3Converter.Containers;

/// <summary>
/// What was read from a MO3 file: its header, module type, chunks and plugins.
/// </summary>
internal class Mo3Module
{
    public FileHeader Header { get; init; } = new();
    public ModuleType ModuleType { get; init; }
    public IChunk[] Chunks { get; init; } = [];
    public IPlugin[] Plugins { get; init; } = [];

    /// <summary>
    /// The module's chunk of the given type, or null when it has none.
    /// </summary>
    public T? FindChunk<T>() where T : class, IChunk
    {
        return Chunks.OfType<T>().FirstOrDefault();
    }

    /// <summary>
    /// Every plugin of the given type, in the order they were added.
    /// </summary>
    public IEnumerable<T> FindPlugin<T>() where T : IPlugin
    {
        return Plugins.OfType<T>();
    }
}
