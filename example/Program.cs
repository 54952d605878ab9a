/*
 * Builds an IT module carrying header macros, an OMPT chunk and plugins, plus a chunkless XM
 * module in ModPlug mode. For each one it writes the OMPT head, then the plugins, then the OMPT
 * tail into one memory stream, and prints the bytes as hex. It then builds the MIDI configuration
 * and prints each 32-byte macro slot that is not empty.
 */
using System;
using System.IO;
using System.Text;
using Zenvorix.NostalgicPlayer.Agent.ModuleConverter.Mo3Converter.Containers;
using Zenvorix.NostalgicPlayer.Agent.ModuleConverter.Mo3Converter.Containers.Chunks;
using Zenvorix.NostalgicPlayer.Agent.ModuleConverter.Mo3Converter.Containers.Plugins;
using Zenvorix.NostalgicPlayer.Agent.ModuleConverter.Mo3Converter.Formats;
using Zenvorix.NostalgicPlayer.Kit.Streams;

var sfxMacros = new byte[16];
sfxMacros[0] = 1;
// Only the first byte of each of the two 128-byte fixed macro tables is set.
var fixedMacros = new[] { new byte[128], new byte[128] };
fixedMacros[0][0] = 0x40;
fixedMacros[1][0] = 3;

var itModule = new Mo3Module
{
    ModuleType = ModuleType.It,
    Header = new FileHeader { SfxMacros = sfxMacros, FixedMacros = fixedMacros },
    Chunks = [new OmptChunk { Data = [.. "PNAM"u8, 2, 0, 0, 0, 1, 2, .. "CNAM"u8, 1, 0, 0, 0, 3, .. "XTPM"u8, 4, 5] }],
    Plugins = [new FxPlugin { Plugin = 5, Data = [6] }, new FxPlugin { Plugin = 123, Data = [7, 8] },
        new ChannelPlugin { Plugins = [1, 2] }, new ChannelPlugin { Plugins = [3] }],
};
var xmModule = new Mo3Module { ModuleType = ModuleType.Xm, Header = new FileHeader { Flags = HeaderFlag.ModPlugMode } };

foreach (var module in new[] { itModule, xmModule })
{
    // Each module gets a fresh stream, so the hex shows only that module's output.
    var memoryStream = new MemoryStream();
    var converterStream = new ConverterStream(memoryStream);
    OpenMptExtensions.WriteOmptHead(module, converterStream);
    OpenMptExtensions.WritePlugins(module, converterStream);
    OpenMptExtensions.WriteOmptTail(module, converterStream);
    Console.WriteLine($"{module.ModuleType}: {Convert.ToHexString(memoryStream.ToArray())}");

    var config = OpenMptExtensions.BuildMidiConfig(module);

    // The 4896-byte config holds 153 slots of 32 bytes.
    for (var slot = 0; slot < config.Length / 32; slot++)
    {
        // An empty slot starts with a zero byte, so it is skipped.
        if (config[slot * 32] != 0)
            Console.WriteLine($"  macro {slot}: {Encoding.ASCII.GetString(config, slot * 32, 32).TrimEnd('\0')}");
    }
}
