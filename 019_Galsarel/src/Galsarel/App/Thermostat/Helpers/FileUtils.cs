/*
 * Implements the app's file storage on Android and registers itself with the Xamarin.Forms
 * DependencyService, which hands it to callers asking for its interfaces. Log methods work in a
 * Chronotermostat folder under the public Documents directory: they prepend an export header, cap
 * the file's size and prune older logs of the same kind. The other methods resolve names against
 * the app's Personal folder, where per-user subfolders hold settings.xml and login.xml.
 * GetSettingsPath and GetLoginPath locate those files so that LoadSettings and DeleteSettings,
 * which take full paths, can act on them. Settings written encrypted by SaveSettings must be read
 * back with LoadSettings, which uses the same password and salt.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Xamarin.Forms;
using Galsarel.App.Thermostat.Helpers;
using Xamarin.Essentials;
using Android.Content;
using Plugin.CurrentActivity;
using System.Text;
using System.Security.Cryptography;
using Galsarel.App.Common;
using System.Linq;

[assembly: Dependency(typeof(Galsarel.App.Thermostat.Helpers.FileUtils))]

namespace Galsarel.App.Thermostat.Helpers
{
    public class FileUtils : ISaveAndLoad, ISaveAndLoadB
    {
        public FileUtils()
        {

        }
        /// <summary>
        /// Returns true once the text is written, trimmed and old logs are pruned. Any exception
        /// along the way is printed to the console and yields false, and changes made before the
        /// failure stay on disk.
        /// </summary>
        public bool SaveTextInDocumentsFolder(string filename, string text, bool deleteOtherFiles = false)
        {
            try
            {
                string debugInfo = string.Empty;
                string deviceVer = string.Empty;
                string pathDoc, timestampYest;
                string debugPrefix = string.Empty;
                FileInfo fi;

                // Gathers the OS, device and app versions and the export time for the header. If
                // this throws, debugInfo falls back to a fixed message and deviceVer may stay
                // empty, which leaves the header's parentheses blank.
                try
                {
                    debugInfo = String.Format("OS: {0} {1} - APP: {2}", Device.OS.ToString(), cAppData.Instance.DeviceVersion, cAppData.Instance.AppVersion);
                    deviceVer = String.Format("{0:G}", DateTime.Now);
                }
                catch (Exception ex)
                {
                    debugInfo = "UNABLE TO RETRIEVE DEVICE AND APP VERSIONS AND EXPORT TIME";
                }


                // The leading blank lines set each export apart from content appended by earlier
                // calls.
                debugPrefix = String.Format("\n\n\n####################### EXPORTED LOG ({0}) #######################\n", deviceVer);

                if (debugInfo != String.Empty)
                {
                    debugPrefix = debugPrefix + debugInfo + "\n";
                }

                text = debugPrefix + text;

                // Logs live in Documents/Chronotermostat on public external storage. Both folder
                // levels are created on demand, so the first export also works on a fresh device.
                pathDoc = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDocuments).Path;

                if (!System.IO.Directory.Exists(pathDoc))
                    System.IO.Directory.CreateDirectory(pathDoc);

                pathDoc = System.IO.Path.Combine(pathDoc, "Chronotermostat");

                if (!System.IO.Directory.Exists(pathDoc))
                    System.IO.Directory.CreateDirectory(pathDoc);

                var completeFileName = System.IO.Path.Combine(pathDoc, filename);

                // Appending keeps the history across exports, and the header before each chunk
                // marks where an export begins.
                if (File.Exists(completeFileName))
                {
                    File.AppendAllText(completeFileName, text);
                }
                else
                {
                    File.WriteAllText(completeFileName, text);
                }

                fi = new FileInfo(completeFileName);

                // Caps the log: above 220000 bytes, only the last 190000 are kept, which leaves
                // headroom before the next trim. For example, a 230000-byte file loses its first
                // 40000 bytes and then its first line, which may have been cut.
                if (fi.Length > 220000)
                {
                    //necessario cancellare primi n caratteri appendendo
                    var bytes = File.ReadAllBytes(completeFileName).TakeLast(190000).ToArray();
                    File.WriteAllBytes(completeFileName, bytes);

                    //cancello prima riga (per eliminare carattere troncato)
                    var lines = File.ReadAllLines(completeFileName).Skip(1).ToArray();

                    // WriteAllLines ends every line, including the last, with the platform
                    // newline.
                    File.WriteAllLines(completeFileName, lines);
                }


                // The file name picks the pruning category, checked in the order LocSrv, then Prt,
                // then general log. LocSrv and Prt are matched case-sensitively in filename, but
                // candidate paths are compared in lower case.
                if (deleteOtherFiles)
                {
                    bool isLocSrvPinger = false;
                    bool isPrinter = false;

                    // Builds yesterday's stamp as yyyy_MM_dd with zero padding. Apart from the
                    // current file, only files of the same category whose path contains this stamp
                    // survive pruning.
                    DateTime dateReference = DateTime.Now.AddDays(-1);

                    timestampYest = dateReference.Year.ToString("0000") + "_" + dateReference.Month.ToString("00") + "_" + dateReference.Day.ToString("00");

                    if (filename.Contains("LocSrv"))
                    {
                        isLocSrvPinger = true;
                    }
                    else if (filename.Contains("Prt"))
                    {
                        isPrinter = true;
                    }

                    // Directory.GetFiles returns full paths, so the category and stamp tests run
                    // on whole paths. The case-insensitive comparison with completeFileName spares
                    // the file just written.
                    List<string> docsFile = new List<string>(Directory.GetFiles(pathDoc));

                    if (isLocSrvPinger)
                    {
                        docsFile.ForEach(x =>
                        {
                            if (x.ToLower() != completeFileName.ToLower() && x.ToLower().Contains("locsrv") && !x.Contains(timestampYest))
                            {
                                // A file that can't be deleted is skipped silently, so the rest of
                                // the cleanup still runs and the method still returns true.
                                try
                                {
                                    System.IO.File.Delete(x);
                                }
                                catch
                                {

                                }
                            }
                        });
                    }
                    else if (isPrinter)
                    {
                        docsFile.ForEach(x =>
                        {
                            if (x.ToLower() != completeFileName.ToLower() && x.ToLower().Contains("prt") && !x.Contains(timestampYest))
                            {
                                try
                                {
                                    System.IO.File.Delete(x);
                                }
                                catch
                                {

                                }
                            }
                        });
                    }
                    else
                    {
                        docsFile.ForEach(x =>
                        {
                            // Names with neither LocSrv nor Prt count as general logs. Only paths
                            // containing generallog are candidates, so other documents in the
                            // folder are left alone.
                            if (x.ToLower() != completeFileName.ToLower() && x.ToLower().Contains("generallog") && !x.Contains(timestampYest))
                            {
                                try
                                {
                                    System.IO.File.Delete(x);
                                }
                                catch
                                {

                                }
                            }
                        });
                    }
                }


                return true;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Exception in SaveTextInDocuments()!!! Message: " + ex.Message);

                return false;
            }
        }

        /// <summary>
        /// Reads a whole log from the folder SaveTextInDocumentsFolder writes to, creating the
        /// folders if absent. It returns false and leaves logContent untouched when the file is
        /// missing or any exception occurs.
        /// </summary>
        public bool LoadTextInDocumentsFolder(string filename, ref string logContent)
        {
            try
            {
                string path = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDocuments).Path;

                if (!System.IO.Directory.Exists(path))
                    System.IO.Directory.CreateDirectory(path);

                path = System.IO.Path.Combine(path, "Chronotermostat");

                if (!System.IO.Directory.Exists(path))
                    System.IO.Directory.CreateDirectory(path);

                string filePath = System.IO.Path.Combine(path, filename);

                if (File.Exists(filePath))
                {
                    logContent = File.ReadAllText(filePath);

                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Exception in LoadTextInDocumentsFolder()!!! Message: " + ex.Message);

                return false;
            }
        }

        /// <summary>
        /// Appends to a file relative to the Personal folder. filename may include subfolders,
        /// which are created first, because AppendAllText creates a missing file but not its
        /// directory.
        /// </summary>
        public void AppendText(string filename, string text)
        {
            var path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal); //Documents
            var filePath = System.IO.Path.Combine(path, filename);

            FileInfo fi = new FileInfo(filePath);
            Directory.CreateDirectory(fi.DirectoryName);

            File.AppendAllText(filePath, text);
        }

        /// <summary>
        /// Same path handling as AppendText, but it replaces any existing content.
        /// </summary>
        public void SaveText(string filename, string text)
        {
            var path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            var filePath = System.IO.Path.Combine(path, filename);

            FileInfo fi = new FileInfo(filePath);
            Directory.CreateDirectory(fi.DirectoryName);

            File.WriteAllText(filePath, text);
        }

        /// <summary>
        /// Returns an empty string for a missing file, so callers can't tell a missing file from an
        /// empty one.
        /// </summary>
        public string LoadText(string filename)
        {
            var path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            var filePath = System.IO.Path.Combine(path, filename);

            if (File.Exists(filePath))
            {
                return File.ReadAllText(filePath);
            }
            else return string.Empty;
        }

        /// <summary>
        /// Encrypts text with Crypto.EncryptAes using a fixed password and a salt made from the
        /// UTF-16 bytes of a fixed string. LoadSettings must use identical values, or the stored
        /// settings can't be read back.
        /// </summary>
        public void SaveSettings(string filename, string text)
        {
            var path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            var filePath = System.IO.Path.Combine(path, filename);
            FileInfo fi = new FileInfo(filePath);
            Directory.CreateDirectory(fi.DirectoryName);
            byte[] salt = Encoding.Unicode.GetBytes("SALT_PLACEHOLDER");
            byte[] encryptedData;

            encryptedData = Crypto.EncryptAes(text, "AES_PASSWORD_PLACEHOLDER", salt);

            //CLEANING OF OBSOLATETE FOLDER
            var usr = from dir in
                                   Directory.EnumerateDirectories(path)
                      where dir.Contains("@") && !dir.ToUpper().Contains(cAppDataLogin.Instance.User.ToUpper())
                      select dir;

            // The query is evaluated here. It selects each directory under the Personal folder
            // whose path contains @ but not the logged-in user's name, ignoring case, and deletes
            // it recursively. cAppDataLogin.Instance.User must be non-null, or ToUpper throws
            // before the settings file is written.
            foreach (string directory in usr)
            {
                // A folder that can't be removed is ignored, so the save still goes ahead.
                try
                {
                    Directory.Delete(directory, true);
                }
                catch (Exception ex)
                {
                }
            }

            // The file holds raw encrypted bytes, not text, so it must be read through
            // LoadSettings.
            File.WriteAllBytes(filePath, encryptedData);
        }

        /// <summary>
        /// Takes a full path, unlike most methods here. It returns true whether or not the file
        /// existed, and false only if deletion throws.
        /// </summary>
        public bool DeleteSettings(string filePath)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
            catch (Exception ex)
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// Takes a full path, such as the one GetSettingsPath returns, and has no error handling. A
        /// missing file or any exception from Crypto.DecryptAes reaches the caller.
        /// </summary>
        public string LoadSettings(string filename)
        {
            byte[] encryptedData = File.ReadAllBytes(filename);
            byte[] salt = Encoding.Unicode.GetBytes("SALT_PLACEHOLDER");

            var r = Crypto.DecryptAes(encryptedData, "AES_PASSWORD_PLACEHOLDER", salt);

            return r;
        }

        /// <summary>
        /// Checks only the exact name under the Personal folder and does not search user
        /// subfolders.
        /// </summary>
        public bool FileExists(string filename)
        {
            var path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            var filePath = System.IO.Path.Combine(path, filename);
            bool e = File.Exists(filePath);
            return e;
        }

        /// <summary>
        /// Looks one level below the Personal folder and returns the first subfolder's settings.xml
        /// in enumeration order, which is not specified. Failing that, it returns settings.xml in
        /// the Personal folder itself. Otherwise, or after an exception, it returns an empty
        /// string.
        /// </summary>
        public string GetSettingsPath()
        {
            string retVal = string.Empty;

            try
            {
                string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

                var users = Directory.EnumerateDirectories(path);

                foreach (string user in users.Where(directory => File.Exists(System.IO.Path.Combine(directory, "settings.xml"))))
                {
                    retVal = System.IO.Path.Combine(user, "settings.xml");
                    break;
                }

                if (string.IsNullOrEmpty(retVal) && File.Exists(System.IO.Path.Combine(path, "settings.xml")))
                    retVal = System.IO.Path.Combine(path, "settings.xml");
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Exception in GetSettingsPath()!!! Message: " + ex.Message);
            }

            return retVal;
        }

        /// <summary>
        /// Same search as GetSettingsPath, applied to login.xml.
        /// </summary>
        public string GetLoginPath()
        {
            string retVal = string.Empty;

            try
            {
                string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

                var users = Directory.EnumerateDirectories(path);

                foreach (string user in users.Where(directory => File.Exists(System.IO.Path.Combine(directory, "login.xml"))))
                {
                    retVal = System.IO.Path.Combine(user, "login.xml");
                    break;
                }

                if (string.IsNullOrEmpty(retVal) && File.Exists(System.IO.Path.Combine(path, "login.xml")))
                    retVal = System.IO.Path.Combine(path, "login.xml");
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Exception in GetLoginPath()!!! Message: " + ex.Message);
            }

            return retVal;
        }

        /// <summary>
        /// Deletes a file relative to the Personal folder. Exceptions other than
        /// FileNotFoundException, such as a missing directory or an access error, reach the caller.
        /// </summary>
        public bool DeleteFile(string filename)
        {
            var path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            var filePath = System.IO.Path.Combine(path, filename);

            try
            {
                File.Delete(filePath);
            }
            catch (FileNotFoundException)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Creates the folder and any missing parents under the Personal folder, then throws if the
        /// folder still doesn't exist. Calling it for an existing folder is harmless.
        /// </summary>
        public void CreateFolder(string folder)
        {
            var path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            var newPath = System.IO.Path.Combine(path, folder);

            System.IO.Directory.CreateDirectory(newPath);

            bool exists = System.IO.Directory.Exists(newPath);
            if (!exists) throw new Exception("Folder not created:" + newPath);
        }


        public bool FolderExists(string folder)
        {
            var path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            var newPath = System.IO.Path.Combine(path, folder);

            return System.IO.Directory.Exists(newPath);
        }


    }
}
