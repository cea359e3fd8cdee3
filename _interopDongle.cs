using System.Security.Cryptography;
using System.Management;

using System.Runtime.InteropServices;

namespace belmeto
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _interopDongle
    {
        [DispId(2000)]
        bool sliirdX(out string SlData);

        [DispId(2001)]
        bool sliiwrX(string password, int address, int length, ref string SlData);
    }
}
