/*
 * Shared launcher state and workflow behind a singleton that is created on first use. RunUpdate
 * deletes old login files and checks the launcher's own executable against the mirror. It then
 * runs DownloadUpdateFiles on a worker thread, which compares versions, downloads files and sets
 * flags that the UI timer reads. Login flows end in WriteLoginInfo: it builds a login string from
 * the version, server and login types, writes it to a tempcommand file for Classic or Editor runs,
 * and calls GameStart to launch the game or just close. Outcomes that end the launcher go through
 * Program.m_AlleMex.CloseUpdate.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Diagnostics;

namespace AlleMex {

	public class ControlMgr {
		SrvType m_SrvType;
		VerType m_VerType;
		/// <summary>
		/// Beta by default, so a run with no start-type argument checks for updates.
		/// </summary>
		StartType m_StartType = StartType.Beta;
		LoginType m_LoginType;

		public string m_AppPath = string.Empty;
		public string m_MoloData = string.Empty;
		public WebMgr m_WebMgr;
		public string m_GameExeFileName = string.Empty;
		public FileDlMgr m_FileDLMgr;
		public VerCheckMgr m_VerCheckMgr;
		public int m_CurCount = 0;
		public int m_TotalCount = 0;
		public bool m_bUseDX9 = false;
		public bool m_CheckSceneMD5 = false;
		public bool m_ExtractClassic = false;
		/// <summary>
		/// Replaced by SetIPCountry on Load; an empty code is left out of the HD login string.
		/// </summary>
		public string m_CountryCode = "TW";
		public int m_CurMoloIndex = 1;
		public bool m_bClassicVisible = false;
		/// <summary>
		/// Written by the update worker and polled by the UI timer, together with
		/// m_UpdateFilesFinished below.
		/// </summary>
		public bool m_FileDownloading = false;
		public bool m_UpdateFilesFinished = false;
		public bool m_bOldOS = false;

		public CheckResult m_ChkResult;

		private string m_LoginInfo = string.Empty;
		private Thread m_Thread;
		private static ControlMgr m_CtrlMgr;

		public ControlMgr() {
			m_AppPath = AppDomain.CurrentDomain.BaseDirectory;
			m_WebMgr = new WebMgr();
			m_VerCheckMgr = new VerCheckMgr();
			m_ExtractClassic = false;
			m_UpdateFilesFinished = false;
		}
		
		/// <summary>
		/// The constructor records BaseDirectory as m_AppPath.
		/// </summary>
		public static ControlMgr Instance {
			get {
				if(m_CtrlMgr == null) {
					m_CtrlMgr = new ControlMgr();
				}
				return m_CtrlMgr; 
			}
		}

		public void SetSrvType(SrvType SelectType) {
			m_SrvType = SelectType;
		}

		public void SetVerType(VerType SelectType) {
			m_VerType = SelectType;
		}

		public void SetLoginType(LoginType SelectType) {
			m_LoginType = SelectType;
		}

		public void SetStartType(StartType SelectType) {
			m_StartType = SelectType;
		}
		
		public SrvType GetSrvType() {
			return m_SrvType;
		}

		public VerType GetVerType() {
			return m_VerType;
		}

		public StartType GetStartType() {
			return m_StartType;
		}

		public LoginType GetLoginType() {
			return m_LoginType;
		}

		/// <summary>
		/// Caches the country in HKLM as "yyyyMMdd,code". A stored stamp equal to today's date
		/// reuses its code: a value with today's stamp and VN gives VN. Any other stamp, or an
		/// empty stored code, triggers a web lookup. The value is then rewritten with today's stamp
		/// and whatever code resulted.
		/// </summary>
		public void SetIPCountry() {
			string KeyName = "Country";
			string RegPath = "SOFTWARE\\MCORP";
			string CurDate = DateTime.Now.ToString("yyyyMMdd");
			Microsoft.Win32.RegistryKey MLib;
			string Country;

			// Opened writable because the value is rewritten at the end; the key is created when
			// missing.
			MLib = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(RegPath, true);
			if(MLib == null) {
				MLib = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(RegPath);
			}
			Country = (string)MLib.GetValue(KeyName, string.Empty);
			if (string.IsNullOrEmpty(Country)) {
				m_CountryCode = string.Empty;
			}
			else {
				string[] DateCountry = Country.Split(new char[] { ',' });

				if(DateCountry[0].Equals(CurDate)) {
					m_CountryCode = DateCountry[1];
				} else {
					m_CountryCode = string.Empty;
				}
			}
			if(string.IsNullOrEmpty(m_CountryCode)) {
				m_CountryCode = GetUserCountryByWeb();
			}
			MLib.SetValue(KeyName, CurDate + "," + m_CountryCode);
			MLib.Close();
		}
		/// <summary>
		/// Beta and IR runs check for updates. Any other start type marks the update finished and
		/// passed at once, so the UI timer enables the start button on its next tick.
		/// </summary>
		public void RunUpdate() {
			m_FileDLMgr = new FileDlMgr();
			DelTempFiles();
			if(m_StartType == StartType.Beta || m_StartType == StartType.IR) {
				CheckDownloadNewAlleMexFile();
				m_Thread = new Thread(new ThreadStart(DownloadUpdateFiles));
				m_Thread.Start();
			}
			else {
				m_UpdateFilesFinished = true;
				Instance.m_ChkResult = CheckResult.Pass;
			}
		}

		public void Destroy() {
			try {
				if(m_Thread != null) {
					m_Thread.Abort();
				}
			}
			catch(Exception e) {
				Console.WriteLine(e.Message);
				Environment.Exit(Environment.ExitCode);
			}
		}

		public class IpInfo {
			public string Ip { get; set; }
			public string Hostname { get; set; }
			public string City { get; set; }
			public string Region { get; set; }
			public string Country { get; set; }
			public string Loc { get; set; }
			public string Org { get; set; }
			public string Postal { get; set; }
		}

		/// <summary>
		/// Normalizes one line of the geo JSON: removes all quotes and all spaces, then one
		/// trailing comma. For example, a line holding "country": "VN", becomes country:VN, which
		/// splits on ':' into key and value. After the loop i equals the length, so i-- points at
		/// the last character, or -1 for an empty string.
		/// </summary>
		private string DecodeStringFormat(string SrcStr) {
			string RtStr = string.Empty;

			if(!string.IsNullOrEmpty(SrcStr)) {
				RtStr = SrcStr.Replace("\"", string.Empty);

				int i = 0;
				for(; i < RtStr.Length; ) {
					if(RtStr[i] == ' ') {
						RtStr = RtStr.Remove(i, 1);
					} else {
						i++;
					}
				}

				i--;
				if(i >= 0 && RtStr[i] == ',') {
					RtStr = RtStr.Remove(i);
				}
			}

			return RtStr;
		}

		private string GetUserCountryByWeb() {
			IpInfo info = new IpInfo();

			try {
				WebResult IpData = m_WebMgr.Get("http://ipinfo.io/geo", 5000);
				if(!string.IsNullOrEmpty(IpData.Error)) {
					return string.Empty;
				}

				// Removing the braces and splitting on a newline followed by a space leaves one
				// key-value line per element.
				string[] IpPage = IpData.Success.Replace("{", string.Empty).Replace("}", string.Empty).Split(new string[] { "\n ", "\\" }, StringSplitOptions.None);

				for(int i = 0, j = IpPage.Length; i < j; i++) {
					string[] Fields = DecodeStringFormat(IpPage[i]).Split(new string[] { ":" }, StringSplitOptions.None);

					// Lines without a known key fall through to default; a value that contains ':'
					// keeps only the part before it.
					switch(Fields[0]) {
                    		case "ip":	info.Ip = Fields[1]; break;
							case "city":	info.City = Fields[1]; break;
							case "region":	info.Region = Fields[1]; break;
							case "country":	info.Country = Fields[1]; break;
							case "loc":	info.Loc = Fields[1]; break;
                    		default:
                        		break;
					}
				}
			}
			catch(Exception) {
				// Any network or parse exception yields an empty code, which SetIPCountry then
				// stores.
				info.Country = string.Empty;
			}
			return info.Country;
		}

		private string GetUserCountryByIP(string IP) {
			IpInfo info = new IpInfo();

			try {
				string IpData = new System.Net.WebClient().DownloadString("http://ipinfo.io/" + IP);
				string[] IpPage = IpData.Replace("{",string.Empty).Replace("}", string.Empty).Split(new string[] { "\n ", "\\" }, StringSplitOptions.None);

				for(int i = 0, j = IpPage.Length; i < j; i++) {
					string[] Fields = DecodeStringFormat(IpPage[i]).Split(new string[] { ":" }, StringSplitOptions.None);

					switch(Fields[0]) {
                    		case "ip":		info.Ip = Fields[1]; break;
							case "hostname":info.Hostname = Fields[1]; break;
							case "city":	info.City = Fields[1]; break;
							case "region":	info.Region = Fields[1]; break;
							case "country":	info.Country = Fields[1]; break;
							case "loc":		info.Loc = Fields[1]; break;
							case "org":		info.Org = Fields[1]; break;
                    	default:
                        	break;
					}
				}
			}
			catch(Exception) {
				info.Country = string.Empty;
			}
			return info.Country;
		}

		/// <summary>
		/// Self-update check. The local BelveDor.exe hashes to uppercase hex MD5, which must equal
		/// the text of BelveDorMD5.txt exactly. On any difference, the mirror's copy is saved as
		/// BelveDor.ds. Failures, including a missing local file, are only written to the console.
		/// </summary>
		private void CheckDownloadNewAlleMexFile() {
			try {
				string UpdateMd5 = FileMgr.GetFileMD5(m_AppPath + "BelveDor.exe");
				string DownloadUpdateMd5 = m_FileDLMgr.DownloadData("BelveDorMD5.txt");

				if(!UpdateMd5.Equals(DownloadUpdateMd5)) {
					m_FileDLMgr.DownloadFile("BelveDor.exe", m_AppPath + "BelveDor.ds", DownloadUpdateMd5);
				}
			}
			catch(Exception e) {
				Console.WriteLine(e.Message);
			}
		}

		private void DelTempFiles() {
			string path = string.Empty;

			// i = 0 maps to "tempcommand" with no suffix; 1 to 5 map to tempcommand1 to
			// tempcommand5.
			for(int i = 0; i < 6; i++) {
				path = string.Format(m_AppPath + "tempcommand{0}", i == 0 ? string.Empty : i.ToString());
				if(File.Exists(path)) {
					File.Delete(path);
				}
			}
		}

		/// <summary>
		/// Runs on the worker thread. An empty reply for the mirror's update/check.ini closes the
		/// launcher with a failure message, and so does a missing local check.ini. A Pass result
		/// sets the finished flag at once.
		/// </summary>
		private void DownloadUpdateFiles() {
			string UpdateData = m_FileDLMgr.DownloadData("update/check.ini");

			if (string.IsNullOrEmpty(UpdateData)) {
				Program.m_AlleMex.CloseUpdate(UpdateResult.Fail, "Không thể kết nối phiên bản tệp kiểm tra  tải xuống!");
				return;
			}
			MessageMgr.Instance.EnqueueMsg("Bắt đầu kiểm tra, cần cập nhật tệp...");
			m_ChkResult = m_VerCheckMgr.VerCheck(UpdateData);

			if (m_ChkResult == CheckResult.Pass) {
				m_UpdateFilesFinished = true;
				return;
			}
			if (m_ChkResult == CheckResult.FileNotFound) {
				Program.m_AlleMex.CloseUpdate(UpdateResult.Fail, "Phiên bản tệp kiểm tra đã bị mất! Vui lòng cài đặt lại Vua Trò Chơi Online");
				return;
			}

			if (m_ChkResult == CheckResult.Update) {
				CheckUpdateProcExist();
				if (!m_FileDLMgr.GetDlFilesInfoData(ref m_VerCheckMgr.m_AllUpdateVer)) {
					Program.m_AlleMex.CloseUpdate(UpdateResult.Fail, "Không thể kết nối danh sách tệp tải xuống!");
					return;
				}

				// Set before downloading so the UI timer starts filling the progress bars.
				m_FileDownloading = true;
				// Only a successful download marks the update finished. It also replaces the local
				// check.ini with the mirror's copy, so the next VerCheck passes. Otherwise the
				// start button stays disabled.
				if (m_FileDLMgr.StartDownloadAllFiles()) {
					m_UpdateFilesFinished = true;
					File.WriteAllText(Instance.m_AppPath + "update/check.ini", UpdateData);
					string interruptPath = Instance.m_AppPath + "update/Interrupt.ini";
					if (File.Exists(interruptPath)) {
						File.Delete(interruptPath);
					}
				}
			}
		}

		/// <summary>
		/// Keeps the update from running while the game is open. A process with the game's window
		/// title leads to a failure close. Then the first MELREMEX process is killed, and the
		/// process list is polled once a second. After ten waits, the launcher is closed with a
		/// failure message.
		/// </summary>
		private void CheckUpdateProcExist() {
			Process[] processes = Process.GetProcesses();
			int i = 0;

			foreach (Process Item in processes) {
				if(Item.MainWindowTitle.Equals("Vua Trò Chơi Online")) {
					Program.m_AlleMex.CloseUpdate(UpdateResult.Fail, "Vui lòng đóng Vua Trò Chơi Online đang hoạt động, nếu không sẽ không thể cập nhật!");
				}
			}

			//check melremex.exe
			bool bFind = false;
			foreach (Process Item in Process.GetProcesses()) {
				if (Item.ProcessName.Equals("MELREMEX")) {
					Item.Kill();
					bFind = true;
					break;
				}
			}

			if(bFind) {
				bool bWaiting = true;
				while(bWaiting) {
					bWaiting = false;
					foreach(Process item in Process.GetProcesses()) {
						if(item.ProcessName.Equals("MELREMEX") && item.HasExited == false) {
							i++;
							if(i > 10) {
								Program.m_AlleMex.CloseUpdate(UpdateResult.Fail, "Vui lòng đóng Vua Trò Chơi Online đang hoạt động, nếu không sẽ không thể cập nhật!");
							} else {
								Thread.Sleep(1000);
								bWaiting = true;
								break;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Forces a Normal start with the Molo login type, so GameStart launches the game even if
		/// the run began as Editor.
		/// </summary>
		public void LoginByMolo() {
			m_StartType = StartType.Normal;
			m_LoginType = LoginType.Molo;
			WriteLoginInfo(m_MoloData);
		}

		/// <summary>
		/// Builds the login payload for the current version and login type; an unlisted login type
		/// or version returns without writing or starting anything.
		/// </summary>
		public void WriteLoginInfo(string Info) {
			string LoginInfo = string.Empty;
			string CommandFile = string.Empty;
			string LoginFilePath = string.Empty;

			m_LoginInfo = string.Empty;

			switch(m_VerType) {
				case VerType.Classic:
				{
					LoginFilePath = m_AppPath + "RentetiaGameClassic/classic/";
					switch(m_LoginType) {
						case LoginType.FB: CommandFile = "tempcommand1"; break;
						case LoginType.Molo: CommandFile = "tempcommand"; break;
						case LoginType.Guest: CommandFile = "tempcommand2"; break;
						case LoginType.MoloWeb: CommandFile = "tempcommand4"; break;
						case LoginType.OldAccount: CommandFile = "tempcommand3"; break;
						default:
							return;
					}
					LoginFilePath += CommandFile;
					LoginInfo = Info;
					if(m_LoginType == LoginType.Molo || m_LoginType == LoginType.OldAccount) {
						// For Classic, Molo and OldAccount data turn colons into spaces, so acc:pw
						// becomes acc pw.
						LoginInfo = Info.Replace(":", " ");
					}
					break;
				}
				case VerType.HD:
				{
					// HD fields are joined with the ASCII group separator, char 29: server,
					// login-type name, data and, when known, country. For example: TW_SERVER,
					// Guest, Guest, VN.
					char Split = Convert.ToChar(29);

					LoginFilePath = m_AppPath;
					LoginInfo = m_SrvType.ToString();
					LoginInfo += Split;

					switch(m_LoginType) {
						case LoginType.FB: 
							LoginInfo += "FB"; 
							CommandFile = "tempcommand1"; 
							break;
						case LoginType.Molo: 
							LoginInfo += "Molo"; 
							CommandFile = "tempcommand"; 
							break;
						case LoginType.Guest: 
							LoginInfo += "Guest"; 
							CommandFile = "tempcommand2"; 
							break;
						case LoginType.MoloWeb:  
							LoginInfo += "MoloWeb"; 
							CommandFile = "tempcommand4"; 
							break;
						case LoginType.Instant:  
							LoginInfo += "Instant"; 
							CommandFile = "tempcommand5"; 
							break;
						case LoginType.OldAccount: 
							LoginInfo += "OldAccount"; 
							CommandFile = "tempcommand3"; 
							break;
						case LoginType.Google: 
							LoginInfo += "Google"; 
							CommandFile = "tempcommand6";
							break;
						default:
							return;
					}

					LoginInfo += Split;

					if(m_LoginType == LoginType.Google && m_StartType != StartType.Editor) {
						// Outside Editor runs, Google data needs at least 900 characters, since a
						// space is inserted at index 900.
						LoginInfo += Info.Insert(900, " ");
					} else {
						LoginInfo += Info;
					}

					if (!string.IsNullOrEmpty(Instance.m_CountryCode)) {
						LoginInfo += Split;
						LoginInfo += Instance.m_CountryCode;
					}

					LoginFilePath += CommandFile;

					// Only the HD path stores the payload for GameStart; for Classic it stays
					// empty, and GameStart passes no arguments.
					m_LoginInfo = LoginInfo;
					break;
				}
				default:
				{
					return;
				}
			}

			// Files are written only for Classic or Editor runs; an HD non-Editor run passes the
			// payload as process arguments instead.
			if((m_VerType == VerType.Classic) || 
			    m_StartType == StartType.Editor) {
				File.WriteAllText(LoginFilePath, LoginInfo);
				if(!File.Exists(LoginFilePath)) {
					return;
				}
			}
			GameStart();
		}

		/// <summary>
		/// Editor closes with success and no launch; Beta, IR and Normal launch; any other start
		/// type returns and leaves the window open.
		/// </summary>
		private void GameStart() {
			string GameExePath = string.Empty;

			if(m_StartType == StartType.Editor) {
				Program.m_AlleMex.CloseUpdate(UpdateResult.Success, string.Empty);
				return;
			} else if(m_StartType == StartType.Beta || m_StartType == StartType.IR || m_StartType == StartType.Normal) {
				GameExePath = m_AppPath;
			} else {
				return;
			}

			switch(m_VerType) {
				case VerType.Classic: GameExePath += "RentetiaGameClassic/classic/run/"; break;
				case VerType.HD: break;
				default:
					return;
			}

			GameExePath += m_GameExeFileName;

			if(File.Exists(GameExePath)) {
				Process gameproc;

				// HD passes the login payload plus a Direct3D switch chosen by m_bUseDX9; Classic
				// starts with no arguments.
				if(m_VerType == VerType.HD) {
					if(m_bUseDX9) {
						gameproc = Process.Start(GameExePath, m_LoginInfo + " -force-d3d9");
					} else {
						gameproc = Process.Start(GameExePath, m_LoginInfo + " -force-d3d11");
					}
				} else {
					gameproc = Process.Start(GameExePath);
				}

				if (gameproc != null) {
					// The game's process id goes to BelveDorID.log in the base directory, not in
					// m_AppPath.
					File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "/BelveDorID.log", gameproc.Id.ToString());
				}

				Program.m_AlleMex.CloseUpdate(UpdateResult.Success, string.Empty);
			} else {
				Program.m_AlleMex.CloseUpdate(UpdateResult.Fail, "Tệp bị mất" + m_GameExeFileName);
			}
		}
	}
}
