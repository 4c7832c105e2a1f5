/*
 * Opens a TCP connection and exposes a text reader and writer over one shared network stream, both
 * using the system default encoding; connect must run before sr, sw or close are used.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using log4net;

namespace Obdevo.command
{
	public class MainTcpConnection
    {
        private NetworkStream stream;
        private TcpClient client;

        public StreamReader sr { get; set; }
        public StreamWriter sw { get; set; }

        public void connect(string hostname, Int32 port)
        {
            client = new TcpClient(hostname, port);
            client.ReceiveTimeout = 60000;
            client.SendTimeout = 60000;
            stream = client.GetStream();
            sr = new StreamReader(stream, Encoding.Default);
            sw = new StreamWriter(stream, Encoding.Default);
            // Each write is sent to the socket at once, with no separate Flush call needed.
            sw.AutoFlush = true;
        }

        public void close()
        {
			sr.Close();
			sw.Close();
            stream.Close();
            client.Close();
        }
    }
}
