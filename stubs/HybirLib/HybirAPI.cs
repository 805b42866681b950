// Stand-in for HybirLib.API.HybirAPI, the COM type library of the native Hybir imaging engine
// (scan, analyze, inventory and upload of disks and files), which only exists on the vendor's
// Windows installs. It does the engine's job plainly on the files and folders it is given: it scans
// them (minus exclusions), reads them in 1 MB blocks (a repeated block counts once when
// de-duplicating; a file with nothing new is not counted to send), uploads an inventory and then
// each file to the upload service
// (POST {ServiceUrl}hybir/upload?project={guid}&name={name}; each file under a name of its own),
// verifies the names and SHA-256 hashes of what was sent against the service's list
// (GET {ServiceUrl}hybir/upload?project={guid}) and reports its states and steps.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace HybirLib.API
{
    public enum HybirState
    {
        None = 0,
        InProgress = 1,
        Paused = 2,
        Finished = 3,
        CompleteSuccess = 4,
        CompleteCancel = 5,
        CompleteFailure = 6
    }

    public enum HybirStep
    {
        ShadowCopy = 1,
        Analyzing = 2,
        Inventorying = 3,
        UploadingInventory = 4,
        Uploading = 5,
        Verification = 6,
        Finalize = 7
    }

    public enum HybirFailure
    {
        None = 0,
        LoginFailure = 1,
        NetworkFailure = 2,
        BackupFailure = 3
    }

    public delegate void StateEventHandler(HybirState state, HybirFailure failure, string message);

    public delegate void StepEventHandler(HybirStep step, uint currentBlock, uint totalBlocks, uint scanBlock, uint analyzeBlock);

    /// <param name="level">LOG_DEBUG, LOG_INFO, LOG_WARN or LOG_ERROR.</param>
    public delegate void LogEventHandler(string level, string message);

    public class HybirAPI
    {
        private const int BlockSize = 1 << 20;
        private static readonly HttpClient Http = new HttpClient();

        private readonly List<string> _targets = new List<string>();
        private readonly List<string[]> _exclusions = new List<string[]>();
        private readonly ManualResetEventSlim _gate = new ManualResetEventSlim(true);
        private Thread _worker;
        private volatile bool _stop;
        private string _project;

        public event StateEventHandler OnState;
        public event StepEventHandler OnStep;
        public event LogEventHandler OnLog;

        /// <summary>
        /// Base address of the upload service.
        /// </summary>
        public string ServiceUrl { get; set; } = "http://127.0.0.1:5088/";

        /// <summary>
        /// FaaS transfer type (60 WIM only, 70 desktop); 0 for a plain upload.
        /// </summary>
        public int TransferType { get; set; }

        public bool DeDuplicate { get; set; }

        public string CountryCode { get; set; }

        public string GptCountryCode { get; set; }

        public HybirState State { get; private set; }

        /// <summary>
        /// Bytes to upload, known once the analysis is done.
        /// </summary>
        public long ContentSize { get; private set; }

        public string GetVersion()
        {
            Version version = typeof(HybirAPI).Assembly.GetName().Version;
            return string.Format("Version {0}.{1}", version.Major, version.Minor);
        }

        /// <summary>
        /// A file, or a folder or drive whose files are all taken.
        /// </summary>
        public void AddTarget(string path)
        {
            _targets.Add(path);
        }

        /// <summary>
        /// Leaves out the file named fileName in the folder path ("\" is a target's root).
        /// </summary>
        public void AddExclusion(string path, string fileName)
        {
            _exclusions.Add(new[] { path, fileName });
        }

        /// <param name="holdAfterScan">Wait in Finished after the scan until Resume.</param>
        public void Start(string siNumber, string projectGuid, bool holdAfterScan)
        {
            if (_worker != null) throw new InvalidOperationException("The job was already started.");
            if (_targets.Count == 0) throw new ArgumentException("No targets to upload.");
            string missing = _targets.FirstOrDefault(t => !File.Exists(t) && !Directory.Exists(t));
            if (missing != null) throw new ArgumentException("Target not found: " + missing);
            if (!Uri.IsWellFormedUriString(ServiceUrl, UriKind.Absolute)) throw new ArgumentException("Invalid service address: " + ServiceUrl);

            _project = projectGuid;
            _worker = new Thread(() => Run(siNumber, holdAfterScan)) { IsBackground = true, Name = "Hybir " + projectGuid };
            _worker.Start();
        }

        public void Pause()
        {
            _gate.Reset();
            SetState(HybirState.Paused, HybirFailure.None, null);
        }

        public void Resume()
        {
            _gate.Set();
        }

        /// <summary>
        /// Cancels the job and waits until it has ended in CompleteCancel.
        /// </summary>
        public void Stop()
        {
            _stop = true;
            _gate.Set();
            if (_worker != null && _worker != Thread.CurrentThread) _worker.Join();
        }

        private void Run(string siNumber, bool holdAfterScan)
        {
            try
            {
                SetState(HybirState.InProgress, HybirFailure.None, null);
                Log("LOG_INFO", string.Format("Job {0} for SI {1} ({2}/{3}, type {4}) started.", _project, siNumber, CountryCode, GptCountryCode, TransferType));

                // Scan: the files of every target, less the exclusions. A name taken already is
                // sent under the target's number, or the next one free ("2/image.bin").
                var files = new List<KeyValuePair<string, string>>();
                var names = new HashSet<string> { "inventory.txt" };
                for (int t = 0; t < _targets.Count; t++)
                {
                    foreach (var file in Scan(_targets[t]))
                    {
                        Checkpoint();
                        string name = file.Value;
                        for (int n = t + 1; !names.Add(name); n++)
                            name = n + "/" + file.Value;
                        files.Add(new KeyValuePair<string, string>(file.Key, name));
                        Step(HybirStep.ShadowCopy, 0, 0, (uint)files.Count, 0);
                    }
                }
                uint scanned = (uint)files.Count;

                // Analyze: the blocks each file needs; a block seen before is not sent again.
                var seen = new HashSet<string>();
                var blocks = new List<uint>();
                uint totalBlocks = 0;
                ContentSize = 0;
                using (var sha = SHA256.Create())
                {
                    foreach (var file in files)
                    {
                        Checkpoint();
                        uint fileBlocks = 0;
                        using (var stream = File.OpenRead(file.Key))
                        {
                            var buffer = new byte[BlockSize];
                            int read;
                            while ((read = stream.Read(buffer, 0, BlockSize)) > 0)
                            {
                                if (!DeDuplicate || seen.Add(Convert.ToBase64String(sha.ComputeHash(buffer, 0, read))))
                                {
                                    fileBlocks++;
                                    ContentSize += read;
                                }
                            }
                        }
                        // The blocks reported are the files to send (the client shows them as its
                        // changed-file count): a file with new content, or an empty one, is one block.
                        uint toSend = fileBlocks > 0 || new FileInfo(file.Key).Length == 0 ? 1u : 0u;
                        blocks.Add(toSend);
                        totalBlocks += toSend;
                        Step(HybirStep.Analyzing, 0, totalBlocks, scanned, (uint)blocks.Count);
                    }
                }

                Step(HybirStep.Inventorying, 0, totalBlocks, scanned, scanned);
                var inventory = new StringBuilder();
                for (int i = 0; i < files.Count; i++)
                    inventory.AppendFormat("{0}\t{1}\t{2}\n", files[i].Value, new FileInfo(files[i].Key).Length, blocks[i]);
                Step(HybirStep.UploadingInventory, 0, totalBlocks, scanned, scanned);
                Post("inventory.txt", new ByteArrayContent(Encoding.UTF8.GetBytes(inventory.ToString())));

                if (holdAfterScan) _gate.Reset();
                SetState(HybirState.Finished, HybirFailure.None, null);

                uint sent = 0;
                var hashes = new List<string>();
                for (int i = 0; i < files.Count; i++)
                {
                    Checkpoint();
                    // The bytes are hashed as they are sent, so the file is read once.
                    using (var sha = SHA256.Create())
                    using (var stream = new CryptoStream(File.OpenRead(files[i].Key), sha, CryptoStreamMode.Read))
                    {
                        Post(files[i].Value, new StreamContent(stream));
                        hashes.Add(Convert.ToHexString(sha.Hash));
                    }
                    sent += blocks[i];
                    Step(HybirStep.Uploading, sent, totalBlocks, scanned, scanned);
                }

                Checkpoint();
                Step(HybirStep.Verification, sent, totalBlocks, scanned, scanned);
                var stored = new HashSet<string>(Http.GetStringAsync(UploadUrl(null)).Result.Split('\n'));
                int lost = files.Where((f, i) => !stored.Contains(f.Value + "\t" + hashes[i])).Count();
                if (lost > 0) throw new IOException(string.Format("{0} uploaded files are missing or differ on the server.", lost));

                Step(HybirStep.Finalize, sent, totalBlocks, scanned, scanned);
                SetState(HybirState.CompleteSuccess, HybirFailure.None, null);
            }
            catch (OperationCanceledException)
            {
                SetState(HybirState.CompleteCancel, HybirFailure.None, "Stopped.");
            }
            catch (Exception ex)
            {
                Exception error = ex is AggregateException ? ex.InnerException : ex;
                HybirFailure failure = error is LoginRefusedException ? HybirFailure.LoginFailure
                    : error is HttpRequestException || error is TaskCanceledException ? HybirFailure.NetworkFailure
                    : HybirFailure.BackupFailure;
                Log("LOG_ERROR", error.Message);
                SetState(HybirState.CompleteFailure, failure, error.Message);
            }
        }

        /// <summary>
        /// The files of a target with their upload names: the file's name, or the folder's (or
        /// drive letter's) name and the path below it.
        /// </summary>
        private IEnumerable<KeyValuePair<string, string>> Scan(string target)
        {
            if (File.Exists(target))
            {
                yield return new KeyValuePair<string, string>(target, Path.GetFileName(target));
                yield break;
            }
            string root = Path.GetFullPath(target);
            string prefix = Path.GetFileName(root.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)).TrimEnd(':');
            if (prefix.Length == 0) prefix = root.Substring(0, 1);
            foreach (string file in Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
            {
                string relative = Path.GetRelativePath(root, file);
                string folder = "\\" + (Path.GetDirectoryName(relative) ?? string.Empty).Replace('/', '\\');
                if (_exclusions.Any(e => string.Equals(e[0].TrimEnd('\\'), folder.TrimEnd('\\'), StringComparison.OrdinalIgnoreCase)
                                         && string.Equals(e[1], Path.GetFileName(file), StringComparison.OrdinalIgnoreCase)))
                {
                    Log("LOG_DEBUG", "Excluded " + file);
                    continue;
                }
                yield return new KeyValuePair<string, string>(file, prefix + "/" + relative.Replace('\\', '/'));
            }
        }

        private string UploadUrl(string name)
        {
            string url = ServiceUrl.TrimEnd('/') + "/hybir/upload?project=" + _project;
            return name == null ? url : url + "&name=" + Uri.EscapeDataString(name);
        }

        private void Post(string name, HttpContent content)
        {
            using (HttpResponseMessage response = Http.PostAsync(UploadUrl(name), content).Result)
            {
                if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden)
                    throw new LoginRefusedException();
                if (!response.IsSuccessStatusCode)
                    throw new HttpRequestException(string.Format("Upload of {0} failed: {1}", name, response.StatusCode));
            }
            Log("LOG_DEBUG", "Uploaded " + name);
        }

        /// <summary>
        /// Waits while paused (or held after the scan) and ends the job when stopped.
        /// </summary>
        private void Checkpoint()
        {
            bool held = State == HybirState.Paused || State == HybirState.Finished;
            _gate.Wait();
            if (_stop) throw new OperationCanceledException();
            if (held) SetState(HybirState.InProgress, HybirFailure.None, null);
        }

        private class LoginRefusedException : Exception
        {
            public LoginRefusedException() : base("The upload service refused the login.")
            {
            }
        }

        private void SetState(HybirState state, HybirFailure failure, string message)
        {
            State = state;
            var handler = OnState;
            if (handler != null) handler(state, failure, message);
        }

        private void Step(HybirStep step, uint currentBlock, uint totalBlocks, uint scanBlock, uint analyzeBlock)
        {
            var handler = OnStep;
            if (handler != null) handler(step, currentBlock, totalBlocks, scanBlock, analyzeBlock);
        }

        private void Log(string level, string message)
        {
            var handler = OnLog;
            if (handler != null) handler(level, message);
        }
    }
}
