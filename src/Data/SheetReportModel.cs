/*
 * Holds the choices for one sheet report run. The job ID comes from the job chooser model. The
 * sheet number, side, actual mode and attribute selections come from the options model. The
 * project name, job name and open-in-browser flag are stored here. The controller sets the names
 * as the user picks them and reads all values when it generates the report.
 */
using System;
using System.Collections.Generic;
using ATSIICore;
using ATSIICore.Data;
using ATSIICore.SheetReport.SheetReportOptions.Data;
using AlraLio.Utility;


namespace SheetReport.Data
{
    public class SheetReportModel
    {
        #region Constructors

        /// <summary>
        /// Both collaborators are required because every read-only property and both attribute
        /// methods forward to them, so a null argument fails here rather than at first use.
        /// </summary>
        public SheetReportModel(ModelJobChooser modelJobChooser, SheetReportOptionsModel modelOptions)
        {
            if (modelJobChooser == null)
            {
                throw new ArgumentNullException("modelJobChooser");
            }

            if (modelOptions == null)
            {
                throw new ArgumentNullException("modelOptions");
            }

            m_modelJobChooser = modelJobChooser;
            m_modelOptions = modelOptions;
        }

        /// <summary>
        /// This constructor leaves both collaborators unset, so a subclass built this way must
        /// override every member that forwards to them before that member is called.
        /// </summary>
        protected SheetReportModel()
        {
        }

        #endregion // Constructors

        #region Properties

        public virtual int JobID
        {
            get
            {
                return m_modelJobChooser.JobID;
            }
        }

        public virtual bool ActualMode
        {
            get
            {
                return m_modelOptions.ActualMode;
            }
        }

        public virtual int SheetNumber
        {
            get
            {
                return m_modelOptions.SheetNumber;
            }
        }

        public virtual bool IsPerfectingFront
        {
            get
            {
                return m_modelOptions.IsFrontPerfecting;
            }
        }

        public virtual string ProjectNameSelected
        {
            get
            {
                return m_ProjectNameSelected;
            }
            set
            {
                m_ProjectNameSelected = value;
            }
        }

        public virtual string JobNameSelected
        {
            get
            {
                return m_JobNameSelected;
            }
            set
            {
                m_JobNameSelected = value;
            }
        }
        public virtual bool OpenFileInBrowser
        {
            get { return m_bIsOpenFileInBrowser; }
            set
            {
                m_bIsOpenFileInBrowser = value;
            }
        }

        #endregion // Properties

        #region Methods

        public virtual void InitAttributeInfo(Dictionary<EAttributeType, bool> hashAttrToSelectionMap)
        {
            m_modelOptions.InitAttributeInfo(hashAttrToSelectionMap);
        }

        public virtual Dictionary<EAttributeType, bool> GetAttributeTypeToSelectedStateMap()
        {
            return m_modelOptions.GetAttributeTypeToSelectedStateMap();
        }

        #endregion // Methods

        #region Member variables

        private readonly ModelJobChooser m_modelJobChooser;
        private readonly SheetReportOptionsModel m_modelOptions;
        private string m_ProjectNameSelected;
        private string m_JobNameSelected;
        /// <summary>
        /// Defaults to true, so the report opens in a browser until a different choice is assigned
        /// through the setter.
        /// </summary>
        private bool m_bIsOpenFileInBrowser = true;

        #endregion // Member variables
    }
}
