/*
 * Declares the platform file storage used by shared code. It covers writing, appending and loading
 * text, saving and loading in the documents folder, file and folder checks, and separate settings
 * files with their path and a login path.
 */
namespace Galsarel.App.Common
{
    public interface ISaveAndLoad
    {
        void SaveText(string filename, string text);

        void AppendText(string filename, string text);

        bool SaveTextInDocumentsFolder(string filename, string text, bool deleteOtherFiles);

        /// <summary>
        /// Reports success as the result and hands the loaded text back through logContent.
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

        string GetLoginPath();
    }
}
