// Stand-in for the Windows print spooler (System.Printing), which Mono does not have.
// The queue named N is the folder N inside the spool folder: $PRINT_SPOOL, or "spool" in the
// working folder; while that folder is missing, the spooler is down. Each file in the queue's
// folder is one queued job, named after its text, or after the file when it is empty.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Printing
{
    public class PrintSystemException : SystemException
    {
        public PrintSystemException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// What the spooler's objects share: a Dispose, with no handles here to release.
    /// </summary>
    public abstract class PrintSystemObject : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class LocalPrintServer : PrintSystemObject
    {
        public PrintQueue GetPrintQueue(string name)
        {
            string spool = Environment.GetEnvironmentVariable("PRINT_SPOOL") ?? "spool";

            if (!Directory.Exists(spool))
            {
                throw new PrintSystemException("The print spooler is not running: " + spool + " is missing.");
            }
            return new PrintQueue(Directory.CreateDirectory(Path.Combine(spool, name)));
        }
    }

    public class PrintQueue : PrintSystemObject
    {
        private readonly DirectoryInfo folder;

        internal PrintQueue(DirectoryInfo folder)
        {
            this.folder = folder;
        }

        public int NumberOfJobs
        {
            get { return folder.GetFiles().Length; }
        }

        public PrintJobInfoCollection GetPrintJobInfoCollection()
        {
            // Oldest job first, as the spooler lists them.
            return new PrintJobInfoCollection(folder.GetFiles().OrderBy(f => f.LastWriteTimeUtc)
                .Select(f => new PrintSystemJobInfo(f.Length > 0 ? File.ReadAllText(f.FullName) : f.Name)).ToList());
        }
    }

    public class PrintJobInfoCollection : PrintSystemObject, IEnumerable<PrintSystemJobInfo>
    {
        private readonly List<PrintSystemJobInfo> jobs;

        internal PrintJobInfoCollection(List<PrintSystemJobInfo> jobs)
        {
            this.jobs = jobs;
        }

        public IEnumerator<PrintSystemJobInfo> GetEnumerator()
        {
            return jobs.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class PrintSystemJobInfo
    {
        internal PrintSystemJobInfo(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
