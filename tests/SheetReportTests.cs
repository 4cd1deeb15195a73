/*
 * Drives the sheet report through its real dialogs and checks what it leaves behind. RunReport
 * starts a run while a timer script acts on each dialog by its title, in order, and returns when
 * the run ends. The static constructor puts a recording xdg-open first on PATH, so opening the
 * report appends its path to a log instead. The tests then read the report's XML, its HTML page
 * and the INI file under the ATSII folder in LocalApplicationData. They rely on a job database
 * whose projects Magazines and Packaging hold the named jobs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using AlraLio.Utility.Application;
using AlraLio.Utility.IniFile;
using ATSIICore.Data;
using ATSIICore.JobList;
using ATSIICore.SheetReport.SheetReportOptions;
using ATSIICore.SheetReport.SheetReportOptions.Data;
using ATSIICore.Sheets;
using ATSIICore.UI;
using SheetReport.Data;
using Xunit;

public class SheetReportTests
{
    /// <summary>
    /// Locates the files the tests read back: the INI files through GetIniFilePath and the report
    /// output folder through GetDefaultFileWriterDirectory.
    /// </summary>
    private static readonly INIFileFactory Files = new INIFileFactory(new FileLocationHelper(false, EApplicationType.ATSII, false));
    /// <summary>
    /// The fake xdg-open appends one line to this log per launch; a test that counts launches
    /// deletes it first.
    /// </summary>
    private static readonly string Opened = Path.Combine(Path.GetTempPath(), "sheet-report-opened.log");

    static SheetReportTests()
    {
        // A recording xdg-open first on PATH: no test opens a browser.
        string bin = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "sheet-report-bin")).FullName;
        // The script appends its first argument, the report path, to the log and opens nothing.
        File.WriteAllText(bin + "/xdg-open", "#!/bin/sh\necho \"$1\" >> " + Opened + "\n");
        // Waiting for chmod makes the script executable before any test can start a process.
        Process.Start("chmod", "+x " + bin + "/xdg-open").WaitForExit();
        // Processes started afterwards by name from this process find this xdg-open before any
        // other.
        Environment.SetEnvironmentVariable("PATH", bin + ":" + Environment.GetEnvironmentVariable("PATH"));
    }

    [Fact]
    public void NamesTheReportForTheMenu()
    {
        Assert.Equal("Sheet Report", new SheetReport.SheetReport().GetName());
    }

    [Fact]
    public void WritesAndRendersTheChosenSheetThenShowsThePopup()
    {
        List<object> sheets = null;
        RunReport(Choose("Magazines", "Spring Issue"),
                  ("Sheet Report Options", form =>
                  {
                      var options = (FrmSheetReportOptions)form;
                      sheets = options.SheetList.Items.Cast<object>().ToList();
                      // Cleared so that this run, going by the saved choice, opens no browser.
                      options.OpenFileInBrowserCheck.Checked = false;
                      // The boxed 3 matches the list item by Equals; it is the second of the OK
                      // sheets 1 and 3.
                      options.SheetList.SelectedItem = 3;
                      options.BottomButton.Checked = true;
                      options.ActualCheck.Checked = false;
                      // When the list follows EAttributeType order, index 1 is DotGain, so no
                      // DotGain value is expected below.
                      options.AttributeList.SetItemChecked(1, false);
                      options.OkButton.PerformClick();
                  }),
                  ("Report Generated", Close),
                  ("Job Chooser", Close));

        Assert.Equal(new object[] { 1, 3 }, sheets);
        var report = new XmlDocument();
        report.Load(Files.GetDefaultFileWriterDirectory() + "/SheetReport.xml");
        XmlElement root = report.DocumentElement;
        // Side and Mode pass through a resource bundle; the literal words expected match a bundle
        // that returns its keys.
        Assert.Equal(("3", "Bottom", "Target"), (root.GetAttribute("Sheet"), root.GetAttribute("Side"), root.GetAttribute("Mode")));
        // The values are Target attributes because ActualCheck was cleared.
        Assert.Equal(new[] { "Density=1.36", "GrayBalance=0.5" },
                     root.ChildNodes.Cast<XmlElement>().Select(m => m.GetAttribute("Attribute") + "=" + m.GetAttribute("Value")));
        Assert.True(File.Exists(Files.GetDefaultFileWriterDirectory() + "/SheetReport.html"));
    }

    [Fact]
    public void KeepsTheOpenInBrowserChoiceAndOpensTheReportOnlyWhenChosen()
    {
        File.Delete(Opened);
        string written = null;
        RunReport(Choose("Magazines", "Insert"),
                  ("Sheet Report Options", form =>
                  {
                      var options = (FrmSheetReportOptions)form;
                      // Setting false and then true always raises a CheckedChanged to true,
                      // whatever was saved, because setting Checked to its current value raises no
                      // event.
                      options.OpenFileInBrowserCheck.Checked = false;
                      options.OpenFileInBrowserCheck.Checked = true;
                      // The file is read inside the step, before OK, so the assertion shows the
                      // choice was written when the box changed.
                      written = File.ReadAllText(Files.GetIniFilePath("SheetReport.ini"));
                      options.OkButton.PerformClick();
                  }),
                  ("Report Generated", Close),
                  ("Job Chooser", Close));
        // xdg-open runs as a separate process, so the test polls up to 50 × 100 ms = 5 s for the
        // log to appear.
        for (int i = 0; i < 50 && !File.Exists(Opened); i++)
        {
            Thread.Sleep(100);
        }

        bool shown = false;
        RunReport(Choose("Magazines", "Insert"),
                  ("Sheet Report Options", form =>
                  {
                      var options = (FrmSheetReportOptions)form;
                      // The box should show the choice the first run saved; clearing it keeps this
                      // run from opening anything.
                      shown = options.OpenFileInBrowserCheck.Checked;
                      options.OpenFileInBrowserCheck.Checked = false;
                      options.OkButton.PerformClick();
                  }),
                  ("Report Generated", Close),
                  ("Job Chooser", Close));
        // Gives any launch from the second run time to reach the log before the count below.
        Thread.Sleep(500);

        Assert.Contains("OpenFileInBrowser=True", written);
        Assert.True(shown);
        // Exactly one line: only the first run opened the report.
        Assert.Equal(new[] { Files.GetDefaultFileWriterDirectory() + "/SheetReport.html" }, File.ReadAllLines(Opened));
    }

    [Fact]
    public void ShowsAnErrorAndKeepsTheChooserOpenForAJobWithNoOKSheet()
    {
        // The Carton job has no OK sheet, so an Error box appears first; the chooser is still open
        // to be closed afterwards.
        RunReport(Choose("Packaging", "Carton"), ("Error", Close), ("Job Chooser", Close));
    }

    [Fact]
    public void ModelRefusesNullModelsAndReadsJobSheetSideAndModeLive()
    {
        var chooser = new ModelJobChooser(new List<Job>());
        var options = new SheetReportOptionsModel(new OKSheetDataSource(), new ATS2IniFile(Files));
        Assert.Equal("modelJobChooser", Assert.Throws<ArgumentNullException>(() => new SheetReportModel(null, options)).ParamName);
        Assert.Equal("modelOptions", Assert.Throws<ArgumentNullException>(() => new SheetReportModel(chooser, null)).ParamName);

        // Values set after construction are visible through the model, so it reads the chooser and
        // options models rather than copying them.
        var model = new SheetReportModel(chooser, options);
        chooser.JobID = 2;
        options.SheetNumber = 3;
        options.IsFrontPerfecting = false;
        options.ActualMode = false;

        Assert.Equal((2, 3, false, false), (model.JobID, model.SheetNumber, model.IsPerfectingFront, model.ActualMode));
    }

    /// <summary>
    /// Selecting the project raises ProjectSelected, which refills JobList, so the job can be found
    /// by its name at once; Single throws on zero or several matches.
    /// </summary>
    private static (string, Action<Form>) Choose(string project, string job) => ("Job Chooser", form =>
    {
        var chooser = (FrmJobChooserView)form;
        chooser.ProjectList.SelectedItem = project;
        chooser.JobList.SelectedItem = chooser.JobList.Items.Cast<object>().Single(item => item.ToString() == job);
        chooser.SelectButton.PerformClick();
    });

    private static void Close(Form form) => form.Close();

    /// <summary>
    /// Runs the report while a timer takes each step, in turn, on the last open form once it has
    /// the step's title. The modal dialogs block the step that opens them, so a step acts through
    /// BeginInvoke, after restarting the timer.
    /// </summary>
    private static void RunReport(params (string Title, Action<Form> Act)[] steps)
    {
        // Steps run strictly in order; a step whose title does not match waits and is never
        // skipped.
        var queue = new Queue<(string Title, Action<Form> Act)>(steps);
        // Past the deadline every tick closes the top form, unwinding the dialogs so that Run
        // returns and Assert.Empty reports the unused steps.
        DateTime deadline = DateTime.Now.AddSeconds(30);
        var timer = new System.Windows.Forms.Timer { Interval = 100 };
        timer.Tick += (sender, e) =>
        {
            // Stopped until the posted callback runs. The callback restarts the timer before
            // acting, because an action that opens a modal dialog does not return until that
            // dialog closes.
            timer.Stop();
            if (Application.OpenForms.Count == 0)
            {
                return;
            }
            // The last open form is the topmost dialog, the only one that takes input.
            Form form = Application.OpenForms[Application.OpenForms.Count - 1];
            form.BeginInvoke((Action)(() =>
            {
                timer.Start();
                if (DateTime.Now > deadline)
                {
                    form.Close();
                }
                else if (queue.Count > 0 && queue.Peek().Title == form.Text)
                {
                    queue.Dequeue().Act(form);
                }
            }));
        };
        timer.Start();
        // Returns only once its last dialog closes; the timer ticks in the message loops inside
        // it.
        new SheetReport.SheetReport().Run(null);
        timer.Dispose();
        // Empty only if every step found its form before the run ended.
        Assert.Empty(queue);
    }
}
