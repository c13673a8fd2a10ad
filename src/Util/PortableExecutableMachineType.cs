/*
 * Enumerates machine types with integer values; Native is zero.
 */
namespace Ixtarex.Util
{
    public enum PortableExecutableMachineType
    {
        Native = 0x0000,

        x86 = 0x014c, //      // Intel386

        Itanium = 0x0200, //      // Intel 64
        x64 = 0x8664, //      // AMD64
    }
}
