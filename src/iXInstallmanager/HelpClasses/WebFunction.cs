/*
 * Provides a blocking HTTP GET that returns a page body as text, and a file download that runs on
 * a background thread. For the download, m_url must be set before PostUpdateStream is called. The
 * thread streams the response into "<path>_tmp" and raises OnDownloadTick with the byte count.
 * Unless DownloadThreadEnd was set, it then replaces the target file with the temporary one.
 * Download events are raised on that thread, so UI handlers need the dispatcher.
 */
using System;
using System.Net;
using System.IO;
using System.Windows;
using System.Threading;

namespace iXInstallmanager.HelpClasses
{
    /// <summary>
    /// class with diffenerent web releted methods. Example for request a standard string form a web page, download files or push data to a webpage
    /// </summary>
    public class WebFunction
    {
        private Thread      _downloadThread;
        /// <summary>
        /// Milliseconds; it is applied both to getting the response and to each read, so each may
        /// take up to 10 seconds.
        /// </summary>
        private int TIMEOUT = 10000;
        /// <summary>
        /// Checked between reads; setting it stops the loop, keeps the existing target file, and
        /// leaves the "_tmp" file behind.
        /// </summary>
        public bool         DownloadThreadEnd;
        public string       m_downloadFile;
        public string       m_url;
        /// <summary>
        /// Uses the system default proxy and, for HTTP requests, the current user's default
        /// credentials.
        /// </summary>
        public void SetProxy(WebRequest request)
        {
            request.Proxy = WebRequest.DefaultWebProxy;
            if (request is HttpWebRequest)
            {
                request.Credentials = CredentialCache.DefaultCredentials;
            }
        }
        /// <summary>
        /// Returns "" when the request fails or there is no response stream; failures go to
        /// OnConnectError, with the exception as sender, instead of being thrown.
        /// </summary>
        public string DownloadFromURL(string url)
        {
            string                  htmlStr = "";
            Stream                  htmlStream = null;
            HttpWebResponse         response = null;

            try
            {
                HttpWebRequest          request = (HttpWebRequest)WebRequest.Create(url);

                request.AllowWriteStreamBuffering = true;
	            request.Timeout = TIMEOUT;
	            request.ReadWriteTimeout = TIMEOUT;
                SetProxy(request);

                response = (HttpWebResponse)request.GetResponse();

                if((htmlStream = response.GetResponseStream()) != null)
                    htmlStr = (new StreamReader(htmlStream)).ReadToEnd();
            }
            catch (Exception ex)
            {
                if (OnConnectError != null)
                    OnConnectError(ex, EventArgs.Empty);
            }
            finally
            {
                if (htmlStream != null)
                    htmlStream.Close();

                if (response != null)
                    response.Close();
            }

            return htmlStr;
        }
        public event EventHandler OnConnectError;
        public event EventHandler OnDownloadTick  ;
        public event EventHandler OnDownloadEnd;
        /// <summary>
        /// Catches everything so that no exception escapes the thread, where an unhandled one would
        /// end the process.
        /// </summary>
        public void DownloadThreadMethod()
        {
            try
            {
                PostUpdateDataStream(m_url, string.Empty);
            }
            catch
            {
            }
        }
        public void PostUpdateStream(string strDownloadFile)
        {
            try
            {
                m_downloadFile = strDownloadFile;
                _downloadThread = new Thread(DownloadThreadMethod);
                _downloadThread.IsBackground = true;
                _downloadThread.Start();
            }
            catch (Exception ex)
            {
                if (OnConnectError != null)
                    OnConnectError(ex, EventArgs.Empty);
            }
        }
        private MemoryStream PostUpdateDataStream(string url, string postData)
        {
            MemoryStream                ms = null;

            try
            {
	            HttpWebRequest              httpWebRequest = (HttpWebRequest)WebRequest.Create(new Uri(url + "?" + postData));
	            httpWebRequest.Method = "GET";   
	            httpWebRequest.Timeout = TIMEOUT;
	            httpWebRequest.ReadWriteTimeout = TIMEOUT;
                long                        loadData = 0;

                using (HttpWebResponse webResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                using (Stream stream = webResponse.GetResponseStream())
                {
                    int                         dataCheck = 0;

                    ms = new MemoryStream();

                    byte[] buffer = new byte[1024];

                    int readBytes = stream.Read(buffer, 0, buffer.Length);
                    // Data goes to a side file first, so an interrupted download does not
                    // overwrite the target.
                    using (FileStream fss = new FileStream(m_downloadFile+"_tmp", FileMode.Create, FileAccess.Write))
                    {
                        while (readBytes > 0 && !DownloadThreadEnd)
                        {
                            fss.Write(buffer, 0, readBytes);
                            readBytes = stream.Read(buffer, 0, buffer.Length);
                            loadData += readBytes;
                            dataCheck++;
                            // A tick comes every 1024 reads of up to 1024 bytes each, so at most
                            // about once per MiB; the sender is the byte count as a boxed long.
                            if (dataCheck >= 1024)
                            {
                                dataCheck = 0;
                                if (OnDownloadTick != null)
                                    OnDownloadTick(loadData, new EventArgs());
                            }

                        }
                    }
                    stream.Close();
                    if(!DownloadThreadEnd)
                    {
                        try
                        {
                            // File.Delete does nothing if the file does not exist, so a first
                            // download simply moves the temporary file into place.
                            File.Delete(m_downloadFile);
                            File.Move(m_downloadFile + "_tmp", m_downloadFile);
                        }
                        catch (Exception exm)
                        {
                            MessageBox.Show(exm.Message, "Download Exception", MessageBoxButton.OK, MessageBoxImage.Hand);
                        }
                    }
                    Thread.Sleep(1000);
                }
            }
	        catch (WebException eW)
	        {
                if (OnConnectError != null)
                    OnConnectError(eW, EventArgs.Empty);
	        }
            catch (Exception exe)
            {
                // Errors other than WebException, such as file access errors, are shown in a
                // message box from the download thread rather than passed to OnConnectError.
                MessageBox.Show(exe.Message, "Download Exception", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            finally
            {
                // Raised on success, cancellation and failure alike, with this instance as sender.
                if (OnDownloadEnd != null)
                    OnDownloadEnd(this, new EventArgs());
            }
            return ms;
        }
    }
}
