/*
 * Converts parts of a MO3 module into the extra blocks an OpenMPT-style output stream expects:
 * plugin records, a fixed-size table of MIDI macros, a bitmask of play behaviours, and the stored
 * OMPT chunk cut into a head and a tail. SplitOmptChunk feeds both WriteOmptHead and
 * WriteOmptTail, so the head and the tail of one chunk come from the same split. WriteOmptTail
 * writes the behaviour block in place of the tail when NeedModPlugBehaviour holds.
 */
using System;
using System.Linq;
using Zenvorix.NostalgicPlayer.Agent.ModuleConverter.Mo3Converter.Containers;
using Zenvorix.NostalgicPlayer.Agent.ModuleConverter.Mo3Converter.Containers.Chunks;
using Zenvorix.NostalgicPlayer.Agent.ModuleConverter.Mo3Converter.Containers.Plugins;
using Zenvorix.NostalgicPlayer.Kit.Streams;

namespace Zenvorix.NostalgicPlayer.Agent.ModuleConverter.Mo3Converter.Formats;

internal static class OpenMptExtensions
{
    private const int MacroLength = 32;
    private const int NumberOfGlobalMacros = 9;
    private const int NumberOfSfxMacros = 16;
    private const int NumberOfZxxMacros = 128;

    /// <summary>
    /// 153 slots (9 + 16 + 128) of 32 bytes each give 4896 bytes.
    /// </summary>
    public const int MidiConfigSize = 4896;

    /// <summary>
    /// Walks the leading run of complete PNAM/CNAM records, each a 4-byte mark and a 4-byte length
    /// read with BitConverter. The head ends before the first other mark, the first length that
    /// runs past the data, or the first partial header. For example, a PNAM record of length 10
    /// followed by some other mark splits at offset 18. A null chunk gives two empty arrays.
    /// </summary>
    public static (byte[] Head, byte[] Tail) SplitOmptChunk(OmptChunk? omptChunk)
    {
        if (omptChunk == null)
            return ([], []);

        var data = omptChunk.Data;
        var offset = 0;

        while (offset + 8 <= data.Length)
        {
            var mark = System.Text.Encoding.Latin1.GetString(data, offset, 4);

            if (mark != "PNAM" && mark != "CNAM")
                break;

            var length = BitConverter.ToUInt32(data, offset + 4);

            if (length > data.Length - offset - 8)
                break;

            offset += 8 + (int)length;
        }

        return (data.AsSpan(0, offset).ToArray(), data.AsSpan(offset).ToArray());
    }

    /// <summary>
    /// Each FxPlugin becomes an "F" mark with a three-digit number, where "X" replaces a zero
    /// hundreds digit (5 gives "FX05", 123 gives "F123"). That mark is followed by the data length
    /// and the data. Only the first ChannelPlugin is written, as CHFX with 4 bytes per entry.
    /// </summary>
    public static void WritePlugins(Mo3Module module, ConverterStream converterStream)
    {
        foreach (var fxPlugin in module.FindPlugin<FxPlugin>())
        {
            var plugin = fxPlugin.Plugin;

            converterStream.Write_UINT8((byte)'F');
            converterStream.Write_UINT8(plugin >= 100 ? (byte)('0' + plugin / 100) : (byte)'X');
            converterStream.Write_UINT8((byte)('0' + plugin / 10 % 10));
            converterStream.Write_UINT8((byte)('0' + plugin % 10));
            converterStream.Write_L_UINT32((uint)fxPlugin.Data.Length);

            converterStream.Write(fxPlugin.Data, 0, fxPlugin.Data.Length);
        }

        var channelPlugin = module.FindPlugin<ChannelPlugin>().FirstOrDefault();

        if (channelPlugin != null)
        {
            converterStream.WriteMark("CHFX");
            converterStream.Write_L_UINT32((uint)(channelPlugin.Plugins.Length * 4));
            converterStream.WriteArray_L_UINT32s(channelPlugin.Plugins, channelPlugin.Plugins.Length);
        }
    }

