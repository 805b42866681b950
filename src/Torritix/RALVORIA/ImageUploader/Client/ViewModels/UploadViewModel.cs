/*
 * Drives the upload phase after a scan. Activation resumes the Hybir engine and listens for its
 * events. Step events turn the current and total block counts into a percentage and an
 * elapsed-time status line, and the Completed state reports PartialComplete to the workflow.
 * Leaving the page records the upload time, stops the engine and cleans up, and Reset clears the
 * counters and start time so the next upload starts its clock afresh.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.Globalization;

namespace Torritix.RALVORIA.ImageUploader.Client.ViewModels
{
    using Helpers;

    using Core.Logging;
    using Core.Workflow;
    using Core.ExceptionHandling;
    using Torritix.RALVORIA.ImageUploader.Hybir;
    using Torritix.RALVORIA.ImageUploader.Hybir.Events;

    public class UploadViewModel :
        HybirViewModel
    {
        /// <summary>
        /// Cap on how many characters of a stack trace go into one log entry.
        /// </summary>
        private static int MAX_LEN_LOG = 900;
        private readonly string culture;
        private int _progress = 0;
        private uint _currentBlock = 0;
        private uint _totalBlocks = 0;
        private string _uploadStatus;
        private TransferProcessStep _currentProcessStep;
        /// <summary>
        /// MinValue marks that no Uploading step has arrived yet; the first one sets the real start
        /// time.
        /// </summary>
        private DateTime _startTime = DateTime.MinValue;
        
        public UploadViewModel()
        {
            culture = Thread.CurrentThread.CurrentCulture.ToString();
        }

        public override void Activate()
        {
            // With no changed files there is nothing to send, so the bar starts at 75 and a
            // no-files message is shown; the engine is still resumed below.
            if (ProjectData != null && ProjectData.ScanDetails.DeltaFileCount == 0)
            {
                ProgressValue = 75;
                UploadStatus = Properties.Resources.c_UploadPage_NoFilesToUpload;
            }
            Stopwatch.Restart();
            RegisterEvents();
            ResumeHybirEngine();
        }

        public override void Deactivate()
        {
            Stopwatch.Stop();
            ProjectData.ScanDetails.UploadTime = Stopwatch.Elapsed;
            InternalLogger.LogInfo("UploadViewModel.Deactivate", "Stopping Hybir Engine");
            // The caller's stack trace is logged, cut to MAX_LEN_LOG characters: a 2,400-character
            // trace keeps its first 900, and a shorter one is kept whole.
            string messageStm = new StackTrace().ToString();
            int len = messageStm.Length < MAX_LEN_LOG ? messageStm.Length : MAX_LEN_LOG;
            InternalLogger.LogInfo("UploadViewModel.Deactivate1", "Stack trace [{0}]", messageStm.Substring(0, len));
            // Stopping and cleanup happen on every deactivation, whether or not the upload
            // finished.
            StopHybirEngine();
            CleanUp();
        }

        public override void Reset()
        {
            ProgressValue = 0;            
            _startTime = DateTime.MinValue;
            _currentBlock = 0;
            _totalBlocks = 0;
            // Clearing the last step lets the Finalize check fire again on the next upload.
            _currentProcessStep = default(TransferProcessStep);
            base.Reset();
        }

        public override bool RequiresWork
        {
            get { return true; }
        }

        public override bool RequiresDisplay
        {
            get { return true; }
        }

        public int ProgressValue
        {
            get { return _progress; }
            set
            {
                if (_progress != value)
                {
                    _progress = value;
                    OnPropertyChanged("ProgressValue");
                }
            }
        }

        public string UploadStatus
        {
            get { return _uploadStatus; }
            private set
            {
                if (_uploadStatus != value)
                {
                    _uploadStatus = value;
                    OnPropertyChanged("UploadStatus");
                }
            }
        }

        protected override void HybirProcessOnStateChanged(object sender, HybirProcessStateChangeEventArgs args)
        {
            // The base handler runs first for every state; only Completed adds the trace log and
            // PartialComplete.
            base.HybirProcessOnStateChanged(sender, args);

            if (args.State == TransferProcessState.Completed)
            {
                string messageStm = new StackTrace().ToString();
                int len = messageStm.Length < MAX_LEN_LOG ? messageStm.Length : MAX_LEN_LOG;
                InternalLogger.LogInfo("UploadViewModel.HybirProcessOnStateChanged", "Stack trace [{0}]", messageStm.Substring(0, len));

                OnWorkCompleted(WorkState.PartialComplete);
            }
        }

        protected override void HybirProcessOnStepChanged(object sender, HybirProcessStepEventArgs args)
        {
            TransferProcessStep receivedTransferStep = args.Step;
            // Taken before _currentProcessStep is updated below, because after that update the
            // Finalize check could no longer tell a first Finalize from a repeated one.
            TransferProcessStep previousTransferStep = _currentProcessStep;
            // Initialize all threads with current application culture
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);

            InternalLogger.LogInfo("UploadViewModel.HybirProcessOnStepChanged", "Step :{0}", receivedTransferStep);

            if (receivedTransferStep != _currentProcessStep)
            {
                switch (receivedTransferStep)
                {
                    case TransferProcessStep.Verification:                        
                        CreateEventLogEntry(ProjectData.ProjectGuid, "Validation", "Validation");
                        break;
                    case TransferProcessStep.Finalize:
                        CreateEventLogEntry(ProjectData.ProjectGuid, "Shadow Copy", "Release Shadow Copy");
                        break;
                }
                _currentProcessStep = receivedTransferStep;
            }

            if (receivedTransferStep == TransferProcessStep.Uploading)
            {
                if (_startTime == DateTime.MinValue)
                {
                    _startTime = DateTime.Now;
                }
                _currentBlock = args.CurrentBlock;
                _totalBlocks = args.TotalBlocks;

                if (_totalBlocks > 0)
                {
                    // Percent of blocks sent: 450 of 1800 gives 25. With a zero total the previous
                    // progress stays.
                    ProgressValue = (int)(_currentBlock / (double)_totalBlocks * 100);
                }

                TimeSpan elapsed = DateTime.Now - _startTime;
                // Elapsed time uses total hours so runs longer than a day keep counting; 26 h 5
                // min 9 s shows as 26:05:09. The resource text receives the percent, current
                // block, total blocks and this time.
                UploadStatus = string.Format(Properties.Resources.c_UploadPage_Uploading, _progress, _currentBlock, _totalBlocks, ((int)elapsed.TotalHours).ToString("00") + elapsed.ToString("\\:mm\\:ss"));
            }

            // 100% and the completion log entry come only when Finalize first arrives with every
            // counted block sent; 0 of 0 also passes.
            if (receivedTransferStep == TransferProcessStep.Finalize && previousTransferStep != TransferProcessStep.Finalize && _currentBlock == _totalBlocks)
            {
                ProgressValue = 100;                
                CreateEventLogEntry(ProjectData.ProjectGuid, "Upload Complete", "Upload Complete.");
            }
        }
    }
}
