// The shortest host: does the loading application's part, listing the report and running it.
using System;

static class Program
{
    [STAThread]
    static void Main()
    {
        var report = new SheetReport.SheetReport();
        Console.WriteLine(report.GetName());
        report.Run(null);
    }
}
