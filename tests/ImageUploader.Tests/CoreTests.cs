/*
 * Tests for the client core: command-line parsing and live updates, culture selection, the EULA
 * acceptance file, the internal logger's local-only gate, error events, the support-link and
 * document repositories, and the wizard's partition and BIOS XML parsing. Most tests build their
 * own objects and check them directly. The logger test points the static RemoteLogUrl at a small
 * HttpListener on a free loopback port and records each request body. Sent searches those bodies
 * under the same lock the listener thread writes with. Tests that change static settings or files
 * put them back in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Torritix.RALVORIA.ImageUploader.Client.Core;
using Torritix.RALVORIA.ImageUploader.Client.Core.Common;
using Torritix.RALVORIA.ImageUploader.Client.Core.ExceptionHandling;
using Torritix.RALVORIA.ImageUploader.Client.Core.Logging;
using Torritix.RALVORIA.ImageUploader.Client.Core.Repository;
using Torritix.RALVORIA.ImageUploader.Client;
using Xunit;

namespace ImageUploader.Tests
{
    public class CoreTests
    {
        [Fact]
        public void CommandLineIsParsedAndASecondLaunchUpdatesIt()
        {
            // Both '/' and '-' prefixes are accepted, and ':' or '=' separate a value. Lookups
            // ignore case: -updatebypass is found as UPDATEBYPASS and /MONO=1 as mono. A flag
            // without a value is present as a key.
            var arguments = new CommandLineArgumentDictionary(new[] { "/LANG:de-DE", "-updatebypass", "/MONO=1" });
            Assert.Equal("de-DE", arguments.Arguments["LANG"]);
            Assert.True(arguments.Arguments.ContainsKey("UPDATEBYPASS"));
            Assert.Equal("1", arguments.Arguments["mono"]);

            // a second launch hands its arguments over the way MainApplication.LoadCommandLineArguments does
            var changed = new List<string>();
            // ArgumentsChanged passes the key of each UpdateArg call, so changed records the order
            // of the updates.
            arguments.ArgumentsChanged += (sender, args) => changed.Add(args.Key);
            var next = new CommandLineArgumentDictionary(new[] { "/LANG:fr-FR", "/SIMPLE" });
            foreach (var key in next.Arguments.Keys)
                arguments.UpdateArg(key, next.Arguments[key]);

            // Both the replaced LANG and the newly added SIMPLE raise the event, in the order next
            // enumerates its keys.
            Assert.Equal(new[] { "LANG", "SIMPLE" }, changed);
            Assert.Equal("fr-FR", arguments.Arguments["LANG"]);
            Assert.True(arguments.Arguments.ContainsKey("SIMPLE"));
            // UpdateArg merges rather than replaces, so UPDATEBYPASS from the first launch
            // survives.
            Assert.True(arguments.Arguments.ContainsKey("UPDATEBYPASS"));
        }

        [Theory]
        [InlineData("LANG:de-DE")]
        [InlineData("/:value")]
        public void BadCommandLineArgumentsAreRefused(string arg)
        {
            // The constructor throws FormatException for an argument without a leading '/' or '-',
            // and for one with an empty key before the separator.
            Assert.Throws<FormatException>(() => new CommandLineArgumentDictionary(new[] { arg }));
        }

        [Fact]
        public void CultureComesFromTheLanguageArgumentOrTheSystem()
        {
            // A valid name is used as given. No argument, or an unknown name such as
            // no-such-culture-x, falls back to the system UI culture instead of throwing.
            Assert.Equal("fr-FR", new CultureManager("fr-FR").CurrentCulture.Name);
            Assert.Equal(CultureInfo.CurrentUICulture.Name, new CultureManager().CurrentCulture.Name);
            Assert.Equal(CultureInfo.CurrentUICulture.Name, new CultureManager("no-such-culture-x").CurrentCulture.Name);

            // the services and the help page get a specific culture
            Assert.Equal("de-DE", new CultureManager("de").GetSafeCulture());
            // GetSafeCulture turns a neutral culture into a specific one, so 'de' becomes 'de-DE'.
            // The system result is checked only to be non-empty and not neutral, whatever the
            // machine's setting.
            var systemCulture = new CultureManager().GetSafeCulture();
            Assert.False(string.IsNullOrEmpty(systemCulture) || CultureInfo.GetCultureInfo(systemCulture).IsNeutralCulture);
        }

        [Fact]
        public void EulaAcceptanceIsWrittenAndRead()
        {
            // Eula reads and writes EulaAccepted.log next to the test binaries. Deleting it first
            // makes EulaAccepted start false, and the finally removes it again.
            var acceptanceFile = Path.Combine(AppContext.BaseDirectory, "EulaAccepted.log");
            File.Delete(acceptanceFile);
            try
            {
                Assert.False(Eula.EulaAccepted);
                // Writing the file is what flips EulaAccepted; the second assertion shows the
                // property reflects the new file.
                Eula.GenerateNewEulaAcceptanceFile();
                Assert.True(Eula.EulaAccepted);
            }
            finally
            {
                File.Delete(acceptanceFile);
            }
        }

        [Fact]
        public async Task LogEntriesStayLocalUntilTheCheckAllowsThem()
        {
            // A bare HttpListener on a free loopback port plays the remote log endpoint.
            var listener = new HttpListener();
            var url = string.Format("http://127.0.0.1:{0}/", UploadServicesFixture.FreePort());
            listener.Prefixes.Add(url);
            listener.Start();
            var received = new List<string>();
            // GetContext blocks, so the loop runs on a pool thread. listener.Stop in the finally
            // makes GetContext throw HttpListenerException, which ends the task so it can be
            // awaited.
            var receiving = Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        var context = listener.GetContext();
                        using (var reader = new StreamReader(context.Request.InputStream))
                            lock (received) received.Add(reader.ReadToEnd());
                        context.Response.Close();
                    }
                    catch (HttpListenerException)
                    {
                        return;
                    }
                }
            });

            // allowed is captured by the lambda given to SetLocalOnlyCheck, so flipping it later
            // changes the logger's decision for each following call.
            var allowed = false;
            var marker = Guid.NewGuid().ToString();
            InternalLogger.RemoteLogUrl = url + "log";
            InternalLogger.SetLocalOnlyCheck(() => allowed);
            try
            {
                // This entry is logged while the check returns false, so it must appear only in
                // the local log.
                InternalLogger.LogInfo("CoreTests", "before {0}", marker);
                allowed = true;
                // Remote logging is allowed here, but one of this overload's trailing flags keeps
                // the entry local. The local log shows it with its code in brackets, as '[7] local
                // only ...'.
                InternalLogger.LogError("CoreTests", 7, "local only " + marker, null, false, true);
                InternalLogger.LogWarning("CoreTests", "after {0}", marker);

                // Sending happens asynchronously, so the test polls up to 50 times at 100 ms,
                // about 5 seconds, for the allowed entry. Only after that does it assert that the
                // other two never arrived.
                for (int i = 0; i < 50 && !Sent(received, "after " + marker); i++)
                    await Task.Delay(100);

                Assert.True(Sent(received, "after " + marker));
                Assert.False(Sent(received, "before " + marker));
                Assert.False(Sent(received, "local only " + marker));
                // The local log is read back through the LogFile document of
                // DocumentWindowContentRepository.
                var local = new DocumentWindowContentRepository().GetByName("LogFile").Content as string;
                Assert.Contains("before " + marker, local);
                Assert.Contains("[7] local only " + marker, local);
            }
            finally
            {
                // The static check is reset and the listener stopped. Awaiting receiving surfaces
                // any exception from the listener thread.
                InternalLogger.SetLocalOnlyCheck(null);
                listener.Stop();
                await receiving;
            }
        }

        [Fact]
        public void ErrorManagerTellsWhenARestartIsRequired()
        {
            var manager = new ErrorManager();
            var raised = new List<ErrorRaisedEventArgs>();
            // ErrorRaised is handled synchronously here: the list is inspected right after
            // RaiseError, with no waiting.
            manager.ErrorRaised += (sender, args) => raised.Add(args);

            // as HybirViewModel reports a backup failure and a network failure
            manager.RaiseError(this, "Backup Failed", null, true, false);
            manager.RaiseError(this, "Network Failure", null, true, true);

            // The fourth argument sets IsCritical and the fifth RequireRestart. The backup failure
            // is critical without a restart; the network failure requires one.
            Assert.True(raised[0].IsCritical);
            Assert.False(raised[0].RequireRestart);
            Assert.True(raised[1].RequireRestart);
        }

        [Fact]
        public void RepositoriesServeTheSupportMenuAndItsDocuments()
        {
            // The four links come in a fixed order. Name is the key for
            // DocumentWindowContentRepository, while Display differs from it for Support and
            // LogFile.
            var links = new SupportLinkRepository().GetAll();
            Assert.Equal(new[] { "Support", "EULA", "Licenses", "LogFile" }, links.Select(l => l.Name));
            Assert.Equal(new[] { "Torritix_Support", "EULA", "Licenses", "Log_File" }, links.Select(l => l.Display));

            var documents = new DocumentWindowContentRepository();
            foreach (var link in links)
            {
                // Every link must resolve to a document with a title and a positive window size.
                // An unknown name, checked below, yields null rather than an exception.
                var document = documents.GetByName(link.Name);
                Assert.False(string.IsNullOrEmpty(document.WindowTitle));
                Assert.True(document.WindowWidth > 0 && document.WindowHeight > 0);
            }
            Assert.StartsWith("END USER LICENSE AGREEMENT", (string)documents.GetByName("EULA").Content);
            Assert.Null(documents.GetByName("Unknown"));

            // The SATA types come back in this fixed order.
            Assert.Equal(new[] { "AHCI", "RAID", "ATA" }, new SataRepository().GetAllSataType());
        }

        [Fact]
        public void WizardPartitionFileIsParsed()
        {
            var file = Path.GetTempFileName();
            try
            {
                // Attribute values mix case (os, gb, ntfs, primary), and the assertions show the
                // enum values still match.
                File.WriteAllText(file, @"<Partitions>
  <Partition Id=""1"" WimImageId=""1"" WimImageName=""System"" Function=""SYSTEM"" Size=""260"" SizeUnit=""MB"" IfSizeChanges=""Keep_Partition_Size_The_Same"" FileSystem=""NTFS"" Type=""PRIMARY"" Label=""SYSTEM"" DriveLetter=""S"" Bootable=""true"" />
  <Partition Id=""2"" WimImageId=""2"" WimImageName=""Windows"" Function=""os"" Size=""*"" SizeUnit=""gb"" IfSizeChanges=""ADDSPACE"" FileSystem=""ntfs"" Type=""primary"" Label=""OS"" DriveLetter=""C"" Bootable=""false"" />
</Partitions>");
                // The second argument is the WIM image id of the ESP. Partition 1 has WimImageId
                // 1, so its SYSTEM function is reported as ESP.
                var partitions = PartitionXmlParser.ParsePartitionDetails(file, 1);
                Assert.Equal(2, partitions.Count);
                Assert.Equal(PartitionFunction.ESP, partitions[0].Function);
                Assert.True(partitions[0].IsBootable);
                Assert.Equal(260, partitions[0].Size);
                Assert.Equal("Windows", partitions[1].WimImageName);
                Assert.Equal(PartitionFunction.OS, partitions[1].Function);
                Assert.Equal(PartitionSizeUnit.GB, partitions[1].SizeUnit);
                // A size of '*' is stored as -1.
                Assert.Equal(-1, partitions[1].Size);
                Assert.Equal("C", partitions[1].DriveLetter);

                // the ESP image must be one of the partitions
                Assert.Throws<UnsupportedWizardWimException>(() => PartitionXmlParser.ParsePartitionDetails(file, 5));
                // An unknown Function value, Swap, is refused with the same
                // UnsupportedWizardWimException.
                File.WriteAllText(file, File.ReadAllText(file).Replace(@"Function=""os""", @"Function=""Swap"""));
                Assert.Throws<UnsupportedWizardWimException>(() => PartitionXmlParser.ParsePartitionDetails(file, -1));

                File.WriteAllText(file, "<BIOS_Info><Storage><SataMode> RAID </SataMode></Storage></BIOS_Info>");
                // The SataMode text is trimmed. A BIOS file without that element gives an empty
                // string, not null or an exception.
                Assert.Equal("RAID", PartitionXmlParser.GetSataModeFromBiosXml(file));
                File.WriteAllText(file, "<BIOS_Info />");
                Assert.Equal(string.Empty, PartitionXmlParser.GetSataModeFromBiosXml(file));
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// Listener bodies are searched under the lock the receiving thread adds with, so the list
        /// is never read mid-write.
        /// </summary>
        private static bool Sent(List<string> received, string text)
        {
            lock (received) return received.Any(r => r.Contains(text));
        }
    }
}
