using System.IO;

namespace Common
{
    public static class GetFileSize
    {
        /// <summary>
        /// 目录及其子目录下所有文件的字节数
        /// </summary>
        public static long GetDirectorySpace(string dirPath)
        {
            long size = 0;
            foreach (FileInfo file in new DirectoryInfo(dirPath).GetFiles("*", SearchOption.AllDirectories))
            {
                size += file.Length;
            }
            return size;
        }
    }
}
