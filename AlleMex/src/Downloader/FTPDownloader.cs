/*
 * Fetches files from a list of anonymous FTP mirrors, trying each mirror in the order it was added
 * until one succeeds. Callers register base URLs with AddUrlPath, then call DownloadData for a
 * small text file or DownloadFile to save a file and optionally check its MD5. Each request URL is
 * the mirror string with the relative path appended directly. While DownloadFile reads, it updates
 * the percentage and received-byte fields, so another thread can poll GetDlFileProgress and
 * GetCurRcvBytes. Both download methods reset the shared mirror index on entry, so calls on one
 * instance should not overlap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Security.Cryptography;

namespace Downloader
{
    public class FTPDownloader
    {
        private int m_Percentage = 0;
        private int m_CurUrlIndex = 0;
        private long m_FileSize = 0;
        private long m_CurRcvBytes = 0;
        /// <summary>
        /// Mirror base URLs, kept unique and in insertion order; that order is the fallback order
        /// for every download.
        /// </summary>
        private List<string> m_AllUrl = new List<string>();
        /// <summary>
        /// Created on the first MD5Compare call and reused by later calls.
        /// </summary>
        private MD5 m_MD5;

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
            // Null, empty and already-listed URLs are ignored, so adding the same mirror twice
            // does not make it retried twice.
            if (string.IsNullOrEmpty(UrlPath) == false && m_AllUrl.IndexOf(UrlPath) == -1)
                m_AllUrl.Add(UrlPath);
        }
        /// <summary>
        /// Returns the first non-empty, trimmed UTF-8 text any mirror serves, or an empty string if
        /// every mirror fails or none are registered.
        /// </summary>
        public string DownloadData(string FileUrl)
        {
            string Result = string.Empty;
            m_CurUrlIndex = 0;
            while (m_CurUrlIndex < m_AllUrl.Count)
            {
                try
                {
                    FtpWebRequest FTPRequest = WebRequest.Create(m_AllUrl[m_CurUrlIndex] + FileUrl) as FtpWebRequest;
                    FTPRequest.Method = WebRequestMethods.Ftp.DownloadFile;
                    FTPRequest.Credentials = new NetworkCredential("anonymous", "");
                    FTPRequest.UseBinary = true;
                    FTPRequest.UsePassive = true;

                    FtpWebResponse FTPRes = FTPRequest.GetResponse() as FtpWebResponse;
                    Stream ResStream = FTPRes.GetResponseStream();

                    byte[] Buffer = new byte[64 * 1024];
                    MemoryStream MemStream = new MemoryStream();

                    int Length;
                    while ((Length = ResStream.Read(Buffer, 0, Buffer.Length)) > 0)
                        MemStream.Write(Buffer, 0, Length);
                    // Trimming means a file holding only whitespace counts as empty, and the loop
                    // moves on to the next mirror.
                    Result = Encoding.UTF8.GetString(MemStream.ToArray()).Trim();
                    ResStream.Dispose(); FTPRes.Close();
                }
                catch (Exception e)
                {
                    Result = string.Empty;
                    Console.WriteLine(e.Message);
                }
                // Both an exception and an empty body fall through to the next mirror; only
                // non-empty text stops the loop.
                if (string.IsNullOrEmpty(Result) == false)
                    break;
                ++m_CurUrlIndex;
            }
            return Result;
        }
        /// <summary>
        /// Returns an empty string on success, otherwise the message of the last failure. FileName
        /// is only checked for being non-empty.
        /// </summary>
        public string DownloadFile(string FileUrl, string FileFullPath, string FileName, string FileMD5)
        {
            if (string.IsNullOrEmpty(FileUrl) || string.IsNullOrEmpty(FileFullPath) || string.IsNullOrEmpty(FileName))
                return "Lỗi tham số!";
            // With no mirrors the loop would never run, so this case gets its own message instead
            // of an empty string that would read as success.
            if (m_AllUrl.Count == 0)
                return "Không có điểm tải FTP!";
            m_CurUrlIndex = 0;
            string ErrorCode = string.Empty;
            m_FileSize = 0;
            // Creates the target folder first, so FileMode.Create below cannot fail on a missing
            // directory.
            string Dir = Path.GetDirectoryName(FileFullPath);
            if (Directory.Exists(Dir) == false)
                Directory.CreateDirectory(Dir);
            string TempPath = FileFullPath;
            while (m_CurUrlIndex < m_AllUrl.Count)
            {
                FtpWebRequest DlRequest = null;
                FileStream DlFileStream = null;
                try
                {
                    // Progress is reset for each mirror attempt, so a retry starts again from 0
                    // rather than from the failed attempt's count.
                    m_Percentage = 0;
                    m_CurRcvBytes = 0;
                    string FileFullUrl = m_AllUrl[m_CurUrlIndex] + FileUrl;
                    FtpWebRequest SizeRequest = WebRequest.Create(FileFullUrl) as FtpWebRequest;
                    SizeRequest.Method = WebRequestMethods.Ftp.GetFileSize;
                    SizeRequest.Credentials = new NetworkCredential("anonymous", "");
                    SizeRequest.UseBinary = true;
                    SizeRequest.KeepAlive = true;
                    // The size comes from a separate SIZE request before the download, so the
                    // percentage has a total to divide by; if this request throws, that mirror is
                    // skipped entirely.
                    FtpWebResponse SizeRes = SizeRequest.GetResponse() as FtpWebResponse;
                    m_FileSize = SizeRes.ContentLength;
                    SizeRes.Close();

                    DlRequest = WebRequest.Create(FileFullUrl) as FtpWebRequest;
                    DlRequest.Method = WebRequestMethods.Ftp.DownloadFile;
                    DlRequest.Credentials = new NetworkCredential("anonymous", "");
                    DlRequest.UseBinary = true;
                    DlRequest.UsePassive = true;
                    Stream ResStream = DlRequest.GetResponse().GetResponseStream();
                    // File Download
                    DlFileStream = new FileStream(TempPath, FileMode.Create);
                    byte[] Buffer = new byte[1024];
                    int Length = 0;
                    while (true)
                    {
                        Length = ResStream.Read(Buffer, 0, Buffer.Length);
                        m_CurRcvBytes += Length;
                        // A zero-byte read marks the end of the stream: the counters are forced to
                        // the full size and 100, and the file is closed before the MD5 check opens
                        // it again.
                        if (Length == 0)
                        {
                            m_CurRcvBytes = m_FileSize;
                            m_Percentage = 100;
                            ResStream.Flush(); ResStream.Dispose(); ResStream.Close();
                            DlFileStream.Flush(); DlFileStream.Dispose(); DlFileStream.Close();
                            DlFileStream = null;
                            break;
                        }
                        else
                        {
                            DlFileStream.Write(Buffer, 0, Length);
                            // Percentage is measured from bytes already written to disk. For
                            // example, 512000 written of 1024000 gives 0.5 × 100 = 50. A zero size
                            // from the SIZE request leaves it at 0 until the end.
                            if (DlFileStream.Length == 0 || m_FileSize == 0)
                                m_Percentage = 0;
                            else
                                m_Percentage = (int)(((float)DlFileStream.Length / (float)m_FileSize) * 100);
                        }
                    }
                    // With no expected MD5, any complete download counts as success and no hash is
                    // computed.
                    if (string.IsNullOrEmpty(FileMD5) == true)
                    {
                        ErrorCode = string.Empty;
                        break;
                    }
                    // A hash mismatch counts as a failure like any other, so the next mirror is
                    // tried and overwrites the same file.
                    ErrorCode = (MD5Compare(TempPath, FileMD5) == false ? "Có lỗi trong tệp tải xuống!" : string.Empty);
                }
                catch (Exception e)
                {
                    ErrorCode = e.Message;
                    // On error the partial file is closed but left on disk; the next attempt
                    // truncates it through FileMode.Create.
                    DlFileStream?.Dispose();
                    DlRequest?.Abort();
                }
                if (string.IsNullOrEmpty(ErrorCode))
                    break;
                ++m_CurUrlIndex;
            }
            return ErrorCode;
        }
        /// <summary>
        /// Hashes the whole file and compares it as 32 uppercase hex digits with no separators. The
        /// comparison is case-sensitive, so the expected MD5 must also be uppercase.
        /// </summary>
        private bool MD5Compare(string FilePath, string CorrectMD5)
        {
            if (m_MD5 == null)
                m_MD5 = MD5.Create();
            FileStream FileS = File.OpenRead(FilePath);
            // BitConverter gives "AB-CD-..." form; removing the dashes leaves the plain hex
            // string.
            string FileMD5 = BitConverter.ToString(m_MD5.ComputeHash(FileS)).Replace("-", string.Empty);
            FileS.Flush(); FileS.Dispose(); FileS.Close();
            return FileMD5.Equals(CorrectMD5);
        }
    }
}
