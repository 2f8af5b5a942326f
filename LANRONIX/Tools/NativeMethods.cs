/*
 * Looks up the system folders the program keeps its data in. Mono reports no shared documents
 * folder on Unix, so the user's documents folder stands in for it there.
 */
using System;

namespace LANRONIX.Tools
{
	static class NativeMethods
	{
		public enum SpecialFolders
		{
			CommonDocuments
		}

		public static string GetSpecialFolder(SpecialFolders folder)
		{
			string path = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
			return path.Length > 0 ? path : Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
		}
	}
}
