// Stand-in for the Windows print spooler (System.Printing), which Mono does not have.
// The queue named N is the folder N inside the spool folder: $PRINT_SPOOL, or "spool" in the
// working folder. Each file in it is one queued job, named after the file.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Printing
{
    public class LocalPrintServer
    {
        public PrintQueue GetPrintQueue(string name)
        {
            string spool = Environment.GetEnvironmentVariable("PRINT_SPOOL") ?? "spool";

            return new PrintQueue(Directory.CreateDirectory(Path.Combine(spool, name)));
        }
    }

    public class PrintQueue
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
                .Select(f => new PrintSystemJobInfo(f.Name)).ToList());
        }
    }

    public class PrintJobInfoCollection : IEnumerable<PrintSystemJobInfo>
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
