// Stand-in for Mono.Android's Android.OS.Environment: the shared storage's public folders, here in
// the app's folder of the run (HeadlessPlatform.AppDirectory), under "storage".
using System.IO;
using Xamarin.Forms.Platform.Android;

namespace Android.OS
{
    public static class Environment
    {
        public static string DirectoryDocuments => "Documents";

        public static string DirectoryDownloads => "Download";

        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
            => new Java.IO.File(Directory.CreateDirectory(Path.Combine(HeadlessPlatform.AppDirectory, "storage", type)).FullName);
    }
}
