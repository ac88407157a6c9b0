/*
 * Downloads a URL into a file in resumable parts. An XML sidecar (NetConfig) next to the target
 * lists the part files already written and the expected total size. The constructor loads the
 * sidecar, uses the size of the existing parts as the range start and names the next part.
 * SendData records the new part, saves the sidecar and downloads into that part, and GetWebRequest
 * asks for bytes starting at the range start. On completion the parts are joined into the target,
 * the parts and sidecar are deleted, and the optional MD5 check decides between OnSuccessful and
 * OnError. An error also deletes the parts and sidecar, so only a run that never completed can be
 * resumed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using ZENRIVAN.Common.Extensions;
using ZENRIVAN.Common.Utils;

namespace ZENRIVAN.Common.Net
{
    public class NetClientDownload : NetClient
    {
        /// <summary>
        /// Buffer size used when joining parts into the target.
        /// </summary>
        private readonly int _preallocatedSize;
        private readonly string _checkSum;

        private readonly string _filePath;
        private readonly string _fileConfigPath;
        private readonly string _fileTmpPath;

        /// <summary>
        /// Bytes already on disk from earlier parts. For example, parts of 1000 and 500 bytes give
        /// 1500, and the request asks for bytes from 1500 onward.
        /// </summary>
        private readonly long _rangeStart;
        private readonly NetConfig _config;


        public NetClientDownload(string urlRequest, string filePath, byte[] postData = null, Dictionary<string, string> headers = null, string checkSum = null, bool isDebug = false, int preallocatedSize = 8192) : base(urlRequest, postData, headers, isDebug)
        {
            _preallocatedSize = preallocatedSize;
            _filePath = filePath;
            _checkSum = checkSum;
            _fileConfigPath = _filePath + "_config.xml";
            if (!_fileConfigPath.IsFileExists())
            {
                _config = new NetConfig();
                _config.Url = Url;
                _config.Path = _filePath;
            }
            else
            {
                string xmlText = FileTools.ReadAllText(_fileConfigPath);
                if (xmlText != null) 
                {
                    _config = DeserializeXML<NetConfig>(xmlText);
                    _config.InitParts();
                }
            }
            // A sidecar for a different URL is dropped: the target, its parts and the sidecar are
            // deleted, an error is reported and the download starts afresh with a new sidecar.
            if (!_config.ValidateUrl(Url))
            {
                // The error args are stored first so that SendError reads this exception through
                // Error.
                _dataCompleted = new AsyncCompletedEventArgs(new Exception("NO VALIDATE URL"), true, null);
                FileTools.DeleteFile(_filePath);
                SendError();
                base.Dispose();
                _config = new NetConfig();
                _config.Url = Url;
                _config.Path = _filePath;
            }
            _rangeStart = _config.GetSize();
            // With two parts still listed after InitParts, the new part is the target path
            // followed by "_part_2.tmp".
            _fileTmpPath = _filePath + "_part_" + _config.Parts.Count + ".tmp";
        }

        public override void SendData(object userToken = null)
        {
            // The part is listed and saved before the download starts. A run interrupted
            // mid-transfer therefore leaves the part listed for the next constructor.
            _config.AddPart(_fileTmpPath);
            _config.Save(_fileConfigPath);

            Log("DownloadFileAsync " + Url + "\n" + Method);
            // Always a file download into the new part, whatever the request's method or post
            // data.
            DownloadFileAsync(_uri, _fileTmpPath, userToken);
        }

        protected override WebRequest GetWebRequest(Uri uri)
        {
            WebRequest wRequest = base.GetWebRequest(uri);
            if (_rangeStart > 0) 
            {
                // Request was set by the base call. This adds a Range header asking for bytes from
                // _rangeStart to the end.
                Request.AddRange(_rangeStart);
            }
            // DownloadFileAsync writes no body, so PostData is written here.
            if (RequestData.PostData != null)
            {
                // The body is written while the request is being built. This works because the
                // base call has already set the method from RequestData.
                using (Stream stream = wRequest.GetRequestStream())
                {
                    stream.Write(RequestData.PostData, 0, RequestData.PostData.Length);
                }
            }
            return wRequest;
        }

        protected override void OnDownloadFileCompleted(AsyncCompletedEventArgs args)
        {
            base.OnDownloadFileCompleted(args);
            _dataCompleted = args;
            // This handles the case where the known total is already on disk, such as a total of
            // 1500 with a range start of 1500. A request for bytes past the end can then fail, but
            // the file is complete, so any error is cleared and the success path runs.
            if (_config.Total > 0 && _rangeStart >= _config.Total)
            {
                if (_dataCompleted.Error != null)
                {
                    // Keeps Cancelled and UserState but drops the error.
                    _dataCompleted = new AsyncCompletedEventArgs(null, args.Cancelled, args.UserState);
                }
                SendSuccessful();
            }
            else
            {
                if (args.Error != null)
                {
                    SendError();
                }
                else
                {
                    SendSuccessful();
                }
            }
        }

        protected override void OnDownloadProgressChanged(DownloadProgressChangedEventArgs args)
        {
            // Total is saved to the sidecar whenever it changes, so a later run can compare it
            // with the bytes on disk. It is the whole file's size: on a resume, the bytes already
            // on disk plus what the response announces. An unknown length (-1) is kept as it is.
            long total = args.TotalBytesToReceive < 0 ? args.TotalBytesToReceive : _rangeStart + args.TotalBytesToReceive;
            // Example: 1500 bytes on disk and 500 announced give 2000. That value is saved once,
            // and later events with the same value skip the write.
            if (_config.Total != total) 
            {
                _config.Total = total;
                _config.Save(_fileConfigPath);
            }
            // The base class then stores the args and calls OnProgress. Progress measures only
            // this part's response.
            base.OnDownloadProgressChanged(args);
        }

        private void SendSuccessful()
        {
            Log("OnSuccessful: " + Url + "\n" + StatusCode + "\n" + Text);
            // The parts are joined before the checksum is computed, so the check covers the whole
            // target file.
            MoveFile();
            if (CheckMD5Sum())
            {
                OnSuccessful.InvokeSafe(this);
            }
            else
            {
                // On a mismatch the joined target file is left in place.
                Exception error = new Exception("NO CHECK MD5 SUM");
                _dataCompleted = new AsyncCompletedEventArgs(error, _dataCompleted.Cancelled, _dataCompleted.UserState);
                SendError();
            }
        }

        private void SendError()
        {
            Log("OnError: " + Url + "\n" + Method + "\n" + Error.Message);
            DeleteAllParts();
            OnError.InvokeSafe(this);
        }

        /// <summary>
        /// Deletes any existing target, then appends each listed part in order, reading chunks of
        /// at most _preallocatedSize bytes. A 20000-byte part with 8192 gives reads of 8192, 8192
        /// and 3616.
        /// </summary>
        private void MoveFile()
        {
            FileTools.DeleteFile(_filePath);
            using (FileStream stream = new FileStream(_filePath, FileMode.Append))
            {
                for (int indexPart = 0; indexPart < _config.Parts.Count; indexPart++)
                {
                    using (FileStream streamPart = File.OpenRead(_config.Parts[indexPart]))
                    {
                        long position = 0;
                        long sizeFile = streamPart.Length;
                        while (sizeFile > 0)
                        {
                            int readSize = (_preallocatedSize <= (streamPart.Length - position)) ? _preallocatedSize : (int)(streamPart.Length - position);
                            byte[] byteData = new byte[readSize];
                            streamPart.Read(byteData, 0, readSize);
                            stream.Write(byteData, 0, readSize);
                            position += readSize;
                            sizeFile -= readSize;
                        }
                    }
                }
                // This also deletes the sidecar, so the next construction for this path starts
                // fresh.
                DeleteAllParts();
            }
        }

        private void DeleteAllParts()
        {
            for (int indexPart = 0; indexPart < _config.Parts.Count; indexPart++)
            {
                FileTools.DeleteFile(_config.Parts[indexPart]);
            }
            FileTools.DeleteFile(_fileConfigPath);
        }

        private bool CheckMD5Sum()
        {
            // No checksum means the check passes.
            if(_checkSum.IsNullOrEmpty())
            {
                return true;
            }
            string md5Sum = MD5.CalculateFileMD5(_filePath);
            // The digest must equal _checkSum exactly, including letter case.
            return !md5Sum.IsNullOrEmpty() && md5Sum.Equals(_checkSum);
        }
    }
}
