/*
 * Wraps one HybirAPI engine as an IHybirProcess. The constructor loads targets, exclusions and
 * transfer options into the engine and subscribes to its state, step and log callbacks, raising
 * them again as this class's events with the engine's numbers cast to the local enums. Start sets
 * the service URL and starts the job, turning engine errors into the Hybir exceptions. Stop, Pause
 * and Resume pass straight through, and Dispose stops a job left running. The four subclasses
 * differ only in the arguments they hand to this constructor.
 */
using System;
using HybirLib.API;
using Torritix.RALVORIA.ImageUploader.Hybir.Events;
using Torritix.RALVORIA.ImageUploader.Hybir.Exceptions;
using Torritix.RALVORIA.ImageUploader.Library.Gateway.Service_Proxy;

namespace Torritix.RALVORIA.ImageUploader.Hybir
{
    /// <summary>
    /// An engine job over HybirAPI; the subclasses give it their targets and kind of upload.
    /// </summary>
    public abstract class HybirProcessBase : IHybirProcess
    {
        /// <summary>
        /// Each job owns its own engine; all settings go in through the constructor except
        /// ServiceUrl, which Start sets.
        /// </summary>
        private readonly HybirAPI _engine = new HybirAPI();

        protected HybirProcessBase(string[] targets, HybirExclusion[] exclusions, TransferType transferType, bool deDuplicate,
            string countryCode, string gptCountryCode)
        {
            // Both arrays are walked with foreach, so neither may be null; subclasses with no
            // exclusions pass an empty array.
            foreach (string target in targets)
                _engine.AddTarget(target);
            foreach (HybirExclusion exclusion in exclusions)
                _engine.AddExclusion(exclusion.Path, exclusion.File);
            // The enum's number goes to the engine as is, e.g. WimOnly is sent as 60.
            _engine.TransferType = (int)transferType;
            _engine.DeDuplicate = deDuplicate;
            _engine.CountryCode = countryCode;
            _engine.GptCountryCode = gptCountryCode;

            // The engine's states, steps and failures have the same numbers as ours.
            _engine.OnState += (state, failure, message) =>
            {
                // On CompleteFailure the message goes out twice: first as an Error log whose
                // details are the failure type, then with the state event, so log listeners learn
                // of failures without subscribing to StateChanged.
                if (state == HybirState.CompleteFailure && LogMessageHandler != null)
                    LogMessageHandler(MessageType.Error, message, (TransferFailureType)failure);
                if (StateChanged != null)
                    StateChanged(this, new HybirProcessStateChangeEventArgs((TransferProcessState)state, message, (TransferFailureType)failure));
            };
            _engine.OnStep += (step, current, total, scan, analyze) =>
            {
                if (StepChanged != null)
                    StepChanged(this, new HybirProcessStepEventArgs((TransferProcessStep)step, current, total, scan, analyze));
            };
            _engine.OnLog += (level, message) =>
            {
                // Log lines pass the engine's level through as details, while the Error path above
                // passes a TransferFailureType.
                if (LogMessageHandler != null) LogMessageHandler(MessageType.Log, message, level);
            };
        }

        public event EventHandler<HybirProcessStateChangeEventArgs> StateChanged;

        public event EventHandler<HybirProcessStepEventArgs> StepChanged;

        public event LogMessageDelegate LogMessageHandler;

        public TransferProcessState State
        {
            // Read live from the engine on every access, so two reads during a running job can
            // differ.
            get { return (TransferProcessState)_engine.State; }
        }

        public long ContentSize
        {
            get { return _engine.ContentSize; }
        }

        public bool Start(string siNumber, Guid projectGuid, bool pauseAfterScan)
        {
            try
            {
                // Read when the job starts rather than when it is built, so a change to
                // URLs.ServiceUrl after construction still reaches this job.
                _engine.ServiceUrl = URLs.ServiceUrl;
                // The Guid is passed in its default format: 32 hex digits in hyphenated groups of
                // 8-4-4-4-12.
                _engine.Start(siNumber, projectGuid.ToString(), pauseAfterScan);
                // Every path that does not throw returns true; failures reach the caller only as
                // exceptions.
                return true;
            }
            catch (ArgumentException ex)
            {
                // ArgumentException and its subclasses are caught before the general catch below,
                // which would otherwise take them as HybirProcessException.
                throw new HybirConfigurationException(ex.Message, ex);
            }
            catch (Exception ex)
            {
                throw new HybirProcessException(ex.Message, ex);
            }
        }

        public void Stop()
        {
            _engine.Stop();
        }

        public void Pause()
        {
            _engine.Pause();
        }

        public void Resume()
        {
            _engine.Resume();
        }

        /// <summary>
        /// Ends a job that is still running or held.
        /// </summary>
        public void Dispose()
        {
            // A job in None or in one of the three Complete states is left alone; State is read
            // again for each comparison.
            if (State == TransferProcessState.InProgress || State == TransferProcessState.Paused || State == TransferProcessState.Finished)
                _engine.Stop();
        }
    }

    /// <summary>
    /// Scans and uploads the files of disks or folders, less the exclusions.
    /// </summary>
    public class UploadProcess : HybirProcessBase
    {
        /// <summary>
        /// No deduplication and TransferType.None; this and FaasUpload are the only subclasses that
        /// pass exclusions.
        /// </summary>
        public UploadProcess(string[] targets, HybirExclusion[] exclusions, string countryCode, string gptCountryCode)
            : base(targets, exclusions, TransferType.None, false, countryCode, gptCountryCode)
        {
        }
    }

    /// <summary>
    /// Uploads whole files.
    /// </summary>
    public class MonolithicUploadProcess : HybirProcessBase
    {
        public MonolithicUploadProcess(string[] files, string countryCode, string gptCountryCode)
            : this(files, TransferType.None, countryCode, gptCountryCode)
        {
        }

        /// <summary>
        /// Lets a caller choose the transfer type for whole-file uploads; the shorter constructor
        /// passes None.
        /// </summary>
        public MonolithicUploadProcess(string[] files, TransferType transferType, string countryCode, string gptCountryCode)
            : base(files, new HybirExclusion[0], transferType, false, countryCode, gptCountryCode)
        {
        }
    }

    /// <summary>
    /// Uploads whole files, sending a block that repeats only once.
    /// </summary>
    public class WimDeDupeUploadProcess : HybirProcessBase
    {
        /// <summary>
        /// The only subclass that sets DeDuplicate to true.
        /// </summary>
        public WimDeDupeUploadProcess(string[] files, string countryCode, string gptCountryCode)
            : base(files, new HybirExclusion[0], TransferType.None, true, countryCode, gptCountryCode)
        {
        }
    }

    /// <summary>
    /// The FaaS upload of attached VHD drives.
    /// </summary>
    public class FaasUpload : HybirProcessBase
    {
        /// <summary>
        /// The same settings as UploadProcess, except that the caller picks the transfer type.
        /// </summary>
        public FaasUpload(string[] targets, TransferType transferType, HybirExclusion[] exclusions, string countryCode, string gptCountryCode)
            : base(targets, exclusions, transferType, false, countryCode, gptCountryCode)
        {
        }
    }
}
