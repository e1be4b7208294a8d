/*
 * Contract for platform file access: writing, appending, loading and deleting text files, checking
 * and creating folders, and keeping settings files at a platform-chosen settings path.
 */
namespace Galsarel.App.Common
{
    public interface ISaveAndLoadB
    {
        void SaveText(string filename, string text);
        void AppendText(string filename, string text);
        bool SaveTextInDocumentsFolder(string filename, string text, bool deleteOtherFiles);
        /// <summary>
        /// Returns success as a bool and hands the loaded text back through the ref argument, so
        /// the caller passes in its own string to be overwritten.
        /// </summary>
        bool LoadTextInDocumentsFolder(string filename, ref string logContent);
        string LoadText(string filename);
        bool FileExists(string filename);
        void CreateFolder(string folder);
        bool FolderExists(string folder);

        bool DeleteFile(string filename);

        void SaveSettings(string filename, string text);
        string LoadSettings(string filename);
        bool DeleteSettings(string filename);
        string GetSettingsPath();


    }
}
