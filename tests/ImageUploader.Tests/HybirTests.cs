/*
 * Integration tests for the Hybir upload processes (monolithic, disk and WIM de-dupe), which
 * upload to the UploadServiceHost shared with GatewayTests. Each test instance gets its own temp
 * folder, deleted in Dispose, where MakeFile writes reproducible random content. StartAndScan
 * subscribes to state and step events, recording them in _states and _steps, and starts the job
 * held after the scan. WaitFor blocks on Monitor until a given state has been recorded, and Resume
 * then lets the upload run. Uploaded reads back the names the service received for a project.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using Torritix.RALVORIA.ImageUploader.Client;
using Torritix.RALVORIA.ImageUploader.Hybir;
using Torritix.RALVORIA.ImageUploader.Hybir.Events;
using Torritix.RALVORIA.ImageUploader.Hybir.Exceptions;
using Torritix.RALVORIA.ImageUploader.Library.Gateway.Service_Proxy;
using Torritix.RALVORIA.ImageUploader.Library.Utility;
using UploadServices;
using Xunit;

namespace ImageUploader.Tests
{
    /// <summary>
    /// The engine jobs through the Hybir wrapper on the engine stand-in, uploading to the upload
    /// services replacement.
    /// </summary>
    [Collection("UploadServices")]
    public class HybirTests : IClassFixture<UploadServicesFixture>, IDisposable
    {
        private readonly UploadService _service;
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "HybirTests" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Filled from the process's event handler and read by WaitFor. The handler and WaitFor
        /// lock this list, which is also the Monitor object they signal on.
        /// </summary>
        private readonly List<TransferProcessState> _states = new List<TransferProcessState>();
        private readonly List<HybirProcessStepEventArgs> _steps = new List<HybirProcessStepEventArgs>();
        /// <summary>
        /// Keeps the latest state change so a test can read its FailureType.
        /// </summary>
        private HybirProcessStateChangeEventArgs _last;

        public HybirTests(UploadServicesFixture fixture)
        {
            _service = fixture.Host.Service;
            URLs.ServiceUrl = fixture.Host.BaseUrl;
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private string MakeFile(string name, int size)
        {
            string path = Path.Combine(_folder, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var content = new byte[size];
            // Seeding Random with the size makes the content reproducible, so two files of the
            // same size get the same bytes.
            new Random(size).NextBytes(content);
            File.WriteAllBytes(path, content);
            return path;
        }

        /// <summary>
        /// Starts the job as the scan page does (held after the scan) and waits for Finished.
        /// </summary>
        private Guid StartAndScan(IHybirProcess process)
        {
            // Every state is recorded and PulseAll wakes any WaitFor, which then rechecks its
            // state.
            process.StateChanged += (sender, args) =>
            {
                lock (_states)
                {
                    _states.Add(args.State);
                    _last = args;
                    Monitor.PulseAll(_states);
                }
            };
            process.StepChanged += (sender, args) => { lock (_steps) _steps.Add(args); };
            var project = Guid.NewGuid();
            // The third argument holds the job after scanning. Finished is the state at that
            // pause, and Resume continues with the upload.
            Assert.True(process.Start("SI1234", project, true));
            WaitFor(TransferProcessState.Finished);
            return project;
        }

        private void WaitFor(TransferProcessState state)
        {
            lock (_states)
            {
                // The list is checked before each wait, so states raised before the wait began are
                // still seen. A 20 s wait with no new state fails the test and lists the states so
                // far.
                while (!_states.Contains(state))
                    Assert.True(Monitor.Wait(_states, 20000), "no " + state + " after " + string.Join(",", _states));
            }
        }

        private List<string> Uploaded(Guid project)
        {
            lock (_service)
                return _service.UploadNames(project).ToList();
        }

        [Fact]
        public void MonolithicUploadSendsTheFilesAndCompletes()
        {
            string small = MakeFile("small.bin", 10);
            // The large file is 2*1024*1024 + 512*1024 = 2,621,440 bytes. ContentSize adds the
            // 10-byte file, giving 2,621,450.
            string large = MakeFile("large.bin", 2 * 1024 * 1024 + 512 * 1024);
            using (IHybirProcess process = new MonolithicUploadProcess(new[] { small, large }, "US", "1"))
            {
                Guid project = StartAndScan(process);
                Assert.Equal(10 + 2 * 1024 * 1024 + 512 * 1024, process.ContentSize);
                // one block per file to send
                Assert.Equal(2u, _steps.Last().TotalBlocks);
                Assert.Equal(2u, _steps.Last(s => s.Step == TransferProcessStep.Analyzing).AnalyzeBlock);
                // After the scan only inventory.txt has been uploaded; the data files wait for
                // Resume.
                Assert.Equal(new[] { "inventory.txt" }, Uploaded(project));

                process.Resume();
                WaitFor(TransferProcessState.Completed);

                var uploading = _steps.Where(s => s.Step == TransferProcessStep.Uploading).ToList();
                // The Uploading steps report CurrentBlock 1 then 2, one per file, and Finalize
                // ends at the last block.
                Assert.Equal(new uint[] { 1, 2 }, uploading.Select(s => s.CurrentBlock));
                Assert.Equal(TransferProcessStep.Finalize, _steps.Last().Step);
                Assert.Equal(2u, _steps.Last().CurrentBlock);
                // The job goes InProgress, pauses as Finished after the scan, resumes InProgress
                // and ends in CompleteSuccess.
                Assert.Equal(new[] { TransferProcessState.InProgress, TransferProcessState.Finished, TransferProcessState.InProgress, TransferProcessState.CompleteSuccess }, _states);
                Assert.Equal(new[] { "inventory.txt", "large.bin", "small.bin" }, Uploaded(project).OrderBy(n => n));
                // The large file arrives byte for byte.
                lock (_service)
                    Assert.Equal(File.ReadAllBytes(large), _service.Uploads[project]["large.bin"]);
            }
        }

        [Fact]
        public void SameNamedFilesArriveUnderTheirOwnNames()
        {
            // Files with the same name get distinct upload names. The first keeps its name, and
            // later ones are prefixed with their 1-based position in the list (2/, 3/). This
            // includes inventory.txt, since the job uploads its own inventory.txt too.
            string x = MakeFile("x/image.bin", 10);
            string y = MakeFile("y/image.bin", 20);
            string inventory = MakeFile("z/inventory.txt", 30);
            using (IHybirProcess process = new MonolithicUploadProcess(new[] { x, y, inventory }, "US", "1"))
            {
                Guid project = StartAndScan(process);
                process.Resume();
                WaitFor(TransferProcessState.CompleteSuccess);
                lock (_service)
                {
                    Assert.Equal(File.ReadAllBytes(x), _service.Uploads[project]["image.bin"]);
                    Assert.Equal(File.ReadAllBytes(y), _service.Uploads[project]["2/image.bin"]);
                    Assert.Equal(File.ReadAllBytes(inventory), _service.Uploads[project]["3/inventory.txt"]);
                }
            }
        }

        [Fact]
        public void DiskUploadLeavesOutExclusionsAndDeDupeSendsRepeatedBlocksOnce()
        {
            MakeFile(@"disk/pagefile.sys", 100);
            MakeFile(@"disk/data/pagefile.sys", 100);
            // The exclusion uses the root path and PAGEFILE.SYS. It removes only the file at the
            // disk root, matched ignoring case, so data/pagefile.sys is still uploaded.
            var exclusions = new[] { new HybirExclusion { Path = @"\", File = "PAGEFILE.SYS" } };
            using (IHybirProcess process = new UploadProcess(new[] { Path.Combine(_folder, "disk") }, exclusions, "US", "1"))
            {
                Guid project = StartAndScan(process);
                process.Resume();
                WaitFor(TransferProcessState.CompleteSuccess);
                Assert.Equal(new[] { "disk/data/pagefile.sys", "inventory.txt" }, Uploaded(project).OrderBy(n => n));
            }

            // Cleared so the de-dupe job's states and steps are checked on their own.
            _states.Clear();
            _steps.Clear();
            string copy = Path.Combine(_folder, "copy.bin");
            File.Copy(Path.Combine(_folder, @"disk/pagefile.sys"), copy);
            using (IHybirProcess process = new WimDeDupeUploadProcess(new[] { Path.Combine(_folder, @"disk/pagefile.sys"), copy }, "US", "1"))
            {
                StartAndScan(process);
                // The copy holds the same bytes, so de-dupe counts 100 bytes and one block instead
                // of 200 and two.
                Assert.Equal(100, process.ContentSize);
                Assert.Equal(1u, _steps.Last().TotalBlocks);
            }
        }

        [Fact]
        public void StopEndsTheJobInCompleteCancel()
        {
            string file = MakeFile("file.bin", 10);
            using (IHybirProcess process = new MonolithicUploadProcess(new[] { file }, TransferType.WimOnly, "US", "1"))
            {
                Guid project = StartAndScan(process);

                // Stop on a job held after the scan ends in CompleteCancel at once: both the last
                // event and State are checked without waiting. Nothing beyond the inventory gets
                // uploaded.
                process.Stop();

                Assert.Equal(TransferProcessState.CompleteCancel, _states.Last());
                Assert.Equal(TransferProcessState.CompleteCancel, process.State);
                Assert.Equal(new[] { "inventory.txt" }, Uploaded(project));
            }
        }

        [Fact]
        public void FailuresReportTheirType()
        {
            // A missing input file is refused at Start with HybirConfigurationException.
            Assert.Throws<HybirConfigurationException>(() =>
                new MonolithicUploadProcess(new[] { Path.Combine(_folder, "none.bin") }, "US", "1").Start("SI1", Guid.NewGuid(), true));

            string file = MakeFile("file.bin", 10);
            using (IHybirProcess process = new MonolithicUploadProcess(new[] { file }, "US", "1"))
            {
                StartAndScan(process);
                // Deleting the file between the scan and Resume makes the upload fail, and the
                // last state change reports BackupFailure.
                File.Delete(file);
                process.Resume();
                WaitFor(TransferProcessState.CompleteFailure);
                Assert.Equal(TransferFailureType.BackupFailure, _last.FailureType);
            }
        }

        [Fact]
        public void DiskInformationXmlKeepsItsPartitions()
        {
            // DiskSizeMB 204800 is checked after the round trip as an unsigned long.
            var disk = new DiskInformation { Format = DiskFormat.Gpt, DiskSizeMB = 204800 };
            disk.Partitions.Add(new PartitionInformation(1, "System") { Id = 1, Function = PartitionFunction.EFI, Size = 260, SizeUnit = PartitionSizeUnit.MB, FileSystem = PartitionFileSystem.FAT32 });
            disk.Partitions.Add(new PartitionInformation(2, "Windows") { Id = 2, Function = PartitionFunction.OS, Size = 50, SizeUnit = PartitionSizeUnit.Percent, SizeMb = 102335, Label = "OS" });
            string file = Path.Combine(_folder, "IMUPInfo.xml");

            // The read-back with XmlSerializer shows that the written XML maps Gpt to GPT and EFI
            // to ESP. The percentage partition keeps its SizeMb of 102335.
            disk.DiskInformationToXml(file);

            DiskInformation read;
            using (var stream = File.OpenRead(file))
                read = (DiskInformation)new XmlSerializer(typeof(DiskInformation)).Deserialize(stream);
            Assert.Equal(DiskFormat.GPT, read.Format);
            Assert.Equal(204800ul, read.DiskSizeMB);
            Assert.Equal(new[] { PartitionFunction.ESP, PartitionFunction.OS }, read.Partitions.Select(p => p.Function));
            Assert.Equal(new[] { 260d, 102335d }, read.Partitions.Select(p => p.SizeMb));
            Assert.Equal(new[] { "System", "Windows" }, read.Partitions.Select(p => p.WimImageName));
            // The string form writes the function as ESP too.
            Assert.Contains("<Function>ESP</Function>", disk.DiskInformationToXmlString());
        }
    }
}
