/*
 * One queue item: the file's full path, its name taken from that path, and the Teams flag for the
 * upload.
 */
using System.IO;

namespace Velretra.MireZo.Model.Upload
{
    public class FileUploadable : IUploadable
    {
        public string FilePath { get; }
        public string FileName => Path.GetFileName(FilePath);
        public bool IsTeams { get; }

        public FileUploadable(string filePath, bool isTeams)
        {
            FilePath = filePath;
            IsTeams = isTeams;
        }
    }
}
