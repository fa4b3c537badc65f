// Replacement for Windows.Storage (the app's local folder, its folders and files) over System.IO: the local folder
// is a folder named after the app under the user's local application data.
using System;
using System.IO;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.Foundation;
using Windows.Storage.Streams;
using IOPath = System.IO.Path;

namespace Windows.Storage
{
    public enum CreationCollisionOption
    {
        OpenIfExists = 3
    }

    public enum FileAccessMode
    {
        ReadWrite = 1
    }

    public sealed class ApplicationData
    {
        public static ApplicationData Current { get; } = new ApplicationData();

        public StorageFolder LocalFolder { get; } = new StorageFolder(IOPath.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Package.Current.Id.FamilyName));
    }

    public sealed class StorageFolder
    {
        internal StorageFolder(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public IAsyncOperation<StorageFolder> CreateFolderAsync(string desiredName, CreationCollisionOption options) =>
            Task.Run(() => new StorageFolder(Directory.CreateDirectory(IOPath.Combine(Path, desiredName)).FullName)).AsAsyncOperation();

        public IAsyncOperation<StorageFile> CreateFileAsync(string desiredName, CreationCollisionOption options)
        {
            return Task.Run(() =>
            {
                // This stub also recreates the folder when it is missing, where Windows fails
                // because the folder no longer exists.
                var path = IOPath.Combine(Directory.CreateDirectory(Path).FullName, desiredName);
                File.Open(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite).Dispose();
                return new StorageFile(path);
            }).AsAsyncOperation();
        }
    }

    public sealed class StorageFile
    {
        internal StorageFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public IAsyncOperation<IRandomAccessStream> OpenAsync(FileAccessMode accessMode) =>
            Task.Run(() => (IRandomAccessStream)new StreamAdapter(new FileStream(Path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))).AsAsyncOperation();
    }
}
