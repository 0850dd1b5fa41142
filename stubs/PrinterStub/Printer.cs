// Stand-in for the Boca printer, a device that is not rebuilt here. It listens on 127.0.0.1 at the
// port given as its one argument, writes each line it receives, and answers a line that holds the
// FGL print command <p> with the status byte 6 (ACK). Other lines get no answer.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace PrinterStub {
    public static class Printer {
        public static void Main(string[] args) {
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            while (true) {
                Serve(listener.AcceptTcpClient(), Console.Out);
            }
        }
        public static void Serve(TcpClient client, TextWriter log) {
            using (client) {
                Stream ClientStream = client.GetStream();
                var sr = new StreamReader(ClientStream);
                string sLine;
                while ((sLine = sr.ReadLine()) != null) {
                    log.WriteLine(sLine);
                    if (sLine.Contains("<p>")) {
                        ClientStream.WriteByte(6);
                    }
                }
            }
        }
    }
}
