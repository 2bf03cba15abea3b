using System;
using System.IO;
using System.IO.Pipes;
using System.Security.Cryptography;

namespace fullphat.libSnarlWin32
{
    /// <summary>
    /// Sends requests to the notification server. There is no Windows message system here, so the
    /// server is reached through the local named pipe "SnarlWin32": one request line out, one
    /// answer line (the token the server issued) back.
    /// </summary>
    public static class SnarlWin32
    {
        public enum ConnectionStatus { Connecting, Connected, NoServer, Closed }

        public static event Action<ConnectionStatus> OnStatusChanged;

        const string PipeName = "SnarlWin32";
        const int ConnectTimeout = 2000;

        static readonly string[] Actions = { "NOTIFY", "FORWARD", "REGISTER", "SUBSCRIBE", "UNSUBSCRIBE" };

        public static Version Version
        {
            get { return typeof(SnarlWin32).Assembly.GetName().Version; }
        }

        public static bool IsValidAction(string action)
        {
            return Array.IndexOf(Actions, action) >= 0;
        }

        /// <summary>
        /// Any name other than the four known ones gives the default value, with which
        /// Win32Request.SetAuthentication adds nothing.
        /// </summary>
        public static HashAlgorithmName HashTypeFromString(string name)
        {
            string upper = name.ToUpperInvariant();
            return (upper == "MD5" || upper == "SHA1" || upper == "SHA256" || upper == "SHA512") ? new HashAlgorithmName(upper) : default;
        }

        public static Win32Response SendRequest(Win32Request request)
        {
            // A malformed request is never sent.
            if (!request.IsValid)
            {
                return new Win32Response(StatusCodes.BadRequest, 0);
            }

            string answer;
            using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", PipeName, PipeDirection.InOut))
            {
                OnStatusChanged?.Invoke(ConnectionStatus.Connecting);
                try
                {
                    pipe.Connect(ConnectTimeout);
                } catch (TimeoutException)
                {
                    OnStatusChanged?.Invoke(ConnectionStatus.NoServer);
                    return new Win32Response(StatusCodes.NotRunning, 0);
                }

                OnStatusChanged?.Invoke(ConnectionStatus.Connected);
                StreamWriter writer = new StreamWriter(pipe) { AutoFlush = true };
                writer.WriteLine(request.ToString());
                answer = new StreamReader(pipe).ReadLine();
            }

            OnStatusChanged?.Invoke(ConnectionStatus.Closed);
            int token;
            if (Int32.TryParse(answer, out token))
            {
                return new Win32Response(StatusCodes.OK, token);
            }
            return new Win32Response(StatusCodes.Failed, 0);
        }
    }
}
