/*
 * Exports recovery data to disk. It reads the product directory from the application settings and
 * takes the target directory from the single command-line argument, or from the product directory
 * after a Y answer. Under the target it builds an MqRecovery tree with MqrProps and MqrContent
 * folders. Main creates or empties both folders, then calls dumpMsmqQueueToDisk to write each
 * message body of a local private MSMQ queue to its own file in MqrProps, and
 * dumpMiddleQueueToDisk to copy the files of the product's MiddleQueue folder into MqrContent.
 * Each step reports progress on the console, and a failure in one dump is logged without stopping
 * the other.
 */
using System;
using System.IO;
using System.Configuration;
using System.Messaging;

namespace MQR
{
    class MqrExport
    {
        [STAThread]
        static void Main(string[] args)
        {
            string dontCare1;
            string strProductDir;
            string strMiddleQueuePath;
            string strTargetDir;
            string strDumpDir;
            string strDumpDirProps;
            string strDumpDirContent;

            Console.WriteLine("------------------------------------------------------------");
            Console.WriteLine("LANDETRO SelraNix Middle Layer Recovery Queue Export Tool.");
            Console.WriteLine("------------------------------------------------------------");

            /////////////////////////////////////////////////////////////////////////////////
            //Get the product directory.//////////////////////////////////////////////////////
            /////////////////////////////////////////////////////////////////////////////////

            try
            {
                // ConfigurationSettings.AppSettings reads the appSettings section of the
                // executable's config file, and a missing key yields null. Throwing on null sends
                // both a missing key and a failed config read to the same message and early exit.
                strProductDir = ConfigurationSettings.AppSettings["ProductPath"];

                if (strProductDir == null)
                {
                    throw new Exception("ProductPath");
                }
            }
            catch (Exception)
            {
                Console.WriteLine("Failed to obtain product directory. Please note that this tool can only execute within the product's MiddleLayer directory.");
                Console.WriteLine("------------------------------------------------------------");

                return;
            }

            // Exactly one argument is taken as the target. Zero, two or more arguments fall
            // through to the prompt, so a path containing spaces must be quoted.
            if (args.Length == 1)
            {
                strTargetDir = args[0];
            }
            else
            {
                Console.WriteLine("");
                Console.WriteLine("This tool takes a single parameter, the path to an existing directory in which a directory called 'MqRecovery' containing the dump contents will be created.");
                Console.WriteLine("");
                Console.WriteLine("Proceed using the product directory as the target directory? [Y/N] ");

                // Every path through the loop body leaves it, so only one line is read. Y or y
                // continues with the product directory. Any other answer, including an empty line
                // or end of input (null), ends the program before anything is written.
                for (;;)
                {
                    dontCare1 = Console.ReadLine();

                    if (dontCare1 != null && dontCare1.ToUpper().CompareTo("Y") == 0)
                    {
                        strTargetDir = strProductDir;

                        Console.WriteLine("");
                        Console.WriteLine("------------------------------------------------------------");
                        Console.WriteLine("");

                        break;
                    }
                    else
                    {
                        Console.WriteLine("");
                        Console.WriteLine("------------------------------------------------------------");
                        Console.WriteLine("");

                        return;
                    }
                }
            }

            /////////////////////////////////////////////////////////////////////////////////
            //Calculate paths.////////////////////////////////////////////////////////////////
            /////////////////////////////////////////////////////////////////////////////////

            //Example:

            //Assuming that we're running from "AXS2\MiddleLayer" (which would be our product directory), we'd get the following locations:

            //  [AXS2]\MiddleLayer[\MiddleQueue]
            //  [C:\MyPath[\MqRecovery]

            strMiddleQueuePath = strProductDir;
            // Worked example: with ProductPath D:\AXS2\MiddleLayer and target C:\MyPath, this
            // gives D:\AXS2\MiddleLayer\MiddleQueue, and the lines below give
            // C:\MyPath\MqRecovery, C:\MyPath\MqRecovery\MqrProps and
            // C:\MyPath\MqRecovery\MqrContent.
            strMiddleQueuePath += "\\";
            strMiddleQueuePath += "MiddleQueue";

            strDumpDir = strTargetDir;
            strDumpDir += "\\MqRecovery";

            strDumpDirProps = strDumpDir;
            strDumpDirProps += "\\MqrProps";

            strDumpDirContent = strDumpDir;
            strDumpDirContent += "\\MqrContent";

            Console.WriteLine("Product:");
            Console.WriteLine(strProductDir);
            Console.WriteLine("");

            Console.WriteLine("MiddleQueue:");
            Console.WriteLine(strMiddleQueuePath);
            Console.WriteLine("");

            Console.WriteLine("Target:");
            Console.WriteLine(strTargetDir);
            Console.WriteLine("");

            Console.WriteLine("Dump:");
            Console.WriteLine(strDumpDir);
            Console.WriteLine("");

            Console.WriteLine("Properties:");
            Console.WriteLine(strDumpDirProps);
            Console.WriteLine("");

            Console.WriteLine("Content:");
            Console.WriteLine(strDumpDirContent);
            Console.WriteLine("");

            Console.WriteLine("------------------------------------------------------------");
            Console.WriteLine("");

            // Only the target has to exist already. CreateDirectory below also creates the
            // MqRecovery parent when it is missing.
            if (Directory.Exists(strTargetDir) == false)
            {
                Console.WriteLine("Target directory does not exist.");
                Console.WriteLine("");
                Console.WriteLine("------------------------------------------------------------");
                Console.WriteLine("");

                return;
            }

            if (Directory.Exists(strDumpDirProps) == false)
            {
                Directory.CreateDirectory(strDumpDirProps);
            }
            else
            {
                // When an earlier dump is reused, only the files directly in the folder are
                // removed, so old and new dumps are not mixed. Subfolders are left as they are.
                clearDirectoryContents(strDumpDirProps);
            }

            if (Directory.Exists(strDumpDirContent) == false)
            {
                Directory.CreateDirectory(strDumpDirContent);
            }
            else
            {
                clearDirectoryContents(strDumpDirContent);
            }

            Console.WriteLine("Dumping recovery queue to disk...");
            Console.WriteLine("");

            try
            {
                // The format name addresses a private queue directly on the local machine ('.').
                // Every dumped message body gets the pbg extension.
                dumpMsmqQueueToDisk("FormatName:DIRECT=OS:.\\PRIVATE$\\MidLayerQueue@Recovery", strDumpDirProps, "pbg");

                Console.WriteLine("");
                Console.WriteLine("Dumping recovery queue to disk...done.");

            }
            catch (Exception e)
            {
                Console.WriteLine("");
                Console.WriteLine("Dumping recovery queue to disk...ERROR[" + e.Message + "].");
            }

            Console.WriteLine("");
            Console.WriteLine("------------------------------------------------------------");
            Console.WriteLine("");

            Console.WriteLine("Dumping middle queue to disk...");
            Console.WriteLine("");

            try
            {
                // This runs even when the queue dump failed, since the two exports do not depend
                // on each other.
                dumpMiddleQueueToDisk(strMiddleQueuePath, strDumpDirContent);

                Console.WriteLine("");
                Console.WriteLine("Dumping middle queue to disk...done.");
            }
            catch (Exception e)
            {
                Console.WriteLine("");
                Console.WriteLine("Dumping middle queue to disk...ERROR[" + e.Message + "].");
            }

            Console.WriteLine("");
            Console.WriteLine("------------------------------------------------------------");
            Console.WriteLine("");

            return;
        }

