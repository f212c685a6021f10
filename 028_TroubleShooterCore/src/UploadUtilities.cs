using System;
using System.IO;
using System.Net;
using System.Text;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Threading;

namespace TroubleShooter.Core
{
    public static class UploadUtilities
    {
        #region constants
        private const SslProtocols TLS1_1Code = SslProtocols.Tls11;
        private const SslProtocols TLS1_2Code = SslProtocols.Tls12;
        private const SecurityProtocolType TLS1_1Protocol = SecurityProtocolType.Tls11;
        private const SecurityProtocolType TLS1_2Protocol = SecurityProtocolType.Tls12;

        #endregion

        private static bool ValidateServerCertificate(Object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        #region internal method(s)

        internal static TASK_STATUS FTPUpload(string archiveFilePath, CancellationToken ct, FTP ftp)
        {
            try
            {
                //Determine the filename and build the destination upload URI
                string filename = Path.GetFileName(archiveFilePath);
                string destinationFile = new UriBuilder(ftp.Scheme, ftp.Server, ftp.Port, string.Format("{0}{1}{2}", ftp.Path, Path.DirectorySeparatorChar, filename)).ToString();

                //Create an FTP request and set needed settings
                FtpWebRequest ftpRequest = (FtpWebRequest)WebRequest.Create(destinationFile);
                ct.ThrowIfCancellationRequested();
                ftpRequest.KeepAlive = true;
                ftpRequest.ConnectionGroupName = ftp.Connection;
                ftpRequest.Method = WebRequestMethods.Ftp.UploadFile;
                ftpRequest.Credentials = new NetworkCredential(ftp.User, ftp.Password);
                ftpRequest.UsePassive = false;
                ftpRequest.ContentLength = new FileInfo(archiveFilePath).Length;

                //Read all buffer/content from the file to upload and segment it by default buffer size.
                //Write the content into the request stream, upload over FTP aka wait for a response
                using (BinaryReader reader = new BinaryReader(File.OpenRead(archiveFilePath)))
                using (Stream requestStream = ftpRequest.GetRequestStream())
                {
                    int defaultBufferSize = 81920; //use the internal value by default vs 4096;
                    while (reader.BaseStream.Position < reader.BaseStream.Length)
                    {
                        ct.ThrowIfCancellationRequested();
                        Byte[] buffer = reader.ReadBytes(defaultBufferSize);
                        requestStream.Write(buffer, 0, buffer.Length);
                    }
                }
                return TASK_STATUS.Done;
            }
            catch (OperationCanceledException)
            {
                return TASK_STATUS.Cancelled;
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Utilities FTP Upload failed with error: {0}", ex));
                return TASK_STATUS.Failed;
            }
        }

        internal static TASK_STATUS FTPSUpload(string archiveFilePath, CancellationToken ct, FTP ftp)
        {
            try
            {
                Log.Info("Uploading using using FTP over SSL >>>") ;
                //Determine the filename and build the destination upload URI
                string filename = Path.GetFileName(archiveFilePath);

                //Validate the server certificate.
                ServicePointManager.ServerCertificateValidationCallback -= ValidateServerCertificate;
                ServicePointManager.ServerCertificateValidationCallback += ValidateServerCertificate;

                //Make us an Uri with all required landetro web storage parameters
                UriBuilder destinationFileUri = new UriBuilder();
                destinationFileUri.Scheme = ftp.Scheme;
                destinationFileUri.Host = ftp.Server;
                destinationFileUri.Port = ftp.Port;
                destinationFileUri.Path = string.Format("{0}{1}{2}", ftp.Path, Path.DirectorySeparatorChar, filename);

                //Create an FTP request and set needed settings
                Log.Info("FTPS URI: " + destinationFileUri.ToString());
                var ftpRequest = (FtpWebRequest)WebRequest.Create(destinationFileUri.ToString());
                ct.ThrowIfCancellationRequested();                
                ftpRequest.ConnectionGroupName = ftp.Connection;
                ftpRequest.Method = WebRequestMethods.Ftp.UploadFile;
                ftpRequest.Credentials = new NetworkCredential(ftp.User, ftp.Password);
                ftpRequest.UsePassive = true;
                ftpRequest.UseBinary = true;
                
                //CORE-4015
                ftpRequest.EnableSsl = true;
                Log.Info("User for authentication: " + ftp.User);
                ftpRequest.ContentLength = new FileInfo(archiveFilePath).Length;

                //Read all buffer/content from the file to upload and segment it by default buffer size.
                //Write the content into the request stream, upload over FTP aka wait for a response
                using (BinaryReader reader = new BinaryReader(File.OpenRead(archiveFilePath)))
                using (Stream requestStream = ftpRequest.GetRequestStream())
                {
                    int defaultBufferSize = 81920; //use the internal value by default vs 4096;
                    while (reader.BaseStream.Position < reader.BaseStream.Length)
                    {
                        ct.ThrowIfCancellationRequested();
                        Byte[] buffer = reader.ReadBytes(defaultBufferSize);
                        requestStream.Write(buffer, 0, buffer.Length);
                    }
                }
                Log.Info("Finished uploading using FTP over SSL <<<");
                return TASK_STATUS.Done;
            }
            catch (OperationCanceledException)
            {
                return TASK_STATUS.Cancelled;
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Utilities FTPS Upload failed with error: {0}", ex));
                return TASK_STATUS.Failed;
            }
        }

        internal static TASK_STATUS HTTPUpload(string archiveFilePath, CancellationToken ct, HTTP http)
        {
            Stream formDataStream = null;
            FileStream fileStream = null;
            try
            {
                string boundary = "----------------------------" + DateTime.Now.Ticks.ToString("x");
                ServicePointManager.SecurityProtocol = TLS1_1Protocol | TLS1_2Protocol;

                //Make us an Uri with all required landetro web storage parameters;
                UriBuilder uploadUri = new UriBuilder();
                uploadUri.Scheme = http.Scheme;
                uploadUri.Host = http.Server;
                uploadUri.Port = http.Port;
                uploadUri.Path = http.Path;
                Log.Info("HTTP URI is " + uploadUri.ToString());

                //Build a request 
                var httpRequest = (HttpWebRequest)WebRequest.Create(uploadUri.ToString());
                httpRequest.KeepAlive = true;
                httpRequest.Method = "POST";
                httpRequest.ContentType = "multipart/form-data; boundary=" + boundary;
                httpRequest.Timeout = 1800000; //30mins, if initial data packet goes thru
                httpRequest.AllowWriteStreamBuffering = false;
                httpRequest.MaximumResponseHeadersLength = int.MaxValue;

                //If we have credentials, initialize them through the request
                Log.Info("User for authentication: " + http.User);
                if (!string.IsNullOrWhiteSpace(http.User))
                {
                    httpRequest.Credentials = new NetworkCredential(http.User, http.Password);
                    httpRequest.PreAuthenticate = true;
                }

                //Define our multipart form data parameters
                string boundarySettings = "\r\n--" + boundary + "\r\n";
                byte[] boundaryBytes = Encoding.ASCII.GetBytes(boundarySettings);
                string headerTemplate = "Content-Disposition: form-data; name=\"fileToUpload\"; filename=\"{0}\"\r\nContent-Type: application/x-zip-compressed\r\n\r\n";
                string header = string.Format(headerTemplate, Path.GetFileName(archiveFilePath));
                byte[] headerBytes = Encoding.UTF8.GetBytes(header);

                //Build a request stream
                formDataStream = httpRequest.GetRequestStream();

                //Write boundary and header...
                formDataStream.Write(boundaryBytes, 0, boundaryBytes.Length);
                formDataStream.Write(headerBytes, 0, headerBytes.Length);
                formDataStream.Flush();

                //Read all buffer/content from the file to upload and segment it by default buffer size.
                fileStream = new FileStream(archiveFilePath, FileMode.Open, FileAccess.Read);
                int defaultBufferSize = 81920; //80K
                byte[] buffer = new byte[defaultBufferSize];
                int bytesRead = 0;
                while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) != 0)
                {
                    ct.ThrowIfCancellationRequested();
                    formDataStream.Write(buffer, 0, bytesRead);
                    formDataStream.Flush();
                }

                //Write the footer and boundary back into the request stream
                string submitTemplate = boundarySettings + "Content-Disposition: form-data; name=\"submit\"" + "\r\n\r\n" + "Upload File" + "\r\n--" + boundary + "--\r\n";
                byte[] submitFormData = Encoding.ASCII.GetBytes(submitTemplate);
                formDataStream.Write(submitFormData, 0, submitFormData.Length);
                formDataStream.Flush();

                //Close the FileStream and the request stream; guarantee resource releasing.
                formDataStream.Close();
                fileStream.Close();

                //Wait for a response of a FileStream or anything else that was written to.
                Log.Info("User for authentication: " + http.User);
                var httpResponse = (HttpWebResponse)httpRequest.GetResponse();
                int statusCode = (int)httpResponse.StatusCode;

                httpResponse.Close();

                //Status for a created resource/file on server is a 201: http://msdn.microsoft.com/en-us/library/system.net.httpstatuscode%28v=vs.110%29.aspx
                if (statusCode == 201)
                    return TASK_STATUS.Done;
                else
                    return TASK_STATUS.Failed;
            }
            catch (OperationCanceledException)
            {
                return TASK_STATUS.Cancelled;
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Utilities HTTPS Upload failed with error: {0}", ex));
                return TASK_STATUS.Failed;
            }
            finally
            {
                if (formDataStream != null)
                    formDataStream.Dispose();
                if (fileStream != null)
                    fileStream.Dispose();
            }
        }

