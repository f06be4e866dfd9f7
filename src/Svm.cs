using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;

namespace AppsTool
{
    /// <summary>
    /// Runs the VM (svm.exe) of one app and reports its output and its status changes. Events come
    /// from the process's threads; the handler marshals them to the UI.
    /// </summary>
    public class Svm : IDisposable
    {
        public enum MsgType { Log, Status }
        public enum SvmStatus { Stopped, Running }

        public delegate void ChangeHandler(MsgType type, object value);

        public event ChangeHandler OnChange;

        public SvmStatus Status { get; private set; }

        /// <summary>
        /// The status before the last change, so a handler can tell a stop from a failed start.
        /// </summary>
        public SvmStatus PreviousStatus { get; private set; }

        /// <summary>
        /// Held while the VM starts, so a VM that exits at once is reported stopped only after it is
        /// reported running.
        /// </summary>
        private readonly object mStatusLock = new object();

        private Process mProcess;

        /// <summary>
        /// Starts the app's own svm.exe in the app folder. A start that fails is reported as a Log
        /// message and leaves the status Stopped.
        /// </summary>
        public void Start(string appPath)
        {
            Process process = new Process();
            process.StartInfo.FileName = Path.Combine(appPath, "svm.exe");
            process.StartInfo.Arguments = "kits.scode app.sab";
            process.StartInfo.WorkingDirectory = appPath;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.EnableRaisingEvents = true;
            process.OutputDataReceived += Process_DataReceived;
            process.ErrorDataReceived += Process_DataReceived;
            process.Exited += Process_Exited;

            lock (mStatusLock)
            {
                try
                {
                    process.Start();
                }
                catch (Win32Exception e)
                {
                    WriteLog(e.Message);
                    return;
                }
                mProcess = process;
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                SetStatus(SvmStatus.Running);
            }
        }

        /// <summary>
        /// Ends the VM if one runs; with wait, returns only once it has exited.
        /// </summary>
        public void Stop(bool wait)
        {
            Process process = mProcess;
            if (process == null || process.HasExited)
            {
                return;
            }
            process.Kill();
            if (wait)
            {
                // A timeout, even the longest, waits for the process alone and not for the end of
                // its output, whose handler may be waiting for this (the UI) thread.
                process.WaitForExit(int.MaxValue);
            }
        }

        public void Dispose()
        {
            Stop(true);
        }

        private void Process_DataReceived(object sender, DataReceivedEventArgs e)
        {
            // A null line marks the end of the stream.
            if (e.Data != null)
            {
                WriteLog(e.Data);
            }
        }

        private void Process_Exited(object sender, EventArgs e)
        {
            // Waits until Start has reported Running. The lock is not held while reporting: the
            // handler waits for the UI thread, which may be in Start for the next VM.
            lock (mStatusLock)
            {
            }
            // Without a timeout, WaitForExit also waits for the end of the output streams, so the
            // stop is reported after the VM's last line.
            ((Process)sender).WaitForExit();
            SetStatus(SvmStatus.Stopped);
        }

        private void SetStatus(SvmStatus status)
        {
            PreviousStatus = Status;
            Status = status;
            Raise(MsgType.Status, status);
        }

        /// <summary>
        /// The log file records what the console shows.
        /// </summary>
        private void WriteLog(string message)
        {
            Logger.WriteLog(message);
            Raise(MsgType.Log, message);
        }

        private void Raise(MsgType type, object value)
        {
            ChangeHandler handler = OnChange;
            if (handler != null)
            {
                handler(type, value);
            }
        }
    }
}
