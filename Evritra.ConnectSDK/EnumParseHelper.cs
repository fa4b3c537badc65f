/*
 * Converts between ControlCommandType and PacketType by member name. Each value is turned into its
 * name and parsed as the other enum, falling back to Unknown when parsing fails.
 */
using System;

// ReSharper disable once CheckNamespace
namespace Evritra.ConnectSDK
{
    using Evritra.ConnectSDK.Control;

    internal static class EnumParseHelper
    {
        internal static PacketType ParsePacketType(this ControlCommandType controlCommandType)
        {

            PacketType lPacketType;
            // Enum.TryParse also accepts numeric text. A value with no name (ToString gives
            // digits) therefore maps to the other enum's value with that number.
            if (Enum.TryParse(controlCommandType.ToString(), out lPacketType))
            {
                return lPacketType;
            }
            return PacketType.Unknown;
        }

        internal static ControlCommandType ParseControlCommandType(this PacketType packetType)
        {
            ControlCommandType lControlCommandType;
            if (Enum.TryParse(packetType.ToString(), out lControlCommandType))
            {
                return lControlCommandType;
            }
            return ControlCommandType.Unknown;
        }

    }  // EnumParseHelper
} // Evritra.ConnectSDK
