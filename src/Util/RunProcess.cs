/*
 * Runs an external program with no window and with its output and error streams redirected. Both
 * streams are read line by line on background threads into one handler. That handler can echo each
 * line to the console, append it to Output and raise OutputDataReceived. Run either waits and
 * reports success by exit code, or returns at once and leaves the process in the field until Kill,
 * DisposeProcess or the next Run.
 */
using System;
using System.Diagnostics;

namespace Ixtarex.Util
{
    public class RunProcess
    {
        private Process process;

        private ProcessStartInfo info;

        private bool outputConsole;
        private bool saveOutput;
        private readonly object outputLock = new object();

        public RunProcess(string command)
        {
            // Splits at the first space: "git status -s" gives program git and arguments "status
            // -s". With no space, the whole trimmed text is the program.
            int index = command.IndexOf(' ');
            if (index < 0)
            {
                Init(command.Trim(), "");
                return;
            }
            string processPath = command.Substring(0, index).Trim();
            string cmdLineArgs =
                command.Substring(index, command.Length - index).Trim();

            Init(processPath, cmdLineArgs);
        }

        public RunProcess(string processPath, string arguments)
        {
            Init(processPath, arguments);
         }

        void Init(string processPath, string arguments)
        {
            info = new ProcessStartInfo();
            info.FileName = processPath;
            info.ErrorDialog = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;

            info.CreateNoWindow = true;
            info.UseShellExecute = false;
            info.Arguments = arguments;

            process = null;

            outputConsole = true;
            saveOutput = false;
        }

        public bool Run(bool outputConsole = true, bool saveOutput = false, bool blocking = true)
        {
            // Releases the previous process object first; disposing it does not stop a process
            // that is still running.
            DisposeProcess();
            this.outputConsole = outputConsole;
            this.saveOutput = saveOutput;

            // Kept in the field, so a non-blocking run goes on until it ends or is killed.
            process = Process.Start(info);
            {
                if(process != null)
                try
                {
                    process.OutputDataReceived += process_OutputDataReceived;
                    process.ErrorDataReceived += process_OutputDataReceived;

                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();
                    
                    if (blocking)
                    {
                        process.WaitForExit();
                        process.Refresh();
                        bool success = true;
                        // Any nonzero exit code counts as failure; the object is released before
                        // returning.
                        if (process.ExitCode != 0)
                        {
                            success = false;
                        }
                        DisposeProcess();
                        return success;
                    }

                }

                catch
                {
                    // An exception while hooking up the streams or waiting releases the process
                    // and reports failure.
                    DisposeProcess();
                    return false;
                }
            }

            return true;
        }

        public event ItemEventHandler<string> OutputDataReceived;

        public void DisposeProcess()
        {
            if (process != null)
            {
                process.Dispose();
                process = null;
            }       
        }

        public void Kill()
        {
            if (process != null)
            {
                try
                {
                    process.Kill();
                    process.WaitForExit();
                }

                finally
                {
                    // Runs even if Kill throws, so the field is cleared while the exception still
                    // propagates.
                    DisposeProcess();
                }
            }
        }

        /// <summary>
        /// Run never resets this, so saved lines add up across runs until a caller sets it.
        /// </summary>
        public string Output { get; set; }

        private void process_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            string data = e.Data;

            // A null line marks the end of that stream.
            if(data == null)
            {
                return;
            }

            if(saveOutput)
            {
                // Output and error arrive on two reader threads.
                lock (outputLock)
                    Output += data + "\n";
            }

            if (outputConsole)
            {
                Console.WriteLine(data);
            }

            // Copying the delegate keeps a handler removed on another thread from becoming null
            // between the check and the call.
            var handler = OutputDataReceived;

           
            if (handler != null)
            {
                handler(sender, new ItemEventArgs<string>(data));
            }
        }
     }
}
