// Headless stand-in for the Unity engine (see README): PlayerPrefs, kept in a text file in persistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public sealed class PlayerPrefs
    {
        const string FileName = "PlayerPrefs.txt";
        static readonly SortedDictionary<string, object> s_Values = new SortedDictionary<string, object>(StringComparer.Ordinal);
        static string s_LoadedFrom;

        /// <summary>
        /// Values live in a tab-separated text file under the persistent data path in this stub,
        /// while Unity keeps them in a platform store such as the Windows registry or a plist file
        /// on macOS.
        /// </summary>
        static string FilePath => Path.Combine(EngineHost.PersistentDataPath ?? ".", FileName);

        static void EnsureLoaded()
        {
            string path = FilePath;
            if (s_LoadedFrom == path) return;
            s_LoadedFrom = path;
            s_Values.Clear();
            if (!File.Exists(path)) return;
            foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
            {
                string[] parts = line.Split('\t');
                if (parts.Length != 3) continue;
                string key = Unescape(parts[1]), val = Unescape(parts[2]);
                switch (parts[0])
                {
                    case "int": if (int.TryParse(val, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i)) s_Values[key] = i; break;
                    case "float": if (float.TryParse(val, NumberStyles.Float, CultureInfo.InvariantCulture, out float f)) s_Values[key] = f; break;
                    case "string": s_Values[key] = val; break;
                }
            }
        }

        static void Write()
        {
            string path = FilePath;
            try
            {
                string dir = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                var sb = new StringBuilder();
                foreach (var kv in s_Values)
                {
                    string kind = kv.Value is int ? "int" : kv.Value is float ? "float" : "string";
                    string val = kv.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture)
                               : Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
                    sb.Append(kind).Append('\t').Append(Escape(kv.Key)).Append('\t').Append(Escape(val)).Append('\n');
                }
                File.WriteAllText(path, sb.ToString(), new UTF8Encoding(false));
            }
            catch (IOException e)
            {
                Debug.LogWarning("PlayerPrefs: cannot write " + path + ": " + e.Message);
            }
        }

        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");

        static string Unescape(string s)
        {
            var sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    char c = s[++i];
                    sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
                }
                else sb.Append(s[i]);
            }
            return sb.ToString();
        }

        static void Set(string key, object value)
        {
            EnsureLoaded();
            s_Values[key] = value;
            // Every change is written to the file at once here, whereas Unity keeps changes in
            // memory and writes them on Save or when the application quits.
            Write();
        }

        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value ?? "");

        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue)
        {
            EnsureLoaded();
            return s_Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        }

        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue)
        {
            EnsureLoaded();
            return s_Values.TryGetValue(key, out object v) && v is float f ? f : defaultValue;
        }

        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue)
        {
            EnsureLoaded();
            return s_Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
        }

        public static bool HasKey(string key)
        {
            EnsureLoaded();
            return s_Values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            EnsureLoaded();
            if (s_Values.Remove(key)) Write();
        }

        public static void DeleteAll()
        {
            EnsureLoaded();
            s_Values.Clear();
            Write();
        }

        public static void Save()
        {
            EnsureLoaded();
            Write();
        }
    }
}
