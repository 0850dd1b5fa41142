/*
 * Talks to a printer over a TCP socket by writing text commands and reading back whatever
 * characters it returns. ConnectPrinter must run before PrintLabel or SetTicketCount, since both
 * use the socket and writer it stores in fields; CloseConn closes them. PrintLabel sends one line
 * and polls for a reply, and ErrorCodeString turns a numeric status into a message plus an error
 * flag. Connection and read failures are reported through bool results and ref strings.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace BocaPrinter {
    public class Functions {
        /// <summary>
        /// This is shared connection state: it is replaced on each ConnectPrinter and used by every
        /// send and read.
        /// </summary>
        TcpClient clientSocket;
        Stream ServerStream;
        StreamWriter sw;
        StreamReader sr;

        public bool ConnectPrinter(string IPAddress_, int TCPPort_, ref string ErrorCode_) {
            try {
                // This drops any earlier connection before reconnecting. On the first call the
                // field is still null, so Close throws and the empty catch absorbs it.
                clientSocket.Close();
            } catch (Exception err) { }

            try {
                clientSocket = new TcpClient(IPAddress_, TCPPort_);
                ServerStream = clientSocket.GetStream();

                sw = new StreamWriter(ServerStream);
                sr = new StreamReader(ServerStream);

                // Each WriteLine reaches the socket at once, so the printer receives the command
                // before PrintLabel starts polling for its reply.
                sw.AutoFlush = true;

            } catch (Exception err) {
                // Only the exception message is handed back. On success ErrorCode_ is left as the
                // caller passed it.
                ErrorCode_ = err.Message;
                return false;
            }
            return true;
        }
        public bool CloseConn() {
            try {
                ServerStream.Close();
                clientSocket.Close();
            } catch (Exception err) {
                return false;
            }
            return true;
        }
        public bool PrintLabel(string LabelData_, ref string response_) {
            sw.WriteLine(LabelData_);

            int iTimeout = 0;
            // This polls every 100 ms for at most 51 rounds (iTimeout 0 to 50), so a silent
            // printer makes the call give up after about 5.1 seconds.
            while (clientSocket.Available == 0 && iTimeout < 51) {
                Thread.Sleep(100);
                iTimeout++;
            }

            if (clientSocket.Available == 0) {
                return false;
            } else {
                string sSocketResponse = "";

                // The buffer is sized to what was waiting at first. Each later read is capped by
                // both the buffer length and the current Available count.
                char[] achRead = new char[clientSocket.Available];

                while (clientSocket.Available > 0) {
                    try {
                        // iTimeout is reused here as the number of characters this Read returned.
                        iTimeout = sr.Read(achRead, 0, Math.Min(achRead.Length, clientSocket.Available));

                        for (int i = 0; i < iTimeout; i++) {
                            sSocketResponse += achRead[i];
                        }
                    } catch (Exception err) { return false; }
                }
                // response_ is set only when data arrived and every read succeeded.
                response_ = sSocketResponse;
            }
            return true;
        }
        public void SetTicketCount(int tickets) {
            // The ticket count is inserted as a decimal string into the second command.
            var sCmd = "<tkl1,30><tkr1," + tickets.ToString() + ">";
            sw.WriteLine(sCmd);
        }
        public void ErrorCodeString(int errorcode_, ref string sErrorMessage_, ref bool isError_) {
            switch (errorcode_) {
                case 2: { sErrorMessage_ = "Start of Text"; isError_ = false; break; }
                case 3: { sErrorMessage_ = "Etiqueta trabada"; isError_ = true; break; }
                case 4: { sErrorMessage_ = "Etiqueta trabada"; isError_ = true; break; }
                case 5: { sErrorMessage_ = "Test Button Ticket ACK"; isError_ = false; break; }
                case 6: { sErrorMessage_ = "OK"; isError_ = false; break; }
                case 7: { sErrorMessage_ = "Wrong File Identifier During Update"; isError_ = false; break; }
                case 8: { sErrorMessage_ = "Invalid Checksum"; isError_ = false; break; }
                case 9: { sErrorMessage_ = "Valid Checksum"; isError_ = false; break; }
                case 10: { sErrorMessage_ = "Sin Papel"; isError_ = true; break; }
                case 11: { sErrorMessage_ = "Sin Papel"; isError_ = true; break; }
                case 15: { sErrorMessage_ = "Pocos tickets"; isError_ = false; break; }
                case 16: { sErrorMessage_ = "Sin Tickets"; isError_ = true; break; }
                case 17: { sErrorMessage_ = "X-On"; isError_ = false; break; }
                case 18: { sErrorMessage_ = "Power On"; isError_ = false; break; }
                case 19: { sErrorMessage_ = "X-Off"; isError_ = true; break; }
                case 20: { sErrorMessage_ = "Bad Flash Memory"; isError_ = true; break; }
                case 21: { sErrorMessage_ = "Ticket NAK"; isError_ = true; break; }
                case 24: { sErrorMessage_ = "Ticket trabado"; isError_ = true; break; }
                case 25: { sErrorMessage_ = "Illegal Data"; isError_ = true; break; }
                case 26: { sErrorMessage_ = "Problemas en encendido"; isError_ = true; break; }
                case 27: { sErrorMessage_ = "Ticket NAK"; isError_ = true; break; }
                case 28: { sErrorMessage_ = "Downloading Error"; isError_ = false; break; }
                case 29: { sErrorMessage_ = "Cutter Jam"; isError_ = true; break; }
                // Unknown codes clear the message but leave isError_ as the caller passed it.
                default: { sErrorMessage_ = ""; break; }
            }
        }
    }
}
