using System;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using Serilog;

namespace Draberia.Services
{
    /// <summary>
    /// Lets only one copy run per user and app version. A later launch forwards its command line to
    /// the first copy over a named pipe.
    /// </summary>
    internal class SingleInstanceService
    {
        internal Action<string> OnArgumentsReceived;

        private ILogger _log;
        private Semaphore _semaphore;
        /// <summary>
        /// Includes the assembly version and user SID, so different users or versions don't see
        /// each other. The same name is used for the pipe.
        /// </summary>
        private string _semaphoreName = $"jalvavex_{Assembly.GetExecutingAssembly().GetName().Version}_{WindowsIdentity.GetCurrent().User}";
        
        internal SingleInstanceService(ILogger log)
        {
            _log = log;
        }

        internal bool IsFirstInstance()
        {
            try
            {
                // An existing semaphore means another copy is running, so this one only forwards
                // its arguments.
                if (Semaphore.TryOpenExisting(_semaphoreName, out _semaphore))
                {
                    SendArguments();
                    return false;
                }
                else
                {
                    // The semaphore is never waited on here; it exists only as a named marker for
                    // as long as this process holds it.
                    _semaphore = new Semaphore(0, 1, _semaphoreName);
                    Task.Factory.StartNew(() =>
                    {
                        ListenForArguments();
                    });
                    return true;
                }
            }
            catch (UnauthorizedAccessException)
            {
                // A semaphore that exists but can't be opened, for example one owned by another
                // session, is also treated as not first.
                return false;
            }
        }

        /// <summary>
        /// Serves one client at a time (max one pipe instance), then re-enters to wait for the next
        /// launch.
        /// </summary>
        private void ListenForArguments()
        {
            try
            {
                using (var pipe = new NamedPipeServerStream(_semaphoreName, PipeDirection.In, 1))
                {
                    pipe.WaitForConnection();
                    using (var sr = new StreamReader(pipe))
                    {
                        // Reads just the first line, which matches the single WriteLine in
                        // SendArguments.
                        string receivedArguments = sr.ReadLine();
                        // OnArgumentsReceived must be set before a second copy connects. It runs
                        // on the listener thread, not the UI thread. If it is null or throws, the
                        // catch logs the error and listening stops.
                        OnArgumentsReceived.Invoke(receivedArguments);
                    }
                }
                ListenForArguments();
            }
            catch (Exception e)
            {
                _log.Error(e, "Unexpected error while waiting for connections from a second instance.");
            }
        }

        private void SendArguments()
        {
            try
            {
                using (var pipe = new NamedPipeClientStream(".", _semaphoreName, PipeDirection.Out, PipeOptions.None))
                {
                    // Connect has no timeout, so this blocks until the first copy's pipe is ready.
                    pipe.Connect();
                    using (var sw = new StreamWriter(pipe))
                    {
                        sw.AutoFlush = true;
                        // The list includes the executable path first. Joined with spaces, so an
                        // argument that contains spaces can't be split back apart.
                        sw.WriteLine(string.Join(" ", Environment.GetCommandLineArgs()));
                    }
                }
            }
            catch (Exception e)
            {
                _log.Error(e, "Unexpected error while signaling first instance.");
            }
        }
    }
}
