/*
 * Edits a JSON file in memory. The constructor loads and parses the file once; ChangePropertyValue
 * and GetPropertyValue address values by JSON path; Save writes the whole object back, so changes
 * are lost unless Save is called. When the file is missing, FileExist is false and _JsonObject
 * stays null, so callers must check FileExist before using the other methods.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace WpfSetup.Controller
{
    public class JsonController
    {
        private JObject _JsonObject;
        private string _FilePath;
        private bool _FileExist;

        public bool FileExist
        {
            get { return _FileExist; }
        }

        public JsonController(string filePath)
        {
            _FilePath = filePath;

            if (File.Exists(_FilePath))
            {
                string jsonString = File.ReadAllText(filePath);
                _JsonObject = JObject.Parse(jsonString);
                _FileExist = true;

            }
            else
            {
                _FileExist = false;
                LogController.Error($"DS2 - Write to file({_FilePath}) - File not exist on given path.");
            }
        }

        public bool ChangePropertyValue(string path, string value)
        {
            // SelectToken takes a JSON path such as "Server.Port". Null means nothing matched, and
            // the method returns false without changing anything.
            JToken token = _JsonObject.SelectToken(path);

            if (token != null)
            {
                JProperty jproperty = token.Parent as JProperty;
                // The new value is always stored as a JSON string, so writing "8080" to a numeric
                // property leaves "8080" in quotes.
                jproperty.Value = value;

                LogController.Info($"DS2 - Write to file({_FilePath}) - Write property {path} with value {value}. - OK");
                return true;
            }
            else
            {
                LogController.Error($"DS2 - Write to file({_FilePath}) - Cannon write property {path} with value {value}.");
                return false;
            }
        }

        public bool ChangePropertyValue(Dictionary<string, string> values)
        {
            // Stops at the first path that fails. Values set before it stay changed in memory and
            // are written if Save is called later.
            foreach (var item in values)
            {
                bool output = ChangePropertyValue(item.Key, item.Value);

                if (!output)
                {
                    LogController.Error($"DS2 - Write to file({_FilePath}) - Error in processing multiple values.");
                    return false;
                }
            }
            return true;
        }

        public string GetPropertyValue(string path)
        {
            JToken token = _JsonObject.SelectToken(path);

            if (token != null)
            {
                JProperty jproperty = token.Parent as JProperty;
                return jproperty.Value.ToString();
            }
            // A missing path gives an empty string, the same result as a property whose value is
            // empty.
            return string.Empty;
        }
        public bool Save()
        {
            try
            {
                // Indented formatting rewrites the whole file, so the file's original layout and
                // spacing are not kept.
                string output = JsonConvert.SerializeObject(_JsonObject, Formatting.Indented);
                File.WriteAllText(_FilePath, output);
                LogController.Info($"DS2 - Write to file({_FilePath}) - Serialize to JSON - OK");
                return true;
            }
            catch (Exception ex)
            {
                LogController.Error($"DS2 - Write to file({_FilePath}) - Serialize to JSON", ex);
                return false;
            }
        }
    }
}
