// Stand-in for EasyStorage, the third-party XNA save-device library (not served on NuGet): a small working
// replacement with one device, the user's local application data folder (e.g. ~/.local/share), where each
// container is a folder and each file a file in it.
using System;
using System.IO;
using Microsoft.Xna.Framework;

namespace EasyStorage
{
    public enum Language
    {
        English
    }

    public static class EasyStorageSettings
    {
        /// <summary>The stand-in shows no prompts, so there is nothing to translate.</summary>
        public static void SetSupportedLanguages(params Language[] languages)
        {
        }
    }

    public delegate void FileAction(Stream stream);

    public enum SaveDeviceEventResponse
    {
        Nothing
    }

    public class SaveDeviceEventArgs : EventArgs
    {
        public SaveDeviceEventResponse Response { get; set; }
    }

    public abstract class SaveDevice : IGameComponent, IUpdateable
    {
        static readonly object FileLock = new object();

        bool _prompted;

        public bool IsReady { get; private set; }

        public event EventHandler DeviceSelected;

        /// <summary>Never raised: the one device is always taken.</summary>
        public event EventHandler<SaveDeviceEventArgs> DeviceSelectorCanceled { add { } remove { } }

        /// <summary>Never raised: the folder does not go away.</summary>
        public event EventHandler<SaveDeviceEventArgs> DeviceDisconnected { add { } remove { } }

        /// <summary>Selects the one device on the next Update, which raises DeviceSelected.</summary>
        public void PromptForDevice() => _prompted = true;

        public void Initialize() { }

        public bool Enabled => true;

        public int UpdateOrder => 0;

        public event EventHandler<EventArgs> EnabledChanged { add { } remove { } }

        public event EventHandler<EventArgs> UpdateOrderChanged { add { } remove { } }

        public void Update(GameTime gameTime)
        {
            if (!_prompted)
                return;
            _prompted = false;
            IsReady = true;
            DeviceSelected?.Invoke(this, EventArgs.Empty);
        }

        // Create: without it an absent folder (a fresh machine) yields "" and the files would land in the working folder.
        static string PathOf(string containerName, string fileName) => Path.Combine(Environment.GetFolderPath(
            Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), containerName, fileName);

        /// <summary>Runs saveAction on a stream it owns, then writes what it wrote to the file and closes it.</summary>
        public bool Save(string containerName, string fileName, FileAction saveAction)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                saveAction(stream);
                string path = PathOf(containerName, fileName);
                lock (FileLock)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllBytes(path, stream.ToArray());
                }
            }
            return true;
        }

        /// <summary>Saves at once, as Save does.</summary>
        public void SaveAsync(string containerName, string fileName, FileAction saveAction) =>
            Save(containerName, fileName, saveAction);

        /// <summary>
        /// Runs loadAction on the file's contents before returning; returns false without running it for
        /// a missing file. Safe to call from any thread.
        /// </summary>
        public bool Load(string containerName, string fileName, FileAction loadAction)
        {
            string path = PathOf(containerName, fileName);
            byte[] contents;
            lock (FileLock)
            {
                if (!File.Exists(path))
                    return false;
                contents = File.ReadAllBytes(path);
            }
            using (MemoryStream stream = new MemoryStream(contents))
                loadAction(stream);
            return true;
        }

        public bool FileExists(string containerName, string fileName)
        {
            lock (FileLock)
                return File.Exists(PathOf(containerName, fileName));
        }

        public bool Delete(string containerName, string fileName)
        {
            string path = PathOf(containerName, fileName);
            lock (FileLock)
            {
                if (!File.Exists(path))
                    return false;
                File.Delete(path);
            }
            return true;
        }
    }

    public class PlayerSaveDevice : SaveDevice
    {
        public PlayerSaveDevice(PlayerIndex player) { Player = player; }

        public PlayerIndex Player { get; }
    }
}
