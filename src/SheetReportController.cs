/*
 * Drives the sheet report UI and report generation. The constructor wires the event handlers.
 * Picking a project stores its name. Picking a job loads the attribute selections and the browser
 * flag, then opens the options dialog modally over the job chooser. Toggling the browser option
 * saves it to the model and to SheetReport.ini. The options OK button generates the report through
 * SheetReportGenerator, shows where it went and closes the options controller. Base-class hooks
 * are answered here by building the XML from DBSheetReportDataSource, returning the model's
 * attribute map and composing a success popup.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using ATSIICore;
using ATSIICore.Data;
using ATSIICore.Jobs;
using ATSIICore.Report;
using ATSIICore.SheetReport;
using ATSIICore.SheetReport.SheetReportOptions;
using ATSIICore.UI;
using GenericGUI;
using SheetReport.Data;
using AlraLio.Utility;
using AlraLio.Utility.Collections;
using AlraLio.Utility.IniFile;
using ControllerJobChooser = ATSIICore.ControllerJobChooser;
using ATSIICore.TargetTolerance;

namespace SheetReport
{
    public class SheetReportController : ReportController
    {
        #region Constructors

        public SheetReportController(
            FrmJobChooserView frmJobChooser,
            ISheetReportOptionsView dlgOptions,
            ControllerJobChooser controllerJobChooser,
            SheetReportOptionsController controllerOptions,
            SheetReportModel model,
            IPerfecting perfecting,
            ReportDensityOnlyController reportDensityOnlyController,
            ShowerWaitDialog shower,
            SheetReportGenerator generator,
            string reportsDirectory,
            INIFileFactory iniFileFactory) : base(iniFileFactory, "SheetReport.ini")
        {

            m_frmJobChooser = frmJobChooser;
            m_dlgOptions = dlgOptions;
            m_controllerJobChooser = controllerJobChooser;
            m_controllerOptions = controllerOptions;
            m_model = model;
            m_perfecting = perfecting;
            m_reportDensityOnlyController = reportDensityOnlyController;
            m_shower = shower;
            m_generator = generator;
            _reportsDirectory = reportsDirectory;
            _iniFileFactory = iniFileFactory;
            // Starts as a document holding only an XML declaration; GetXmlReport replaces it with
            // each generated document.
            _xmlDocument = new XmlDocument();
            _xmlDocument.AppendChild(_xmlDocument.CreateXmlDeclaration("1.0", "UTF-16", null));

            // Handlers are attached last so every field they read is already set.
            AttachListeners();
        }
        
        #endregion // Constructors

        #region Methods

        public void Run()
        {
            m_frmJobChooser.ShowDialog();
        }

        #endregion // Methods

        #region Protected Methods

        private void OnJobNameSelected(string strJobName)
        {
            // Refresh the density only view for the selected job
            m_reportDensityOnlyController.UpdateDensityOnlyView(m_model.JobID);

            // The density refresh sits outside the try, so a failure there is not caught here.
            // Failures while loading settings or showing the dialog are reported through the wait
            // dialog shower.
            try
            {
                // Read the attribute selections from the local machine configuration
                var attributeTypeToSelectionMap = Report.ReportBuilderHelper.GetReportAttributeTypesFromLocalMachineConfiguration();

                // Pass the attribute selections on to the model
                m_model.InitAttributeInfo(attributeTypeToSelectionMap);

                // Obtain the Job Name from the view
                m_model.JobNameSelected = strJobName;

                // Need to reinitialize the m_controllerOptions
                m_controllerOptions.ReInit(m_model.JobID, m_perfecting.IsJobPerfecting(m_model.JobID));

                // Set Open In Browser - should only be called BEFORE the ShowDialog in order to avoid any race condition
                m_dlgOptions.OpenFileInBrowser = GetOpenFileInBrowserFromIniFile();

                // The dialog is opened modally with the job chooser as its owner, so this handler
                // blocks until the options dialog closes.
                m_dlgOptions.ShowDialog(m_frmJobChooser);
            }
            catch (Exception ex)
            {
                m_shower.PopupErrorMessageBox(ex);
            }
        }

        private void OnProjectSelected(string strProjectName)
        {
            m_model.ProjectNameSelected = strProjectName;
        }

        /// <summary>
        /// Virtual so a subclass can supply its own data source; this one reads through the
        /// application's SQL connection with a new RetargetContext and the report resource bundle.
        /// </summary>
        protected virtual DBSheetReportDataSource CreateDBSheetReportDataSource(XmlDocument xmlDoc)
        {
            return new DBSheetReportDataSource(ATSIIAppsHelper.GetSqlConnection(), new RetargetContext(), ResourceBundleReport.GetResourceBundle());
        }

        protected override void Close()
        {
            m_controllerOptions.Close();
        }
        
        #endregion // Protected Methods


        #region Events

        private void OnGenerateReportClicked()
        {
            string strTemplateFilename = "SheetReport.rdlx";
            // The XML is written as SheetReport.xml in the INI factory's default writer directory;
            // with a directory of Out, the path is Out\SheetReport.xml.
            string xmlSheetReportOutputFile = _iniFileFactory.GetDefaultFileWriterDirectory() + "\\SheetReport.xml";

            // Job perfecting is queried from the data source at click time, while the sheet, side
            // and mode come from the options model through SheetReportModel.
            m_generator.Generate(m_model.JobID,
                                 m_model.JobNameSelected,
                                 m_model.ProjectNameSelected,
                                 m_model.SheetNumber,
                                 m_perfecting.IsJobPerfecting(m_model.JobID),
                                 m_model.IsPerfectingFront,
                                 m_model.ActualMode,
                                 GetAttributeTypeToSelectedMap(),
                                 strTemplateFilename,
                                 xmlSheetReportOutputFile,
                                 m_shower,
                                 true);

            // Display where report was "saved"
            ShowReportResults(m_shower);

            // The file name is copied only after Generate and ShowReportResults have returned, so
            // it holds this run's output.
            m_strReportFilename = m_generator.ReportFileName;

            Close();
        }

        private void OnFrmJobChooserActivated(object sender, EventArgs e)
        {
            // Runs on every activation of the job chooser form, not only the first.
            LaunchReport();
        }

        #endregion // Events


        #region Protected Methods (cont'd)

        protected override XmlDocument GetXmlReport(Set setAttributes)
        {
            // A new data source is created on each call, and the document it returns becomes the
            // new _xmlDocument.
            DBSheetReportDataSource dataSourceReport = CreateDBSheetReportDataSource(_xmlDocument);
            _xmlDocument = dataSourceReport.Generate(m_model.JobID, m_model.IsPerfectingFront, m_model.SheetNumber, setAttributes, m_model.ActualMode);

            return _xmlDocument;
        }

        protected override Dictionary<EAttributeType, bool> GetAttributeTypeToSelectedMap()
        {
            return m_model.GetAttributeTypeToSelectedStateMap();
        }

        protected override void DisplayPopUp()
        {
            string strPopUpMsg = ResourceBundleReport.GetResourceBundle().GetString("Successfully Generated Report For:") + "\n\n";
            // For sheet 3, this line is eight spaces, then the localized SheetNumber label filled
            // with 3, then a newline. The next line ends in Top when the front side is selected
            // and Bottom otherwise.
            strPopUpMsg += "        " + String.Format(ResourceBundleReport.GetResourceBundle().GetString("SheetNumber:  {0}"), m_model.SheetNumber) + "\n";
            strPopUpMsg += "        " + ResourceBundleReport.GetResourceBundle().GetString("Perfecting Side:") + "  ";

            if (m_model.IsPerfectingFront)
            {
                strPopUpMsg += ResourceBundleReport.GetResourceBundle().GetString("Top");
            }
            else
            {
                strPopUpMsg += ResourceBundleReport.GetResourceBundle().GetString("Bottom");
            }

            m_shower.PopupMessageBoxWithTitle(strPopUpMsg, ResourceBundleReport.GetResourceBundle().GetString("Report Generated"));
        }

        #endregion



        #region Private Methods

        /// <summary>
        /// Runs once from the constructor; calling it again would attach each handler a second
        /// time, so one event would run its handler twice.
        /// </summary>
        protected void AttachListeners()
        {
            m_controllerJobChooser.eJobSelectedDelegate += OnJobNameSelected;
            m_controllerOptions.eOkButtonClicked += OnGenerateReportClicked;
            m_frmJobChooser.ProjectSelected += OnProjectSelected;
            m_controllerOptions.eOpenFileBrowser +=  OnOpenFileBrowser;
            m_frmJobChooser.Activated += OnFrmJobChooserActivated;
        }

        /// <summary>
        /// Copies the dialog's current option to the model and persists it to the INI file, so the
        /// next job selection reads it back before the dialog opens.
        /// </summary>
        private void OnOpenFileBrowser()
        {
            m_model.OpenFileInBrowser = m_dlgOptions.OpenFileInBrowser;
            SetOpenFileInBrowserFrominiFile(m_dlgOptions.OpenFileInBrowser);
        }

        #endregion

        #region Member variables

        private readonly SheetReportModel m_model;
        private readonly FrmJobChooserView m_frmJobChooser;
        private readonly ISheetReportOptionsView m_dlgOptions;
        private readonly ControllerJobChooser m_controllerJobChooser;
        private readonly SheetReportOptionsController m_controllerOptions;
        private readonly ShowerWaitDialog m_shower;
        private readonly SheetReportGenerator m_generator;
        private readonly IPerfecting m_perfecting;
        private readonly ReportDensityOnlyController m_reportDensityOnlyController;
        private readonly string _reportsDirectory;
        private readonly INIFileFactory _iniFileFactory;
        /// <summary>
        /// Not readonly because GetXmlReport replaces it.
        /// </summary>
        private XmlDocument _xmlDocument;

        #endregion // Member variables
    }
}
