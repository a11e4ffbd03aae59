/*
 * Driver categories. EnumMember gives the serialized text, with spaces, for multiword names, whose
 * identifiers use underscores instead.
 */
using System.Runtime.Serialization;

namespace VALTELOR.Kernel.Enumeration
{
    public enum DriverCategory
    {
        Audio,
        [EnumMember(Value = "Biometric Authentication")]
        Biometric_Authentication,
        Bluetooth,
        Camera,
        [EnumMember(Value = "Card Reader")]
        Card_Reader,
        [EnumMember(Value = "Pointing Device")]
        Pointing_Device,
        [EnumMember(Value = "Software and Utility")]
        Software_and_Utility,
        USB,
        Graphics,
        Chipset,
        Networking
    }
}
