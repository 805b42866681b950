/*
 * Prepares the sources for an image upload and then drives the upload engine. It either checks VSS
 * and finds a supported OS on physical disks, or applies WIM/SWM images into a temporary
 * partitioned VHD, or attaches VHD source files for a CC upload. All scan state is held in static
 * fields, so every instance shares one scan, and the static Abort and CleanUp can run without an
 * instance: the IHybirProcess, the attached utilities, the busy, paused and failed flags, and
 * progress. A scan method fills ProjectData.DiskToScan and then runs StartHybirEngine on a thread
 * from ThreadHelper; that method builds an IHybirProcess, registers the state, step and log
 * handlers, starts it and writes the project file. State events then push job status and event
 * entries to the server through ProjectGateway, and failures mark the project Failed or fall back
 * to a monolithic upload through ForceImageUpload.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Runtime.InteropServices;
using Torritix.RALVORIA.ImageUploader.Client.Core.Common;
using Torritix.RALVORIA.ImageUploader.Client.Core.Global;
using Torritix.RALVORIA.ImageUploader.Client.Core.Logging;
using Torritix.RALVORIA.ImageUploader.Client.Core.Models;
using Torritix.RALVORIA.ImageUploader.Client.Core.Workflow;
using Torritix.RALVORIA.ImageUploader.Hybir;
using Torritix.RALVORIA.ImageUploader.Hybir.Events;
using Torritix.RALVORIA.ImageUploader.Hybir.Exceptions;
using Torritix.RALVORIA.ImageUploader.Library.Utility;
using Torritix.RALVORIA.ImageUploader.Client.Core.Gateway.Project;
using Torritix.RALVORIA.ImageUploader.Client.Helpers;
using Exception = System.Exception;
using Path = System.IO.Path;
using System.ServiceProcess;
using System.Globalization;
using Torritix.RALVORIA.ImageUploader.Client.Core.ExceptionHandling;
using Torritix.RALVORIA.ImageUploader.Library.Utility.WimApi;
using Torritix.RALVORIA.ImageUploader.Library.Gateway;
using Torritix.RALVORIA.ImageUploader.Services.Core.Model;

namespace Torritix.RALVORIA.ImageUploader.Client.ViewModels
{
    /// <summary>
    /// Page view model holding the scan and upload logic. Its step-change handler is virtual and
    /// empty here, so engine progress appears only where a derived page overrides
    /// HybirProcessOnStepChanged.
    /// </summary>
    public class HybirViewModel : PageViewModelBase
    {
        #region Fields
        /// <summary>
        /// Command-line argument key. When MainApplication.ArgumentDictionary contains it,
        /// CheckForAllowDeDupe sets MonolithicOverride and returns false, so StartMono picks
        /// MonolithicUploadProcess.
        /// </summary>
        private const string _loadMethodKey = "SIMPLE";
        /// <summary>
        /// The single upload engine, shared through a static field by every instance and by Abort
        /// and CleanUp. StartHybirEngine or one of its helpers assigns it. StopHybirEngine stops it
        /// only when it is InProgress or Paused, always disposes it and sets it to null; Abort
        /// stops it and sets it to null.
        /// </summary>
        private static IHybirProcess HybirProcess;
        /// <summary>
        /// Set by PauseHybirEngine and cleared by ResumeHybirEngine, StopHybirEngine and Reset. In
        /// Reset, together with _busy, it chooses between AbortHybirScan and StopHybirEngine, and
        /// both of these end in the same stop logic.
        /// </summary>
        private static bool _paused;
        /// <summary>
        /// True from the InProgress state event until a completion, failure or stop.
        /// HandleBackupFailed, StopHybirEngine and Reset also clear it.
        /// </summary>
        private static bool _busy;
        /// <summary>
        /// Utility for the scan VHD built by ScanWimOrSwmFile. CleanUp detaches it with the delete
        /// flag set and then nulls it.
        /// </summary>
        private static Torritix.RALVORIA.ImageUploader.Library.Utility.Utility _utility;
        /// <summary>
        /// One Utility per source VHD attached by CCUploadHybir. CleanUp detaches each
        /// still-attached entry without deleting the file and then empties the list.
        /// </summary>
        private static List<IUtility> _utilities = new List<IUtility>();
        /// <summary>
        /// Random file name of the scan VHD with its extension replaced by "vhd", created in the
        /// temp folder or in the folder passed to ScanWimOrSwmFile.
        /// </summary>
        private static string _vhdName;
        /// <summary>
        /// Starts at 99 and CleanUp sets it back to 99. Reset calls CleanUp and then assigns 0, so
        /// after a Reset it is 0.
        /// </summary>
        protected static uint _currentStep = 99;
        /// <summary>
        /// Backing field of VhdStatus. It is static, so every instance reads the same text.
        /// </summary>
        protected static string _vhdStatus;
        /// <summary>
        /// Holds the partition status line while the WIM apply callback uses VhdStatus to show file
        /// names, and is emptied after each partition.
        /// </summary>
        protected static string _vhdStatus2;
        /// <summary>
        /// Backing value of VhdProgress, 0 to 100, shared by all instances.
        /// </summary>
        protected static int _vhdProgress = 0;
        /// <summary>
        /// Number of coarse steps that IncrementVhdProgress(bool) divides by. ScanWimOrSwmFile sets
        /// it to 3 and Reset to 0. While it is 0, VerifyVSS neither shows a status nor advances
        /// progress.
        /// </summary>
        protected static int _vhdSteps = 0;
        /// <summary>
        /// Count of coarse steps taken so far. It is incremented even when IncrementVhdProgress is
        /// called with complete set to true.
        /// </summary>
        private static int _vhdPos = 0;
        /// <summary>
        /// True only when VerifyVSS itself started the VSS service. CleanUp stops VSS only in that
        /// case, so a service that was already running is left running.
        /// </summary>
        private static bool _startedVSS = false;
        /// <summary>
        /// Read once from settings and split on commas. A detected OS counts as supported when its
        /// name contains any entry; for example, with entries "Windows 10,Windows 11", the name
        /// "Windows 10 Pro" matches.
        /// </summary>
        private static string[] _supportedOsList = Properties.Settings.Default.SupportedOsList.Split(',');
        /// <summary>
        /// Set by TryUpdateToFailedStatus and HandleBackupFailed. It keeps Reset from overwriting a
        /// Failed status with Canceled, and Reset clears it last.
        /// </summary>
        private static bool _failed = false;
        /// <summary>
        /// Tracks whether the three engine handlers are attached. StopHybirEngine reads it to
        /// attach them before stopping.
        /// </summary>
        private static bool _listenersRegistered = false;
        /// <summary>
        /// Assigned only in CheckForAllowDeDupe and read by StartMono. A region code outside the
        /// four listed leaves it at its current value, which starts false.
        /// </summary>
        private static bool _allowDedupe = false;
        /// <summary>
        /// Path of the XML file that CCUploadHybir copied onto the first attached drive. CleanUp
        /// deletes it and ignores any error.
        /// </summary>
        private static string _xmlFile;
        /// <summary>
        /// Serialises CleanUp, which can run from UI code, from the engine's event handlers and
        /// from the static Abort.
        /// </summary>
        private static object _lock = new object();
        /// <summary>
        /// Per-instance backing field for the lazily created Stopwatch property.
        /// </summary>
        private Stopwatch _stopwatch;
        #endregion

        #region Private Methods
        /// <summary>
        /// Static stop path that needs no instance. It calls Stop on the shared process whatever
        /// its state and drops the reference, then runs CleanUp. It does not dispose the process,
        /// detach the handlers or touch _busy and _paused.
        /// </summary>
        public static void Abort()
        {
            InternalLogger.LogInfo("HybirViewModel", "CleanUp Hybir.", false, false);
            if (HybirProcess != null)
            {
                HybirProcess.Stop();
                HybirProcess = null;
            }

            CleanUp();
        }

        /// <summary>
        /// Returns the page to its initial state: it stops the engine, releases VHDs and VSS,
        /// detaches handlers and zeroes the shared fields. If a project was created and no failure
        /// was recorded, it reports the project as Canceled.
        /// </summary>
        public override void Reset()
        {
            InternalLogger.LogInfo("HybirViewModel", "Reset", false, false);
            // Captured before ProjectCreated is cleared below, because the Canceled update at the
            // end depends on it.
            bool wasCreated = ProjectCreated;

            // Both branches reach StopHybirEngine. The busy-and-not-paused branch only adds an
            // "Aborting" log line first.
            if (_busy && !_paused) AbortHybirScan();
            else StopHybirEngine();

            CleanUp();
            // After StopHybirEngine the process is usually already null, so this returns at once
            // unless the engine was never stopped here.
            UnRegisterEvents();

            _busy = false;
            _paused = false;
            _vhdName = string.Empty;
            _utility = null;
            _currentStep = 0;
            _vhdStatus = string.Empty;
            _vhdProgress = 0;
            _vhdSteps = 0;
            _vhdPos = 0;
            _startedVSS = false;
            ProjectCreated = false;
            // Example: a project that was created and then failed keeps its Failed status. One
            // that was created and never failed is marked Canceled. _failed is cleared only after
            // this check.
            if (wasCreated && !_failed)
                UpdateProjectStatus(JobStatus.Canceled);
            _failed = false;
        }

        public override void Deactivate()
        {
            base.Deactivate();
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Status text bound by the page. The setter raises PropertyChanged only when the text
        /// changes, and only on the instance whose setter ran, even though the value is shared.
        /// </summary>
        public string VhdStatus
        {
            get { return _vhdStatus; }
            set
            {
                if (_vhdStatus != value)
                {
                    _vhdStatus = value;
                    OnPropertyChanged("VhdStatus");
                }
            }
        }

        /// <summary>
        /// Second status line. ScanWimOrSwmFile moves the current partition text here while
        /// VhdStatus shows file names during an apply.
        /// </summary>
        public string VhdStatus2
        {
            get { return _vhdStatus2; }
            set
            {
                if (_vhdStatus2 != value)
                {
                    _vhdStatus2 = value;
                    OnPropertyChanged("VhdStatus2");
                }
            }
        }

        /// <summary>
        /// Progress percentage bound by the page, raising PropertyChanged only on a real change.
        /// </summary>
        public int VhdProgress
        {
            get { return _vhdProgress; }
            set
            {
                if (_vhdProgress != value)
                {
                    _vhdProgress = value;
                    OnPropertyChanged("VhdProgress");
                }
            }
        }

        /// <summary>
        /// Content size reported by the running engine. It needs HybirProcess to be set, or reading
        /// it throws.
        /// </summary>
        protected long ContentSize
        {
            get { return HybirProcess.ContentSize; }
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Decides whether the WIM dedupe upload can be used. The SIMPLE argument comes first and
        /// also forces a monolithic override. A CC upload always allows dedupe without touching
        /// _allowDedupe. Otherwise a per-region setting read through SettingsGateway decides, with
        /// false as the default.
        /// </summary>
        protected bool CheckForAllowDeDupe()
        {
            // WIM to WIM transfer do not support dedupe ... the process consume more time, and a WIM to WIM should be quick anyway
            if (MainApplication.ArgumentDictionary.Arguments.ContainsKey(_loadMethodKey))
            {
                // This flag also makes StartMono choose MonolithicUploadProcess, whatever
                // _allowDedupe holds.
                ProjectData.MonolithicOverride = true;
                return false;
            }

            // This returns true without setting _allowDedupe, so StartMono on a later call still
            // sees the field's earlier value.
            if (ProjectData.CCUpload)
            {
                //CC will always use FAAS and supports dedupe for wim types
                return true;
            }

            Core.Gateway.Settings.ISettingsGateway gateway = new Core.Gateway.Settings.SettingsGateway();
            // The region code is lower-cased, so "EMEA" and "emea" both match; each region reads
            // its own setting name.
            switch (ProjectData.Location.RegionCode.ToLower())
            {
                case "amf":
                    _allowDedupe = gateway.GetSettings("EnableWimDeDuplicationDao", false);
                    break;
                case "emea":
                    _allowDedupe = gateway.GetSettings("EnableWimDeDuplicationEmea", false);
                    break;
                case "apcc":
                    _allowDedupe = gateway.GetSettings("EnableWimDeDuplicationApcc", false);
                    break;
                case "ccc":
                    _allowDedupe = gateway.GetSettings("EnableWimDeDuplicationCcc", false);
                    break;
            }

            return _allowDedupe;
        }

        /// <summary>
        /// Returns true for GptRegionId "APCC" with any LOB except ESSD, and for "CCC" with the
        /// Desktop LOB. The comparison is case-sensitive, unlike the lower-cased RegionCode switch
        /// in CheckForAllowDeDupe.
        /// </summary>
        private bool isDesktop()
        {
            // The LOB value is turned into the ProjectLOBTypeID enum through its string form; a
            // string that is not a member name makes Enum.Parse throw.
            ProjectLOBTypeID lobType =
                (ProjectLOBTypeID)Enum.Parse(typeof(ProjectLOBTypeID), this.ProjectData.LOB.ToString());
            // For APCC (Other than ESSD) and Desktop for CCC will be routed to faas_desktop
            if ((ProjectData.ProjectDetail.GptRegionId == "APCC" &&
                 lobType.ToString() != ProjectLOBTypeID.ESSD.ToString()) ||
                (ProjectData.ProjectDetail.GptRegionId == "CCC" && lobType.ToString() == ProjectLOBTypeID.Desktop.ToString()))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds a FaasUpload over VHD source files for a CC upload. Each non-XML source is
        /// attached as a drive and its root becomes a target. An optional XML file is copied onto
        /// the first target. Any failure, including an exception from GetExclusions, releases what
        /// was attached and switches to the CC monolithic path.
        /// </summary>
        private void CCUploadHybir()
        {
            try
            {
                InternalLogger.LogInfo("CCUpload", "Starting CC Upload", false, false);

                HybirExclusion[] arrExclusions = GetExclusions();

                List<string> listTargets = new List<string>();
                string fileXmlPath = null;

                _xmlFile = null;

                ProjectSourceFile xmlSourceFile;
                // The XML file is taken only when the project asks for it and there are exactly
                // two source files. If both names contain ".XML", SingleOrDefault throws and the
                // catch below falls back to StartCCMono.
                if (ProjectData.ProjectDetail.IncludeXmlFile == true && ProjectData.ProjectSourceFile.Count == 2)
                {

                    xmlSourceFile = ProjectData.ProjectSourceFile.SingleOrDefault(z => z.FileName.ToUpper().Contains(".XML"));
                    if (xmlSourceFile != null) fileXmlPath = xmlSourceFile.FilePath;
                }

                // We need to mount our VHDs for FAAS only
                foreach (var sourceFile in ProjectData.ProjectSourceFile)
                {
                    // A file name containing ".XML" anywhere, in any case, is never attached as a
                    // VHD.
                    if (!sourceFile.FileName.ToUpper().Contains(".XML"))
                    {
                        InternalLogger.LogInfo("CCUpload", "Attaching VHD File: " + sourceFile.FilePath, false, false);
                        Utility utilityExtract = new Utility(null, null, sourceFile.FilePath, new DiskInformation());
                        utilityExtract.DiskPart.ScriptFilePath = System.IO.Path.GetTempPath();
                        string sDrive = utilityExtract.DiskPart.GetNextDrive();
                        // The utility is recorded before AttachVhd runs, so CleanUp in the catch
                        // can still detach it if the attach or a later step throws.
                        _utilities.Add(utilityExtract);

                        // A false result from AttachVhd is turned into an exception so that it
                        // takes the same monolithic fallback as a thrown error.
                        if (!utilityExtract.DiskPart.AttachVhd(30, sDrive))
                        {
                            throw new Exception();
                        }

                        listTargets.Add(sDrive + ":\\");
                    }
                }
                if (fileXmlPath != null && listTargets.Count > 0 )
                {
                    FileInfo xmlFileInfo = new FileInfo(fileXmlPath);
                    // Example: with targets "F:\" and "G:\" and the file "C:\data\job.xml", the
                    // copy goes to "F:\job.xml", overwriting any file of that name.
                    _xmlFile = listTargets.First() + xmlFileInfo.Name;
                    xmlFileInfo.CopyTo(_xmlFile, true);
                }

                // Only the TransferType differs between the two branches: WimOnly when isDesktop
                // is false, Desktop otherwise.
                if (!isDesktop())
                {
                    InternalLogger.LogInfo("CCUpload", "Starting Faas Upload", false, false);
                    // for faas type 60
                    HybirProcess = new FaasUpload(listTargets.ToArray(),
                    TransferType.WimOnly,
                    arrExclusions,
                    ProjectData.Location.CountryCode,
                    ProjectData.ProjectDetail.GptCountryCode);
                }
                else
                {
                    InternalLogger.LogInfo("CCUpload", "Starting Faas Desktop Upload", false, false);
                    // for desktop type 70
                    HybirProcess = new FaasUpload(listTargets.ToArray(),
                    TransferType.Desktop,
                    arrExclusions,
                    ProjectData.Location.CountryCode,
                    ProjectData.ProjectDetail.GptCountryCode);
                }
            }
            catch (Exception ex)
            {
                InternalLogger.LogInfo("HybirViewModel", "Error in CCupload [{0}] to create a VHD.  Converting to monolithic.", ex);

                // CleanUp detaches every VHD attached so far and deletes the copied XML.
                // StartCCMono then assigns HybirProcess, so StartHybirEngine carries on as if this
                // method had succeeded.
                CleanUp();
                StartCCMono();
            }
        }

        /// <summary>
        /// Starts the Hybir Engine to upload the selected targets
        /// </summary>
        protected void StartHybirEngine()
        {
            // Chooses the engine for the project type (CC, monolithic, or the file-level
            // UploadProcess over DiskToScan), attaches handlers, starts it and writes the project
            // file. Each failure is logged with its own code, marks the project Failed, notifies
            // the workflow and shows an error box.
            try
            {
                InternalLogger.LogInfo("Scan-Hybir.Engine", "Starting Hybir Engine");
                // Marks the window as scanning; CleanUp clears this flag.
                MainWindow.InScan = true;

                InternalLogger.LogInfo("HybirViewModel", "Scan Type: {0}", ProjectData.ImageType);
                // CC uploads are checked before IsMonolithic, so a CC project never goes through
                // StartMono even when IsMonolithic is set.
                if (ProjectData.CCUpload)
                {
                    CCUploadHybir();
                }
                else if (ProjectData.IsMonolithic)
                {
                    StartMono();
                }
                else
                {
                    HybirExclusion[] arrExclusions = GetExclusions();

                    string[] arrTargets = ProjectData.DiskToScan.ToArray();

                    InternalLogger.LogInfo("HybirViewModel", "Targets: {0}", Utils.ArrayToString(arrTargets, ','));
                    HybirProcess = new UploadProcess(
                        arrTargets,
                        arrExclusions,
                        ProjectData.Location.CountryCode,
                        ProjectData.ProjectDetail.GptCountryCode);
                }

                // The handlers are attached before Start, so the InProgress state event raised
                // once the transfer begins reaches HybirProcessOnStateChanged.
                RegisterEvents();

                // For Ctm projects the SI number is replaced by a value built from the project
                // GUID before it is passed to the engine.
                if (ProjectData.ProjectDetail.ProjectSourceTypeID == ProjectSourceTypeID.Ctm)
                {
                    ProjectData.ProjectDetail.SINumber = setCtmSI(ProjectData);
                }

                bool hybirStartResult = HybirProcess.Start(
                    ProjectData.ProjectDetail.SINumber,
                    ProjectData.ProjectGuid,
                    true);

                // Runs after Start returns. A failure in it is caught by the general Exception
                // handler below.
                WriteSystemSummary();

                InternalLogger.LogDebug("Scan-Hybir.Engine", string.Format("Hybir Process Started: {0}",
                    hybirStartResult));
            }
            catch (HybirConfigurationException hybirConfigurationException)
            {
                // Configuration errors get their own message box. Login and process errors share
                // the generic Hybir message, and any other exception gets the thread message.
                InternalLogger.LogError("Scan-Hybir.Engine", 2012, hybirConfigurationException.Message,
                    hybirConfigurationException);

                TryUpdateToFailedStatus(true);
                MessageBox.Show(Properties.Resources.c_HybirViewModel_ConfigExceptionMessage,
                    Properties.Resources.c_HybirViewModel_ConfigExceptionCaption, MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
            catch (HybirLoginException hybirLoginException)
            {
                InternalLogger.LogError("Scan-Hybir.Engine", 2004, hybirLoginException.Message, hybirLoginException);
                TryUpdateToFailedStatus(true);
                MessageBox.Show(Properties.Resources.c_HybirViewModel_HybirException,
                    Properties.Resources.c_HybirViewModel_HybirErrorCaption, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (HybirProcessException hybirProcessException)
            {
                InternalLogger.LogError("Scan-Hybir.Engine", 2000, hybirProcessException.Message, hybirProcessException);
                TryUpdateToFailedStatus(true);
                MessageBox.Show(Properties.Resources.c_HybirViewModel_HybirException,
                    Properties.Resources.c_HybirViewModel_HybirErrorCaption, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception e)
            {
                InternalLogger.LogError("Scan-Hybir.Engine", 2009, e.Message, e);
                TryUpdateToFailedStatus(true);
                MessageBox.Show(Properties.Resources.c_HybirViewModel_HybirThreadException,
                    Properties.Resources.c_HybirViewModel_HybirErrorCaption, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// CC counterpart of ForceImageUpload. It switches the project to a monolithic WimCapture
        /// with no image location or partitions, reports the status, fills progress to 100 and
        /// enables Next. It then builds a MonolithicUploadProcess over the source file paths but
        /// does not start it; StartHybirEngine does that.
        /// </summary>
        private void StartCCMono()
        {
            InternalLogger.LogInfo("StartCCMono", "Starting CC Mono Upload", false, false);
            // MonolithicOverride is not set here, unlike in ForceImageUpload.
            ProjectData.IsMonolithic = true;
            ProjectData.Status.JobType = JobType.WimCapture;
            ProjectData.ImageFileLocation = string.Empty;
            ProjectData.DiskInformation = new DiskInformation();
            // Update the project status in the DB
            UpdateProjectStatus(ProjectData.Status.JobStatus);

            // Send a message to the Display with the update
            VhdStatus = Properties.Resources.c_ScanPage_AttachComplete;
            IncrementVhdProgress(true);
            ChangeButtonState(WorkFlowButton.Next, true);

            // Create our array to send to Hybir
            string[] arrTargets = ProjectData.ProjectSourceFile.Select(sf => sf.FilePath).ToArray();

            // The image location is used as the single target only when there are no source files
            // and the location is not blank.
            if (arrTargets.Length < 1 && !string.IsNullOrWhiteSpace(ProjectData.ImageFileLocation))
            {
                arrTargets = new[] { ProjectData.ImageFileLocation };
            }

            InternalLogger.LogInfoDetail("HybirViewModel", "CC Monolithic File List", Utils.ArrayToString(arrTargets, '\n'));

            if (!isDesktop())
            {
                InternalLogger.LogInfo("StartCCMono", "Starting Faas Upload", false, false);
                // for faas type 60
                HybirProcess = new MonolithicUploadProcess(
                   arrTargets,
                   TransferType.WimOnly,
                   ProjectData.Location.CountryCode,
                   ProjectData.ProjectDetail.GptCountryCode);
            }
            else
            {
                InternalLogger.LogInfo("StartCCMono", "Starting Faas Desktop Upload", false, false);
                // for desktop type 70
                HybirProcess = new MonolithicUploadProcess(
                    arrTargets,
                    TransferType.Desktop,
                    ProjectData.Location.CountryCode,
                    ProjectData.ProjectDetail.GptCountryCode);
            }
        }
        /// <summary>
        /// Picks the monolithic engine for a non-CC monolithic project. It uses the source file
        /// paths, or else the image location, as targets. MonolithicOverride or a false
        /// _allowDedupe gives MonolithicUploadProcess; otherwise it gives WimDeDupeUploadProcess.
        /// </summary>
        private void StartMono()
        {
            // Create our array to send to Hybir
            string[] arrTargets = ProjectData.ProjectSourceFile.Select(sf => sf.FilePath).ToArray();

            if (arrTargets.Length < 1 && !string.IsNullOrWhiteSpace(ProjectData.ImageFileLocation))
            {
                arrTargets = new[] { ProjectData.ImageFileLocation };
            }

            InternalLogger.LogInfoDetail("HybirViewModel", "Monolithic File List", Utils.ArrayToString(arrTargets, '\n'));

            // Because _allowDedupe is set only by CheckForAllowDeDupe, that method has to run
            // before this one for the dedupe engine to be chosen.
            if (ProjectData.MonolithicOverride)
            {
                HybirProcess = new MonolithicUploadProcess(
                    arrTargets,
                    ProjectData.Location.CountryCode,
                    ProjectData.ProjectDetail.GptCountryCode);
            }
            else if (_allowDedupe == false)
            {
                HybirProcess = new MonolithicUploadProcess(
                    arrTargets,
                    ProjectData.Location.CountryCode,
                    ProjectData.ProjectDetail.GptCountryCode);
            }
            else
            {
                HybirProcess = new WimDeDupeUploadProcess(
                    arrTargets,
                    ProjectData.Location.CountryCode,
                    ProjectData.ProjectDetail.GptCountryCode);
            }
        }

        /// <summary>
        /// Builds "#" plus the first five characters of the project GUID in upper case. For
        /// example, GUID 3f2a9c1b-... gives "#3F2A9".
        /// </summary>
        private string setCtmSI(ProjectData projectData)
        {
            return string.Format("#{0}", projectData.ProjectGuid.ToString().Substring(0, 5).ToUpper());
        }

        /// <summary>
        /// Reads extra engine exclusions from the HybirExclusionList setting, stored as "path,file"
        /// pairs separated by "|". An empty or missing setting gives an empty array. Any error is
        /// logged and rethrown as ImageUploaderException.
        /// </summary>
        private HybirExclusion[] GetExclusions()
        {
            List<HybirExclusion> exclusions = new List<HybirExclusion>();

            try
            {
                var gateway = new Core.Gateway.Settings.SettingsGateway();
                string hybirExclusionList = gateway.GetSettings<string>("HybirExclusionList");

                if (!string.IsNullOrEmpty(hybirExclusionList))
                {
                    string[] exclusionList = hybirExclusionList.Split('|');

                    foreach (var exclusion in exclusionList)
                    {
                        // Entries that do not split into exactly two parts are skipped. For
                        // example, "C:\Temp,*.tmp|bad|D:\x,y" gives two exclusions.
                        string[] parts = exclusion.Split(',');
                        if (parts.Length == 2)
                        {
                            exclusions.Add(new HybirExclusion { Path = parts[0], File = parts[1] });
                        }
                    }
                }

                return exclusions.ToArray();
            }
            catch (Exception e)
            {
                InternalLogger.LogWarning("Scan", "Could not get additional exclusion files. {0}", e.Message);
                throw new ImageUploaderException("Error getting exclusion list.", e);
            }
        }
        
        /// <summary>
        /// This method is available as hard coded sleeps have been removed.  To conserve space it is available for use.
        /// </summary>
        protected void PauseHybirEngine()
        {
            // Pauses the shared engine and records it in _paused. Without an engine,
            // VerifyHybirInstance throws before anything changes.
            VerifyHybirInstance();
            HybirProcess.Pause();
            _paused = true;
        }

        /// <summary>
        /// Resumes the shared engine and clears _paused; this also throws when no engine exists.
        /// </summary>
        protected void ResumeHybirEngine()
        {
            VerifyHybirInstance();
            HybirProcess.Resume();
            _paused = false;
        }

        /// <summary>
        /// Stops and disposes the shared engine and clears the busy and paused flags. With no
        /// engine it only logs, and leaves _busy and _paused as they are.
        /// </summary>
        protected void StopHybirEngine()
        {
            InternalLogger.LogInfo("Scan", "Stopping the HybirEngine");

            if (HybirProcess == null) return;

            // The handlers are reattached if needed so that any state change raised by Stop still
            // reaches HybirProcessOnStateChanged, which reports a cancel as Canceled.
            if (!_listenersRegistered)
            {
                RegisterEvents();
            }

            // Stop is called only for a transfer that is running or paused. A finished or
            // never-started process is simply disposed.
            if (
                HybirProcess.State == TransferProcessState.InProgress ||
                HybirProcess.State == TransferProcessState.Paused)
                HybirProcess.Stop();

            // The handlers are detached before Dispose, so no further events reach this instance,
            // and the static field is then cleared.
            UnRegisterEvents();
            if (HybirProcess != null)
                HybirProcess.Dispose();
            HybirProcess = null;

            _paused = false;
            _busy = false;
        }

        /// <summary>
        /// Same as StopHybirEngine apart from the extra log line; Reset uses it when a scan is
        /// running and not paused.
        /// </summary>
        protected void AbortHybirScan()
        {
            InternalLogger.LogInfo("Scan", "Aborting the HybirEngine");
            StopHybirEngine();
        }

        /// <summary>
        /// Guard used by Pause and Resume. It throws a plain Exception when no engine has been
        /// created.
        /// </summary>
        private void VerifyHybirInstance()
        {
            if (HybirProcess == null) throw new Exception("Hybir engine not running");
        }

        /// <summary>
        /// Detaches all three handlers from the current engine. It does nothing when there is no
        /// engine, and the flag then keeps its previous value.
        /// </summary>
        protected void UnRegisterEvents()
        {
            if (HybirProcess == null) return;
            HybirProcess.StateChanged -= HybirProcessOnStateChanged;
            HybirProcess.StepChanged -= HybirProcessOnStepChanged;
            HybirProcess.LogMessageHandler -= HybirProcessOnLogMessageHandler;

            _listenersRegistered = false;
        }

        /// <summary>
        /// Attaches the state, step and log handlers to the current engine. Calling it twice
        /// without UnRegisterEvents in between attaches each handler twice.
        /// </summary>
        protected void RegisterEvents()
        {
            if (HybirProcess == null) return;
            HybirProcess.StateChanged += HybirProcessOnStateChanged;
            HybirProcess.StepChanged += HybirProcessOnStepChanged;
            HybirProcess.LogMessageHandler += HybirProcessOnLogMessageHandler;

            _listenersRegistered = true;
        }

        /// <summary>
        /// Routes engine messages into InternalLogger. For Log messages, details holds the level
        /// name used by LogHybirMessage; errors are logged with code 2008; other message types are
        /// ignored.
        /// </summary>
        protected virtual void HybirProcessOnLogMessageHandler(MessageType type, string message, object details)
        {
            switch (type)
            {
                case MessageType.Log:
                    LogHybirMessage(details.ToString(), message);
                    break;
                case MessageType.Error:
                    InternalLogger.LogError("Hybir", 2008, "The error ({0}) occurred: {1}", details, message);
                    break;
            }
        }

        /// <summary>
        /// Maps an engine level name to a log call. LOG_SUMMARY is logged as info, LOG_ERROR and
        /// LOG_FATAL_ERROR share error code 2006, and any unknown name is logged as debug.
        /// </summary>
        protected void LogHybirMessage(string logLevel, string message)
        {
            switch (logLevel)
            {
                case "LOG_DEBUG":
                    InternalLogger.LogDebug("Hybir", message);
                    break;
                case "LOG_INFO":
                case "LOG_SUMMARY":
                    InternalLogger.LogInfo("Hybir", message);
                    break;
                case "LOG_WARN":
                    InternalLogger.LogWarning("Hybir", message);
                    break;
                case "LOG_ERROR":
                    InternalLogger.LogError("Hybir", 2006, "{0}", message);
                    break;
                case "LOG_FATAL_ERROR":
                    InternalLogger.LogError("Hybir", 2006, "{0}", message);
                    break;
                default:
                    InternalLogger.LogDebug("Hybir", message);
                    break;
            }
        }

        protected virtual void HybirProcessOnStepChanged(object sender, HybirProcessStepEventArgs args)
        {
            // This method has been moved to the individual pages to show the Hybir progress.
        }

        /// <summary>
        /// Turns engine state changes into job status and project events. InProgress,
        /// CompleteSuccess and CompleteCancel each log, add an event, update the status and set
        /// _busy; CompleteFailure goes to HandleBackupFailed. If any of this throws, the catch
        /// blocks mark the project Failed, release resources, stop the engine, tell the workflow
        /// and raise the error.
        /// </summary>
        protected virtual void HybirProcessOnStateChanged(
            object sender,
            HybirProcessStateChangeEventArgs args)
        {
            try
            {
                InternalLogger.LogInfo("HybirViewModel.HybirProcessOnStateChanged",
                    "Args State: [{0}] Messge :{1} ,Failure :{2}", args.State, args.Message,
                    args.FailureType);

                // Any state not listed here, such as Paused, is logged above and otherwise
                // ignored.
                switch (args.State)
                {
                    case TransferProcessState.InProgress:
                        InternalLogger.LogInfo("Backup Started", "Backup Started");
                        CreateEventLogEntry(ProjectData.ProjectGuid, "Backup Started", "Backup Started");
                        UpdateProjectStatus(JobStatus.InProgress);
                        _busy = true;
                        break;
                    case TransferProcessState.CompleteSuccess:
                        InternalLogger.LogInfo("Backup Succeeded", "Backup Succeeded");
                        CreateEventLogEntry(ProjectData.ProjectGuid, "Backup Succeeded", "Backup Succeeded");
                        UpdateProjectStatus(JobStatus.Complete);
                        _busy = false;
                        break;
                    case TransferProcessState.CompleteCancel:
                        InternalLogger.LogInfo("Backup Aborted", "Backup Aborted");
                        CreateEventLogEntry(ProjectData.ProjectGuid, "Backup Aborted", "Backup Aborted");
                        UpdateProjectStatus(JobStatus.Canceled);
                        _busy = false;
                        break;
                    case TransferProcessState.CompleteFailure:
                        HandleBackupFailed(args.FailureType, args.Message);
                        break;
                }
            }
            catch (ProjectUpdateException projectUpdateException)
            {
                // A status update that fails ends the whole upload. CleanUp runs before
                // StopHybirEngine here, which is the reverse of the order in HandleBackupFailed.
                InternalLogger.LogInfo("HybirViewmodel.HybirProcessOnStateChanged", "Stopping Hybir Engine");
                TryUpdateToFailedStatus();
                CleanUp();
                StopHybirEngine();

                InternalLogger.LogError("Error Updating the Project", 4005, projectUpdateException.Message,
                    projectUpdateException.InnerException);
                MessageBox.Show(Properties.Resources.c_HybirViewModel_ProjectException,
                    Properties.Resources.c_HybirViewModel_ProjectExceptionCaption, MessageBoxButton.OK,
                    MessageBoxImage.Error);
                OnWorkCompleted(WorkState.Failed);

                MainApplication.ErrorManager.RaiseError(this, "Error Updating the Project", projectUpdateException);
            }
            catch (Exception exception)
            {
                InternalLogger.LogInfo("HybirViewmodel.HybirProcessOnStateChanged", "Stopping Hybir Engine.");
                TryUpdateToFailedStatus();
                CleanUp();
                StopHybirEngine();

                InternalLogger.LogError("Exception", 2000, exception.Message, exception.InnerException);
                MessageBox.Show("General Error.  Please see log for details", "Error", MessageBoxButton.OK,
                    MessageBoxImage.Error);
                OnWorkCompleted(WorkState.Failed);

                MainApplication.ErrorManager.RaiseError(this, "ErrorGeneral error", exception);
            }
        }

        protected void CleanUpVHD()
        {

        }

        /// <summary>
        /// Handles a CompleteFailure event. It picks the caption and text by failure type, marks
        /// the project Failed, stops the engine, releases the VHDs and VSS, tells the workflow,
        /// shows the box and raises the error. Failure types not listed leave both strings empty.
        /// </summary>
        protected void HandleBackupFailed(TransferFailureType failureType, string errorMessage)
        {
            string caption = string.Empty;
            string description = string.Empty;

            switch (failureType)
            {
                case TransferFailureType.LoginFailure:
                    InternalLogger.LogError("Login Failure", 2004, "Login Failure: {0}", errorMessage);
                    CreateEventLogEntry(ProjectData.ProjectGuid, "Login Failure", errorMessage, LogLevelType.Error);
                    description = Properties.Resources.c_HybirViewModel_HybirException;
                    caption = Properties.Resources.c_HybirViewModel_HybirErrorCaption;
                    break;
                case TransferFailureType.NetworkFailure:
                    InternalLogger.LogError("Network Failure", 2002, "Network Failure: {0}", errorMessage);
                    CreateEventLogEntry(ProjectData.ProjectGuid, "Network Failure", errorMessage, LogLevelType.Error);
                    description = Properties.Resources.c_HybirViewModel_NetworkFailure;
                    caption = Properties.Resources.c_HybirViewModel_NetworkFailureCaption;
                    break;
                case TransferFailureType.BackupFailure:
                    InternalLogger.LogError("Backup Failed", 2001, "Backup Failed: {0}", errorMessage);
                    CreateEventLogEntry(ProjectData.ProjectGuid, "Backup Failed", errorMessage, LogLevelType.Error);
                    caption = Properties.Resources.c_HybirViewModel_BackupFailedCaption;
                    // Example: a message of "disk full" gives the standard backup-failed text, two
                    // line breaks, then "disk full". An empty message gives the standard text
                    // alone.
                    description = string.IsNullOrEmpty(errorMessage)
                        ? Properties.Resources.c_HybirViewModel_BackupFailed
                        : string.Format("{0}{1}{1}{2}", Properties.Resources.c_HybirViewModel_BackupFailed,
                            Environment.NewLine, errorMessage);
                    break;
            }

            InternalLogger.LogInfo("HandleBackupFailed", "Hybir Failure Type: {0}{1}", failureType.ToString(),
                errorMessage);
            // TryUpdateToFailedStatus sets _failed first, so a later Reset will not report
            // Canceled even if the server update fails.
            TryUpdateToFailedStatus();
            StopHybirEngine();
            CleanUp();
            OnWorkCompleted(WorkState.Failed);

            MessageBox.Show(description, caption, MessageBoxButton.OK, MessageBoxImage.Error);
            // The last argument is true only for a network failure; all failure types use the same
            // title here.
            MainApplication.ErrorManager.RaiseError(this, "Network Failure", null, true,
                failureType == TransferFailureType.NetworkFailure);
            // These flags are set after the message box and RaiseError have returned.
            _failed = true;
            _busy = false;
        }

        /// <summary>
        /// Makes sure the VSS service runs before a scan. A stopped service is started with a wait
        /// of up to 120 seconds and recorded in _startedVSS. A timeout shows an error and returns
        /// false. Any other state, including a pending one, counts as already running.
        /// </summary>
        protected bool VerifyVSS()
        {
            // The status text and the progress step below appear only when a step count has been
            // set, as in ScanWimOrSwmFile.
            if (_vhdSteps != 0)
                VhdStatus = Properties.Resources.c_ScanPage_VerifyVSS;

            ServiceController vss = new ServiceController("VSS");
            if (vss.Status == ServiceControllerStatus.Stopped)
            {
                try
                {
                    vss.Start();
                    // Only TimeoutException is caught. Other errors from Start propagate to the
                    // caller, and ScanPhysicalDisk calls this method outside its try block.
                    vss.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(120));
                    _startedVSS = true;
                    InternalLogger.LogInfo("Scan-VSS", "VSS Started");
                }
                catch (System.ServiceProcess.TimeoutException)
                {
                    MessageBox.Show(Properties.Resources.c_HybirViewModel_VssStartError,
                        Properties.Resources.c_HybirViewModel_VssErrorCaption, MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
            }
            else InternalLogger.LogInfo("Scan-VSS", "VSS already Running");

            // With _vhdSteps at 3 this moves progress from 0 to 33 percent (1/3 of 100,
            // truncated).
            if (_vhdSteps != 0) IncrementVhdProgress();

            return true;
        }

        /// <summary>
        /// This method scans all of the disks on the machine until one containing a valid OS is detected.
        /// We assume that the local C drive will always be included in this list.
        /// </summary>
        protected void ScanPhysicalDisk()
        {
            // Scans the selected physical disks for a supported OS, reports it to the server and
            // starts the engine on a separate thread. Without a VSS service or a supported OS, the
            // project is marked Failed instead.
            if (!VerifyVSS())
            {
                TryUpdateToFailedStatus();
                return;
            }
            try
            {
                ProjectData.ScanDetails.OS = null;
                // The first character of the Windows folder is the local system drive letter;
                // GetWindowsVersion is told whether each disk is that drive.
                string localDrive = Environment.GetFolderPath(Environment.SpecialFolder.Windows).Substring(0, 1);
                foreach (string disk in ProjectData.DiskToScan)
                {
                    // Determine our OS only ones ...
                    if (string.IsNullOrEmpty(ProjectData.ScanDetails.OS))
                    {
                        RegistryAccessor ra = new RegistryAccessor();
                        // Each disk is checked only until a supported OS is found. An unsupported
                        // OS leaves ScanDetails.OS empty, so the next disk is tried.
                        string os = ra.GetWindowsVersion(disk, (disk.Substring(0, 1) == localDrive));
                        if (os != null)
                        {
                            InternalLogger.LogInfo("Scan-Physical Disk", "Found OS: " + os);

                            // UpdateProjectOS may throw InvalidOsException, which the matching
                            // catch below turns into an OS error box and a Failed status.
                            if (_supportedOsList.Any(os.Contains))
                            {
                                ProjectData.ScanDetails.OS = os;
                                UpdateProjectOS();
                            }
                        }
                    }
                }

                if (string.IsNullOrEmpty(ProjectData.ScanDetails.OS))
                {
                    InternalLogger.LogInfo("Scan-Physical Disk", "Did not find valid OS, exiting");
                    MessageBox.Show(Properties.Resources.c_OsNotSupported,
                       Properties.Resources.c_OsNotSupportedCaption, MessageBoxButton.OK, MessageBoxImage.Error);
                    TryUpdateToFailedStatus(true);
                    return;
                }

                // The engine starts on a new thread from ThreadHelper, so this method returns
                // while StartHybirEngine is still running.
                ThreadHelper.CreateThread(StartHybirEngine).Start();
            }
            catch (InvalidOsException ioe)
            {
                InternalLogger.LogError("Scan Physical Disk (Invalid OS)", 1017, ioe.Message, ioe.InnerException);
                MessageBox.Show(Properties.Resources.c_OsException, Properties.Resources.c_OsExceptionCaption,
                    MessageBoxButton.OK, MessageBoxImage.Error);
                TryUpdateToFailedStatus(true);
            }
            catch (ProjectUpdateException pue)
            {
                InternalLogger.LogError("Scan Physical Disk (Project Update Error)", 4005, pue.Message,
                    pue.InnerException);
                MessageBox.Show(Properties.Resources.c_HybirViewModel_ProjectException,
                    Properties.Resources.c_HybirViewModel_ProjectExceptionCaption, MessageBoxButton.OK,
                    MessageBoxImage.Error);
                TryUpdateToFailedStatus(true);
            }
            catch (Exception ex)
            {
                InternalLogger.LogError("Scan Physical Disk (Exception)", 7000, ex.Message, ex.InnerException);
                MessageBox.Show("An error occured.  Please see log for details", "Scan Error", MessageBoxButton.OK,
                    MessageBoxImage.Error);
                TryUpdateToFailedStatus(true);
            }
        }

        /// <summary>
        /// This method iterates thru the project source files and attaches all of the WIM/SWM partitions
        /// to Windows so that they can be scanned.  Once the new drive letters are created they are added
        /// to the ArrayList Disk to Scan and then the Hybir Process will be called.
        /// </summary>
        protected void ScanWimOrSwmFile()
        {
            ScanWimOrSwmFile(String.Empty);
        }

        /// <summary>
        /// Turns the WIM/SWM image into a partitioned VHD and starts the engine on it. It assigns
        /// partition keys, sizes the partitions in a 204800 MB VHD, checks free space, creates,
        /// attaches and partitions the VHD, then applies each image to its partition. The new drive
        /// letters go into DiskToScan and the OS is detected from them. Disk errors offer a
        /// monolithic fallback; other errors mark the project Failed.
        /// </summary>
        protected void ScanWimOrSwmFile(string tempPath)
        {
            try
            {
                ChangeButtonState(WorkFlowButton.Next, false);
                // This gives three coarse steps of about 33 percent each, while divisor sets the
                // fixed progress values 5 and 10 used later.
                _vhdSteps = 3; //3 different sections where we increment the vhdprogress bar
                int divisor = 5;
                if (!VerifyVSS())
                {
                    TryUpdateToFailedStatus();
                    return;
                }

                // Creating partition keys, unnamed partitions get a generated key
                foreach (var pi in ProjectData.DiskInformation.Partitions)
                {
                    // A labelled partition keeps its label as key. An unlabelled one gets "IU_",
                    // up to five characters of its image name (or "BLANK"), and its Id, with
                    // spaces turned into underscores. For example, image "My OS" with Id 3 gives
                    // "IU_My_OS3".
                    string key = string.Empty;
                    if (!string.IsNullOrEmpty(pi.Label))
                    {
                        key = pi.Label;
                    }
                    else
                    {
                        string namePrefix = "BLANK";
                        if (!string.IsNullOrEmpty(pi.WimImageName))
                        {
                            namePrefix = pi.WimImageName.Length <= 5 ? pi.WimImageName : pi.WimImageName.Substring(0, 5);
                        }

                        key = string.Format("IU_{0}{1}", namePrefix, pi.Id).Replace(" ", "_").Trim();
                    }

                    pi.Key = key;
                }

                // Keys are assigned before the copy is made. The sizing below works on the copy,
                // while ProjectData.DiskInformation is the one written to IMUPInfo.xml.
                DiskInformation diskInformation = ProjectData.DiskInformation.Copy();

                // Create the name and path of our VHD
                _vhdName = Path.GetRandomFileName();
                // GetRandomFileName gives a name and an extension separated by a dot, and the
                // extension is replaced with "vhd"; a blank tempPath means the system temp folder.
                string[] vhdArray = _vhdName.Split('.');
                _vhdName = _vhdName.Replace(vhdArray[1], "vhd");
                if (string.IsNullOrEmpty(tempPath))
                {
                    tempPath = Path.GetTempPath();
                }
                string vhdFile = Path.Combine(tempPath, _vhdName);

                // Block the user from closing the app
                MainWindow.BlockClose = true;

                // Send a message to the display
                VhdStatus = Properties.Resources.c_ScanPage_CreateVHD;

                // People complained about having too large of a base VHD so here you have it.  
                // Someone else can figure out how to dynamically size the VHD when you have a ton of disks  :-)
                diskInformation.DiskSizeMB = 204800;

                // Create our utility object ... for starters we don't care where the scriptfile goes, that is just the wimscript file
                _utility = new Utility(ProjectData.ImageFileLocation,
                tempPath,
                vhdFile,
                diskInformation);

                // Force the api library to load right away
                _utility.WimAccessor.GetImages(tempPath);
                // Tracks the partition with Size -1, which receives all space left over after the
                // other partitions are sized.
                PartitionInformation recoveryPartition = null;
                // Iterate thru the partitions and create our new sizes
                ulong allParitionSizeSummary = 0;
                ulong fixedCapacityParitionSizeSummary = 0;
                ulong percentageSizePartitionSizeSummary = 0;
                // Sum of the Size values of all percentage-sized partitions. When it reaches 99 or
                // more, each such partition gives up a share of 128 MB plus 1 MB.
                double totalPercentage = diskInformation.Partitions.Where(p => p.SizeUnit == PartitionSizeUnit.Percent)
                    .Sum(s => s.Size);

                // This will make room for recovery partition
                ulong recoverySize = diskInformation.Format == DiskFormat.GPT ? 128UL : 0;
                // For every partition this adds the image's file count and bytes to the scan
                // totals. It also sets the label to the key, and converts percentage sizes to MB
                // before adding any buffer and adding the result to the totals.
                foreach (PartitionInformation pi in diskInformation.Partitions)
                {
                    ImageInfo imageInfo = _utility.WimAccessor.Images.FirstOrDefault(i => i.Index == pi.WimImageId);
                    ProjectData.ScanDetails.TotalFileCount += imageInfo.FileCount;
                    ProjectData.ScanDetails.TotalFileSize += imageInfo.TotalBytes;

                    // This will be the label and name of the partition
                    pi.Label = pi.Key;

                    // We will skip the recovery partition, which is size -1
                    if (pi.Size.Equals(-1)) recoveryPartition = pi;
                    else
                    {
                        // Fixed-size partitions may be scaled by VssIncrease when buffers are
                        // added; percentage partitions are never scaled that way.
                        bool doNotTrim = true;
                        if (pi.SizeUnit == PartitionSizeUnit.Percent)
                        {
                            // calculate the size based on the percentage of the VHD size
                            double partitionPercent = pi.Size / 100;
                            // Example: Size 100 gives 204800 MB. With totalPercentage at 99 or
                            // more it then drops by 128 × 1 + 1 = 129, to 204671 MB.
                            pi.SizeMb = 204800 * partitionPercent;
                            doNotTrim = false;

                            // VHD overhead is 2,147,483,648 (2GB) bytes , so  that will leave us with 2GB for the overhead for the VHD leaving 202G for data.  So do not add extra buffer for the reamiaing partition 

                            if (totalPercentage >= 99)
                            {
                                pi.SizeMb -= 128 * partitionPercent + 1;
                            }
                        }
                        // With buffers on, a partition under 50 MB becomes 200 MB and one under
                        // 250 MB gains 250 MB. With a VssIncrease of 1.1, a 1000 MB partition
                        // gains 320 MB, because 1100 is less than 1320. A fixed 5000 MB partition
                        // becomes 5500 MB.
                        if (Properties.Settings.Default.AddBufferToPartitions)
                        {
                            if (pi.SizeMb < 50) pi.SizeMb = 200;
                            else if (pi.SizeMb < 250) pi.SizeMb += 250;
                            else if (pi.SizeMb * Properties.Settings.Default.VssIncrease < pi.SizeMb + 320)
                                pi.SizeMb += 320;
                            else if (doNotTrim) pi.SizeMb = (int)(pi.SizeMb * Properties.Settings.Default.VssIncrease);
                        }
                        // If we had to round the numbers it would have left some extra at the end of the drive.
                        allParitionSizeSummary += (ulong)pi.SizeMb;
                        // RecoveryEnvironment and SystemReserved sizes are totalled separately,
                        // because only those partitions are shrunk when the disk is over-allotted.
                        if (pi.Function == PartitionFunction.RecoveryEnvironment || pi.Function == PartitionFunction.SystemReserved) percentageSizePartitionSizeSummary += (ulong)pi.SizeMb;
                        else fixedCapacityParitionSizeSummary += (ulong)pi.SizeMb;
                    }
                }

                // See if we skipped the Recovery partition for out placeholder at the end of the drive
                if (recoveryPartition != null)
                {
                    // Example: three partitions with other sizes totalling 100500 MB leave 204800
                    // − 100500 − 3 × 2 = 104294 MB for the trailing partition.
                    recoveryPartition.SizeMb = 204800 - allParitionSizeSummary - (ulong)diskInformation.Partitions.Count * 2;
                    percentageSizePartitionSizeSummary += (ulong)recoveryPartition.SizeMb;
                }


                // The trailing partition's size counts toward this total. The limit is 204800 MB
                // less 128 MB on a GPT disk, or 204800 MB otherwise.
                ulong allPartitionsFixedCapacity = percentageSizePartitionSizeSummary + fixedCapacityParitionSizeSummary ;
                //incase disk space summary is over the alotment incluidng recvoery reserved
                if (allPartitionsFixedCapacity > 204800 - recoverySize)
                {
                    // Example: 200000 MB of other partitions and 10000 MB of resizable ones give a
                    // ratio of 4800 / 10000 = 0.48. A 10000 MB recovery partition then becomes
                    // 4800 − 500 = 4300 MB, unless that is below MinPartitionSizeAfterResize, in
                    // which case it is set to the minimum.
                    ulong eligibleParitionSize = 204800 - fixedCapacityParitionSizeSummary;
                    //Get New Percentage 
                    double newPercentage =  (double)(eligibleParitionSize) / (double)percentageSizePartitionSizeSummary;
                    InternalLogger.LogDebug("HybirViewModel", "Total size of partitions {0} exceeds {1} so eligible partitions will be resized by {2}%.",
                    allPartitionsFixedCapacity, 204800, Math.Round(newPercentage * 100, 0));

                    foreach (PartitionInformation pi in diskInformation.Partitions)
                    {
                        if (pi.Function == PartitionFunction.RecoveryEnvironment || pi.Function == PartitionFunction.SystemReserved)
                        {
                            if (pi.SizeMb > Properties.Settings.Default.MinPartitionSizeAfterResize)
                            {
                                //Adjust Partition Size
                                var adjustedPartitionSize = pi.SizeMb * newPercentage - (500);
                                // Partitions already at or below the minimum are left as they are;
                                // a shrunk partition never ends below the minimum.
                                pi.SizeMb= (adjustedPartitionSize >= Properties.Settings.Default.MinPartitionSizeAfterResize) ? adjustedPartitionSize : Properties.Settings.Default.MinPartitionSizeAfterResize;
                            }
                        }
                    }
                    InternalLogger.LogDebug("HybirViewModel", "Total size of all partitions after resize: {0}", diskInformation.Partitions.Sum(partition => partition.SizeMb));
                }

                // We now have 3 of our 12 steps
                IncrementVhdProgress(divisor);

                // Make sure we have space for this
                ulong vhdSize = (ulong)(ProjectData.ScanDetails.TotalFileSize / 1024 / 1024 * Properties.Settings.Default.VssDiskIncrease);
                // The needed size is the images' total bytes in MB times VssDiskIncrease; for
                // example, 10240 MB times 1.5 needs 15360 MB free. When space is short the project
                // goes monolithic, and the finally block still clears BlockClose.
                if (!CheckDiskSpace(vhdSize, tempPath))
                {
                    InternalLogger.LogInfo("HybirViewModel", "There may not be enough space [{0}] to create a VHD for this WIM.  Converting to monolithic.", vhdSize);
                    ForceImageUpload();
                    return;
                }

                // Create the VHD with the correct size
                try
                {
                    InternalLogger.LogInfo("Scan-Apply WIM", "Creating VHD");

                    // In each of these three steps PrepareDeviceException passes through
                    // unchanged; any other error is wrapped in DiskPartException. Both lead to
                    // VHDFailureOption in the outer catch.
                    _utility.DiskPart.CreateVhd();
                }
                catch (PrepareDeviceException) { throw; }
                catch (Exception ex) { throw new DiskPartException("CreateVhd Failed", ex); }

                try
                {
                    InternalLogger.LogInfo("Scan-Apply WIM", "Attaching VHD");

                    _utility.DiskPart.AttachVhd();
                }
                catch (PrepareDeviceException) { throw; }
                catch (Exception ex) { throw new DiskPartException("AttachVhd Failed", ex); }

                try
                {
                    InternalLogger.LogInfo("Scan-Apply WIM", "Partitioning VHD");

                    _utility.DiskPart.PartitionVhd(partitionOnly: true);
                }
                catch (PrepareDeviceException) { throw; }
                catch (Exception ex)
                {
                    // The VHD is detached with the same true flag that CleanUp passes as
                    // deleteFile before the error is rethrown.
                    _utility.DiskPart.DetachVhd(true);
                    throw new DiskPartException("PartitionVhd Failed", ex);
                }

                // Now we have 7 of our 12 steps
                IncrementVhdProgress(2 * divisor);

                // Get the attached drive number so that on our next scan we can just use it
                ProjectData.ScanDetails.DiskNumber = _utility.DiskPart.VhdDiskNumber;
                // Get ready to apply the WIM Files to the VHD
                ProjectData.DiskToScan.Clear();
                // DiskToScan is rebuilt from the VHD's partitions, and the OS is looked up again
                // on them.
                ProjectData.ScanDetails.OS = null;
                string osDriveLetter = string.Empty;
                // A partition's share of the progress bar is at least 5 points; currentProgress
                // sums the points handed out this way.
                int imageProgress = 5;
                int currentProgress = 0;
                foreach (PartitionInformation pi in diskInformation.Partitions)
                {
                    VhdStatus = string.Format(Properties.Resources.c_ScanPage_Image, pi.WimImageName, pi.DriveLetter + ":");

                    // Try to apply the image
                    try
                    {
                        InternalLogger.LogInfo("Scan-Apply WIM", "Applying Partition: " + pi.WimImageName + " on " + pi.DriveLetter);

                        var vhdProgressStart = VhdProgress;
                        // The 85 points left after three steps of 5 are split by image bytes. For
                        // example, a partition holding 40 percent of all bytes gets 34 points. A
                        // share below 5 is raised to 5 and recorded; a larger share is reduced by
                        // the points already handed out.
                        var partitionProgressPercentage = (100 - _vhdSteps * divisor)
                        * ((float)_utility.WimAccessor.Images.FirstOrDefault(i => i.Index == pi.WimImageId).TotalBytes / ProjectData.ScanDetails.TotalFileSize);

                        // Keep track of each partitions progress 
                        if (partitionProgressPercentage < imageProgress)
                        {
                            partitionProgressPercentage = imageProgress;
                            currentProgress += imageProgress;
                        }
                        else
                            partitionProgressPercentage = partitionProgressPercentage - currentProgress;


                        // Only every fifth processed file name is shown, which keeps the number of
                        // UI updates from the callback low.
                        int displayMessageNumber = 5;
                        long count = 0;
                        bool firstFileSeen = false;

                        // The callback is called for each engine message during the apply. It
                        // always returns 0, and its own exceptions are logged rather than passed
                        // back to the native caller.
                        _utility.WimAccessor.ApplyImage(pi.DriveLetter + ":", pi.WimImageId, tempPath,
                            (id, param, lParam, data) =>
                            {
                                try
                                {
                                    switch (id)
                                    {
                                        // On the first processed file the partition text moves to
                                        // the second line, so the first line can show file names.
                                        case (int)WimCallbackMessage.WIM_MSG_PROCESS:
                                            if (!firstFileSeen)
                                            {
                                                VhdStatus2 = VhdStatus;
                                                VhdStatus = string.Empty;
                                                firstFileSeen = true;
                                            }
                                            count++;
                                            if (count % displayMessageNumber == 0)
                                                VhdStatus = Marshal.PtrToStringAuto(new IntPtr(param));
                                            break;
                                        case (int)WimCallbackMessage.WIM_MSG_ERROR:
                                            InternalLogger.LogError("ApplyWim", 3009, "WIM_MSG_ERROR");
                                            InternalLogger.LogError("ApplyWim", 3009, "Error Message: {0}; Error [{1}]: {2}",
                                                Marshal.PtrToStringAuto(new IntPtr(param)), lParam, new Win32Exception(lParam).Message);
                                            break;
                                        case (int)WimCallbackMessage.WIM_MSG_PROGRESS:
                                            // param is the image's percent complete. For example,
                                            // with a start of 10, a share of 34 and param 50,
                                            // progress shows 10 + 17 = 27.
                                            float imagePercentage = partitionProgressPercentage * (param / 100.0f);
                                            VhdProgress = vhdProgressStart + (int)imagePercentage;
                                            break;
                                    }
                                    TraceWimApiCallback(id, param, lParam);
                                }
                                catch (Exception ex)
                                {
                                    InternalLogger.LogError("ApplyWimCallback", 3009, "Error handling callback message", ex);
                                }
                                return 0;
                            });

                        // Reset our image status to empty
                        VhdStatus = VhdStatus2;
                        // Puts the partition text back on the first line once this image has
                        // finished applying.
                        VhdStatus2 = string.Empty;
                    }
                    catch (Exception ex)
                    {
                        // An apply failure detaches the VHD with the delete flag set, and the
                        // error is wrapped in DiskPartException so that it leads to the monolithic
                        // offer.
                        _utility.DiskPart.DetachVhd(true);
                        throw new DiskPartException("ApplyImage Failed", ex);
                    }

                    // Add the new drive to our list
                    if (pi.Function == PartitionFunction.RecoveryEnvironment || pi.Function == PartitionFunction.SystemReserved || pi.Function == PartitionFunction.Data)
                        ProjectData.DiskToScan.Add(pi.DriveLetter + ":\\");

                    // Determine our OS only ones ...
                    if (string.IsNullOrEmpty(ProjectData.ScanDetails.OS))
                    {
                        // RecoveryEnvironment, SystemReserved and Data partitions are always
                        // scanned. Any other partition is added only when it is the first one
                        // found holding a supported OS; its letter is kept for IMUPInfo.xml, and
                        // the Contains check stops the drive being added twice.
                        RegistryAccessor ra = new RegistryAccessor();
                        string os = ra.GetWindowsVersion(pi.DriveLetter, false);
                        if (os != null)
                        {
                            InternalLogger.LogInfo("Scan-Apply WIM", "Found OS: " + os);

                            if (_supportedOsList.Any(os.Contains))
                            {
                                ProjectData.ScanDetails.OS = os;
                                UpdateProjectOS();
                                // The OS partition's drive letter decides where IMUPInfo.xml is
                                // written.
                                osDriveLetter = pi.DriveLetter;
                                string drive = pi.DriveLetter + ":\\";
                                if (!ProjectData.DiskToScan.Contains(drive))
                                    ProjectData.DiskToScan.Add(drive);
                            }
                        }
                    }
                }

                // Make sure we found an OS
                if (string.IsNullOrEmpty(ProjectData.ScanDetails.OS))
                {
                    InternalLogger.LogInfo("Scan-Apply WIM", "Did not find valid OS, exiting");
                    MessageBox.Show(Properties.Resources.c_OsNotSupported,
                       Properties.Resources.c_OsNotSupportedCaption, MessageBoxButton.OK, MessageBoxImage.Error);
                    // CleanUp detaches and deletes the VHD before the user is offered the
                    // monolithic upload.
                    CleanUp();
                    VHDFailureOption();
                    return;
                }

                // IMUPInfo.xml is written only when the setting is on, an OS partition was found,
                // and the image type is SingleWim or MultipleWims.
                if (Properties.Settings.Default.EnableSystemSummaryOutput)
                {
                    if (!string.IsNullOrEmpty(osDriveLetter))
                    {
                        if (ProjectData.ImageType == ImageType.SingleWim || ProjectData.ImageType == ImageType.MultipleWims)
                        {
                            WriteImupInfoFile(osDriveLetter);
                        }
                    }
                }

                // Our work is just about complete.  We still have 2 more steps to do to start Hybir
                VhdStatus = Properties.Resources.c_ScanPage_AttachComplete;
                IncrementVhdProgress(true);
                ChangeButtonState(WorkFlowButton.Next, true);
                // Progress is set to 100 and Next is enabled before the engine thread starts, so
                // this method returns before the upload begins.
                ThreadHelper.CreateThread(StartHybirEngine).Start();
            }
            catch (PrepareDeviceException ex)
            {
                // Device and DiskPart errors offer the monolithic fallback. OS, project-update and
                // other errors mark the project Failed and notify the workflow.
                InternalLogger.LogError("DiskPart (Attach WIM/SWM)", 3006, ex.Message, ex);
                VHDFailureOption();
            }
            catch (DiskPartException ex)
            {
                InternalLogger.LogError("DiskPart (Attach WIM/SWM)", 3007, ex.Message, ex.InnerException);
                VHDFailureOption();
            }
            catch (InvalidOsException ioe)
            {
                InternalLogger.LogError("Scan WIM/SWM (Invalid OS)", 1017, ioe.Message, ioe.InnerException);
                MessageBox.Show(Properties.Resources.c_OsException, Properties.Resources.c_OsExceptionCaption,
                    MessageBoxButton.OK, MessageBoxImage.Error);
                TryUpdateToFailedStatus(true);
            }
            catch (ProjectUpdateException pue)
            {
                InternalLogger.LogError("Scan WIM/SWM (Project Update Error)", 4005, pue.Message, pue.InnerException);
                MessageBox.Show(Properties.Resources.c_HybirViewModel_ProjectException,
                    Properties.Resources.c_HybirViewModel_ProjectExceptionCaption, MessageBoxButton.OK, MessageBoxImage.Error);
                TryUpdateToFailedStatus(true);
            }
            catch (Exception ex)
            {
                InternalLogger.LogError("DiskPart (Attach WIM/SWM)", 3000, ex.Message, ex);
                MessageBox.Show(Properties.Resources.c_HybirViewModel_AttachWIMError,
                    Properties.Resources.c_HybirViewModel_AttachWIMErrorCaption, MessageBoxButton.OK, MessageBoxImage.Error);
                TryUpdateToFailedStatus(true);
            }
            finally
            {
                // BlockClose is cleared on every exit path, including the early returns and the
                // monolithic fallback.
                MainWindow.BlockClose = false;
            }
        }

        /// <summary>
        /// Asks the project gateway to create the project file. A failure is reported as
        /// ProjectUpdateException through ProjectGatewayMethod.
        /// </summary>
        private void WriteSystemSummary()
        {
            ProjectGatewayMethod.Execute(a => new ProjectGateway().CreateProjectFile(ProjectData), typeof(ProjectUpdateException));
        }

        /// <summary>
        /// Writes the partition layout from ProjectData.DiskInformation to IMUPInfo.xml in the root
        /// of the given drive letter.
        /// </summary>
        private void WriteImupInfoFile(string osDriveLetter)
        {
            string xmlFile = Path.Combine(osDriveLetter + ":\\", "IMUPInfo.xml");

            ProjectData.DiskInformation.DiskInformationToXml(xmlFile);
        }

        /// <summary>
        /// After a VHD failure the user can switch to a monolithic upload. When the warning setting
        /// is on, a Yes/No box that times out to Yes after MonolithicFailoverWaitTime asks first.
        /// Otherwise the switch happens without asking.
        /// </summary>
        private void VHDFailureOption()
        {
            MainWindow.BlockClose = false;
            ChangeButtonState(WorkFlowButton.Next, true);
            if (Properties.Settings.Default.EnableLowDiskSpaceWarningMessage)
            {
                // Answering No marks the project Failed and notifies the workflow instead of
                // uploading.
                if (MessageBoxHelper.Show(
                    Properties.Resources.c_HybirViewModel_VHDAttachMonolithicOption,
                    Properties.Resources.c_HybirViewModel_VHDAttachMonolithicOptionCaption,
                    MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes,
                    Properties.Settings.Default.MonolithicFailoverWaitTime) == MessageBoxResult.Yes)
                {
                    InternalLogger.LogInfo("VHDFailureOption", "Converting project to monolithic.");

                    ForceImageUpload();
                }
                else
                {
                    TryUpdateToFailedStatus(true);
                }
            }
            else
            {
                ForceImageUpload();
            }
        }

        /// <summary>
        /// Same flow as VHDFailureOption, with the ghost-specific question text.
        /// </summary>
        private void GhostFailureOption()
        {
            MainWindow.BlockClose = false;
            ChangeButtonState(WorkFlowButton.Next, true);
            if (Properties.Settings.Default.EnableLowDiskSpaceWarningMessage)
            {
                if (MessageBoxHelper.Show(
                    Properties.Resources.c_HybirViewModel_GhostMonolithicOption,
                    Properties.Resources.c_HybirViewModel_GhostMonolithicOptionCaption,
                    MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes,
                    Properties.Settings.Default.MonolithicFailoverWaitTime) == MessageBoxResult.Yes)
                {
                    InternalLogger.LogInfo("GhostFailureOption", "Converting project to monolithic.");

                    ForceImageUpload();
                }
                else
                {
                    TryUpdateToFailedStatus(true);
                }
            }
            else
            {
                ForceImageUpload();
            }
        }

        /// <summary>
        /// Converts the project to a monolithic WimCapture with no image location or partitions,
        /// saves the status and starts StartHybirEngine on a new thread. Because IsMonolithic and
        /// MonolithicOverride are both set, StartMono picks MonolithicUploadProcess, unless the
        /// project is a CC upload, which StartHybirEngine checks first.
        /// </summary>
        private void ForceImageUpload()
        {
            // Update our project to reflect that it is now monolithic
            ProjectData.IsMonolithic = true;
            // This override makes StartMono skip the dedupe engine, whatever _allowDedupe holds.
            ProjectData.MonolithicOverride = true;
            ProjectData.Status.JobType = JobType.WimCapture;
            ProjectData.ImageFileLocation = string.Empty;
            ProjectData.DiskInformation = new DiskInformation();
            // Update the project status in the DB
            UpdateProjectStatus(ProjectData.Status.JobStatus);

            // Send a message to the Display with the update
            VhdStatus = Properties.Resources.c_ScanPage_AttachComplete;
            IncrementVhdProgress(true);

            // Let the user upload the WIM versus ...
            ChangeButtonState(WorkFlowButton.Next, true);
            ThreadHelper.CreateThread(StartHybirEngine).Start();
        }

        /// <summary>
        /// Ghost files are always uploaded as monolithic images. The progress call is followed by
        /// ForceImageUpload, which sets progress to 100 again.
        /// </summary>
        protected void ScanGhostFile()
        {
            IncrementVhdProgress(true);
            ForceImageUpload();
        }
       

        /// <summary>
        /// This method will check to see if we have enoug disk space for our VHD
        /// </summary>
        /// <param name="size">The size in megabyes</param>
        /// <param name="tempPath">Path where VHD will go</param>
        /// <returns></returns>
        private bool CheckDiskSpace(ulong size, string tempPath)
        {
            // Compares the free space on the drive named by the first character of tempPath with
            // size MB converted to bytes. tempPath therefore has to start with a drive letter.
            bool ret = true;

            DriveInfo di = new DriveInfo(tempPath[0].ToString(CultureInfo.InvariantCulture));
            // Example: size 15360 needs 15360 × 1024 × 1024 = 16106127360 free bytes; anything
            // less returns false.
            if (di.TotalFreeSpace < (decimal)(size * 1024 * 1024))
                ret = false;

            return ret;
        }

        /// <summary>
        /// This method detaches the VHDs that were attached for the scan, removes the copied XML file
        /// and stops the VSS service if it was started by the scan.
        /// </summary>
        protected static void CleanUp()
        {
            // Under _lock this detaches and deletes the scan VHD and deletes the copied XML file.
            // It then detaches the CC source VHDs, clears the shared VHD fields and stops VSS if
            // this code started it. A detach or VSS error is logged and shown, and the rest still
            // runs.
            lock (_lock)
            {
                if (_utility != null)
                {
                    try
                    {
                        if (_utility.DiskPart.IsAttached)
                        {
                            bool deleteFile = true;
                            // true deletes the scan VHD file, which ScanWimOrSwmFile created in
                            // the temp folder.
                            _utility.DiskPart.DetachVhd(deleteFile);
                        }
                    }
                    catch (Exception ex)
                    {
                        InternalLogger.LogError("DiskPart", 3002, "Detach Vhd Error", ex);
                        MessageBox.Show(Properties.Resources.c_HybirViewModel_DetachWIMError,
                            Properties.Resources.c_HybirViewModel_DetachWIMErrorCaption, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }

                if (_xmlFile != null)
                {
                    try
                    {
                        // Errors while deleting the copied XML are ignored, and _xmlFile is not
                        // cleared here.
                        File.Delete(_xmlFile);
                    }
                    catch
                    {
                    }
                }

                // cleanup multiple wims as well
                foreach (var utility in _utilities)
                {
                    if (utility.DiskPart.IsAttached)
                    {
                        // false keeps the files, because these VHDs are the project's own source
                        // files attached by CCUploadHybir.
                        utility.DiskPart.DetachVhd(false);
                    }
                }
                _utilities.Clear();

                _vhdName = string.Empty;
                _currentStep = 99;
                _utility = null;
                // VSS is stopped, with a wait of up to 120 seconds, only when VerifyVSS started it
                // and it is still running; the flag is cleared only when the stop succeeds.
                if (_startedVSS)
                {
                    try
                    {
                        ServiceController vss = new ServiceController("VSS");
                        if (vss.Status == ServiceControllerStatus.Running)
                        {
                            vss.Stop();
                            vss.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(120));
                        }

                        _startedVSS = false;
                        InternalLogger.LogInfo("VSS", "VSS Stopped");
                    }
                    catch (Exception ex)
                    {
                        InternalLogger.LogError("DiskPart", 1015, "Stop VSS Error", ex);
                        MessageBox.Show(Properties.Resources.c_HybirViewModel_VssStopError,
                            Properties.Resources.c_HybirViewModel_VssErrorCaption, MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }

                // Cleared last, after all devices are released.
                MainWindow.InScan = false;
            }
        }

        /// <summary>
        /// Advances one coarse step and shows its share, or 100 when complete is true. For example,
        /// with _vhdSteps at 3, the second call gives 2/3 of 100, truncated to 66.
        /// </summary>
        protected void IncrementVhdProgress(bool complete = false)
        {
            _vhdPos++;
            VhdProgress = complete ? 100 : (int)(((double)_vhdPos / _vhdSteps) * 100);
        }

        /// <summary>
        /// Sets progress to an absolute value. A call with an int argument, such as
        /// IncrementVhdProgress(divisor), uses this overload and does not advance _vhdPos.
        /// </summary>
        protected void IncrementVhdProgress(int percentage)
        {
            VhdProgress = percentage;
        }

        /// <summary>
        /// Set only after CreateProject succeeds; Reset reads it to decide on a Canceled update and
        /// then clears it.
        /// </summary>
        protected bool ProjectCreated { get; private set; }

        /// <summary>
        /// Registers the project on the server. An expired session is reported to the workflow as
        /// SessionExpired and is not rethrown. Client-access and project-update errors are rethrown
        /// as they are, and anything else is wrapped in WCFServiceException.
        /// </summary>
        protected void CreateProject()
        {
            try
            {
                ProjectGatewayMethod.Execute(a => new ProjectGateway().CreateProject(ProjectData), typeof(ProjectUpdateException));
                ProjectCreated = true;
            }
            catch (InvalidSessionException ise)
            {
                // ProjectCreated stays false on this path, so a later Reset sends no Canceled
                // status.
                OnWorkCompleted(WorkState.SessionExpired);
            }
            catch (InvalidClientAccessException ica)
            {
                throw;
            }
            catch (ProjectUpdateException ex)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new WCFServiceException("CreateProject Failed", ex);
            }
        }

        /// <summary>
        /// Sends the scan details with the same error mapping as CreateProject.
        /// </summary>
        protected void UpdateProjectScan()
        {
            try
            {
                ProjectGatewayMethod.Execute(a => new ProjectGateway().UpdateProjectScan(ProjectData), typeof(ProjectUpdateException));
            }
            catch (InvalidSessionException ise)
            {
                OnWorkCompleted(WorkState.SessionExpired);
            }
            catch (InvalidClientAccessException ica)
            {
                throw;
            }
            catch (ProjectUpdateException ex)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new WCFServiceException("CreateProjectScan Failed", ex);
            }
        }

        /// <summary>
        /// Sets the job status locally and sends the project to the server. The local value stays
        /// set even if the call fails. Error mapping is the same as in CreateProject.
        /// </summary>
        protected void UpdateProjectStatus(JobStatus status)
        {
            try
            {
                ProjectData.Status.JobStatus = status;
                ProjectGatewayMethod.Execute(a => new ProjectGateway().UpdateProjectStatus(ProjectData), typeof(ProjectUpdateException));
            }
            catch (InvalidSessionException ise)
            {
                OnWorkCompleted(WorkState.SessionExpired);
            }
            catch (InvalidClientAccessException ica)
            {
                throw;
            }
            catch (ProjectUpdateException ex)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new WCFServiceException("UpdateProjectOperatingSystem Failed", ex);
            }
        }

        /// <summary>
        /// Marks the project Failed and, when notifyWorkflow is true, ends the page's work as
        /// Failed.
        /// </summary>
        protected void TryUpdateToFailedStatus(bool notifyWorkflow)
        {
            TryUpdateToFailedStatus();
            if (notifyWorkflow)
                OnWorkCompleted(WorkState.Failed);
        }

        /// <summary>
        /// Best-effort Failed update: _failed is set before the call, and any error is only logged,
        /// so callers in catch blocks cannot be interrupted by a second exception.
        /// </summary>
        protected void TryUpdateToFailedStatus()
        {
            try
            {
                _failed = true;
                UpdateProjectStatus(JobStatus.Failed);
            }
            catch (Exception ex)
            {
                InternalLogger.LogError("Error Updating the Project", 4005, "Could not set project status to failed.", ex);
            }
        }

        /// <summary>
        /// Sends the detected OS to the server. InvalidOsException is rethrown for the scan
        /// methods' OS handlers. An expired session ends the work as Failed, not SessionExpired,
        /// and other errors become WCFServiceException.
        /// </summary>
        protected void UpdateProjectOS()
        {
            try
            {
                ProjectGatewayMethod.Execute(a => new ProjectGateway().UpdateProjectOperatingSystem(ProjectData), typeof(InvalidOsException));
            }
            catch (InvalidSessionException ise)
            {
                OnWorkCompleted(WorkState.Failed);
            }
            catch (InvalidOsException ioe)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new WCFServiceException("UpdateProjectOperatingSystem Failed", ex);
            }
        }

        /// <summary>
        /// Adds an event to the project's local list and then persists it through the gateway. A
        /// false result only logs a warning. An invalid session logs, ends the work as Failed and
        /// is not rethrown; other errors are only logged.
        /// </summary>
        protected void CreateEventLogEntry(Guid projectGuid, string eventTitle, string eventText, LogLevelType logLevelType = LogLevelType.Information)
        {
            try
            {
                // The local event is added before the server call, so it remains in the list even
                // when persisting fails.
                ProjectData.Status.Events.Add(new EventDetails
                    {
                        EventStatus = EventStatus.Complete,
                        EventType = eventTitle,
                        EventTime = DateTime.UtcNow
                    });

                var result = new ProjectGateway().CreateProjectEventLog(projectGuid, eventTitle, eventText, logLevelType);
                if (!result)
                    InternalLogger.LogWarning("CreateEventLogEntry", "Could not persist event data.");
            }

            catch (InvalidSessionException ise)
            {
                InternalLogger.LogError("SendUpdate", 5001,
                    "Updated not successful due to an invalid or expired session.", ise);
                OnWorkCompleted(WorkState.Failed);
            }
            catch (Exception e)
            {
                InternalLogger.LogError("CreateEventLogEntry", 4005, "Could not persist event data.", e);
            }
        }

        /// <summary>
        /// Created on first access and shared by the instance; nothing in this class starts or
        /// stops it.
        /// </summary>
        protected Stopwatch Stopwatch
        {
            get { return _stopwatch ?? (_stopwatch = new Stopwatch()); }
        }

        /// <summary>
        /// Writes one trace line per WIM apply callback, with the UTC time. For most messages
        /// param, and for some lParam, is read as a pointer to a string. Progress messages treat
        /// both as plain numbers, and any exception while tracing is swallowed.
        /// </summary>
        protected static void TraceWimApiCallback(int id, int param, int lParam)
        {
            try
            {
                switch (id)
                {
                    case (int)WimCallbackMessage.WIM_MSG:
                        Trace.TraceInformation("[{0}] ApplyWim --> WIM_MSG; {1}; MSG: {2}", DateTime.UtcNow,
                            id, Marshal.PtrToStringAuto(new IntPtr(param)));
                        break;
                    case (int)WimCallbackMessage.WIM_MSG_SCANNING:
                        Trace.TraceInformation("[{0}] ApplyWim --> WIM_MSG_SCANNING; {1}; Directories: {2}; Files {3}", DateTime.UtcNow,
                            id, Marshal.PtrToStringAuto(new IntPtr(param)), Marshal.PtrToStringAuto(new IntPtr(lParam)));
                        break;
                    case (int)WimCallbackMessage.WIM_MSG_ALIGNMENT:
                        Trace.TraceInformation("[{0}] ApplyWim --> WIM_MSG_ALIGNMENT; {1}; Failed to apply file: {2}; Win32 Code: {3}", DateTime.UtcNow,
                            id, Marshal.PtrToStringAuto(new IntPtr(param)), lParam);
                        break;
                    case (int)WimCallbackMessage.WIM_MSG_RETRY:
                        Trace.TraceInformation("[{0}] ApplyWim --> WIM_MSG_RETRY; {1}; Failed to apply file: {2}; Win32 Code: {3}", DateTime.UtcNow,
                            id, Marshal.PtrToStringAuto(new IntPtr(param)), lParam);
                        break;
                    case (int)WimCallbackMessage.WIM_MSG_FILEINFO:
                        Trace.TraceInformation("[{0}] ApplyWim --> WIM_MSG_FILEINFO; {1}; Applying File: {2}", DateTime.UtcNow,
                            id, Marshal.PtrToStringAuto(new IntPtr(param)));
                        break;
                    case (int)WimCallbackMessage.WIM_MSG_WARNING:
                        Trace.TraceInformation("[{0}] ApplyWim --> WIM_MSG_WARNING; {1}; Warning for file: {2}; Win32 Code: {3}", DateTime.UtcNow,
                            id, Marshal.PtrToStringAuto(new IntPtr(param)), lParam);
                        break;
                    case (int)WimCallbackMessage.WIM_MSG_CHK_PROCESS:
                        Trace.TraceInformation("[{0}] ApplyWim --> WIM_MSG_CHK_PROCESS; {1}; MSG: {2}", DateTime.UtcNow,
                            id, Marshal.PtrToStringAuto(new IntPtr(param)));
                        break;
                    case (int)WimCallbackMessage.WIM_MSG_TEXT:
                        Trace.TraceInformation("[{0}] ApplyWim --> WIM_MSG_TEXT; {1}; Text: {2}", DateTime.UtcNow,
                            id, Marshal.PtrToStringAuto(new IntPtr(lParam)));
                        break;
                    case (int)WimCallbackMessage.WIM_MSG_PROCESS:
                        Trace.TraceInformation("[{0}] ApplyWim --> WIM_MSG_PROCESS; {1}; File: {2}", DateTime.UtcNow,
                            id, Marshal.PtrToStringAuto(new IntPtr(param)));
                        break;
                    case (int)WimCallbackMessage.WIM_MSG_ERROR:
                        Trace.TraceInformation("[{0}] ApplyWim --> WIM_MSG_ERROR; Error Message: {1}; Error [{2}]: {3}",
                            DateTime.UtcNow, Marshal.PtrToStringAuto(new IntPtr(param)), lParam, new Win32Exception(lParam).Message);
                        break;
                    // param is the percent complete; lParam is logged as the remaining value
                    // exactly as received.
                    case (int)WimCallbackMessage.WIM_MSG_PROGRESS:
                        Trace.TraceInformation("[{0}] ApplyWim --> Progress: {1}%; Remaining: {2}", DateTime.UtcNow, param, lParam);
                        break;
                    // Unknown message ids go through GetMessage, which falls back to the number
                    // when reading a string fails.
                    default:
                        Trace.TraceInformation("[{0}] ApplyWim --> Unhandled Id: {1}; Param: {2}; lParam: {3}", DateTime.UtcNow, id,
                            GetMessage(param), GetMessage(lParam));
                        break;
                }
            }
            catch { }
        }

        /// <summary>
        /// Tries to read param as a pointer to a string and returns that string. If reading throws,
        /// it returns param as a decimal number instead.
        /// </summary>
        protected static string GetMessage(int param)
        {
            try
            {
                return Marshal.PtrToStringAuto(new IntPtr(param));
            }
            catch { }
            return param.ToString();
        }
        #endregion
    }
}
