using System;
using System.Collections.Generic;
using System.IO;

namespace AlleMex {
	/// <summary>
	/// update/check.ini lists one version name a line; each names its file list ftp/name on the mirror.
	/// The versions that the mirror lists and the installed check.ini does not are the update.
	/// </summary>
	public class VerCheckMgr {
		public List<string> m_AllUpdateVer = new List<string>();

		public CheckResult VerCheck(string UpdateData) {
			string LocalPath = ControlMgr.Instance.m_AppPath + "update/check.ini";

			m_AllUpdateVer.Clear();
			if(!File.Exists(LocalPath)) {
				return CheckResult.FileNotFound;
			}

			List<string> LocalVers = ReadVers(File.ReadAllText(LocalPath));
			foreach(string Ver in ReadVers(UpdateData)) {
				if(!LocalVers.Contains(Ver)) {
					m_AllUpdateVer.Add(Ver);
				}
			}
			return m_AllUpdateVer.Count > 0 ? CheckResult.Update : CheckResult.Pass;
		}

		private List<string> ReadVers(string Data) {
			List<string> Vers = new List<string>();

			foreach(string Line in Data.Split(new char[] { '\n' })) {
				if(!string.IsNullOrEmpty(Line.Trim())) {
					Vers.Add(Line.Trim());
				}
			}
			return Vers;
		}
	}
}
