using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using BocaPrinter;
using PrinterStub;
using Xunit;

public class FunctionsTests {
    readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
    readonly StringWriter received = new StringWriter();
    readonly Functions printer = new Functions();
    string ErrorCode_ = "";
    Task served;

    // Starts the printer's stand-in on a free port and connects to it.
    int Connect() {
        listener.Start();
        // Accepting inside the task lets ConnectPrinter below reach the waiting listener.
        served = Task.Run(() => Printer.Serve(listener.AcceptTcpClient(), received));
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        Assert.True(printer.ConnectPrinter("127.0.0.1", port, ref ErrorCode_));
        return port;
    }

    [Fact]
    public void ConnectsClosesAndReportsARefusedConnection() {
        int port = Connect();
        Assert.True(printer.CloseConn());
        listener.Stop();
        Assert.False(printer.ConnectPrinter("127.0.0.1", port, ref ErrorCode_));
        Assert.Contains("refused", ErrorCode_);
    }

    [Fact]
    public void PrintsALabelAndWaitsInVainWithoutPrintCommand() {
        string response = "";
        Connect();
        Assert.True(printer.PrintLabel("<RC10,10>HELLO<p>", ref response));
        Assert.Equal("\u0006", response);
        Assert.Contains("<RC10,10>HELLO<p>", received.ToString());
        // Without <p> the stub stays silent, so the call fails and response keeps the earlier ACK.
        Assert.False(printer.PrintLabel("<RC10,10>HELLO", ref response));
        Assert.Equal("\u0006", response);
    }

    [Fact]
    public async Task SendsTheTicketCount() {
        Connect();
        printer.SetTicketCount(5);
        printer.CloseConn();
        // Awaiting served makes sure the stub has read the closed stream to its end before its log
        // is checked.
        await served;
        Assert.Equal("<tkl1,30><tkr1,5>", received.ToString().Trim());
    }

    [Fact]
    public void TurnsStatusCodesIntoMessages() {
        string message = "";
        bool isError = true;
        printer.ErrorCodeString(6, ref message, ref isError);
        Assert.Equal(("OK", false), (message, isError));
        printer.ErrorCodeString(16, ref message, ref isError);
        Assert.Equal(("Sin Tickets", true), (message, isError));
        isError = false;
        printer.ErrorCodeString(29, ref message, ref isError);
        Assert.Equal(("Cutter Jam", true), (message, isError));
        isError = true;
        printer.ErrorCodeString(99, ref message, ref isError);
        Assert.Equal(("", true), (message, isError));
    }
}