        internal static TASK_STATUS WebClientUpload(string archiveFilePath, CancellationToken ct, HTTP http)
        {
            ExtendedWebClient webClient = null;
            try
            {
                Log.Info("Uploading using Web Client Upload for HTTPS >>>");
                //Allow TLS 1.1 and TLS 1.2.
                ServicePointManager.SecurityProtocol = TLS1_1Protocol | TLS1_2Protocol;

                //Make us an Uri with all required landetro web storage parameters
                UriBuilder destinationFileUri = new UriBuilder();
                destinationFileUri.Scheme = http.Scheme;
                destinationFileUri.Host = http.Server;
                destinationFileUri.Port = http.Port;
                destinationFileUri.Path = http.AltPath;
                Log.Info("WebClient URI is " + destinationFileUri.ToString());

                // Create new WebClient and set needed settings
                using (webClient = new ExtendedWebClient())
                {
                    webClient.Credentials = new NetworkCredential(http.User, http.Password);
                    Log.Info("User for authentication: " + http.User);
                    webClient.Timeout = -1; // Unlimited.
                    webClient.AllowWriteStreamBuffering = false; // to protect against high memory usage during large uploads.
                    webClient.PreAuthenticate = true;
                    webClient.UnsafeAuthenticatedConnectionSharing = true;
                    webClient.Proxy = WebRequest.GetSystemWebProxy();

                    // Need to fetch the initial, non-SSL'ed state processing which the WebClient is performing previous SSL connection.
                    // Basically, we'll execute a request to a non-SSL location on the server, which will cause the WebClient to initialize and
                    // cache the non-SSL "Tcp_Config.aspx" executable. Without the initial fetching of the locationm calls to "UploadFile" will
                    // fail, locking up the channel.
                    webClient.RequestSafeFix(destinationFileUri.Uri);

                    // then fetch the file we need and upload it
                    destinationFileUri.Path = http.Path;
                    webClient.UploadFile(destinationFileUri.ToString(), archiveFilePath);
                }
                Log.Info("Finished uploading using Web Client Upload for HTTPS <<<");
                return TASK_STATUS.Done;
            }
            catch (OperationCanceledException)
            {
                return TASK_STATUS.Cancelled;
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Utilities Web Client Upload failed with error: {0}", ex));
                return TASK_STATUS.Failed;
            }
            finally
            {
                if (webClient != null)
                        webClient.Dispose();
            }
        }
        #endregion
    }
}
