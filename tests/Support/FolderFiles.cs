using System;
using System.IO;
using System.Linq;
using Galsarel.App.Common;

namespace Galsarel.Tests
{
    // The platform's file service (019 FileUtils) for tests while the Android head is not in the build:
    // the files live in the test's app folder.
    public class FolderFiles : ISaveAndLoad
    {
        static string Full(string name) => Path.Combine(Environment.GetEnvironmentVariable("GALSAREL_APP_DIR"), name);
        static string Find(string name) => Directory.EnumerateFiles(Full(""), name, SearchOption.AllDirectories).FirstOrDefault() ?? "";

        public void SaveText(string filename, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Full(filename)));
            File.WriteAllText(Full(filename), text);
        }

        public void AppendText(string filename, string text) => File.AppendAllText(Full(filename), text);
        public bool SaveTextInDocumentsFolder(string filename, string text, bool deleteOtherFiles) { SaveText(Path.Combine("Documents", filename), text); return true; }
        public bool LoadTextInDocumentsFolder(string filename, ref string logContent) { logContent = LoadText(Path.Combine("Documents", filename)); return true; }
        public string LoadText(string filename) => File.Exists(Full(filename)) ? File.ReadAllText(Full(filename)) : string.Empty;
        public bool FileExists(string filename) => File.Exists(Full(filename));
        public void CreateFolder(string folder) => Directory.CreateDirectory(Full(folder));
        public bool FolderExists(string folder) => Directory.Exists(Full(folder));
        public bool DeleteFile(string filename) { File.Delete(Full(filename)); return true; }
        public void SaveSettings(string filename, string text) => SaveText(filename, text);
        public string LoadSettings(string filename) => File.ReadAllText(Full(filename));
        public bool DeleteSettings(string filename) { File.Delete(Full(filename)); return true; }
        public string GetSettingsPath() => Find("settings.xml");
        public string GetLoginPath() => Find("login.xml");
    }
}
