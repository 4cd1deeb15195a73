// Stand-in for the host application's core libraries (ATSIICore, GenericGUI, Report), which are
// not available here: only the members the sheet report calls. The job database is ATSII.xml,
// beside this assembly; the report renderer writes the report's XML into an HTML page.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using AlraLio.Localization;
using AlraLio.Utility;
using AlraLio.Utility.Collections;
using AlraLio.Utility.IniFile;
using ATSIICore.Data;
using ATSIICore.UI;
using GenericGUI;

namespace ATSIICore
{
    public static class ATSIIAppsHelper
    {
        /// <summary>
        /// The job database: ATSII.xml, loaded from beside this assembly.
        /// </summary>
        public static XmlDocument GetSqlConnection()
        {
            var database = new XmlDocument();
            database.Load(Path.Combine(Path.GetDirectoryName(typeof(ATSIIAppsHelper).Assembly.Location), "ATSII.xml"));
            return database;
        }

        public static XmlElement GetJob(XmlDocument connection, int jobID) => (XmlElement)connection.SelectSingleNode("/ATSII/Job[@ID=" + jobID + "]");
    }

    /// <summary>
    /// The texts are their own keys, in English.
    /// </summary>
    public class ResourceBundleATSIICore : IResourceBundle
    {
        public string GetString(string key) => key;
    }

    public class ControllerJobChooser
    {
        private readonly FrmJobChooserView m_view;
        private readonly ModelJobChooser m_model;

        public ControllerJobChooser(FrmJobChooserView view, ModelJobChooser model, Shower shower)
        {
            m_view = view;
            m_model = model;
            m_view.ProjectList.Items.AddRange(model.JobList.Select(job => job.Project).Distinct().ToArray());
            m_view.ProjectSelected += OnProjectSelected;
            m_view.SelectButton.Click += OnSelectClicked;
        }

        public event Action<string> eJobSelectedDelegate;

        private void OnProjectSelected(string projectName)
        {
            m_view.JobList.Items.Clear();
            m_view.JobList.Items.AddRange(m_model.JobList.Where(job => job.Project == projectName).ToArray());
        }

        private void OnSelectClicked(object sender, EventArgs e)
        {
            if (m_view.JobList.SelectedItem is JobList.Job job)
            {
                m_model.JobID = job.ID;
                eJobSelectedDelegate?.Invoke(job.Name);
            }
        }
    }
}

namespace ATSIICore.Data
{
    public class ModelJobChooser
    {
        public ModelJobChooser(List<JobList.Job> jobList)
        {
            JobList = jobList;
        }

        public List<JobList.Job> JobList { get; }

        public int JobID { get; set; }
    }
}

namespace ATSIICore.JobList
{
    public class Job
    {
        public int ID;
        public string Project;
        public string Name;

        public override string ToString() => Name;
    }

    public class JobListFactory
    {
        public List<Job> CreateJobList() => ATSIIAppsHelper.GetSqlConnection().SelectNodes("/ATSII/Job").Cast<XmlElement>()
            .Select(job => new Job { ID = int.Parse(job.GetAttribute("ID")), Project = job.GetAttribute("Project"), Name = job.GetAttribute("Name") })
            .ToList();
    }
}

namespace ATSIICore.Jobs
{
    public interface IPerfecting
    {
        bool IsJobPerfecting(int jobID);
    }

    /// <summary>
    /// The Measurement elements (Attribute, Target, Actual) of one side of a job's sheet.
    /// </summary>
    public interface IJobDataSource
    {
        List<XmlElement> GetMeasurements(int jobID, int sheetNumber, bool isFront);
    }

    public class JobDataSource : IJobDataSource, IPerfecting
    {
        private readonly XmlDocument m_connection;

        public JobDataSource(XmlDocument connection)
        {
            m_connection = connection;
        }

        public bool IsJobPerfecting(int jobID) => ATSIIAppsHelper.GetJob(m_connection, jobID).GetAttribute("Perfecting") == "true";

        public List<XmlElement> GetMeasurements(int jobID, int sheetNumber, bool isFront) => ATSIIAppsHelper.GetJob(m_connection, jobID)
            .SelectNodes("Sheet[@Number=" + sheetNumber + "]/Measurement[@Front='" + (isFront ? "true" : "false") + "']").Cast<XmlElement>().ToList();
    }

    public class JobDataSourceFactory
    {
        public IPerfecting CreatePerfectingDataSource() => new JobDataSource(ATSIIAppsHelper.GetSqlConnection());

        public IJobDataSource CreateJobDataSource() => new JobDataSource(ATSIIAppsHelper.GetSqlConnection());
    }

    /// <summary>
    /// One user on one machine: there is nothing to lock.
    /// </summary>
    public interface IJobLocker
    {
    }

    public class JobLocker : IJobLocker
    {
        public JobLocker(IJobDataSource jobDataSource, Shower shower)
        {
        }
    }
}

namespace ATSIICore.Sheets
{
    public class OKSheetDataSource
    {
        public List<int> GetOKSheetNumbers(int jobID) => ATSIIAppsHelper.GetJob(ATSIIAppsHelper.GetSqlConnection(), jobID)
            .SelectNodes("Sheet[@OK='true']").Cast<XmlElement>().Select(sheet => int.Parse(sheet.GetAttribute("Number"))).ToList();
    }

    public class SheetsDataSourceFactory
    {
        public OKSheetDataSource CreateOKSheetDataSource() => new OKSheetDataSource();
    }
}

namespace ATSIICore.TargetTolerance
{
    public class RetargetContext
    {
    }
}

