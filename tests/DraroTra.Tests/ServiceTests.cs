using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace DraroTra.Tests
{
    /// <summary>
    /// Starts DraroTra as its users start it here, through stubs/run-service, each test with its
    /// own folders, lock file, spool folder and registry.
    /// </summary>
    public class ServiceTests : IDisposable
    {
        private const string linkStart = "dalnotix:&remoteprint=";
        private const string timestamp = @"_\d{4}-\d\d-\d\d_\d\d-\d\d-\d\d";

        private static readonly string runService = Path.GetFullPath(Path.Combine(
            AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/run-service"));
        private static readonly byte[] pdf = Encoding.ASCII.GetBytes("%PDF-1.4 test");

        private readonly string root = Path.Combine(Path.GetTempPath(), "DraroTra.Tests." + Guid.NewGuid().ToString("N"));
        private readonly string printer, tracked, destDir, spool;
        private readonly List<string> output = new List<string>();
        private Process service;

        public ServiceTests()
        {
            printer = Path.Combine(root, "printer");
            tracked = Path.Combine(printer, "out.pdf");
            destDir = Path.Combine(root, "printed");
            spool = Path.Combine(root, "spool");
            Directory.CreateDirectory(spool);

            // HKLM\SOFTWARE\DalnoTix\VirtualPrinter as Mono keeps it under MONO_REGISTRY_PATH.
            string key = Path.Combine(root, "registry/LocalMachine/software/dalnotix/virtualprinter");
            Directory.CreateDirectory(key);
            File.WriteAllText(Path.Combine(key, "values.xml"),
                "<values><value name=\"DestDir\" type=\"string\">" + destDir + "</value>" +
                "<value name=\"TrackedFile\" type=\"string\">" + printer + "\\out.pdf</value></values>");
        }

        public void Dispose()
        {
            if (service != null && !service.HasExited)
            {
                service.Kill();
                service.WaitForExit();
            }
            Directory.Delete(root, true);
        }

        /// <summary>
        /// Starts the service and returns its print queue's folder, which its first poll of the
        /// queue makes once StartMonitor is done.
        /// </summary>
        private string Start()
        {
            var start = new ProcessStartInfo(runService, "-l:" + Path.Combine(root, "lock"))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            start.EnvironmentVariables["PRINT_SPOOL"] = spool;
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(root, "registry");

            service = Process.Start(start);
            service.OutputDataReceived += (sender, e) => { lock (output) output.Add(e.Data); };
            service.BeginOutputReadLine();

            return WaitFor(() => Directory.Exists(spool) ? Directory.GetDirectories(spool).SingleOrDefault() : null);
        }

        /// <summary>
        /// Queues the jobs, lets the 10 ms poll see them, then lets the printer write its PDF
        /// while the files named in taken stand in DestDir; returns where the PDF was moved.
        /// </summary>
        private string Print(string[] jobs, params string[] taken)
        {
            string queue = Start();

            foreach (string job in jobs)
            {
                // A name with a '/' can't be a file's: the file holds it.
                string file = Path.GetFileName(job);
                File.WriteAllText(Path.Combine(queue, file), file == job ? "" : job);
            }
            foreach (string name in taken)
            {
                File.WriteAllText(Path.Combine(destDir, name), "");
            }
            Thread.Sleep(1000);

            File.WriteAllBytes(tracked, pdf);

            return WaitFor(() => Directory.GetFiles(destDir).FirstOrDefault(f => !taken.Contains(Path.GetFileName(f))));
        }

        private static T WaitFor<T>(Func<T> found) where T : class
        {
            for (Stopwatch watch = Stopwatch.StartNew(); watch.Elapsed < TimeSpan.FromSeconds(30); Thread.Sleep(20))
            {
                T result = found();

                if (result != null)
                {
                    return result;
                }
            }
            throw new TimeoutException();
        }

        [Fact]
        public void MovesThePrintUnderTheJobsNameAndHandsItsPathOn()
        {
            string moved = Print(new[] { "Quarterly report.docx" });

            Assert.Matches("^Quarterly report" + timestamp + @"\.pdf$", Path.GetFileName(moved));
            Assert.Equal(pdf, File.ReadAllBytes(moved));
            Assert.False(File.Exists(tracked));

            string link = WaitFor(() => { lock (output) return output.FirstOrDefault(l => l != null && l.StartsWith(linkStart)); });
            Assert.Equal(destDir + "\\" + Path.GetFileName(moved),
                Encoding.UTF8.GetString(Convert.FromBase64String(link.Substring(linkStart.Length))));
        }

        [Fact]
        public void WaitsForTheSpoolerWithoutStopping()
        {
            Directory.Delete(spool);
            // The spooler starts half a second after the service's first look at the queue.
            Task.Run(() =>
            {
                WaitFor(() => Directory.Exists(destDir) ? destDir : null);
                Thread.Sleep(500);
                Directory.CreateDirectory(spool);
            });

            Assert.Matches("^report" + timestamp, Path.GetFileName(Print(new[] { "report.docx" })));
        }

        [Fact]
        public void LetsGoOfAPrintThatIsGoneBeforeItCanBeMoved()
        {
            Start();
            File.WriteAllBytes(tracked, pdf);
            File.Delete(tracked);
            Thread.Sleep(500);

            long ticks = CpuTicks();
            Thread.Sleep(1000);

            // Idle, it polls the queue for a few ticks a second; spinning, it takes a hundred.
            Assert.InRange(CpuTicks() - ticks, 0, 50);
        }

        /// <summary>
        /// The service's CPU time in clock ticks, from /proc (Mono reports none for a child).
        /// </summary>
        private long CpuTicks()
        {
            string[] stat = File.ReadAllText("/proc/" + service.Id + "/stat").Split(')')[1].Split(' ');

            return long.Parse(stat[12]) + long.Parse(stat[13]);
        }

        [Fact]
        public void StopsOnSigtermAndLeavesLaterPrintsAlone()
        {
            Start();

            Process.Start("kill", "-TERM " + service.Id).WaitForExit();

            Assert.True(service.WaitForExit(30000));
            Assert.Equal(0, service.ExitCode);

            File.WriteAllBytes(tracked, pdf);
            Thread.Sleep(500);
            Assert.True(File.Exists(tracked));
            Assert.Empty(Directory.GetFiles(destDir));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void StartClearsLeftoversAndMakesMissingFolders(bool foldersExist)
        {
            if (foldersExist)
            {
                Directory.CreateDirectory(printer);
                File.WriteAllBytes(tracked, pdf);
                Directory.CreateDirectory(destDir);
                File.WriteAllBytes(Path.Combine(destDir, "earlier.pdf"), pdf);
            }

            Start();

            Assert.True(Directory.Exists(printer));
            Assert.False(File.Exists(tracked));
            Assert.Empty(Directory.GetFiles(destDir));
        }

        [Theory]
        [InlineData("file", "first.docx", "second.docx")]
        [InlineData("report", @"C:\docs\report.docx")]
        [InlineData("report", "../report.docx")]
        [InlineData("notes.backup", "notes.backup")]
        public void NamesThePrintAfterTheQueue(string name, params string[] jobs)
        {
            string moved = Print(jobs);

            Assert.Matches("^" + Regex.Escape(name) + timestamp + @"\.pdf$", Path.GetFileName(moved));
        }

        [Fact]
        public void AddsACounterWhenTheNameIsTaken()
        {
            // Every name that the next half minute can give is taken, so the clash is certain.
            DateTime now = DateTime.Now;
            string[] taken = Enumerable.Range(-2, 33)
                .Select(s => "report" + now.AddSeconds(s).ToString("_yyyy-MM-dd_HH-mm-ss") + ".pdf").ToArray();

            string moved = Path.GetFileName(Print(new[] { "report.xhtml" }, taken));

            Assert.EndsWith("_1.pdf", moved);
            Assert.Contains(moved.Replace("_1.pdf", ".pdf"), taken);
        }
    }
}
