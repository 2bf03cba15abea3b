// Stand-in for the notification server: the real one is a whole host program that can't be had
// here. It listens on the pipe that SnarlWin32.SendRequest connects to and, for each request in
// turn, prints it as received and answers with the next token (1, 2, 3 ...). It keeps no store of
// registered applications and checks no authentication.
using System;
using System.IO;
using System.IO.Pipes;

namespace NotificationServer
{
    class Program
    {
        static void Main(string[] args)
        {
            int token = 0;
            while (true)
            {
                using (NamedPipeServerStream pipe = new NamedPipeServerStream("SnarlWin32", PipeDirection.InOut))
                {
                    pipe.WaitForConnection();
                    Console.WriteLine(new StreamReader(pipe).ReadLine());
                    StreamWriter writer = new StreamWriter(pipe) { AutoFlush = true };
                    token++;
                    writer.WriteLine(token);
                }
            }
        }
    }
}
