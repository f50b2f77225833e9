/*
 * Declares delegate types for three COM event callbacks; each receives an id, a container id and a
 * URL marshaled from a BSTR, and none is exposed to COM.
 */
namespace HttpMonitorLib
{
    using System.Runtime.InteropServices;
    
    /// <summary>
    /// The handler can set itsMine, which is passed by reference back to the caller.
    /// </summary>
    [ComVisibleAttribute(false)]
    public delegate void _IHttpMonEvents_ConfirmRequestEventHandler([InAttribute()] int id, [InAttribute()] int containerId, [InAttribute()] [MarshalAs(UnmanagedType.BStr)] string url, [InAttribute()] int totalInstances, [InAttribute()] [OutAttribute()] ref bool itsMine);
    
    [ComVisibleAttribute(false)]
    public delegate void _IHttpMonEvents_OnErrorEventHandler([InAttribute()] int id, [InAttribute()] int containerId, [InAttribute()] [MarshalAs(UnmanagedType.BStr)] string url, [InAttribute()] int result, [InAttribute()] int errorCode);
    
    /// <summary>
    /// Progress values are unsigned 32-bit integers.
    /// </summary>
    [ComVisibleAttribute(false)]
    public delegate void _IHttpMonEvents_OnProgressEventHandler([InAttribute()] int id, [InAttribute()] int containerId, [InAttribute()] [MarshalAs(UnmanagedType.BStr)] string url, [InAttribute()] int grfBSCF, [InAttribute()] uint progress, [InAttribute()] uint progressMax);
}
