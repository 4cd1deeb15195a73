// Stand-in for the sheet report parts of the host application's core library (ATSIICore.SheetReport),
// which is not available here: only the members the sheet report calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using AlraLio.Localization;
using AlraLio.Utility;
using AlraLio.Utility.Collections;
using AlraLio.Utility.IniFile;
using ATSIICore.Jobs;
using ATSIICore.Report.Data;
using ATSIICore.SheetReport.SheetReportOptions.Data;
using ATSIICore.Sheets;
using ATSIICore.TargetTolerance;
using GenericGUI;

namespace ATSIICore.SheetReport
{
    public interface ISheetReportXmlBuilder
    {
        XmlDocument Build(IResourceBundle resourceBundle, string projectName, string jobName, int sheetNumber, bool isFront, bool actualMode,
                          List<XmlElement> measurements, Set setAttributes);
    }

    /// <summary>
    /// A SheetReport element for one sheet side, with one Measurement element per measurement of a
    /// selected attribute, holding its actual or its target value.
    /// </summary>
    public class SheetReportXmlBuilder : ISheetReportXmlBuilder
    {
        public XmlDocument Build(IResourceBundle resourceBundle, string projectName, string jobName, int sheetNumber, bool isFront, bool actualMode,
                                 List<XmlElement> measurements, Set setAttributes)
        {
            var document = new XmlDocument();
            XmlElement report = document.CreateElement("SheetReport");
            report.SetAttribute("Project", projectName);
            report.SetAttribute("Job", jobName);
            report.SetAttribute("Sheet", sheetNumber.ToString());
            report.SetAttribute("Side", resourceBundle.GetString(isFront ? "Top" : "Bottom"));
            report.SetAttribute("Mode", resourceBundle.GetString(actualMode ? "Actual" : "Target"));
            foreach (XmlElement measurement in measurements.Where(m => setAttributes.Contains(Enum.Parse(typeof(EAttributeType), m.GetAttribute("Attribute")))))
            {
                XmlElement value = document.CreateElement("Measurement");
                value.SetAttribute("Attribute", measurement.GetAttribute("Attribute"));
                value.SetAttribute("Value", measurement.GetAttribute(actualMode ? "Actual" : "Target"));
                report.AppendChild(value);
            }
            document.AppendChild(report);
            return document;
        }
    }

    public class SheetReportGenerator
    {
        private readonly ReportGenerator m_generator;
        private readonly IJobDataSource m_jobDataSource;
        private readonly ISheetReportXmlBuilder m_xmlBuilder;
        private readonly IResourceBundle m_resourceBundle;

        public SheetReportGenerator(ReportGenerator generator, IJobDataSource jobDataSource, IJobLocker jobLocker, ISheetReportXmlBuilder xmlBuilder,
                                    IResourceBundle resourceBundle)
        {
            m_generator = generator;
            m_jobDataSource = jobDataSource;
            m_xmlBuilder = xmlBuilder;
            m_resourceBundle = resourceBundle;
        }

        public string ReportFileName { get; private set; }

        /// <summary>
        /// Saves the report's XML to the output file and renders it; a job that is not perfecting is
        /// read on its front.
        /// </summary>
        public void Generate(int jobID, string jobName, string projectName, int sheetNumber, bool isJobPerfecting, bool isFront, bool actualMode,
                             Dictionary<EAttributeType, bool> attributeTypeToSelectedMap, string templateFilename, string xmlOutputFile,
                             ShowerWaitDialog shower, bool showWaitDialog)
        {
            isFront = isFront || !isJobPerfecting;
            var setAttributes = new Set();
            setAttributes.UnionWith(attributeTypeToSelectedMap.Where(pair => pair.Value).Select(pair => (object)pair.Key));
            // The host names the file with Windows separators.
            xmlOutputFile = xmlOutputFile.Replace('\\', Path.DirectorySeparatorChar);
            m_xmlBuilder.Build(m_resourceBundle, projectName, jobName, sheetNumber, isFront, actualMode,
                               m_jobDataSource.GetMeasurements(jobID, sheetNumber, isFront), setAttributes).Save(xmlOutputFile);
            ReportFileName = m_generator.Generate(xmlOutputFile, templateFilename);
        }
    }

    /// <summary>
    /// Builds the same report XML as the generator, read straight from the database.
    /// </summary>
    public class DBSheetReportDataSource
    {
        private readonly XmlDocument m_connection;
        private readonly IResourceBundle m_resourceBundle;

        public DBSheetReportDataSource(XmlDocument connection, RetargetContext retargetContext, IResourceBundle resourceBundle)
        {
            m_connection = connection;
            m_resourceBundle = resourceBundle;
        }

        public XmlDocument Generate(int jobID, bool isFront, int sheetNumber, Set setAttributes, bool actualMode)
        {
            XmlElement job = ATSIIAppsHelper.GetJob(m_connection, jobID);
            return new SheetReportXmlBuilder().Build(m_resourceBundle, job.GetAttribute("Project"), job.GetAttribute("Name"), sheetNumber, isFront,
                                                     actualMode, new JobDataSource(m_connection).GetMeasurements(jobID, sheetNumber, isFront), setAttributes);
        }
    }
}

namespace ATSIICore.SheetReport.SheetReportOptions.Data
{
    public class SheetReportOptionsModel
    {
        private readonly OKSheetDataSource m_okSheetDataSource;
        private Dictionary<EAttributeType, bool> m_attributeTypeToSelectedMap = new Dictionary<EAttributeType, bool>();

