/*
 * Stand-in for the game's mod loading (not the game's code): a mod gets its content pack, reads
 * its settings file (Mod_<folder>_<settings type>.xml in the config folder) or makes defaults,
 * and writes that file when the settings window closes. The data folder comes from the
 * environment variable GAME_DATA_DIR, else a folder under the system's temp folder; runs and tests
 * may point it elsewhere. Log prints to the console.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Verse
{
    public class ModContentPack
    {
        public string FolderName;

        public ModContentPack(string folderName) { FolderName = folderName; }
    }

    public abstract class ModSettings : IExposable
    {
        public virtual void ExposeData() { }
    }

    public abstract class Mod
    {
        private readonly ModContentPack content;
        private ModSettings modSettings;

        protected Mod(ModContentPack content) { this.content = content; }

        public T GetSettings<T>() where T : ModSettings, new()
        {
            if (modSettings == null)
            {
                modSettings = new T();
                string path = SettingsPath();
                if (File.Exists(path)) Scribe.LoadFromFile(path, modSettings.ExposeData, () => new ILoadReferenceable[0]);
            }
            return (T)modSettings;
        }

        public void WriteSettings()
        {
            if (modSettings != null) Scribe.SaveToFile(SettingsPath(), "SettingsBlock", modSettings.ExposeData);
        }

        public virtual string SettingsCategory() => "";

        public virtual void DoSettingsWindowContents(UnityEngine.Rect inRect) { }

        private string SettingsPath() =>
            Path.Combine(GenFilePaths.ConfigFolderPath, "Mod_" + content.FolderName + "_" + modSettings.GetType().Name + ".xml");
    }

    public static class GenFilePaths
    {
        public static string SaveDataFolderPath = Environment.GetEnvironmentVariable("GAME_DATA_DIR")
            ?? Path.Combine(Path.GetTempPath(), "colony-game-standin");

        public static string ConfigFolderPath => Path.Combine(SaveDataFolderPath, "Config");
        public static string SavedGamesFolderPath => Path.Combine(SaveDataFolderPath, "Saves");
    }

    public static class Log
    {
        private static readonly HashSet<int> usedKeys = new HashSet<int>();

        public static void Message(string text) => Console.WriteLine(text);

        public static void ErrorOnce(string text, int key)
        {
            if (usedKeys.Add(key)) Console.WriteLine("ERROR: " + text);
        }
    }
}
