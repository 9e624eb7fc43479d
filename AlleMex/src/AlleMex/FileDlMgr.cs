/*
 * Fetches the game's patch files from HTTP or FTP mirrors chosen by the start type, with an FTP
 * fallback whenever the HTTP attempt fails. GetDlFilesInfoData must run first: it reads each
 * version's list file into m_DlFilesInfo and sums the expected bytes. StartDownloadAllFiles then
 * downloads that list one file at a time and stops at the first failure. Progress getters poll
 * whichever downloader m_CurDLType marks as active and derive per-file, per-list and per-poll byte
 * figures from shared counters.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Collections.Generic;

namespace AlleMex {
	public class FileDlMgr {
		private enum DLType { WWW, FTP };
		/// <summary>
		/// One accepted line of a version list file: relative path, declared size and checksum.
		/// </summary>
		private struct DlFileInfo {
			public int m_FileSize;
			public string m_FileMD5;
			public string m_FilePath;
		};

		/// <summary>
		/// One mirror base URL with its label and the downloader that serves it.
		/// </summary>
		struct UrlInfo {
			public string m_Url;
			public string m_ISP;
			public DLType m_DLType;

			public UrlInfo(string Url, string ISP, DLType DlType) {
				this.m_Url = Url;
				this.m_ISP = ISP;
				this.m_DLType = DlType;
			}
		};

		private List<UrlInfo> m_TotalUrlInfo = new List<UrlInfo>();
		private List<DlFileInfo> m_DlFilesInfo = new List<DlFileInfo>();
		
		/// <summary>
		/// m_CurRcvBytes is the active file's byte count at the last poll, m_TotalRcvBytes sums all
		/// polled growth, and m_PreRcvBytes is that total at the last GetDeltaRcvBytes call.
		/// </summary>
		private long m_PreRcvBytes = 0;
		private long m_CurRcvBytes = 0;
		private long m_TotalRcvBytes = 0;
		private long m_TotalFilesBytes = 0;
		private int m_FinishedCount = 0;
		private System.Random m_Rnd;
		private DLType m_CurDLType;

		private Downloader.WWWDownloader m_WWWDownloader;
		private Downloader.FTPDownloader m_FtpDownloader;

		public bool m_bDownloading = false;

		/// <summary>
		/// Mirrors exist only for the Beta and IR start types; any other type returns before either
		/// downloader is created.
		/// </summary>
		public FileDlMgr() {
			m_Rnd = new System.Random();
			StartType NowStartType = ControlMgr.Instance.GetStartType();
			if(NowStartType == StartType.Beta) {
				m_TotalUrlInfo.Add(new UrlInfo("https://cdn.game-mirror.example/RentetiaGlobal/RentetiaVietnam/Release/Windows/MELREMEX/", "Vietnam", DLType.WWW));
				m_TotalUrlInfo.Add(new UrlInfo("http://mirror01.game-mirror.example/RentetiaGlobal/RentetiaVietnam/Release/Windows/MELREMEX/", "Akamin", DLType.WWW));
			} else if(NowStartType == StartType.IR) {
				m_TotalUrlInfo.Add(new UrlInfo("http://beta12.game-mirror.example/RentetiaGlobal/RentetiaVietnam/Beta/Windows/MELREMEX/", "IR", DLType.WWW));
			} else {
				return;
			}

			m_WWWDownloader = new Downloader.WWWDownloader();
			m_FtpDownloader = new Downloader.FTPDownloader();
			for (int i = 0; i < m_TotalUrlInfo.Count; i++) {
				if (m_TotalUrlInfo[i].m_DLType == DLType.WWW) {
					m_WWWDownloader.AddUrlPath(m_TotalUrlInfo[i].m_Url);
				} else if (m_TotalUrlInfo[i].m_DLType == DLType.FTP) {
					m_FtpDownloader.AddUrlPath(m_TotalUrlInfo[i].m_Url);
				}
			}
		}

		/// <summary>
		/// Tries the HTTP downloader first and asks FTP only when HTTP gives back null or empty
		/// content.
		/// </summary>
		public string DownloadData(string FilePath) {
			string FileContent = m_WWWDownloader.DownloadData(FilePath);

			if (string.IsNullOrEmpty(FileContent)) {
				return m_FtpDownloader.DownloadData(FilePath);
			} else {
				return FileContent;
			}
		}

		/// <summary>
		/// Builds m_DlFilesInfo from the list file of every version in Vers. It returns false as
		/// soon as one list cannot be fetched, and the entries gathered so far stay in place.
		/// </summary>
		public bool GetDlFilesInfoData(ref List<string> Vers) {
			int index = 0;
			int PatchInt;
			string InfoFile = string.Empty, NoExtensionName = string.Empty;

			m_TotalFilesBytes = 0;
			m_DlFilesInfo.Clear();
			MessageMgr.Instance.EnqueueMsg("Nhận danh sách, tính toán tổng dung lượng yêu cầu ...");
			for(int i = 0; i < Vers.Count; i++) {
				InfoFile = DownloadData("ftp/" + Vers[i]);
				if (string.IsNullOrEmpty(InfoFile)) {
					return false;
				}

				// Each line is expected to read "path,size,md5". Lines with any other comma count
				// are skipped, so blank lines and a trailing newline are harmless.
				string[] FileInfoLines = InfoFile.Split(new char[] { '\n' });
				for(int j = 0; j < FileInfoLines.Length; j++) {
					string[] Fields = FileInfoLines[j].Split(new char[] { ',' });
					if(Fields.Length == 3) {
						DlFileInfo FileInfo;
                        FileInfo.m_FilePath = Fields[0];
						FileInfo.m_FileSize = Convert.ToInt32(Fields[1]);
						FileInfo.m_FileMD5 = Fields[2].Trim();

						// Any entry whose file name is classic.zip never reaches the download
						// list.
						if(Path.GetFileName(FileInfo.m_FilePath).Equals("classic.zip")) {
							continue;
						}
						
						NoExtensionName = Path.GetFileNameWithoutExtension(FileInfo.m_FilePath);
						// Names starting with "Game" pass only when their number is one of the
						// listed values, e.g. "Game01.zip" becomes "01", then "1", and is kept.
						// Numbers that fail to parse are kept too.
						if(NoExtensionName.StartsWith("Game")) {
							NoExtensionName = NoExtensionName.Substring(4);
							if(NoExtensionName.Substring(0, 1) == "0") {
								NoExtensionName = NoExtensionName.Substring(1, 1);
							}
							if(int.TryParse(NoExtensionName, out PatchInt)) {
								if(PatchInt != 1 && 
								   PatchInt != 2 &&
								   PatchInt != 45 &&
								   PatchInt != 17 &&
								   PatchInt != 61 &&
								   PatchInt != 76) {
									continue;
								}
							}
						}
					
						// A path listed again by a later version replaces the earlier entry
						// instead of adding a second one.
						index = m_DlFilesInfo.FindIndex(a => a.m_FilePath.Equals(Fields[0]));
						if (index >= 0 && index < m_DlFilesInfo.Count) {
							m_DlFilesInfo[index] = FileInfo;
						} else {
							m_DlFilesInfo.Add(FileInfo);
						}

						m_TotalFilesBytes += FileInfo.m_FileSize;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Downloads one file to a caller-chosen target and checks its MD5. Unlike the overload
		/// below, it does not touch the progress counters.
		/// </summary>
		public bool DownloadFile(string FilePath, string NewFilePath, string FileMD5) {
			string ErrMsg = string.Empty;
			string DirPath = Path.GetDirectoryName((ControlMgr.Instance.m_AppPath + FilePath).Replace('\\', '/'));
			if (!Directory.Exists(DirPath)) {
				Directory.CreateDirectory(DirPath);
			}

			string FileName = Path.GetFileName(FilePath);
			// The random "?time" suffix makes each HTTP request URL differ. The FTP retry uses the
			// bare trimmed path.
			string SrcFilePath = FilePath.Trim() + "?time" + m_Rnd.Next(1000000);

			m_CurDLType = DLType.WWW;
			ErrMsg = m_WWWDownloader.DownloadFile(SrcFilePath, NewFilePath, FileMD5);

			if (string.IsNullOrEmpty(ErrMsg)) {
				return true;
			} else {
				m_CurDLType = DLType.FTP;
				SrcFilePath = FilePath.Trim();
				ErrMsg = m_FtpDownloader.DownloadFile(SrcFilePath, NewFilePath, FileName, FileMD5);

				if (string.IsNullOrEmpty(ErrMsg)) {
					return true;
				} else {
					return false;
				}
			}
		}

		/// <summary>
		/// Downloads one entry of m_DlFilesInfo to the same relative path under the application
		/// folder. It counts the file as finished on success and queues the error text when both
		/// HTTP and FTP fail.
		/// </summary>
		public bool DownloadFile(string FilePath) {
			string ErrMsg = string.Empty;
			string SrcFilePath = FilePath;
			string NewFilePath = ControlMgr.Instance.m_AppPath + FilePath;

			NewFilePath = NewFilePath.Replace('\\', '/');
			// Rejects paths such as "../x" that would resolve outside the application folder.
			if(!IsInsideAppPath(NewFilePath)) {
				MessageMgr.Instance.EnqueueMsg("Đường dẫn tệp không hợp lệ: " + FilePath);
				return false;
			}
			string DirPath = Path.GetDirectoryName(NewFilePath);
			if(!Directory.Exists(DirPath)) {
				Directory.CreateDirectory(DirPath);
			}

			string FileName = Path.GetFileName(FilePath);
			MessageMgr.Instance.EnqueueMsg(FileName + " đang tải ");

			// Resetting this lets GetTotalProgress measure the new file's bytes from zero.
			m_CurRcvBytes = 0;
			m_bDownloading = true;

			// The lookup uses the path exactly as stored, before the query suffix is added, so
			// FilePath must come from m_DlFilesInfo.
			int DlFileInfoIndex = m_DlFilesInfo.FindIndex(a => a.m_FilePath.Equals(SrcFilePath));
			SrcFilePath = FilePath.Trim() + "?time" + m_Rnd.Next(1000000);
			m_CurDLType = DLType.WWW;
			ErrMsg = m_WWWDownloader.DownloadFileAsync(SrcFilePath, NewFilePath, FileName, m_DlFilesInfo[DlFileInfoIndex].m_FileMD5);
			if(string.IsNullOrEmpty(ErrMsg)) {
				m_FinishedCount++;
				return true;
			} else {
				SrcFilePath = FilePath.Trim();
				m_CurDLType = DLType.FTP;
				ErrMsg = m_FtpDownloader.DownloadFile(SrcFilePath, NewFilePath, FileName, m_DlFilesInfo[DlFileInfoIndex].m_FileMD5);
				if(string.IsNullOrEmpty(ErrMsg)) {
					m_FinishedCount++;
					return true;
				} else {
					MessageMgr.Instance.EnqueueMsg(ErrMsg);
					return false;
				}
			}
		}

		private bool IsInsideAppPath(string TargetPath) {
			try {
				string AppPath = ControlMgr.Instance.m_AppPath;
				string BasePath = Path.GetFullPath(string.IsNullOrEmpty(AppPath) ? "." : AppPath);
				// The trailing separator stops a sibling folder such as "App2" from matching a
				// base of "App".
				if(!BasePath.EndsWith(Path.DirectorySeparatorChar.ToString()) && !BasePath.EndsWith(Path.AltDirectorySeparatorChar.ToString())) {
					BasePath += Path.DirectorySeparatorChar;
				}
				string FullPath = Path.GetFullPath(TargetPath);
				return FullPath.StartsWith(BasePath, StringComparison.OrdinalIgnoreCase);
			}
			catch(Exception) {
				return false;
			}
		}

		/// <summary>
		/// Downloads the list in order. m_bDownloading is cleared on both the success and failure
		/// paths.
		/// </summary>
		public bool StartDownloadAllFiles() {
			m_FinishedCount = 0;

			for(int i = 0; i < m_DlFilesInfo.Count; i++) {
				if(!DownloadFile(m_DlFilesInfo[i].m_FilePath)) {
					m_bDownloading = false;
					return false;
				}
			}
			m_bDownloading = false;
			return true;
		}

		/// <summary>
		/// Reports the active downloader's progress for the current file.
		/// </summary>
		public int GetUnitProgress() {
			if (m_CurDLType == DLType.WWW) {
				return m_WWWDownloader.GetDlFileProgress();
			} else if (m_CurDLType == DLType.FTP) {
				return m_FtpDownloader.GetDlFileProgress();
			} else {
				return 0;
			}
		}

		/// <summary>
		/// Adds the bytes received since the last poll to m_TotalRcvBytes, then returns the
		/// finished-file percentage, e.g. 3 of 12 files gives 25.
		/// </summary>
		public int GetTotalProgress() {
			long CurRcvBytes = 0;
			long DetailBytes = 0;

			if (m_CurDLType == DLType.WWW) {
				CurRcvBytes = m_WWWDownloader.GetCurRcvBytes();
			} else if (m_CurDLType == DLType.FTP) {
				CurRcvBytes = m_FtpDownloader.GetCurRcvBytes();
			} else {
				return 0;
			}

			DetailBytes = CurRcvBytes - m_CurRcvBytes;
			m_CurRcvBytes = CurRcvBytes;
			m_TotalRcvBytes += DetailBytes;
			if(m_FinishedCount > 0) {
				return (int)(((float)m_FinishedCount / (float)m_DlFilesInfo.Count) * 100.0f);
			}
			return 0;
		}

		/// <summary>
		/// Returns the bytes polled since the previous call, so each call consumes the amount it
		/// reports.
		/// </summary>
		public long GetDeltaRcvBytes() {
			long RtBytes = m_TotalRcvBytes - m_PreRcvBytes;
			m_PreRcvBytes = m_TotalRcvBytes;
			return RtBytes;
		}

		/// <summary>
		/// Formats progress as finished over total, e.g. "3/12".
		/// </summary>
		public string GetFilesProgressStr() {
			return m_FinishedCount.ToString() + "/" + m_DlFilesInfo.Count.ToString();
		}
	}
}