        public SheetReportOptionsModel(OKSheetDataSource okSheetDataSource, ATS2IniFile configurationSettings)
        {
            m_okSheetDataSource = okSheetDataSource;
            ActualMode = configurationSettings.Read("SheetReport", "ActualMode") != bool.FalseString;
        }

        public int SheetNumber { get; set; }

        public bool IsFrontPerfecting { get; set; } = true;

        public bool ActualMode { get; set; }

        public List<int> OKSheetNumbers { get; private set; } = new List<int>();

        public void LoadOKSheets(int jobID)
        {
            OKSheetNumbers = m_okSheetDataSource.GetOKSheetNumbers(jobID);
        }

        public void InitAttributeInfo(Dictionary<EAttributeType, bool> attributeTypeToSelectedMap)
        {
            m_attributeTypeToSelectedMap = new Dictionary<EAttributeType, bool>(attributeTypeToSelectedMap);
        }

        public Dictionary<EAttributeType, bool> GetAttributeTypeToSelectedStateMap() => m_attributeTypeToSelectedMap;
    }
}

namespace ATSIICore.SheetReport.SheetReportOptions
{
    public interface ISheetReportOptionsView : AlraLio.UI.IShowDialog
    {
        bool OpenFileInBrowser { get; set; }
    }

    public class FrmSheetReportOptions : Form, ISheetReportOptionsView
    {
        public readonly ListBox SheetList = new ListBox();
        public readonly RadioButton TopButton = new RadioButton { Text = "Top" };
        public readonly RadioButton BottomButton = new RadioButton { Text = "Bottom" };
        public readonly CheckBox ActualCheck = new CheckBox { Text = "Actual" };
        public readonly CheckedListBox AttributeList = new CheckedListBox { CheckOnClick = true };
        public readonly CheckBox OpenFileInBrowserCheck = new CheckBox { Text = "Open file in browser", AutoSize = true };
        public readonly Button OkButton = new Button { Text = "OK" };

        public FrmSheetReportOptions(bool bShowOpenFileInBrowser)
        {
            Text = "Sheet Report Options";
            OpenFileInBrowserCheck.Visible = bShowOpenFileInBrowser;
            var panel = new FlowLayoutPanel { Dock = DockStyle.Fill };
            panel.Controls.AddRange(new Control[] { SheetList, TopButton, BottomButton, ActualCheck, AttributeList, OpenFileInBrowserCheck, OkButton });
            Controls.Add(panel);
        }

        public bool OpenFileInBrowser
        {
            get => OpenFileInBrowserCheck.Checked;
            set => OpenFileInBrowserCheck.Checked = value;
        }
    }

    public class SheetReportOptionsController
    {
        private readonly SheetReportOptionsModel m_model;
        private readonly FrmSheetReportOptions m_view;

        public SheetReportOptionsController(SheetReportOptionsModel model, FrmSheetReportOptions view)
        {
            m_model = model;
            m_view = view;
            m_view.OkButton.Click += (sender, e) => OnOk();
            m_view.OpenFileInBrowserCheck.CheckedChanged += (sender, e) => eOpenFileBrowser?.Invoke();
        }

        public event Action eOkButtonClicked;

        public event Action eOpenFileBrowser;

        /// <summary>
        /// Shows the job's OK sheets and the model's choices; the side is chosen only for a
        /// perfecting job.
        /// </summary>
        public void ReInit(int jobID, bool isJobPerfecting)
        {
            m_model.LoadOKSheets(jobID);
            if (m_model.OKSheetNumbers.Count == 0)
            {
                throw new InvalidOperationException("The job has no OK sheet.");
            }
            if (!m_model.OKSheetNumbers.Contains(m_model.SheetNumber))
            {
                m_model.SheetNumber = m_model.OKSheetNumbers[0];
            }
            m_model.IsFrontPerfecting = m_model.IsFrontPerfecting || !isJobPerfecting;

            m_view.SheetList.Items.Clear();
            m_view.SheetList.Items.AddRange(m_model.OKSheetNumbers.Cast<object>().ToArray());
            m_view.SheetList.SelectedItem = m_model.SheetNumber;
            m_view.TopButton.Checked = m_model.IsFrontPerfecting;
            m_view.BottomButton.Checked = !m_model.IsFrontPerfecting;
            m_view.BottomButton.Enabled = isJobPerfecting;
            m_view.ActualCheck.Checked = m_model.ActualMode;
            m_view.AttributeList.Items.Clear();
            foreach (KeyValuePair<EAttributeType, bool> pair in m_model.GetAttributeTypeToSelectedStateMap())
            {
                m_view.AttributeList.Items.Add(pair.Key, pair.Value);
            }
        }

        public void Close()
        {
            m_view.Close();
        }

        private void OnOk()
        {
            m_model.SheetNumber = (int)m_view.SheetList.SelectedItem;
            m_model.IsFrontPerfecting = m_view.TopButton.Checked;
            m_model.ActualMode = m_view.ActualCheck.Checked;
            Dictionary<EAttributeType, bool> attributeTypeToSelectedMap = m_model.GetAttributeTypeToSelectedStateMap();
            for (int i = 0; i < m_view.AttributeList.Items.Count; i++)
            {
                attributeTypeToSelectedMap[(EAttributeType)m_view.AttributeList.Items[i]] = m_view.AttributeList.GetItemChecked(i);
            }
            eOkButtonClicked?.Invoke();
        }
    }
}
