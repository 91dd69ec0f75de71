/*
 * Reads an INI file from the resource with LoadResourceFile and flattens it into one dictionary
 * keyed "[section]key" in lower case. All parsing happens once, in the constructor. The typed
 * getters lowercase their arguments, look the key up, and return the caller's fallback when the
 * key is missing or its text does not parse. Repeated keys are kept under numbered suffixes, but
 * the getters only ever see the first occurrence.
 */
using CitizenFX.Core;
using System.Collections.Generic;
using System.IO;
using static CitizenFX.Core.Native.API;

namespace Config.Reader
{
    public class iniconfig
    {
        /// <summary>
        /// Keys look like "[settings]desynckey", while values keep their original case, trimmed of
        /// surrounding whitespace.
        /// </summary>
        Dictionary<string, string> dict = new Dictionary<string, string>();

        public iniconfig(string resourceName, string file)
        {
            Read(resourceName, file);
        }

        private void Read(string resourceName, string file)
        {

            var data = LoadResourceFile(resourceName, file);

            // A missing or empty file leaves the dictionary empty, so every getter returns its
            // fallback.
            if (data != null && data != "")
            {
                using (var f = new StringReader(data))
                {
                    string line = null;
                    var currentSection = "";
                    while ((line = f.ReadLine()) != null)
                    {
                        line = line.Trim();
                        if (line.Length == 0)
                        {
                            continue;
                        }
                        if (line.StartsWith(";"))
                        {
                            continue;
                        }
                        // Text after the first ']' is ignored, and keys that appear before any
                        // header land in section "", as "[]key".
                        if (line.StartsWith("[") && line.Contains("]"))
                        {
                            currentSection = line.Substring(1, line.IndexOf(']') - 1).Trim();
                        }
                        else if (line.Contains("="))
                        {
                            // Splits at the first '=', so "a = b=c" gives key "a" and value "b=c",
                            // and an inline ';' stays part of the value.
                            var key = line.Substring(0, line.IndexOf('=')).Trim();
                            var value = line.Substring(line.IndexOf('=') + 1).Trim();
                            var dictKey = $"[{currentSection}]{key}".ToLower();

                            // The first occurrence keeps the plain key; because subKey starts at 1
                            // and is pre-incremented, the second becomes "-2" and the third "-3".
                            if (dict.ContainsKey(dictKey))
                            {
                                var subKey = 1;

                                while (true)
                                {
                                    var dictSubKey = $"{dictKey}-{++subKey}";

                                    if (!dict.ContainsKey(dictSubKey))
                                    {
                                        dict.Add(dictSubKey, value);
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
            // Lowercasing matches the stored keys, so section and key lookups ignore case.
            section = section.ToLower();
            key = key.ToLower();
            if (dict.ContainsKey("[" + section + "]" + key))
                return dict["[" + section + "]" + key];
            return fallBack;
        }

        public double GetDoubleValue(string section, string key, double fallBack)
        {
            section = section.ToLower();
            key = key.ToLower();
            if (dict.ContainsKey("[" + section + "]" + key))
            {
                // Parsing uses the current culture, so "1.5" can fall back where a comma is the
                // decimal separator.
                if (double.TryParse(dict["[" + section + "]" + key], out var t))
                    return t;
                return fallBack;
            }
            return fallBack;
        }

        public float GetFloatValue(string section, string key, float fallBack)
        {
            section = section.ToLower();
            key = key.ToLower();
            if (dict.ContainsKey("[" + section + "]" + key))
            {
                if (float.TryParse(dict["[" + section + "]" + key], out var t))
                    return t;
                return fallBack;
            }
            return fallBack;
        }

        public int GetIntValue(string section, string key, int fallBack)
        {
            section = section.ToLower();
            key = key.ToLower();
            if (dict.ContainsKey("[" + section + "]" + key))
            {
                // Text such as "3.0" or a number outside the int range gives the fallback.
                if (int.TryParse(dict["[" + section + "]" + key], out var t))
                    return t;
                return fallBack;
            }
            return fallBack;
        }

        public bool GetBoolValue(string section, string key, bool fallBack)
        {
            section = section.ToLower();
            key = key.ToLower();
            if (dict.ContainsKey("[" + section + "]" + key))
            {
                // Accepts only "true" or "false" in any case, so "1" or "yes" gives the fallback.
                if (bool.TryParse(dict["[" + section + "]" + key], out var t))
                    return t;
                return fallBack;
            }
            return fallBack;
        }
    }
}
