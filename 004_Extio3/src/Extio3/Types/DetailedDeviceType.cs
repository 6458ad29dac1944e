using System;

namespace Extio3.Types
{
    /// <summary>
    /// Detailed type of a unit: its <see cref="DeviceType"/> in the low byte (same values), combined
    /// with flags for its form and features. Explicit values keep stored or transmitted numbers
    /// stable.
    /// </summary>
    [Flags]
    public enum DetailedDeviceType
    {
        /// <summary>
        /// Zero, so default-initialized values read as Unknown.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Same bit as <see cref="DeviceType.Receiver"/>.
        /// </summary>
        Receiver = DeviceType.Receiver,
        /// <summary>
        /// Same bit as <see cref="DeviceType.Transmitter"/>.
        /// </summary>
        Transmitter = DeviceType.Transmitter,

        /// <summary>
        /// A stand-alone unit in its own enclosure.
        /// </summary>
        Appliance = 0x100,
        /// <summary>
        /// A board (card) installed in a computer.
        /// </summary>
        Board = 0x200,

        /// <summary>
        /// Two video heads.
        /// </summary>
        Dual = 0x1000,
        /// <summary>
        /// Four video heads.
        /// </summary>
        Quad = 0x2000,

        /// <summary>
        /// Video only (no keyboard and mouse).
        /// </summary>
        Smart = 0x10000,
        /// <summary>
        /// Video, keyboard and mouse.
        /// </summary>
        KVM = 0x20000,
        /// <summary>
        /// Mixes video from several sources on one output.
        /// </summary>
        MixVideo = 0x40000,
        /// <summary>
        /// Tiles video from several sources on one output.
        /// </summary>
        Tiled = 0x80000,

        TransmitterSmart = Transmitter | Appliance | Smart,
        TransmitterKVM = Transmitter | Appliance | KVM,
        TransmitterBoardSmart = Transmitter | Board | Smart,
        TransmitterBoardKVM = Transmitter | Board | KVM,
        SysVista2RXQuadMixVideo = Receiver | Appliance | Quad | MixVideo,
        Encore_2e4d_Tiled__Quad_ = Receiver | Appliance | Quad | Tiled,
    }

    /// <summary>
    /// Questions about a <see cref="DetailedDeviceType"/>.
    /// </summary>
    public static class DetailedDeviceTypeExtensions
    {
        /// <summary>
        /// Indicates whether the unit is a receiver.
        /// </summary>
        public static bool IsReceiver(this DetailedDeviceType type)
        {
            return (type & DetailedDeviceType.Receiver) != 0;
        }

        /// <summary>
        /// Indicates whether the unit is a transmitter.
        /// </summary>
        public static bool IsTransmitter(this DetailedDeviceType type)
        {
            return (type & DetailedDeviceType.Transmitter) != 0;
        }

        /// <summary>
        /// Indicates whether the unit is a stand-alone appliance.
        /// </summary>
        public static bool IsAppliance(this DetailedDeviceType type)
        {
            return (type & DetailedDeviceType.Appliance) != 0;
        }

        /// <summary>
        /// Indicates whether the unit is a board installed in a computer.
        /// </summary>
        public static bool IsBoard(this DetailedDeviceType type)
        {
            return (type & DetailedDeviceType.Board) != 0;
        }

        /// <summary>
        /// Indicates whether the unit has two video heads.
        /// </summary>
        public static bool IsDual(this DetailedDeviceType type)
        {
            return (type & DetailedDeviceType.Dual) != 0;
        }

        /// <summary>
        /// Indicates whether the unit has four video heads.
        /// </summary>
        public static bool IsQuad(this DetailedDeviceType type)
        {
            return (type & DetailedDeviceType.Quad) != 0;
        }
    }
}
