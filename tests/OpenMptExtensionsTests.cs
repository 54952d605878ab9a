/*
 * Unit tests for OmptChunk splitting, head and tail writing, ModPlug behaviour records, plugin
 * records, and MIDI config building. Each test writes through a ConverterStream over a memory
 * stream and compares the raw bytes.
 */
using System.Text;
using Xunit;
using Zenvorix.NostalgicPlayer.Agent.ModuleConverter.Mo3Converter.Containers;
using Zenvorix.NostalgicPlayer.Agent.ModuleConverter.Mo3Converter.Containers.Chunks;
using Zenvorix.NostalgicPlayer.Agent.ModuleConverter.Mo3Converter.Containers.Plugins;
using Zenvorix.NostalgicPlayer.Kit.Streams;
using static Zenvorix.NostalgicPlayer.Agent.ModuleConverter.Mo3Converter.Formats.OpenMptExtensions;

namespace Zenvorix.NostalgicPlayer.Agent.ModuleConverter.Mo3Converter.Tests;

public class OpenMptExtensionsTests
{
    // A PNAM record of 2 bytes and a CNAM record of 1 byte (19 bytes of head), then another mark.
    private static readonly byte[] ompt = [.. "PNAM"u8, 2, 0, 0, 0, 1, 2, .. "CNAM"u8, 1, 0, 0, 0, 3, .. "XTPM"u8, 4];

    /// <summary>
    /// Runs one write call against a fresh stream and returns exactly the bytes it produced.
    /// </summary>
    private static byte[] Written(Action<ConverterStream> write)
    {
        var memoryStream = new MemoryStream();
        write(new ConverterStream(memoryStream));
        return memoryStream.ToArray();
    }

    /// <summary>
    /// Modules made here are always XM, so a test only has to choose the flags and the chunks.
    /// </summary>
    private static Mo3Module Module(HeaderFlag flags, params IChunk[] chunks) =>
        new() { ModuleType = ModuleType.Xm, Header = new FileHeader { Flags = flags }, Chunks = chunks };

    /// <summary>
    /// Reads one 32-byte slot as ASCII and drops trailing NULs, so an all-zero slot reads as "".
    /// </summary>
    private static string Macro(byte[] config, int slot) => Encoding.ASCII.GetString(config, slot * 32, 32).TrimEnd('\0');

    [Fact]
    public void SplitOmptChunk_HeadEndsAtFirstOtherMark()
    {
        // The split falls at byte 19, the first mark that is neither PNAM nor CNAM.
        var (head, tail) = SplitOmptChunk(new OmptChunk { Data = ompt });

        Assert.Equal(ompt[..19], head);
        Assert.Equal(ompt[19..], tail);
    }

    [Fact]
    public void SplitOmptChunk_NullChunkAndRecordRunningPastTheEnd()
    {
        // A null chunk yields two empty arrays, not null.
        var (head, tail) = SplitOmptChunk(null);
        Assert.Empty(head);
        Assert.Empty(tail);

        // The CNAM record claims 9 bytes where 1 is left.
        byte[] data = [.. ompt[..10], .. "CNAM"u8, 9, 0, 0, 0, 3];
        (head, tail) = SplitOmptChunk(new OmptChunk { Data = data });
        // PNAM fits in 10 bytes, but CNAM claims 9 data bytes where only 1 remains, so the split
        // stays at 10 and the broken record goes to the tail.
        Assert.Equal(ompt[..10], head);
        Assert.Equal(data[10..], tail);
    }

    [Fact]
    public void WriteOmptHead_WritesHeadOrNothing()
    {
        Assert.Equal(ompt[..19], Written(s => WriteOmptHead(Module(0, new OmptChunk { Data = ompt }), s)));
        // Without an OmptChunk, the head writes zero bytes.
        Assert.Empty(Written(s => WriteOmptHead(Module(0), s)));
    }

    [Fact]
    public void WriteOmptTail_ModPlugModeWithOmptChunkWritesTail()
    {
        var module = Module(HeaderFlag.ModPlugMode, new OmptChunk { Data = ompt });

        // A stored OMPT chunk means behaviour records are not needed even in ModPlug mode, and the
        // tail is written as stored.
        Assert.False(NeedModPlugBehaviour(module));
        Assert.Equal(ompt[19..], Written(s => WriteOmptTail(module, s)));
    }

    [Fact]
    public void WriteOmptTail_WithoutOmptChunkWritesBehavioursOnlyInModPlugMode()
    {
        var module = Module(HeaderFlag.ModPlugMode);

        Assert.True(NeedModPlugBehaviour(module));
        // With no chunk, ModPlug mode makes the tail match the XM behaviour records byte for byte;
        // without the flag, nothing is written.
        Assert.Equal(Written(s => WriteModPlugBehaviour(ModuleType.Xm, s)), Written(s => WriteOmptTail(module, s)));
        Assert.Empty(Written(s => WriteOmptTail(Module(0), s)));
    }

