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
                    // as long as this process holds it. A copy started at the same moment may have
                    // created it since the check above, and then this one only forwards.
                    _semaphore = new Semaphore(0, 1, _semaphoreName, out bool createdNew);
                    if (!createdNew)
                    {
                        SendArguments();
                        return false;
                    }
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
        /// Serves one client at a time (max one pipe instance), then loops to wait for the next
        /// launch.
        /// </summary>
        private void ListenForArguments()
        {
            try
            {
                while (true)
                {
                    using (var pipe = new NamedPipeServerStream(_semaphoreName, PipeDirection.In, 1))
                    {
                        try
                        {
                            pipe.WaitForConnection();
                            using (var sr = new StreamReader(pipe))
                            {
                                // Reads just the first line, which matches the single WriteLine in
                                // SendArguments.
                                string receivedArguments = sr.ReadLine();
                                // OnArgumentsReceived must be set before a second copy connects. It
                                // runs on the listener thread, not the UI thread. If it is null or
                                // throws, or the copy goes away, the error is logged and listening
                                // goes on.
                                OnArgumentsReceived.Invoke(receivedArguments);
                            }
                        }
                        catch (Exception e)
                        {
                            _log.Error(e, "Unexpected error while serving a second instance.");
                        }
                    }
                }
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
                    // Waits up to 5 s for the first copy's pipe; past that the catch logs and this
                    // copy exits.
                    pipe.Connect(5000);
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
