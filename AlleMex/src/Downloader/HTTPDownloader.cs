/*
 * Downloads over HTTP through one lazily created WebClient, trying each registered base URL in
 * order until one succeeds. DownloadData returns trimmed UTF-8 text, while DownloadFile and
 * DownloadFileAsync save to disk and can compare an MD5. DownloadFileAsync starts WebClient's
 * asynchronous download, then blocks its caller, polling m_DlStatus until the completion handler
 * sets it. The progress handler meanwhile fills the percentage and byte fields that
 * GetDlFileProgress and GetCurRcvBytes report. Mirror index, status and progress are shared
 * instance state, so one download runs at a time per instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Security.Cryptography;
using System.IO;
using System.ComponentModel;
using System.Threading;

namespace Downloader
{
    /// <summary>
    /// State of the current file download. Idle is only the field's default value. Each attempt
    /// sets Downloading, and only DownloadFileCompleted moves it to Success or Fail.
    /// </summary>
    public enum DLStatus
    {
        Idle,
        Downloading,
        Success,
        Fail
    }

    class WWWDownloader
    {
        private int m_Percentage = 0;
        private int m_CurUrlIndex = 0;
        private long m_CurRcvBytes = 0;

        /// <summary>
        /// Base URLs without duplicates; list order is the retry order.
        /// </summary>
        private List<string> m_AllUrl = new List<string>();
        private MD5 m_MD5;
        private WebClient m_WebInstance;
        private DLStatus m_DlStatus;
        /// <summary>
        /// Builds the client on first access, with no proxy, and hooks the completion and progress
        /// handlers once. It also creates m_MD5 here, so MD5Compare depends on this getter having
        /// run first, which every download path does before any comparison.
        /// </summary>
        private WebClient m_WebClient
        {
            get
            {
                if(m_WebInstance == null)
                {
                    m_WebInstance = new WebClient();
                    m_WebInstance.Proxy = null;
                    m_MD5 = MD5.Create();
                    m_WebInstance.DownloadFileCompleted += DownloadFileCompleted;
                    m_WebInstance.DownloadProgressChanged += DownloadProgressChanged;
                }
                return m_WebInstance;
            }
        }
        public int GetUrlCount()
        {
            return m_AllUrl.Count;
        }

        public long GetCurRcvBytes()
        {
            return m_CurRcvBytes;
        }

        public int GetDlFileProgress()
        {
            return m_Percentage;
        }

        public void AddUrlPath(string UrlPath)
        {
            // Null, empty and duplicate URLs are skipped.
            if (string.IsNullOrEmpty(UrlPath) == false && m_AllUrl.IndexOf(UrlPath) == -1)
                m_AllUrl.Add(UrlPath);
        }
        public string DownloadData(string FileUrl)
        {
            m_CurUrlIndex = 0;
            string Result = string.Empty;
            while (m_CurUrlIndex < m_AllUrl.Count)
            {
                try
                {
                    // WebClient throws on connection or HTTP errors; the catch turns that into an
                    // empty result so the next mirror is tried.
                    Result = Encoding.UTF8.GetString(m_WebClient.DownloadData(m_AllUrl[m_CurUrlIndex] + FileUrl)).Trim();
                }
                catch (Exception e)
                {
                    Result = string.Empty;
                    Console.WriteLine(e.Message);
                }
                // An empty or whitespace-only body also moves on; only non-empty text ends the
                // search.
                if (string.IsNullOrEmpty(Result) == false)
                    break;
                ++m_CurUrlIndex;
            }
            return Result;
        }
        /// <summary>
        /// Blocking download that does not update the progress fields. Returns an empty string on
        /// success, otherwise an error message.
        /// </summary>
        public string DownloadFile(string FileUrl, string FileFullPath, string FileMD5)
        {
            if (string.IsNullOrEmpty(FileUrl) || string.IsNullOrEmpty(FileFullPath))
                return "Lỗi tham số!";
            if (m_AllUrl.Count == 0)
                return "Không có điểm tải FTP!";
            m_CurUrlIndex = 0;
            string ErrorCode = string.Empty;
            while (m_CurUrlIndex < m_AllUrl.Count)
            {
                try
                {
                    m_DlStatus = DLStatus.Downloading;
                    // Overwrites FileFullPath and throws on failure, which the catch records
                    // before the next mirror is tried.
                    m_WebClient.DownloadFile(new Uri(m_AllUrl[m_CurUrlIndex] + FileUrl), FileFullPath);
                    ErrorCode = string.Empty;
                    // With no expected MD5, a completed download is accepted without hashing.
                    if(string.IsNullOrEmpty(FileMD5) == false)
                    {
                        if (MD5Compare(FileFullPath, FileMD5) == false)
                        {
                            ErrorCode = "Có lỗi trong tệp tải xuống!";
                        }
                        else ErrorCode = string.Empty;
                    }
                }
                catch (Exception e)
                {
                    ErrorCode = e.Message;
                }
                if (string.IsNullOrEmpty(ErrorCode))
                    break;
                ++m_CurUrlIndex;
            }
            // The index reaches the count only when every mirror failed, so the specific last
            // error is replaced by a general connection-failure message.
            if (m_CurUrlIndex >= m_AllUrl.Count)
            {
                ErrorCode = "Không thể kết nối tệp tải xuống!";
            }
            return ErrorCode;
        }
        /// <summary>
        /// Same mirror loop as DownloadFile, but with progress reporting: the caller's thread waits
        /// here while the events update the counters.
        /// </summary>
        public string DownloadFileAsync(string FileUrl, string FileFullPath, string FileName, string FileMD5)
        {
            if (string.IsNullOrEmpty(FileUrl) || string.IsNullOrEmpty(FileFullPath) || string.IsNullOrEmpty(FileName))
                return "Lỗi tham số!";
            if (m_AllUrl.Count == 0)
                return "Không có điểm tải FTP!";
            m_CurUrlIndex = 0;
            string ErrorCode = string.Empty;
            while (m_CurUrlIndex < m_AllUrl.Count)
            {
                try
                {
                    m_Percentage = 0;
                    m_CurRcvBytes = 0;

                    m_DlStatus = DLStatus.Downloading;
                    // FileName is passed as the async user token; the handlers shown do not read
                    // it.
                    m_WebClient.DownloadFileAsync(new Uri(m_AllUrl[m_CurUrlIndex] + FileUrl), FileFullPath, FileName);
                    // Polls every 33 ms until the completion handler moves the status off
                    // Downloading, then checks the MD5 if one was given.
                    while(true)
                    {
                        if (m_DlStatus != DLStatus.Downloading)
                        {
                            if (m_DlStatus == DLStatus.Success)
                            {
                                // A hash mismatch or a failed transfer both set an error, so the
                                // loop tries the next mirror.
                                if (string.IsNullOrEmpty(FileMD5) == false && MD5Compare(FileFullPath, FileMD5) == false)
                                {
                                    ErrorCode = "Có lỗi trong tệp tải xuống!";
                                    break;
                                }
                                ErrorCode = string.Empty;
                                break;
                            }
                            else if(m_DlStatus == DLStatus.Fail)
                            {
                                ErrorCode = "tải xuống thất bại";
                                break;
                            }
                        }
                        Thread.Sleep(33);
                    }
                }
                catch(Exception e)
                {
                    ErrorCode = e.Message;
                }
                if (string.IsNullOrEmpty(ErrorCode))
                    break;
                ++m_CurUrlIndex;
            }
            if(m_CurUrlIndex >= m_AllUrl.Count)
            {
                ErrorCode = "Không thể kết nối tệp tải xuống!";
            }
            return ErrorCode;
        }

        private void DownloadFileCompleted(object Sender, AsyncCompletedEventArgs Args)
        {
            // Success only when the transfer was neither cancelled nor ended with an error;
            // anything else counts as Fail and triggers a retry.
            m_DlStatus = !Args.Cancelled && null == Args.Error ? DLStatus.Success : DLStatus.Fail;
        }
        private void DownloadProgressChanged(object Sender, DownloadProgressChangedEventArgs Args)
        {
            // Both values are taken as-is from WebClient, so they reflect the current attempt
            // only.
            m_CurRcvBytes = Args.BytesReceived;
            m_Percentage = Args.ProgressPercentage;
        }
        /// <summary>
        /// Compares 32 uppercase hex digits without dashes using a case-sensitive Equals, so a
        /// lowercase expected MD5 never matches.
        /// </summary>
        private bool MD5Compare(string FilePath, string CorrectMD5)
        {
            FileStream FileS = File.OpenRead(FilePath);
            string FileMD5 = BitConverter.ToString(m_MD5.ComputeHash(FileS)).Replace("-", string.Empty);
            FileS.Flush(); FileS.Dispose(); FileS.Close();
            return FileMD5.Equals(CorrectMD5);
        }
    }
}