    [Fact]
    public void WriteModPlugBehaviour_ItAndXm()
    {
        // Each record is a mark, a 2-byte little-endian length (18 for IT, 17 for XM) and that
        // many bytes; XM adds a 4-byte VWSL record.
        Assert.Equal(
            [.. "STPM.FSM"u8, 18, 0, 0x81, 0xFF, 0xFF, 0xF7, 0xFF, 0xFF, 0x01, 0, 0, 0, 0x80, 0x01, 0xD0, 0x01, 0x88, 0x9D, 0xD0, 0x03],
            Written(s => WriteModPlugBehaviour(ModuleType.It, s)));
        Assert.Equal(
            [.. "STPM.FSM"u8, 17, 0, 0x01, 0x07, 0x02, 0, 0, 0x01, 0xF8, 0xFD, 0xFF, 0x1D, 0x40, 0x27, 0x04, 0, 0x01, 0, 0x22, .. "VWSL"u8, 4, 0, 0x02, 0x11, 0x32, 0x01],
            Written(s => WriteModPlugBehaviour(ModuleType.Xm, s)));
    }

    [Fact]
    public void WritePlugins_NamesFxPluginsAndWritesFirstChannelPluginOnly()
    {
        var module = new Mo3Module
        {
            Plugins = [new FxPlugin { Plugin = 5, Data = [6] }, new FxPlugin { Plugin = 123, Data = [7, 8] },
                new ChannelPlugin { Plugins = [1, 2] }, new ChannelPlugin { Plugins = [3] }],
        };

        // FX marks come from the plugin number: 5 gives "FX05" and 123 gives "F123". CHFX has 8
        // bytes, a 4-byte entry each for 1 and 2, and the second ChannelPlugin is dropped.
        Assert.Equal(
            [.. "FX05"u8, 1, 0, 0, 0, 6, .. "F123"u8, 2, 0, 0, 0, 7, 8, .. "CHFX"u8, 8, 0, 0, 0, 1, 0, 0, 0, 2, 0, 0, 0],
            Written(s => WritePlugins(module, s)));
    }

    [Fact]
    public void BuildMidiConfig_Defaults()
    {
        var config = BuildMidiConfig(new Mo3Module());
        string[] slots = [.. Enumerable.Range(0, 153).Select(slot => Macro(config, slot))];

        // 4896 = 153 slots × 32 bytes.
        Assert.Equal(4896, config.Length);
        Assert.Equal(["FF", "FC", "", "9c n v", "9c n 0", "", "", "", "Cc p", "F0F000z"], slots[..10]);
        // Slots 25 and 26 differ by 8; slot 40, fifteen slots later, holds 0x78 = 15 × 8. Slots 27
        // to 39 are not checked.
        Assert.Equal(["F0F00100", "F0F00108"], slots[25..27]);
        Assert.Equal("F0F00178", slots[40]);
        Assert.All(slots[10..25].Concat(slots[41..]), Assert.Empty);
    }

    [Fact]
    public void BuildMidiConfig_StoredTableIsCutOrPadded()
    {
        // Every byte is odd and so nonzero, which makes any cut or zero padding visible.
        var longer = Enumerable.Range(0, 5000).Select(i => (byte)(i | 1)).ToArray();

        Assert.Equal(longer[..4896], BuildMidiConfig(new Mo3Module { Chunks = [new MidiChunk { Data = longer }] }));
        // A short stored table is zero-padded to the full 4896 bytes.
        Assert.Equal([1, 2, .. new byte[4894]], BuildMidiConfig(new Mo3Module { Chunks = [new MidiChunk { Data = [1, 2] }] }));
    }

    [Fact]
    public void BuildMidiConfig_SfxOrFixedHeaderMacrosReplaceSfxAndZxxSlots()
    {
        // Setting SFX macros keeps slot 0 and clears slot 9. It puts "F0F000z" in slot 10 and
        // clears slot 25.
        var sfxOnly = BuildMidiConfig(new Mo3Module { Header = new FileHeader { SfxMacros = [0, 1, .. new byte[14]] } });

        Assert.Equal("FF", Macro(sfxOnly, 0));
        Assert.Equal("", Macro(sfxOnly, 9));
        Assert.Equal("F0F000z", Macro(sfxOnly, 10));
        Assert.Equal("", Macro(sfxOnly, 25));

        byte[][] fixedMacros = [[0x40, .. new byte[127]], [3, .. new byte[127]]];
        var fixedOnly = BuildMidiConfig(new Mo3Module { Header = new FileHeader { FixedMacros = fixedMacros } });

        // Fixed macros alone also clear slot 9. The first table's 0x40 shows up in slot 25, and
        // slot 26 is cleared.
        Assert.Equal("", Macro(fixedOnly, 9));
        Assert.Equal("F0F00240", Macro(fixedOnly, 25));
        Assert.Equal("", Macro(fixedOnly, 26));
    }
}
