// Stand-in for the ProperSave mod: a save file is written to and read from a JSON file, holding
// the data that the mods gathered under their keys, and loading a save raises its events.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ProperSave
{
    public class SaveFile
    {
        private JObject moddedData = new JObject();

        public static event Action<Dictionary<string, object>> OnGatherSaveData;

        public T TryGetModdedData<T>(string key)
        {
            var value = moddedData[key];
            return value == null ? default : value.ToObject<T>();
        }

        /// <summary>Gathers each mod's data, as a save does, and writes it to a file.</summary>
        public static void Write(string path)
        {
            var data = new Dictionary<string, object>();
            OnGatherSaveData?.Invoke(data);
            File.WriteAllText(path, JsonConvert.SerializeObject(new { ModdedData = data }, Formatting.Indented));
        }

        public static SaveFile Read(string path)
            => new SaveFile { moddedData = (JObject)JObject.Parse(File.ReadAllText(path))["ModdedData"] };
    }

    public static class Loading
    {
        public static event Action<SaveFile> OnLoadingStarted;

        public static bool IsLoading { get; private set; }

        public static void Begin(SaveFile save)
        {
            IsLoading = true;
            OnLoadingStarted?.Invoke(save);
        }

        /// <summary>Ends loading once the loaded run is set up.</summary>
        public static void End() => IsLoading = false;
    }
}