        /// <summary>
        /// Deletes the top-level files of the directory one at a time. A file that cannot be
        /// deleted is reported and skipped, so the rest are still removed. Errors from listing the
        /// directory itself are not caught here and reach Main.
        /// </summary>
        private static void clearDirectoryContents(string strDirectory)
        {
            DirectoryInfo dir;
            FileInfo [] filesInDir;
            string target;

            dir = new DirectoryInfo(strDirectory);
            filesInDir = dir.GetFiles();

            foreach (FileInfo fi in filesInDir)
            {
                target = strDirectory;
                target += "\\";
                target += fi.Name;

                try
                {
                    File.Delete(target);
                }
                catch (Exception e)
                {                    
                    Console.WriteLine("Discarding " + target + "...ERROR[" + e.Message + "].");
                }
            }

            return;
        }

        /// <summary>
        /// Walks the queue with a message enumerator, which reads messages without removing them,
        /// so the queue keeps its contents. Each body is streamed into a new file named with a
        /// fresh GUID and the given extension. A failure on one message is reported and the loop
        /// moves on, while a failure to open or enumerate the queue propagates to the caller.
        /// </summary>
        private static void dumpMsmqQueueToDisk(string strQueueFormatName, string strDestinationDir, string strFileExtension)
        {
            string strFilename;
            MessageQueue objMsmqQueue;
            MessageEnumerator objMsmqQueueMsgEnumerator;

            objMsmqQueue = new MessageQueue(strQueueFormatName);
            objMsmqQueueMsgEnumerator = objMsmqQueue.GetMessageEnumerator();

            objMsmqQueueMsgEnumerator.Reset();

            while (objMsmqQueueMsgEnumerator.MoveNext() == true)
            {
                string strGuid;
                string strFile;

                // A fresh GUID per message gives a unique name, so FileMode.CreateNew, which fails
                // when the file already exists, does not clash with files written earlier.
                strGuid = System.Guid.NewGuid().ToString();

                strFile = strGuid;
                strFile += ".";
                strFile += strFileExtension;

                Console.WriteLine("Dumping " + strFile + "...");

                try
                {
                    System.IO.Stream objMsmqMsgStream;
                    byte[] bytes;
                    int bytesRead;
                    int bytesTotalRead;
                    int bytesRemaining;

                    objMsmqMsgStream = objMsmqQueueMsgEnumerator.Current.BodyStream;

                    strFilename = strDestinationDir;
                    strFilename += "\\";
                    strFilename += strFile;

                    // The file uses a 51200-byte buffer, the same size as the copy buffer below.
                    // FileShare.Read lets other processes read the file while it is being written.
                    System.IO.FileStream objFs = new System.IO.FileStream(strFilename, System.IO.FileMode.CreateNew, System.IO.FileAccess.ReadWrite, System.IO.FileShare.Read, 51200, false);

                    bytes = new byte[51200];
                    bytesRead = 0;
                    bytesTotalRead = 0;
                    bytesRemaining = (int)objMsmqMsgStream.Length;

                    // Copies the body in chunks of at most 51200 bytes until Read returns 0. For
                    // example, a 120000-byte body could take reads of 51200, 51200 and 17600
                    // bytes.
                    while ((bytesRead = objMsmqMsgStream.Read(bytes, 0, bytes.Length)) > 0)
                    {
                        objFs.Write(bytes, 0, bytesRead);

                        bytesRemaining -= bytesRead;
                        bytesTotalRead += bytesRead;
                    }

                    objFs.Flush();
                    objFs.Close();
                    objMsmqMsgStream.Close();

                    Console.WriteLine("Dumping " + strFile + "...done.");
                }
                catch (Exception e)
                {
                    Console.WriteLine("Dumping " + strFile + "...ERROR[" + e.Message + "].");
                }

            }

            return;
        }

        /// <summary>
        /// Copies each file directly inside the source folder to the destination under the same
        /// name, overwriting any existing copy. Subfolders are not copied. A missing source folder
        /// makes GetFiles throw, which reaches Main's handler, while a failed copy of a single file
        /// is reported and skipped.
        /// </summary>
        private static void dumpMiddleQueueToDisk(string strSourceDir, string strDestinationDir)
        {
            DirectoryInfo dir;
            FileInfo [] filesInDir;

            dir = new DirectoryInfo(strSourceDir);
            filesInDir = dir.GetFiles();

            foreach (FileInfo fi in filesInDir)
            {
                string source;
                string target;

                source = strSourceDir;
                source += "\\";
                source += fi.Name;

                target = strDestinationDir;
                target += "\\";
                target += fi.Name;

                Console.WriteLine("Dumping " + target + "...");

                try
                {
                    File.Copy(source, target, true);
                    Console.WriteLine("Dumping " + target + "...done.");
                }
                catch (Exception e)
                {
                    Console.WriteLine("Dumping " + target + "...ERROR[" + e.Message + "].");
                }
            }

            return;
        }
    }
}
