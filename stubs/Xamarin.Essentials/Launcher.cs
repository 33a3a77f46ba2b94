// The stand-in phone's own build of Xamarin.Essentials (assembly Xamarin.Essentials 1.0.0.0, like
// the package's). The app compiles against the served package, whose portable build throws
// NotImplementedInReferenceAssemblyException; the phone's output carries this build instead.
// Only what the app calls: Launcher.OpenAsync(OpenFileRequest). The phone "opens" a file by
// printing it: OPEN <path> (<n> bytes).
using System;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static Task OpenAsync(OpenFileRequest request)
        {
            string path = request.File.FullPath;
            Console.WriteLine($"OPEN {path} ({new FileInfo(path).Length} bytes)");
            return Task.CompletedTask;
        }
    }

    public class OpenFileRequest
    {
        public ReadOnlyFile File { get; set; }
    }

    public class ReadOnlyFile
    {
        public ReadOnlyFile(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
    }
}
