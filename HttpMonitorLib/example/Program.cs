/*
 * Each of the three delegate types gets a lambda handler, which is then called directly with fixed
 * sample values. ConfirmRequest reports back through its ref parameter; the other two handlers
 * store their result in a captured local that is printed after the call.
 */
using System;
using HttpMonitorLib;

namespace HttpMonitorExample
{
    /// <summary>
    /// Hands a handler of each of HttpMonitorLib's three delegate types its values and prints what
    /// comes back.
    /// </summary>
    static class Program
    {
        static void Main()
        {
            const string url = "http://localhost/TMR/default.asp";

            _IHttpMonEvents_ConfirmRequestEventHandler confirmRequest =
                (int id, int containerId, string requestUrl, int totalInstances, ref bool itsMine) =>
                {
                    itsMine = requestUrl.StartsWith("http://localhost/TMR/");
                };
            bool mine = false;
            confirmRequest(1, 0, url, 1, ref mine);
            Console.WriteLine("ConfirmRequest: itsMine = {0}", mine);

            double fraction = 0;
            _IHttpMonEvents_OnProgressEventHandler onProgress =
                (id, containerId, requestUrl, grfBSCF, progress, progressMax) =>
                {
                    // When progressMax is 0 the fraction is set to 0 instead of dividing by zero;
                    // the call below passes 1536 of 4096, which gives 0.375.
                    fraction = progressMax == 0 ? 0 : (double)progress / progressMax;
                };
            onProgress(1, 0, url, 0, 1536, 4096);
            Console.WriteLine("OnProgress: {0:0.000} of the download", fraction);

            string error = null;
            _IHttpMonEvents_OnErrorEventHandler onError =
                (id, containerId, requestUrl, result, errorCode) =>
                {
                    error = string.Format("result 0x{0:X8}, error code {1}", result, errorCode);
                };
            // The cast needs unchecked because 0x800C0005 is larger than int.MaxValue; the X8
            // format prints the same bits back as 800C0005.
            onError(1, 0, url, unchecked((int)0x800C0005), 12029);
            Console.WriteLine("OnError: {0}", error);
        }
    }
}
