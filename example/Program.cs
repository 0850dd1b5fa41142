// Usage: dotnet run --project example -- <host> <port> <tickets> <label>...
using System;
using BocaPrinter;

var printer = new Functions();
string ErrorCode_ = "";
// A failed connection prints the error text ConnectPrinter filled in and exits with code 1.
if (!printer.ConnectPrinter(args[0], int.Parse(args[1]), ref ErrorCode_)) {
    Console.WriteLine(ErrorCode_);
    return 1;
}
printer.SetTicketCount(int.Parse(args[2]));
for (int i = 3; i < args.Length; i++) {
    string sResponse = "";
    // A false result counts as no reply; the next label is still sent.
    if (!printer.PrintLabel(args[i], ref sResponse)) {
        Console.WriteLine("no reply");
        continue;
    }
    // Each reply character is one status code, printed as its number and decoded message.
    foreach (char chCode in sResponse) {
        string sMessage = "";
        bool isError = false;
        printer.ErrorCodeString(chCode, ref sMessage, ref isError);
        Console.WriteLine($"{(int)chCode} {sMessage} error={isError}");
    }
}
printer.CloseConn();
return 0;
