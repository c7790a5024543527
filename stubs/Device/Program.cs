// Stand-in of an OMNEO device for this project: serves the MCU2 firmware manager on 127.0.0.1.
using System;
using System.Net;
using System.Net.Sockets;

namespace DeviceStandIn
{
    public static class Program
    {
        /// <summary>
        /// Usage: Device PORT IMAGE_FILE [--secure]
        /// </summary>
        public static void Main(string[] args)
        {
            bool secure = 0 <= Array.IndexOf(args, "--secure");
            string[] arguments = Array.FindAll(args, argument => "--secure" != argument);
            int port = int.Parse(arguments[0]);

            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("MCU2 device stand-in listening on 127.0.0.1:{0}{1}, keeping images in {2}",
                port, (secure ? " over TLS" : ""), arguments[1]);

            new MCU2Device(arguments[1], secure).Serve(listener);
        }
    }
}
