/*
 * Command-line tool that turns its arguments into one request for the SnarlWin32 library, sends it
 * and prints the resulting status. Main first handles the lone --help and --version switches.
 * Otherwise it scans the arguments once into local variables, then builds a Win32Request either
 * from raw text or through Win32RequestBuilder for the chosen action. For the built request it
 * then adds data- and x- entries and optional authentication. The static _verbose flag, set during
 * the scan, decides whether the request text and connection status changes are echoed before the
 * final status line is printed.
 */
using fullphat.libSnarlWin32;
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace HeySnarl2
{
    class Program
    {
        /// <summary>
        /// Filled at the start of Main and printed only by the --version switch.
        /// </summary>
        static String VersionText = "";
        /// <summary>
        /// Set by -v during argument parsing and read by log and logr. Every log call comes after
        /// parsing finishes, so -v works wherever it appears in the argument list.
        /// </summary>
        static bool _verbose = false;

        static void Main(string[] args)
        {
            // Build version info.
            FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            string VersionString = String.Format("{0}.{1}.{2}", fvi.FileMajorPart, fvi.FileMinorPart, fvi.FileBuildPart);
            VersionText = String.Format("\nHeySnarl {0} (libSnarlWin32 {1}.{2})\nCopyright © 2019 Example Software Ltd",
                                            VersionString,
                                            SnarlWin32.Version.Major,
                                            SnarlWin32.Version.Minor);

            // Read command-line arguments and process
            if (args.Length == 1 && args[0] == "--help")
            {
                // --help and --version are honoured only as the sole argument. In "--help -v" both
                // reach the parsing loop, where --help falls to the default case and is ignored.
                printHelpPage();
                return;
            }

            if (args.Length == 1 && args[0] == "--version")
            {
                Console.WriteLine(VersionText);
                return;
            }

            // Reached only with no arguments at all, because single-argument switches were handled
            // above.
            if (args.Length < 1)
            {
                Console.WriteLine("heysnarl: try 'heysnarl --help' for more information");
                return;
            }

            List<string> arg_list = args.ToList();

            string action = "";
            string application = "";
            string body = "";
            string icon = "";
            string priority = "";
            string source = "";
            Dictionary<string, string> data_list = new Dictionary<string, string>();
            Dictionary<string, string> xheaders_list = new Dictionary<string, string>();
            string uid = "";
            // Zero means no reply port was given. SUBSCRIBE relies on this when it tests for a
            // port greater than zero.
            int reply_port = 0;
            string forward_to = "";
            string auth_type = "";
            string auth_pass = "";
            string title = "";
            string password = "";
            string request_raw = "";

            // Options that take a value advance f to consume the next argument. A value that looks
            // like a flag is therefore taken as the value, e.g. "-t -N" sets title to "-N" and
            // sets no action. When an option repeats, the last occurrence wins.
            for (int f = 0; f < arg_list.Count; f++)
            {
                switch (arg_list[f])
                {
                    // Only one action is kept, so "-N -R" produces a REGISTER request.
                    case "-N": action = "NOTIFY"; break;
                    case "-R": action = "REGISTER"; break;
                    case "-S": action = "SUBSCRIBE"; break;
                    case "-F": action = "FORWARD"; break;
                    case "-U": action = "UNSUBSCRIBE"; break;

                    // Attributes

                    case "-a":
                        f++;
                        application = safeGetEntry(arg_list, f);
                        break;

                    case "-b":
                        f++;
                        body = safeGetEntry(arg_list, f);
                        break;

                    case "-d":
                        f++;
                        string _thisdata = safeGetEntry(arg_list, f);
                        string[] _thisdatac = _thisdata.Split(new char[] { ':' }, 2);
                        if ((_thisdatac.Length == 2) && (_thisdatac[0].Trim() != "") && (_thisdatac[1].Trim() != ""))
                        {
                            data_list[_thisdatac[0].Trim()] = _thisdatac[1].Trim();
                        }
                        break;

                    case "-f":
                        f++;
                        forward_to = safeGetEntry(arg_list, f);
                        break;


                    case "-i":
                        f++;
                        icon = safeGetEntry(arg_list, f);
                        break;

                    case "-n":
                        f++;
                        // -n consumes the next two arguments, the type name and then the password.
                        auth_type = safeGetEntry(arg_list, f);
                        f++;
                        auth_pass = safeGetEntry(arg_list, f);
                        break;

                    case "-p":
                        f++;
                        priority = safeGetEntry(arg_list, f);
                        break;

                    case "-r":
                        f++;
                        // TryParse writes 0 on failure, so "-r 9000 -r abc" leaves reply_port at 0
                        // rather than 9000.
                        Int32.TryParse(safeGetEntry(arg_list, f), out reply_port);
                        break;

                    case "--raw":
                        f++;
                        request_raw = safeGetEntry(arg_list, f);
                        break;

                    case "-s":
                        f++;
                        source = safeGetEntry(arg_list, f);
                        break;

                    case "-t":
                        f++;
                        title = safeGetEntry(arg_list, f);
                        break;

                    case "-u":
                        f++;
                        uid = safeGetEntry(arg_list, f);
                        break;

                    case "-v":
                        _verbose = true;
                        break;

                    case "-w":
                        f++;
                        password = safeGetEntry(arg_list, f);
                        break;

                    case "-x":
                        f++;
                        string _thisxheader = safeGetEntry(arg_list, f);
                        string[] _thisxheaderc = _thisxheader.Split(new char[] { ':' }, 2);
                        if ((_thisxheaderc.Length == 2) && (_thisxheaderc[0].Trim() != "") && (_thisxheaderc[1].Trim() != ""))
                        {
                            xheaders_list[_thisxheaderc[0].Trim()] = _thisxheaderc[1].Trim();
                        }
                        break;

                    // Unrecognised arguments, including stray values, are skipped without any
                    // message.
                    default:
                        break;
                }
            }

            // Generate request content instance
            Win32Request win32_r = null;

            // Raw request data has precedence because it further validates the request
            if (request_raw != "")
            {
                // On the raw path the action check, the data-/x- entries and authentication are
                // all skipped. Every parsed option except -v is ignored.
                win32_r =  new Win32Request(request_raw);
            } else {

                // Is the ACTION present and valid?
                if (!SnarlWin32.IsValidAction(action))
                {
                    // An empty action, meaning no action flag was given, reaches this message
                    // unless --raw was used.
                    Console.WriteLine("\nInvalid action.\n");
                    return;
                }

                switch(action)
                {
                    case "NOTIFY":
                        // NOTIFY uses the -a application and passes an empty string as the
                        // builder's second argument.
                        win32_r = Win32RequestBuilder.NotifyRequest(application,
                                                                       "",
                                                                       title,
                                                                       body,
                                                                       icon,
                                                                       uid,
                                                                       password,
                                                                       reply_port,
                                                                       priority);
                        break;

                    case "FORWARD":
                        // FORWARD takes the -s source in place of an application.
                        win32_r = Win32RequestBuilder.ForwardRequest(source,
                                                                        title,
                                                                        body,
                                                                        icon,
                                                                        uid,
                                                                        password,
                                                                        reply_port,
                                                                        priority);
                        break;

                    case "REGISTER":
                        win32_r = Win32RequestBuilder.RegisterRequest(application,
                                                                         title,
                                                                         icon,
                                                                         password);
                        break;

                    case "SUBSCRIBE":
                        // A reply port takes precedence over -f. When neither is given, the
                        // forward_to overload is called with an empty string.
                        if (reply_port > 0)
                        {
                            win32_r = Win32RequestBuilder.SubscribeRequest(reply_port, uid);
                        } else {
                            win32_r = Win32RequestBuilder.SubscribeRequest(forward_to, uid);
                        }
                        break;

                    case "UNSUBSCRIBE":
                        win32_r = Win32RequestBuilder.UnsubscribeRequest(uid);
                        break;

                    default:
                        break;
                }

                // Add data-* entries
                foreach (KeyValuePair<string, string> entry in data_list)
                {
                    // Keys are prefixed here, so "-d colour:red" becomes the content entry
                    // "data-colour" with value "red".
                    win32_r.Content.Add("data-" + entry.Key, entry.Value);
                }

                // Add x-* entries
                foreach (KeyValuePair<string, string> entry in xheaders_list)
                {
                    win32_r.Content.Add("x-" + entry.Key, entry.Value);
                }

                // Add authentication?
                if ((auth_type != "") && (auth_pass != ""))
                {
                    // Authentication is added only when both the type and the password are
                    // non-empty. HashTypeFromString maps the type name to the library's hash type.
                    win32_r.SetAuthentication(SnarlWin32.HashTypeFromString(auth_type), auth_pass);
                }

            }

            // OK, we're good to go!

            Console.ForegroundColor = ConsoleColor.White;
            // The request text is bracketed and printed in white, but only in verbose mode.
            log("[\n" + win32_r.ToString() + "\n]");
            Console.ResetColor();

            // The handler is attached before SendRequest so that status changes raised during the
            // send are logged.
            SnarlWin32.OnStatusChanged += Win32_OnStatusChanged;

            Win32Response win32_resp = SnarlWin32.SendRequest(win32_r);
            Console.ForegroundColor = ConsoleColor.White;

            // Unlike the verbose output, this line is always printed. On OK it shows the status
            // and the returned token, e.g. "OK:<token>"; otherwise it shows only the status code.
            if (win32_resp.StatusCode == StatusCodes.OK)
            {
                Console.WriteLine("[\n" + win32_resp.StatusCode.ToString() + ":" + win32_resp.Token.ToString() + "\n]");
            } else {
                Console.WriteLine("[\n" + win32_resp.StatusCode.ToString() + "\n]");
            }

            Console.ResetColor();
        }

        /// <summary>
        /// Passes each connection status change to log, so changes appear only with -v.
        /// </summary>
        private static void Win32_OnStatusChanged(SnarlWin32.ConnectionStatus status)
        {
            log(status.ToString());
        }

        #region Utility Stuff
        /// <summary>
        /// A missing value, as when a value option is the last argument, yields "" instead of
        /// throwing, so a trailing "-t" sets an empty title. The result then has each typed
        /// two-character sequence backslash-n turned into a real newline, and each backslash-r
        /// removed, e.g. "a\nb" prints on two lines.
        /// </summary>
        private static string safeGetEntry (List<string> list, int index)
        {
            string result = "";
            // The catch swallows any exception from the index, leaving result as "".
            try
            {
                result = list[index];
            } catch
            {
                // do nothing
            }

            // fix strings to accommodate CRLFs and stuff
            result = result.Replace("\\n", "\n").Replace("\\r", "");

            return result;
        }

        private static void log(string s)
        {
            // Every diagnostic printed through log is gated on _verbose, which parsing sets before
            // any call here.
            if (_verbose)
            {
                Console.WriteLine(s);
            }
        }

        /// <summary>
        /// Same verbose gate as log, but writes without a trailing newline.
        /// </summary>
        private static void logr(string s)
        {
            if (_verbose)
            {
                Console.Write(s);
            }
        }
        #endregion


        /// <summary>
        /// The letters in parentheses after each option list the actions it applies to.
        /// </summary>
        private static void printHelpPage()
        {
            Console.WriteLine("\nUsage: heysnarl [options...]");
            Console.WriteLine("Options: (F) means FORWARD, (N) NOTIFY, (R) register, (S) subscribe, (U) unsubscribe");
            Console.WriteLine(" -F   Generate FORWARD message");
            Console.WriteLine(" -N   Generate NOTIFY message");
            Console.WriteLine(" -R   Generate REGISTER message");
            Console.WriteLine(" -S   Generate SUBSCRIBE message");
            Console.WriteLine(" -U   Generate UNSUBSCRIBE message");

            Console.WriteLine(" -a   application Id (R,N)");
            Console.WriteLine(" -b   notification body (F,N)");
            Console.WriteLine(" -d   data-* entry (F,N)");
            Console.WriteLine(" -f   forward-to URL (F,N,S)");
            Console.WriteLine(" -i   icon (F,N,R)");
            Console.WriteLine(" -n   authorisation type and password (F,N,R,S,U)");
            Console.WriteLine(" -p   priority (F,N)");
            Console.WriteLine(" -r   reply port (F,N,S)");
            Console.WriteLine(" -s   source (F)");
            Console.WriteLine(" -t   title (F,N,R)");
            Console.WriteLine(" -u   uid (F,N,S,U)");
            Console.WriteLine(" -v   Enable verbose mode");
            Console.WriteLine(" -w   password (F,N,R)");
            Console.WriteLine(" -x   x-* header (F,N)");
        }        
    }
}
