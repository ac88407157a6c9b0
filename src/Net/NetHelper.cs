/*
 * Shortcuts that build a client, attach the callbacks and external data, start the request at once
 * and return the client. Callers can then read its progress and results. DownloadFile uses
 * NetClientDownload with resumable parts and an optional checksum. SendRequest uses NetClient and
 * sends a byte request.
 */
using System.Collections.Generic;
using ZENRIVAN.Common.Extensions;

namespace ZENRIVAN.Common.Net
{
    public static class NetHelper
    {
        public static NetClient DownloadFile(string url, string savePath, System.Action<NetClient> onSuccessful, System.Action<NetClient> onError, System.Action<NetClient> onProgress = null, byte[] postData = null, Dictionary<string, string> headers = null, string checkSum = null, System.Object externalData = null, bool isDebug = false)
        {
            NetClientDownload netClient = new NetClientDownload(url, savePath, postData, headers, checkSum, isDebug);
            // Adding to the empty default delegates. A null argument, such as the default
            // onProgress, leaves them unchanged.
            netClient.OnSuccessful += onSuccessful;
            netClient.OnError += onError;
            netClient.OnProgress += onProgress;
            netClient.SetExternalData(externalData);
            netClient.SendData();
            return netClient;
        }
        
        public static NetClient SendRequest(string url, System.Action<NetClient> onSuccessful, System.Action<NetClient> onError, System.Action<NetClient> onProgress = null, byte[] postData = null, Dictionary<string, string> headers = null, System.Object externalData = null, bool isDebug = false)
        {
            // A null postData makes this a GET request.
            NetClient netClient = new NetClient(url, postData, headers, isDebug);
            netClient.OnSuccessful += onSuccessful;
            netClient.OnError += onError;
            netClient.OnProgress += onProgress;
            netClient.SetExternalData(externalData);
            // SendData returns the result as bytes. Text decodes them as UTF-8.
            netClient.SendData();
            return netClient;
        }
    }
}
