/*
 * File access for the engine: existence checks, whole-file text or octet reads, reads from an
 * opened stream at an offset, directory search and a nav mesh wrapper; OpenFile and CloseFile pair
 * up around stream reads.
 */
using System.IO;

namespace OBBENOR
{
	public interface IFileReader
	{
		bool IsFileExists(string path);

		string ReadFile(string strPath);
		bool ReadOctetsFile(string strFilePath, COctetsStream roOctetsStream);

		FileStream OpenFile(string strFilePath);
		int ReadFile(FileStream oFile, int nOffset, byte[] aBuf, int nFrom, int nLen);
		void CloseFile(FileStream oFile);

		string[] GetDirectories(string path, string searchPattern);

		NavWrapBase GetUnityNavMeshWrap();
	};
}
