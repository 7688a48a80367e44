using System;
using System.IO;
using System.Security.Permissions;
using System.Text;
using System.Printing;
using System.Threading;

namespace DraroTra
{
    /// <summary>
    /// Every caller up the stack must hold full trust, or the runtime throws a SecurityException
    /// before any member runs.
    /// </summary>
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]

    public class IOMonitorHelper
    {
        private int fileIndex;
        private FileSystemWatcher fsw;

        private String pathSource;
        private String pathRes;

        /// <summary>
        /// Static so the timer callback can write it and the Created handler can read it: the name
        /// of the job last seen in the queue, used as the base of the moved file's name.
        /// </summary>
        private static String fileNameNew = "";

        private String fileName;

        private System.Threading.Timer timer;
        private static Mutex mut = new Mutex();

        public void StartMonitor(String _pathSource, String _pathRes)
        {

            pathSource = _pathSource;
            int index1 = pathSource.LastIndexOf("\\");
            // Takes the file name without its directory and without the last four characters,
            // assuming a ".pdf" extension. For "C:\spool\out.pdf": index1 = 8, length = 16 - 8 - 5
            // = 3, giving "out".
            fileName = pathSource.Substring(index1 + 1, pathSource.Length - index1 - 5);
            pathSource = pathSource.Substring(0, index1);
            pathRes = _pathRes + "\\";
            fileIndex = 0;


            if (!Directory.Exists(pathSource))
            {
                Directory.CreateDirectory(pathSource);
            }
            else if (File.Exists(_pathSource))
            {
                // Removes a leftover PDF from an earlier run so it cannot be mistaken for a new
                // print.
                File.Delete(_pathSource);                
            }


            if(!Directory.Exists(_pathRes))
            {
                Directory.CreateDirectory(_pathRes);
            }
            else
            {
                DirectoryInfo di = new DirectoryInfo(_pathRes);

                foreach (FileInfo fi in di.GetFiles())
                {
                    // Empties the destination folder on every start; anything already in it is
                    // lost.
                    fi.Delete();
                }
            }

            // The filter matches only the tracked file name, so other files in the folder raise no
            // events.
            fsw = new FileSystemWatcher(pathSource, fileName + ".pdf");

            fsw.NotifyFilter = NotifyFilters.DirectoryName;
            fsw.NotifyFilter |= NotifyFilters.FileName;
            fsw.NotifyFilter |= NotifyFilters.Attributes;

            fsw.Created += new FileSystemEventHandler(fsw_Created);

            fsw.EnableRaisingEvents = true;

            // Polls from the first moment and then every 10 ms, so that the job name is known
            // before the printer writes the PDF.
            timer = new System.Threading.Timer(new TimerCallback(TimerCallback), null, 0, 10); // Создаем таймер

        }
    
        public void StopMonitor()
        {
            if (fsw != null)
            {
                timer.Dispose(); // Уничтожаем таймер
                fsw.EnableRaisingEvents = false;
                fsw.Dispose();
            }
        }

        private void fsw_Created(object sender, FileSystemEventArgs e)
        {
            if (e.ChangeType == WatcherChangeTypes.Created)
            {
                // The job name plus a timestamp, e.g. "report_2020-01-02_03-04-05". On a clash,
                // "_1", "_2", and so on are added.
                String fileNewPath = pathRes + fileNameNew + System.DateTime.Now.ToString("_yyyy-MM-dd_HH-mm-ss");
                
                if(File.Exists(fileNewPath + ".pdf"))
                {
                    while (File.Exists(fileNewPath + "_" + ++this.fileIndex + ".pdf")) ;
                    fileNewPath += "_" + fileIndex;
                }

                fileNewPath += ".pdf";

                while ( this.IsFileLocked(e.FullPath) ) ;

                // The loop above spins until the file can be opened exclusively, so the move does
                // not fail while the printer is still writing. A file deleted or renamed before
                // that is left alone.
                if (!File.Exists(e.FullPath)) return;

                File.Move(e.FullPath, fileNewPath);

                // Base64 keeps spaces and quotes in the path from splitting the command line.
                String encodedPath = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(fileNewPath)); // В этой переменной хранится закодированный путь
  
                Visicall.SendVisiCall("\"dalnotix:&remoteprint=" + encodedPath +   "\"");
            }
        }

        /// <summary>
        /// Returns true only for an IOException while the file is there; a missing file is not
        /// locked. Any other exception, such as denied access, reaches the caller.
        /// </summary>
        private Boolean IsFileLocked(String filename)
        {
            FileStream stream = null;
            var fileInfo = new FileInfo(filename);

            //Получаем поток
            try
            {
                stream = fileInfo.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch(IOException)
            {
                return File.Exists(filename);
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }

            return false;
         }


        private static void TimerCallback(Object sender)
        {
            try
            {
                // Timer ticks can overlap, so the mutex allows only one callback at a time to read
                // the queue and write fileNameNew.
                mut.WaitOne();

                using LocalPrintServer localPrintServer = new LocalPrintServer();
                using PrintQueue printQueue = localPrintServer.GetPrintQueue("TrueСonf Virtual Printer");
                
                if (printQueue.NumberOfJobs > 0)
                {
                    using PrintJobInfoCollection jobs = printQueue.GetPrintJobInfoCollection();

                    int num = 0;
                    foreach (PrintSystemJobInfo job in jobs)
                    {
                        // With more than one job queued, the PDF cannot be tied to one job, so the
                        // generic name "file" is used.
                        if (num > 0)
                        {
                            fileNameNew = "file";
                            break;
                        }

                        fileNameNew = job.Name;

                        fileNameNew = fileNameNew.Substring(fileNameNew.LastIndexOfAny(new char[] { '\\', '/' }) + 1); // удаляем полный путь, оставляя только имя файла

                        // A character that no file name may hold, such as ':' or '|' in a web
                        // page's title, would make the move throw; it becomes '_'.
                        foreach (char c in Path.GetInvalidFileNameChars()) fileNameNew = fileNameNew.Replace(c, '_');

                        int index = fileNameNew.LastIndexOf('.');

                        // Cuts an extension only if the dot is not the first character and at most
                        // five characters follow it. For "report.docx": index 6, 11 - 6 = 5,
                        // giving "report".
                        if (index > 0 && (fileNameNew.Length - index) <= 6) fileNameNew = fileNameNew.Substring(0, index);

                        num++;
                    }
                }
            }
            catch (PrintSystemException)
            {
                // The spooler or the queue is not there now; the next tick looks again.
            }
            finally
            {
                mut.ReleaseMutex();
            }
        }

    }
}
