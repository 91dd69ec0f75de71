/*
 * Loads an INI-style text file from a resource through the native LOAD_RESOURCE_FILE call and
 * flattens it into one dictionary when the object is built. Section headers set the current
 * section, and each key=value line is stored under a lowercased "[section]key" string. Typed
 * getters lowercase their arguments the same way, look up that string, and return the caller's
 * fallback when the key is absent or its text does not parse.
 */
using CitizenFX.Core;
using CitizenFX.Core.Native;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Config.Reader
{
    public class iniconfig
    {
        /// <summary>
        /// Holds every parsed entry, keyed by lowercased "[section]key" with the value text left as
        /// written; it is filled once by the constructor and only read afterwards.
        /// </summary>
        private Dictionary<string, string> dict = new Dictionary<string, string>();

        public iniconfig(string resourceName, string file)
        {
            Read(resourceName, file);
        }

        private void Read(string resourceName, string file)
        {
            string data = Function.Call<string>(Hash.LOAD_RESOURCE_FILE, resourceName, file);
            // A null or empty result adds nothing, so every getter then returns its fallback.
            if (data != null && data != "")
            {
                using (StringReader reader = new StringReader(data))
                {
                    string line = null;
                    // Keys that appear before any header are stored under an empty section, for
                    // example "[]port".
                    string curSec = "";

                    while ((line = reader.ReadLine()) != null)
                    {
                        line = line.Trim();
                        if (line.Length == 0) continue;
                        // Only lines whose first non-blank character is ';' count as comments;
                        // text after a value is kept as part of that value.
                        if (line.StartsWith(";")) continue;

                        if (line.StartsWith("[") && line.Contains("]"))
                        {
                            // For "[Main]" the closing bracket is at index 5, so Substring(1, 4)
                            // gives "Main". A line that opens with '[' but has no ']' is tested as
                            // a key=value line instead.
                            curSec = line.Substring(1, line.IndexOf(']') - 1).Trim();
                        }
                        else if (line.Contains("="))
                        {
                            // The split is at the first '=', so "url=a=b" yields key "url" and
                            // value "a=b".
                            string key = line.Substring(0, line.IndexOf('=')).Trim();
                            string value = line.Substring(line.IndexOf('=') + 1).Trim();
                            string dictKey = string.Format("[{0}]{1}", curSec, key).ToLower();

                            if (dict.ContainsKey(dictKey))
                            {
                                // The first occurrence keeps the plain key and later repeats
                                // become "-2", "-3" and so on, because i is incremented before
                                // use. The getters read only the plain key, so they see only the
                                // first value.
                                int i = 1;
                                while (true)
                                {
                                    string k = string.Format("{0}-{1}", dictKey, ++i);
                                    if (!dict.ContainsKey(k))
                                    {
                                        dict.Add(k, value);
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                dict.Add(dictKey, value);
                            }
                        }
                    }
                }
            }
        }

        public string GetStringValue(string section, string key, string fallBack)
        {
            section = section.ToLower();
            key = key.ToLower();
            if (dict.ContainsKey("[" + section + "]" + key))
            {
                return dict["[" + section + "]" + key];
            }
            return fallBack;
        }

        public double GetDoubleValue(string section, string key, double fallBack)
        {
            section = section.ToLower();
            key = key.ToLower();
            if (dict.ContainsKey("[" + section + "]" + key))
            {
                double tryParse;
                // Parsing follows the current culture's number format, so a decimal separator that
                // differs from it makes the parse fail and returns the fallback.
                if (double.TryParse(dict["[" + section + "]" + key], out tryParse))
                {
                    return tryParse;
                }
                else
                {
                    return fallBack;
                }
            }
            return fallBack;
        }

        public float GetFloatValue(string section, string key, float fallBack)
        {
            section = section.ToLower();
            key = key.ToLower();
            if (dict.ContainsKey("[" + section + "]" + key))
            {
                float tryParse;
                if (float.TryParse(dict["[" + section + "]" + key], out tryParse))
                {
                    return tryParse;
                }
                else
                {
                    return fallBack;
                }
            }
            return fallBack;
        }

        public int GetIntValue(string section, string key, int fallBack)
        {
            section = section.ToLower();
            key = key.ToLower();
            if (dict.ContainsKey("[" + section + "]" + key))
            {
                int tryParse;
                if (int.TryParse(dict["[" + section + "]" + key], out tryParse))
                {
                    return tryParse;
                }
                else
                {
                    return fallBack;
                }
            }
            return fallBack;
        }

        public bool GetBoolValue(string section, string key, bool fallBack)
        {
            section = section.ToLower();
            key = key.ToLower();
            if (dict.ContainsKey("[" + section + "]" + key))
            {
                bool tryParse;
                // Only "true" or "false", in any letter case, parse; text such as "1" or "yes"
                // returns the fallback.
                if (bool.TryParse(dict["[" + section + "]" + key], out tryParse))
                {
                    return tryParse;
                }
                else
                {
                    return fallBack;
                }
            }
            return fallBack;
        }
    }
}
