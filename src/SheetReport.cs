/*
 * Builds the whole sheet report object graph and runs it. The application type and configuration
 * select where the INI files live. A job chooser form and its controller feed a shared
 * ModelJobChooser, and an options form and its controller feed SheetReportOptionsModel;
 * SheetReportModel wraps both models. A SheetReportGenerator is put together from a named
 * ReportGenerator, a job data source, a job locker, an XML builder and a resource bundle.
 * Everything is then handed to SheetReportController, whose Run opens the job chooser, and any
 * exception during setup or the run is shown in an error box instead of leaving Run.
 */
using System;
using System.Text;
using System.Windows.Forms;
using ATSIICore;
using ATSIICore.Data;
using ATSIICore.JobList;
using ATSIICore.Jobs;
using ATSIICore.Report;
using ATSIICore.Report.Data;
using ATSIICore.Reporting.UI;
using ATSIICore.SheetReport;
using ATSIICore.SheetReport.SheetReportOptions;
using ATSIICore.SheetReport.SheetReportOptions.Data;
using ATSIICore.Sheets;
using ATSIICore.UI;
using ControllerJobChooser = ATSIICore.ControllerJobChooser;
using GenericGUI;
using SheetReport.Data;
using AlraLio.Localization;
using AlraLio.Utility;
using AlraLio.Utility.Application;
using AlraLio.Utility.Collections;
using AlraLio.Utility.IniFile;
using AlraLio.Utility.Reporting;
using IShowDialog = AlraLio.UI.IShowDialog;

namespace SheetReport
{
    public class SheetReport : IReport
    {
        #region IReport Members

        public string GetName()
        {
            return ResourceBundleReport.GetResourceBundle().GetString("Sheet Report");
        }

        public void Run(IWin32Window parent)
        {
            try
            {
                // The application type is read once and passed to the configuration, the Belrero
                // check and the file locations, so all three agree on the same type.
                EApplicationType applicationType = new ApplicationTypeModel().ApplicationType;

                bool isBelreroApplication = new AUIUtility(new BelreroApplicationLevel(), applicationType).IsBelreroApplication();
                IConfigurationSettings appSettings = ConfigurationSettingsFactory.GetConfigurationSettings(applicationType);

                // The same factory backs the ATS2IniFile given to the options model and is also
                // passed to the controller, which uses it for SheetReport.ini and the XML output
                // directory, so all report files resolve through one location helper.
                var iniFileFactory = new INIFileFactory(new FileLocationHelper(isBelreroApplication, applicationType, appSettings.IsDensityOnly()));
                var configurationSettings = new ATS2IniFile(iniFileFactory);

                JobListFactory jobListFactory = new JobListFactory();

                // This one chooser model is shared by the chooser controller and SheetReportModel,
                // so SheetReportModel.JobID reads the job state held by the chooser.
                ModelJobChooser modelJobChooser = new ModelJobChooser(jobListFactory.CreateJobList());

                var wizardFrmJobChooser = new FrmJobChooserView();
                Shower shower = new Shower(wizardFrmJobChooser);
                var controllerJobChooser = new ControllerJobChooser(wizardFrmJobChooser, modelJobChooser, shower);

                var sheetsDataSourceFactory = new SheetsDataSourceFactory();
                var okSheetDataSource = sheetsDataSourceFactory.CreateOKSheetDataSource();
                var modelOptions = new SheetReportOptionsModel(okSheetDataSource, configurationSettings);

                var optionsView = new FrmSheetReportOptions(true);

                // The wait dialog is tied to the options form, and the same instance goes to both
                // the job locker and the controller, so their wait and result messages appear over
                // that form.
                ShowerWaitDialog waitDialogShower = new ShowerWaitDialog(optionsView);

                var controllerOptions = new SheetReportOptionsController(modelOptions, optionsView);
                var model = new SheetReportModel(modelJobChooser, modelOptions);

                // One factory supplies the perfecting source, the density-only controller and the
                // job data source used for generation.
                var jobDataSourceFactory = new JobDataSourceFactory();
                IPerfecting perfecting = jobDataSourceFactory.CreatePerfectingDataSource();

                var reportDensityOnlyController = new ReportDensityOnlyController(jobDataSourceFactory);

                var generator = new ReportGenerator("SheetReport");


                IJobDataSource jobDataSource = jobDataSourceFactory.CreateJobDataSource();
                IJobLocker jobLocker = new JobLocker(jobDataSource, waitDialogShower);
                IResourceBundle resourceBundleATSIICore = new ResourceBundleATSIICore();

                ISheetReportXmlBuilder xmlBuilder = new SheetReportXmlBuilder();
                SheetReportGenerator sheetReportGenerator = new SheetReportGenerator(generator, 
                                                                                     jobDataSource, 
                                                                                     jobLocker, 
                                                                                     xmlBuilder, 
                                                                                     resourceBundleATSIICore);

                SheetReportController controller = new SheetReportController(wizardFrmJobChooser,
                                                                             optionsView,
                                                                             controllerJobChooser,
                                                                             controllerOptions,
                                                                             model,
                                                                             perfecting,
                                                                             reportDensityOnlyController,
                                                                             waitDialogShower,
                                                                             sheetReportGenerator,
                                                                             FileFinder.GetReportStylesFullPath(),
                                                                             iniFileFactory);
                // Run shows the job chooser modally, so this call returns only after that form
                // closes; the rest of the flow happens in the controller's event handlers.
                controller.Run();
            }
            catch (Exception ex)
            {
                Shower.PopupErrorMessageBox(ex.Message, ex);
            }
        }

        #endregion
    }
}
