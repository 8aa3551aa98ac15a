// Stand-in for Xam.Plugin.Media (not served here): the phone's camera. A shot copies the picture
// file named by SEALCHECK_CAMERA into the app's folder; with none set there is no picture, as
// when the user cancels the shot.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }
    }

    public class MediaFile
    {
        readonly Func<Stream> streamGetter;

        public MediaFile(string path, Func<Stream> streamGetter)
        {
            Path = path;
            this.streamGetter = streamGetter;
        }

        public string Path { get; }

        public Stream GetStream()
        {
            return streamGetter();
        }
    }

    public interface IMedia
    {
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new Camera();

        class Camera : IMedia
        {
            public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
            {
                string picture = Environment.GetEnvironmentVariable("SEALCHECK_CAMERA");
                if (string.IsNullOrEmpty(picture))
                    return Task.FromResult<MediaFile>(null);
                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), options.Directory ?? "");
                Directory.CreateDirectory(folder);
                string path = Path.Combine(folder, "IMG_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fffffff") + Path.GetExtension(picture));
                File.Copy(picture, path);
                return Task.FromResult(new MediaFile(path, () => File.OpenRead(path)));
            }
        }
    }
}
