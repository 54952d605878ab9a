/*
 * Module header flag bits, one of which marks ModPlug mode.
 */
using System;

namespace Zenvorix.NostalgicPlayer.Agent.ModuleConverter.Mo3Converter.Containers;

[Flags]
internal enum HeaderFlag
{
    ModPlugMode = 0x10000,
}
