using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using Camera;
using Xunit;

namespace LprConnector.Tests
{
    /// <summary>
    /// Each test gets a camera stand-in on a free port of 127.0.0.1 and reads what the driver logs.
    /// The SDK's state is process-wide, so every test that uses it is in this one collection.
    /// </summary>
    [Collection("SDK")]
    public abstract class CameraTest : IDisposable
    {
        protected const string Login = "admin";
        protected const string Password = "secret";
        protected readonly int Port = FreePort();
        protected readonly CameraServer Camera;
        private readonly StringWriter output = new StringWriter();
        private readonly TextWriter console = Console.Out;
        private readonly List<LprConnector> connectors = new List<LprConnector>();

        protected CameraTest()
        {
            Console.SetOut(TextWriter.Synchronized(output));
            Camera = new CameraServer(Port, Login, Password);
            Camera.Start();
        }

        public void Dispose()
        {
            foreach (LprConnector connector in connectors) connector.Disconnect();
            Camera.Dispose();
            Console.SetOut(console);
        }

        protected string Output
        {
            get { lock (output) return output.ToString(); }
        }

        /// <summary>
        /// A driver set up as the host example sets it up, for the camera of this test or the one
        /// on the given port.
        /// </summary>
        protected LprConnector Connector(string password = Password, int port = 0)
        {
            LprConnector connector = new LprConnector("7", "Gate camera", "Gate", "127.0.0.1", port == 0 ? Port : port, false,
                Login, password, true, false, false, false, false, false, false, 0, true, false, 0, 0, 0, false, false, 0, false);
            connectors.Add(connector);
            return connector;
        }

        /// <summary>
        /// Waits until the log holds the text, and fails after ten seconds.
        /// </summary>
        protected void WaitForOutput(string text)
        {
            for (int waited = 0; !Output.Contains(text); waited += 50)
            {
                Assert.True(waited < 10000, "not logged: " + text + "\n" + Output);
                Thread.Sleep(50);
            }
        }

        protected static T Take<T>(BlockingCollection<T> events)
        {
            T e;
            Assert.True(events.TryTake(out e, 10000), "no event");
            return e;
        }

        /// <summary>
        /// Hands a structure to the driver's alarm callback as the SDK does, from unmanaged memory.
        /// </summary>
        protected static void Raise(LprConnector connector, int command, object structure)
        {
            int size = Marshal.SizeOf(structure);
            IntPtr info = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.StructureToPtr(structure, info, false);
                CHCNetSDK.NET_DVR_ALARMER alarmer = new CHCNetSDK.NET_DVR_ALARMER { lUserID = 0, sDeviceIP = "127.0.0.1" };
                Assert.True(connector.MsgCallback_V31(command, ref alarmer, info, (uint)size, IntPtr.Zero));
            }
            finally
            {
                Marshal.FreeHGlobal(info);
            }
        }

        protected static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
