using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Mimenia.SDK.Networking
{
    public enum FileType { SETTINGS, PICTURE, ICON }

    public enum FileParam { DESCR, WEIGHT, DELAY }

    /// <summary>
    /// One remote file: where it comes from (url), its checksum and store link, its values, and
    /// its content, downloaded bytes cached on disk or text kept in asString.
    /// </summary>
    public class LoadedFile
    {
        public string name;
        public FileType type;
        public string url;
        public string check;
        public string link;
        public bool fileActual;
        public bool loaded;
        public string asString;
        public Dictionary<FileParam, string> values = new Dictionary<FileParam, string>();
        internal string path;
        Task<Texture2D> texture;

        public void SetValue(FileParam param, string value)
        {
            values[param] = value;
        }

        public string GetValue(FileParam param)
        {
            return values.TryGetValue(param, out var value) ? value : string.Empty;
        }

        public int GetIntValue(FileParam param)
        {
            return int.TryParse(GetValue(param), out var value) ? value : 0;
        }

        /// <summary>
        /// Drops the downloaded content, so the file loads again.
        /// </summary>
        public void Clear()
        {
            loaded = false;
            texture = null;
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// The texture made from the cached bytes, read once while loaded and until the content is cleared.
        /// </summary>
        public Task<Texture2D> GetTextureAsync()
        {
            return !loaded ? LoadTextureAsync() : texture ?? (texture = LoadTextureAsync());
        }

        async Task<Texture2D> LoadTextureAsync()
        {
            var made = new Texture2D(2, 2) { name = name };
            made.LoadImage(await File.ReadAllBytesAsync(path));
            return made;
        }
    }

    /// <summary>
    /// Keeps one named set of files, downloads their content with the owner's coroutines into
    /// persistentDataPath/name/, and saves and restores the set. The list is replaced, never
    /// changed in place, so a worker may register files while the main thread reads it.
    /// </summary>
    public class FileLoader
    {
        public List<LoadedFile> files = new List<LoadedFile>();
        /// <summary>
        /// Raised after each download; true when no download is left.
        /// </summary>
        public event Action<bool> FileLoaded;

        readonly string name;
        readonly MonoBehaviour owner;
        readonly Uri baseUrl;
        int downloading;

        public FileLoader(string name, MonoBehaviour owner, string baseUrl)
        {
            this.name = name;
            this.owner = owner;
            this.baseUrl = new Uri(baseUrl);
        }

        string Folder
        {
            get { return Path.Combine(Application.persistentDataPath, name); }
        }

        LoadedFile Place(LoadedFile file)
        {
            file.path = Path.Combine(Folder, file.type + "_" + file.name);
            return file;
        }

        public LoadedFile getFile(string fileName, FileType type)
        {
            if (string.IsNullOrEmpty(fileName))
                return null;
            var file = files.Find(f => f.name == fileName && f.type == type);
            if (file == null)
            {
                file = Place(new LoadedFile { name = fileName, type = type });
                files = new List<LoadedFile>(files) { file };
            }
            return file;
        }

        public void Actualize(bool actual)
        {
            foreach (var file in files)
            {
                file.fileActual = actual;
            }
        }

        public void DelNonActual()
        {
            foreach (var file in files.FindAll(f => !f.fileActual))
            {
                file.Clear();
            }
            files = files.FindAll(f => f.fileActual);
        }

        public void UpdateFiles()
        {
            foreach (var file in files.FindAll(f => f.type != FileType.SETTINGS && !string.IsNullOrEmpty(f.url) && !f.loaded))
            {
                downloading++;
                owner.StartCoroutine(Download(file));
            }
        }

        IEnumerator Download(LoadedFile file)
        {
            var www = new WWW(new Uri(baseUrl, file.url).ToString());
            yield return www;
            if (string.IsNullOrEmpty(www.error))
            {
                Directory.CreateDirectory(Folder);
                File.WriteAllBytes(file.path, www.bytes);
                file.loaded = true;
            }
            else
            {
                Debug.LogError("download failed " + file.url + ": " + www.error);
            }
            downloading--;
            if (FileLoaded != null)
            {
                FileLoaded.Invoke(downloading == 0);
            }
        }

        public JArray Serialize()
        {
            return JArray.FromObject(files);
        }

        /// <summary>
        /// Restores the set; a file counts as loaded only while its cached bytes still exist.
        /// </summary>
        public void Deserialize(string json)
        {
            files = JsonConvert.DeserializeObject<List<LoadedFile>>(json);
            foreach (var file in files)
            {
                Place(file).loaded &= File.Exists(file.path);
            }
        }
    }
}
