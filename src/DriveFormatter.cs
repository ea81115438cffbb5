/*
 * Runs the Windows format.com tool as a hidden child process to format one drive, and turns its "N
 * percent" output lines into progress events. Create checks the drive letter and file system
 * through the private constructor, then builds the command line and a Process that is not yet
 * started. Run blocks until the tool exits, while Start returns at once and raises Exited later.
 * Both subscribe to the output lines, start the process, read its output asynchronously and press
 * Enter on its input. The private progress field is shared by every path, so ProgressChanged fires
 * only when the value changes, starting at 0 and ending at TotalProgress.
 */
namespace Alrinor.Scanning
{
    using System;
    using System.Diagnostics;
    using System.IO;

    public class DriveFormatter : IDriveFormatter
    {
        public static TraceSource Tracer = new TraceSource("SYSTEM");

        private int progress;

        public int TotalProgress { get; private set; }

        public Process FormatProcess { get; private set; }

        public string FileSystem { get; private set; }

        public string Label { get; private set; }

        public string Drive { get; private set; }

        private void Progress(int value)
        {
            if (this.progress == value)
            {
                return;
            }

            this.progress = value;

            Tracer.TraceInformation("Formatting drive {0}, progress: {1} %", Drive, this.progress);
            this.OnProgressChanged(this.progress);
        }    

        /// <summary>
        /// The letter 'E' becomes the Drive "E:". The file system is matched case-sensitively
        /// against five upper-case names, so "ntfs" is rejected. TotalProgress is fixed at 100.
        /// </summary>
        private DriveFormatter(char driveLetter, string label = "", string fileSystem = "NTFS")
        {
            if (!char.IsLetter(driveLetter))
            {
                throw new ArgumentException("driveLetter");
            }

            this.Drive = driveLetter + ":";
            this.Label = label;

            if (!IsFileSystem(fileSystem))
            {
                throw new ArgumentException("fileSysten");
            }

            this.FileSystem = fileSystem;

            this.TotalProgress = 100;
        }

        /// <summary>
        /// For example, ('E', "Data", "NTFS", quickFormat: true, enableCompression: true,
        /// clusterSize: 4096) gives "/FS:NTFS /Y /V:"Data" /Q /C /A:4096 E:". Quotes are stripped
        /// from the label, and a null label becomes empty. A full format adds /P:0 instead of /Q,
        /// and /C is added only for NTFS.
        /// </summary>
        public static IDriveFormatter Create(char driveLetter, string label = "", string fileSystem = "NTFS", bool quickFormat = false, bool enableCompression = false, int? clusterSize = null)
        {
            DriveFormatter result = new DriveFormatter(driveLetter, label, fileSystem);

            ProcessStartInfo info = new ProcessStartInfo
            {
                FileName = "format.com",
                WorkingDirectory = Environment.SystemDirectory,
                Arguments = "/FS:" + fileSystem + 
                    " /Y /V:\"" + (label ?? string.Empty).Replace("\"", string.Empty) + "\"" + 
                    (quickFormat ? " /Q" : " /P:0") + 
                    (fileSystem == "NTFS" && enableCompression == true  ? " /C" : "") + 
                    (clusterSize.HasValue ? " /A:" + clusterSize.Value : "") + 
                    " " + result.Drive,
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardInput = true
            };

            result.FormatProcess = new Process { StartInfo = info };

            return result;
        }

        /// <summary>
        /// "25 percent completed." splits on spaces into "25" and "percent", which gives 25. A null
        /// line, or one whose second word is not "percent", gives null.
        /// </summary>
        private static int? GetIntProgressFromLine(string line)
        {
            if (line == null)
            {
                return null;
            }

            string[] parts = line.Split(' ');

            if (parts.Length > 1 && parts[1] == "percent")
            {
                return int.Parse(parts[0]);
            }

            return null;   
        }

        private static bool IsFileSystem(string fs)
        {
            if (fs == null)
            {
                return false;
            }

            switch (fs)
            {
                case "FAT":
                case "FAT32":
                case "EXFAT":
                case "NTFS":
                case "UDF":
                    return true;
            }

            return false;
        }

        private void ProcessFormatterOutput(object sender, DataReceivedEventArgs args)
        {
            int? value = GetIntProgressFromLine(args.Data);

            // Only values below 100 count as progress. A 100 percent line, like any other text, is
            // traced and forwarded as raw output. The final 100 comes from Run or ProcessExited.
            if (value.HasValue && value.Value < 100)
            {
                this.Progress(value.Value);
                return;
            }

            Tracer.TraceInformation("DriveFormatter: {0}", args.Data);

            this.OnFormatterOutputReceived(args);
        }

        private void ProcessFormatterError(object sender, DataReceivedEventArgs args)
        {
            Tracer.TraceEvent(TraceEventType.Error, 0, "Error formatting drive {0}: {1}", Drive, args.Data);
        }

        public void Run()
        {
            this.Progress(0);

            this.FormatProcess.OutputDataReceived += ProcessFormatterOutput;
            this.FormatProcess.ErrorDataReceived += ProcessFormatterError;
            
            this.FormatProcess.Start();
            this.FormatProcess.BeginOutputReadLine();

            StreamWriter standardInput = this.FormatProcess.StandardInput;
            // Supplies the Enter keystroke that the tool waits for on its redirected input before
            // it starts.
            standardInput.WriteLine();

            this.FormatProcess.WaitForExit();
        
            this.Progress(this.TotalProgress);
        }

        public void Start()
        {
            this.Progress(0);

            this.FormatProcess.OutputDataReceived += ProcessFormatterOutput;
            this.FormatProcess.Exited += ProcessExited;
            this.FormatProcess.ErrorDataReceived += ProcessFormatterError;
            // The process raises Exited only when this is set, and that event is how Start reports
            // completion.
            this.FormatProcess.EnableRaisingEvents = true;

            this.FormatProcess.Start();   
            this.FormatProcess.BeginOutputReadLine();
         
            StreamWriter standardInput = this.FormatProcess.StandardInput;
            standardInput.WriteLine();
        }
        
        private void ProcessExited(object sender, EventArgs args)
        {
            // Progress reaches TotalProgress before Exited is raised, so subscribers see
            // completion first.
            this.Progress(this.TotalProgress);

            this.OnProcessExited(args);
        }       

        private event EventHandler<DataReceivedEventArgs> FormatterOutputReceived = delegate { };

        private void OnFormatterOutputReceived(DataReceivedEventArgs args)
        {
            this.FormatterOutputReceived(this, args);
        }

        public event EventHandler Exited = delegate { };

        private void OnProcessExited(EventArgs args)
        {
            this.Exited(this, args);
        }

        public event EventHandler<ProgressEventArgs> ProgressChanged = delegate { };

        private void OnProgressChanged(int value)
        {
            this.ProgressChanged(this, new ProgressEventArgs(value, this.TotalProgress, value, this.TotalProgress, null));
        }
    }
}