namespace ATSIICore.Report
{
    public interface IReport
    {
        string GetName();

        void Run(IWin32Window parent);
    }

    public static class ResourceBundleReport
    {
        public static IResourceBundle GetResourceBundle() => new ResourceBundleATSIICore();
    }

    /// <summary>
    /// The host's main window owns the density only view; this host has none, so nothing changes.
    /// </summary>
    public class ReportDensityOnlyController
    {
        public ReportDensityOnlyController(Jobs.JobDataSourceFactory factory)
        {
        }

        public void UpdateDensityOnlyView(int jobID)
        {
        }
    }

    public abstract class ReportController
    {
        private const string Section = "Report";
        private const string OpenFileInBrowserKey = "OpenFileInBrowser";
        private readonly INIFile m_iniFile;

        protected string m_strReportFilename;

        protected ReportController(INIFileFactory iniFileFactory, string iniFileName)
        {
            m_iniFile = new INIFile(iniFileFactory.GetIniFilePath(iniFileName));
        }

        protected abstract void Close();

        protected abstract XmlDocument GetXmlReport(Set setAttributes);

        protected abstract Dictionary<EAttributeType, bool> GetAttributeTypeToSelectedMap();

        protected abstract void DisplayPopUp();

        protected void ShowReportResults(ShowerWaitDialog shower)
        {
            DisplayPopUp();
        }

        /// <summary>
        /// Opens the last report once, when the INI file asks for it, then forgets it.
        /// </summary>
        protected void LaunchReport()
        {
            if (m_strReportFilename != null && GetOpenFileInBrowserFromIniFile())
            {
                Process.Start(new ProcessStartInfo("xdg-open", "\"" + m_strReportFilename + "\"") { UseShellExecute = false });
            }
            m_strReportFilename = null;
        }

        protected bool GetOpenFileInBrowserFromIniFile() => m_iniFile.Read(Section, OpenFileInBrowserKey) != bool.FalseString;

        protected void SetOpenFileInBrowserFrominiFile(bool openFileInBrowser)
        {
            m_iniFile.Write(Section, OpenFileInBrowserKey, openFileInBrowser.ToString());
        }
    }
}

namespace ATSIICore.Report.Data
{
    /// <summary>
    /// Plain stand-in for the report renderer: writes the report's XML into an HTML page beside it.
    /// </summary>
    public class ReportGenerator
    {
        private readonly string m_name;

        public ReportGenerator(string name)
        {
            m_name = name;
        }

        public string Generate(string xmlFile, string templateFilename)
        {
            string htmlFile = Path.Combine(Path.GetDirectoryName(xmlFile), m_name + ".html");
            File.WriteAllText(htmlFile, "<html><body><h1>" + templateFilename + "</h1><pre>" + System.Net.WebUtility.HtmlEncode(File.ReadAllText(xmlFile)) + "</pre></body></html>");
            return htmlFile;
        }
    }
}

namespace ATSIICore.Reporting.UI
{
    public static class FileFinder
    {
        public static string GetReportStylesFullPath() => Path.Combine(Path.GetDirectoryName(typeof(FileFinder).Assembly.Location), "ReportStyles");
    }
}

namespace ATSIICore.UI
{
    public class FrmJobChooserView : Form
    {
        public readonly ListBox ProjectList = new ListBox();
        public readonly ListBox JobList = new ListBox();
        public readonly Button SelectButton = new Button { Text = "Select" };

        public FrmJobChooserView()
        {
            Text = "Job Chooser";
            var panel = new FlowLayoutPanel { Dock = DockStyle.Fill };
            panel.Controls.AddRange(new Control[] { ProjectList, JobList, SelectButton });
            Controls.Add(panel);
            ProjectList.SelectedIndexChanged += (sender, e) => ProjectSelected?.Invoke((string)ProjectList.SelectedItem);
        }

        public event Action<string> ProjectSelected;

        // Mono raises no Activated on a window when a modal dialog over it closes, as Windows does:
        // this view raises it once it is the last open form again.
        private bool m_covered;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Application.Idle += OnIdle;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            Application.Idle -= OnIdle;
            base.OnFormClosed(e);
        }

        private void OnIdle(object sender, EventArgs e)
        {
            bool covered = Application.OpenForms[Application.OpenForms.Count - 1] != this;
            if (m_covered && !covered)
            {
                OnActivated(e);
            }
            m_covered = covered;
        }
    }
}

namespace GenericGUI
{
    public class Shower
    {
        private readonly IWin32Window m_owner;

        public Shower(IWin32Window owner)
        {
            m_owner = owner;
        }

        public static void PopupErrorMessageBox(string message, Exception ex)
        {
            MessageBox.Show(message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public void PopupErrorMessageBox(Exception ex)
        {
            PopupErrorMessageBox(ex.Message, ex);
        }

        public void PopupMessageBoxWithTitle(string message, string title)
        {
            MessageBox.Show(m_owner, message, title);
        }
    }

    /// <summary>
    /// No wait dialog is shown here: the work is quick.
    /// </summary>
    public class ShowerWaitDialog : Shower
    {
        public ShowerWaitDialog(IWin32Window owner) : base(owner)
        {
        }
    }
}

namespace Report
{
    /// <summary>
    /// This machine has no attribute configuration: every attribute type is reported.
    /// </summary>
    public static class ReportBuilderHelper
    {
        public static Dictionary<EAttributeType, bool> GetReportAttributeTypesFromLocalMachineConfiguration() =>
            Enum.GetValues(typeof(EAttributeType)).Cast<EAttributeType>().ToDictionary(type => type, type => true);
    }
}
