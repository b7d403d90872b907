/*
 * Appends plain-text log lines to a file under the user's roaming application-data folder and
 * formats exceptions for logging. The constructor validates both names, then creates the
 * organization folder and its Logs subfolder. WriteLine opens the file in append mode on every
 * call, so no stream is held between writes.
 */
using System;
using System.Text;
using System.IO;

namespace PlaceBlockGroup
{
    public class AppLogger
    {
        private string logfilename;
        private string organizationname;
        #region Properties

        /// <summary>
        /// ApplicationData Path \\Users\*\AppData\Roaming\
        /// </summary>
        public string AppDataPath { get { return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData); } }
        /// <summary>
        /// PlaceBlock Log File Spec
        /// </summary>
        public string SignsAppLogFileSpec { get { return AppDataPath + organizationname + "\\Logs"; } }

        #endregion

        /// <summary>
        /// Both names must contain a backslash because they are joined into paths by plain
        /// concatenation: with organization \Org and log file \app.log, lines go to the roaming
        /// folder followed by \Org\Logs\app.log.
        /// </summary>
        public AppLogger(string logfilename, string organizationname)
        {
            if (string.IsNullOrEmpty(logfilename))
                throw new ArgumentNullException("logFileName", "Parameter logFileName cannot be null or emtpy.");

            if (!logfilename.Contains(@"\"))
                throw new ArgumentException(@"Parameter logFileName must have a folder separator slash \ ");

            if (string.IsNullOrEmpty(organizationname))
                throw new ArgumentNullException("organizationName", "Parameter organizationName cannot be null or emtpy.");

            if (!organizationname.Contains(@"\"))
                throw new ArgumentException(@"Parameter organizationName must have a folder separator slash \ ");

            this.logfilename = logfilename;
            this.organizationname = organizationname;

            // Folder creation failures are only printed to the console and do not stop
            // construction; a later WriteLine then throws when the folder is absent.
            CreateNewFolder(AppDataPath + @organizationname);
            CreateNewFolder(SignsAppLogFileSpec);

        }

        /// <summary>
        /// Returns true when the folder already exists or was created; any exception is caught, its
        /// message printed to the console, and false returned.
        /// </summary>
        public bool CreateNewFolder(string FolderSpec) 
        {
            try
            {
                if (!System.IO.Directory.Exists(FolderSpec))
                {
                    System.IO.Directory.CreateDirectory(FolderSpec);
                }
                return true;
            }
            catch (UnauthorizedAccessException ex)
            {
                Console.WriteLine(ex.Message);
            }
            catch (ArgumentNullException ex)
            {
                Console.WriteLine(ex.Message);
            }
            catch (ArgumentException ex)
            {
                Console.WriteLine(ex.Message);
            }
            catch (System.IO.PathTooLongException ex)
            {
                Console.WriteLine(ex.Message);
            }
            catch (System.IO.DirectoryNotFoundException ex)
            {
                Console.WriteLine(ex.Message);
            }
            catch (System.IO.IOException ex)
            {
                Console.WriteLine(ex.Message);
            }
            catch (NotSupportedException ex)
            {
                Console.WriteLine(ex.Message);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return false;
        }

        public void WriteLine(string s)
        {
            // The file is created on the first write, and the using block flushes and closes it
            // after each line.
            using (StreamWriter sw = File.AppendText((SignsAppLogFileSpec + logfilename)))
            {
                sw.WriteLine(s);
            }
        }

        /// <summary>
        /// Traverses exception stack and builds readable message
        /// </summary>
        public string BuildExceptionMessage(Exception ex)
        {
            StringBuilder sb = new StringBuilder();

            int level = 0;

            // Walks the InnerException chain: the outermost exception is labelled Base Exception,
            // then Inner Exception # 1, # 2 and so on, each followed by its stack trace when one
            // exists.
            while (ex != null)
            {
                // Build exception level indicator
                sb.AppendLine((level > 0 ? ("\nInner Exception # " + level + " | ") : "\nBase Exception: ") + ex.Message + "\n");

                // Append stack trace
                if (!string.IsNullOrEmpty(ex.StackTrace))
                    sb.AppendLine("Stack Trace: " + ex.StackTrace + "\n");

                ex = ex.InnerException;
                level++;
            }

            return sb.ToString();

        }

    }
}
