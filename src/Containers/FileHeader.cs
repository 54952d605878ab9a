namespace Zenvorix.NostalgicPlayer.Agent.ModuleConverter.Mo3Converter.Containers;

internal class FileHeader
{
    public HeaderFlag Flags { get; init; }
    public byte[] SfxMacros { get; init; } = new byte[16];

    /// <summary>
    /// [0] holds the parameters and [1] the macro numbers plus one, 128 of each.
    /// </summary>
    public byte[][] FixedMacros { get; init; } = [new byte[128], new byte[128]];
}
