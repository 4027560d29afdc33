/*
 * Sends each message to BepInEx's log and, through a LogQueue, to a text file at _path, and
 * TrimIfLarge keeps that file bounded. Write reaches both outputs, while WriteFileOnly reaches
 * only the file; neither lets an output failure reach the caller. Append and TrimIfLarge share one
 * lock, so a trim never runs in the middle of an append.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using BepInEx.Logging;
using GameRules.Core;

namespace GameRules.Adapters
{
    // BepInEx's own log and our file: when a change does not take, the file is the record of what
    // was requested and applied
    internal sealed class RulesLog
    {
        private const long TrimAboveBytes = 1024 * 1024;
        private const int KeepBytes = 200 * 1024;
        private readonly ManualLogSource _bepinex;
        private readonly string _path;
        private readonly object _gate = new();
        private readonly LogQueue _file;

        public RulesLog(ManualLogSource bepinex, string path)
        {
            _bepinex = bepinex;
            _path = path;
            // The queue writes through Append, and each piece of work it hands over is started on
            // the thread pool without being awaited.
            _file = new LogQueue(Append, work => { _ = Task.Run(work); });
        }

        public void Write(string message)
        {
            try
            {
                if (HookFailure.Is(message))
                {
                    // A hook that refused to install is logged as an error so it stands out
                    _bepinex.LogError(message);
                }
                else
                {
                    _bepinex.LogInfo(message);
                }
            }
            catch (Exception)
            {
                // Output plumbing is not worth a second failure
            }

            WriteFileOnly(message);
        }

        // For records that go to the file only, not to BepInEx's log
        public void WriteFileOnly(string message)
        {
            try
            {
                // The timestamp is taken when the message is queued, not when it reaches the file.
                _file.Add(DateTime.Now, message);
            }
            catch (Exception)
            {
                // Output plumbing is not worth a second failure
            }
        }

        private void Append(string text)
        {
            lock (_gate)
            {
                File.AppendAllText(_path, text);
            }
        }

        // Our file has no size cap of its own, so once it passes 1 MB only the last 200 KB are kept,
        // cut at the next line so no surviving line is torn
        public void TrimIfLarge()
        {
            lock (_gate)
            {
                try
                {
                    FileInfo file = new(_path);
                    if (!file.Exists || file.Length <= TrimAboveBytes)
                    {
                        return;
                    }
                    byte[] tail = File.ReadAllBytes(_path);
                    int cut = tail.Length - KeepBytes;
                    // For a 1,300,000-byte file, cut = 1,300,000 − 204,800 = 1,095,200, and the
                    // kept part starts one byte after the first newline at or after that offset.
                    // With no newline, IndexOf returns −1, lineStart becomes 0, and the cut is
                    // made at byte 1,095,200.
                    int lineStart = Array.IndexOf(tail, (byte)'\n', cut) + 1;
                    File.WriteAllBytes(_path, tail[(lineStart > 0 ? lineStart : cut)..]);
                }
                catch (Exception)
                {
                    // Trimming is housekeeping; the file keeps growing until the next try
                }
            }
        }
    }
}
