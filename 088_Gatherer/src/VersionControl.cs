using System;
using System.Text;
using System.Security.Cryptography;
using System.Net;
using System.Xml;
using System.IO;
using System.Diagnostics;

namespace Gatherer
{
    public class VersionControl
    {
        public string ServerMD5Hash { get; set; }
        public string FileName { get; set; }
        public string Product { get; set; }
        private string _currentMD5Hash;
        public string DownloadURL { get; set; }
        private string _tempFileLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GathererVB.exe");

        public VersionControl()
        {
            FileName = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
            Product = "MAIL_ESSENTIALS";
            MD5 md5 = System.Security.Cryptography.MD5.Create();
            _currentMD5Hash = GetMd5Hash(FileName);
        }

        public void CheckVersionAndUpdate()
        {
            GetVersionControlData();
            //If the server has something and it doesn't match ours, update is available.
            if (!string.IsNullOrEmpty(ServerMD5Hash))
            {
                if (ServerMD5Hash != _currentMD5Hash)
                {
                    bool success = DownloadNewVersion();
                    if (success)
                    {
                        Relaunch();
                    }
                }
            }
        }

        private static String GetMd5Hash(String FilePath)
        {
            using (MD5 md5Hash = MD5.Create())
            {
                // Read the file and compute the hash. 
                byte[] data = md5Hash.ComputeHash(File.ReadAllBytes(FilePath));

                // Create a new Stringbuilder to collect the bytes 
                // and create a string.
                StringBuilder sBuilder = new StringBuilder();

                // Loop through each byte of the hashed data  
                // and format each one as a hexadecimal string. 
                for (int i = 0; i < data.Length; i++)
                {
                    sBuilder.Append(data[i].ToString("x2"));
                }
                // Return the hexadecimal string. 
                return sBuilder.ToString().ToUpper();
            }
        }

        private static bool VerifyMd5Hash(String ExpectedMD5, String InputFilePath)
        {
            // Hash the input. 
            string hashOfInput = GetMd5Hash(InputFilePath);

            // Compare the hashes.
            return (ExpectedMD5.ToUpperInvariant() == hashOfInput.ToUpperInvariant());
        }

        public string DownloadManifest()
        {
            try
            {
                string controlUrl = String.Format("https://updates.example/manifest/default.aspx?product={0}", Product);
                WebClient client = new WebClient();
                string str_FileDataXML = client.DownloadString(controlUrl);
                return str_FileDataXML;
            }
            catch
            {
                return null;
            }
        }
        private void Relaunch()
        {
            string justFileName = Path.GetFileName(FileName);
            string batFileName = "deleteme.bat";
            File.WriteAllText(batFileName, String.Format(":remove\ntaskkill /IM \"{3}\"\ndel /f /q \"{0}\"\nif exist \"{0}\" goto :remove\ncopy \"{1}\" \"{0}\"\n\"{0}\"\ndel /f /q \"{2}\"\n", FileName, _tempFileLocation, batFileName, justFileName));
            ProcessStartInfo psi = new ProcessStartInfo();
            psi.FileName = "deleteme.bat";
            psi.Arguments = "> " + "\"" + Path.Combine(Environment.CurrentDirectory, "log1.txt") + "\"";
            psi.CreateNoWindow = true;
            psi.UseShellExecute = false;
            Process.Start(psi);
            Environment.Exit(1);
        }

        public void GetVersionControlData()
        {
            try
            {
                string xmlBlob = DownloadManifest();
                if (!string.IsNullOrEmpty(xmlBlob))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.LoadXml(xmlBlob);
                    XmlNodeList nl = doc.GetElementsByTagName("GPURSData");

                    if (nl.Count >= 1)
                    {
                        ServerMD5Hash = nl[0].Attributes["MD5"].Value;
                        Product = nl[0].Attributes["Product"].Value;
                        DownloadURL = nl[0].Attributes["URL"].Value;
                    }
                }
            }
            catch
            { }
        }

        private bool DownloadNewVersion()
        {
            try
            {
                WebClient client = new WebClient();
                byte[] FileDataBytes = client.DownloadData(DownloadURL);

                File.WriteAllBytes(_tempFileLocation, FileDataBytes);
                return VerifyMd5Hash(ServerMD5Hash, _tempFileLocation);
            }
            catch
            {
                return false;
            }
        }
    }
}
