/*
 * Declares a COM interface, laid out as IUnknown-based, whose single QueryService method takes a
 * service GUID and an interface id and returns the requested object as a marshaled COM interface.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Windows.Forms.Design;

namespace TMRplayer
{
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
Guid("6d5140c1-7436-11ce-8034-00aa006009fa")]
    public interface IServiceProvider
    {

        void QueryService(ref Guid guidService, ref Guid riid,
            [MarshalAs(UnmanagedType.Interface)]
                    out Object ppvObject);
    }



}
