// Stand-in for the Xam.Plugin.Media package, which no registry here serves. Only the members the
// app calls. The camera is the phone's: the stand-in phone names the image file that the next
// photo is (its `camera FILE` command); while it has named none, there is no camera.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static MediaImplementation Current { get; } = new MediaImplementation();
    }

    public class MediaImplementation
    {
        /// <summary>Set by the phone: the image file the camera takes, or null for no camera.</summary>
        public string CameraImage { get; set; }

        public bool IsCameraAvailable => CameraImage != null && File.Exists(CameraImage);

        public bool IsTakePhotoSupported => true;

        public Task<bool> Initialize() => Task.FromResult(true);

        /// <summary>Stores the camera's image as a new file, options.Directory/options.Name or, where that is
        /// taken, a numbered name beside it (never over an existing photo), and returns it; null without a camera.</summary>
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            if (!IsCameraAvailable)
                return Task.FromResult<MediaFile>(null);
            string folder = Path.Combine(Path.GetTempPath(), options.Directory ?? "");
            Directory.CreateDirectory(folder);
            string name = options.Name ?? Guid.NewGuid() + ".jpg";
            string path = Path.Combine(folder, name);
            for (int i = 1; File.Exists(path); i++)
                path = Path.Combine(folder, Path.GetFileNameWithoutExtension(name) + "_" + i + Path.GetExtension(name));
            File.Copy(CameraImage, path);
            return Task.FromResult(new MediaFile(path));
        }
    }
}

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize
    {
        Small,
    }

    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
        public PhotoSize PhotoSize { get; set; }
        public int CompressionQuality { get; set; }
    }

    public class MediaFile : IDisposable
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Stream GetStream()
        {
            if (disposed)
                throw new ObjectDisposedException(nameof(MediaFile));
            return File.OpenRead(Path);
        }

        public void Dispose() => disposed = true;

        bool disposed;
    }
}
