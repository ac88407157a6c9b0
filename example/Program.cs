using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using ZENRIVAN.Common.Net;
using ZENRIVAN.Common.Unity;
using ZENRIVAN.Common.Utils;

namespace ZENRIVAN.Common.Example
{
    /// <summary>
    /// Downloads -url to -path, checked against an optional -md5, as a game's code would, and plays
    /// the engine's part: the main thread's SynchronizationContext and the frame loop that calls
    /// CoroutineManager's LateUpdate.
    /// </summary>
    public static class Program
    {
        public static int Main()
        {
            var args = CommandLineUtils.GetCommandLineArgs();
            var errors = new StringBuilder();
            var url = CommandLineUtils.TryGetArgsValue("url", args, errors);
            var path = CommandLineUtils.TryGetArgsValue("path", args, errors);
            string md5;
            args.TryGetValue("md5", out md5);
            if (errors.Length > 0)
            {
                Console.Write(errors);
                return 1;
            }

            var manager = CoroutineManager.Instance;
            var frameContext = new FrameContext();
            SynchronizationContext.SetSynchronizationContext(frameContext);
            var exitCode = -1;
            NetHelper.DownloadFile(url, path,
                client => manager.Dispatch(() =>
                {
                    Console.WriteLine("Saved {0}, MD5 {1}", Path.GetFullPath(path), MD5.CalculateFileMD5(path));
                    exitCode = 0;
                }),
                client => manager.Dispatch(() =>
                {
                    Console.WriteLine("Error: {0}", client.Error.Message);
                    exitCode = 1;
                }),
                checkSum: md5);

            // The engine runs what was posted to the main thread, and calls LateUpdate by name, once
            // a frame.
            var lateUpdate = typeof(CoroutineManager).GetMethod("LateUpdate", BindingFlags.Instance | BindingFlags.NonPublic);
            while (exitCode < 0)
            {
                Thread.Sleep(10);
                frameContext.Update();
                lateUpdate.Invoke(manager, null);
            }
            return exitCode;
        }
    }
}