    /// <summary>
    /// A MidiChunk, if present, is copied as it is, truncated or zero-padded to the table size.
    /// Otherwise defaults are built and then overridden from the header.
    /// </summary>
    public static byte[] BuildMidiConfig(Mo3Module module)
    {
        var config = new byte[MidiConfigSize];

        var midiChunk = module.FindChunk<MidiChunk>();

        if (midiChunk != null)
        {
            Array.Copy(midiChunk.Data, config, Math.Min(midiChunk.Data.Length, config.Length));
            return config;
        }

        SetMacro(config, 0, "FF");
        SetMacro(config, 1, "FC");
        SetMacro(config, 3, "9c n v");
        SetMacro(config, 4, "9c n 0");
        SetMacro(config, 8, "Cc p");
        SetMacro(config, 9, "F0F000z");

        // Sets slots 25 to 40 as defaults, for example i = 2 gives "F0F00110".
        for (var i = 0; i < NumberOfSfxMacros; i++)
            SetMacro(config, 25 + i, $"F0F001{i * 8:X2}");

        var header = module.Header;

        // Overrides apply only when some header value is non-zero. Every slot in range is then
        // rewritten, and a zero value empties its slot.
        if (header.SfxMacros.Any(x => x != 0) || header.FixedMacros[1].Any(x => x != 0))
        {
            for (var i = 0; i < NumberOfSfxMacros; i++)
                SetMacro(config, NumberOfGlobalMacros + i, header.SfxMacros[i] != 0 ? $"F0F0{header.SfxMacros[i] - 1:X2}z" : string.Empty);

            for (var i = 0; i < NumberOfZxxMacros; i++)
                SetMacro(config, 25 + i, header.FixedMacros[1][i] != 0 ? $"F0F0{header.FixedMacros[1][i] - 1:X2}{header.FixedMacros[0][i]:X2}" : string.Empty);
        }

        return config;
    }

    /// <summary>
    /// Holds only when the ModPlug flag is set and there is no OMPT chunk, so the stored tail could
    /// not carry this information.
    /// </summary>
    public static bool NeedModPlugBehaviour(Mo3Module module)
    {
        return (module.Header.Flags & HeaderFlag.ModPlugMode) != 0 && module.FindChunk<OmptChunk>() == null;
    }

    private static readonly int[] itPlayBehaviours =
    [
         0,  7,  8,  9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20,
        21, 22, 23, 24, 25, 26, 28, 29, 30, 31, 32, 33, 34, 35, 36,
        37, 38, 39, 40, 41, 42, 43, 44, 45, 46, 47, 48, 87, 88, 100,
       102, 103, 104, 115, 119, 120, 122, 123, 124, 127, 132, 134, 135, 136, 137,
    ];

    private static readonly int[] xmPlayBehaviours =
    [
         0,  8,  9, 10, 17,
        40, 51, 52, 53, 54, 55, 56, 58, 59, 60, 61, 62, 63, 64, 65, 66, 67, 68, 69, 70, 71, 72,
        74, 75, 76, 86, 88, 89, 90, 93, 98, 112, 129, 133,
    ];

    public static void WriteModPlugBehaviour(ModuleType moduleType, ConverterStream converterStream)
    {
        var behaviours = moduleType == ModuleType.Xm ? xmPlayBehaviours : itPlayBehaviours;

        // One bit per ID. The largest ID is 137 for IT and 133 for XM, which gives 18 and 17
        // bytes.
        var bitmask = new byte[behaviours.Max() / 8 + 1];

        foreach (var behaviourId in behaviours)
            bitmask[behaviourId >> 3] |= (byte)(1 << (behaviourId & 7));

        converterStream.WriteMark("STPM");
        converterStream.WriteMark(".FSM");
        converterStream.Write_L_UINT16((ushort)bitmask.Length);
        converterStream.Write(bitmask, 0, bitmask.Length);

        if (moduleType == ModuleType.Xm)
        {
            converterStream.WriteMark("VWSL");
            converterStream.Write_L_UINT16(4);
            converterStream.Write_L_UINT32(0x0132_1102);
        }
    }

    public static void WriteOmptHead(Mo3Module module, ConverterStream converterStream)
    {
        var (head, _) = SplitOmptChunk(module.FindChunk<OmptChunk>());
        converterStream.Write(head, 0, head.Length);
    }

    public static void WriteOmptTail(Mo3Module module, ConverterStream converterStream)
    {
        if (NeedModPlugBehaviour(module))
        {
            WriteModPlugBehaviour(module.ModuleType, converterStream);
            return;
        }

        var (_, tail) = SplitOmptChunk(module.FindChunk<OmptChunk>());
        converterStream.Write(tail, 0, tail.Length);
    }

    /// <summary>
    /// Clears the whole 32-byte slot first, so an empty string blanks it. At most 31 bytes are
    /// copied, which leaves the last byte zero.
    /// </summary>
    private static void SetMacro(byte[] config, int index, string macro)
    {
        var offset = index * MacroLength;

        Array.Clear(config, offset, MacroLength);

        var bytes = System.Text.Encoding.ASCII.GetBytes(macro);
        Array.Copy(bytes, 0, config, offset, Math.Min(bytes.Length, MacroLength - 1));
    }
}
