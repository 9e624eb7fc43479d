/*
 * Hashes a file's contents with MD5 and returns 32 uppercase hex characters without dashes; a
 * missing file throws from File.OpenRead.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace AlleMex {
	public static class FileMgr {
		public static string GetFileMD5(string FilePath) {
			using(MD5 Md5 = MD5.Create())
			using(FileStream FileS = File.OpenRead(FilePath)) {
				return BitConverter.ToString(Md5.ComputeHash(FileS)).Replace("-", string.Empty);
			}
		}
	}
}
