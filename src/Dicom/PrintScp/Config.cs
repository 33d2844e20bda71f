/*
 * Keeps the printer list for the process, loaded on first use from printers.json in the program's
 * folder, or holding one default printer when the file is absent. Save writes that same shared
 * instance back as indented JSON. For each PrinterSettings value only the Windows printer's name
 * is stored, and reading it back builds new PrinterSettings with that name.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
using Newtonsoft.Json;

namespace Dicom.PrintScp
{
    /// <summary>
    /// The configured printers, kept in printers.json beside the executable. The first run holds
    /// one default printer. Each printer's Windows printer is kept by its name.
    /// </summary>
    public class Config
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            Formatting = Formatting.Indented,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            Converters = { new PrinterNameConverter() }
        };

        private static Config _instance;

        public List<DicomPrintConfig> Printers = new List<DicomPrintConfig>();

        private static string FilePath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "printers.json"); }
        }

        public static Config Instance
        {
            get
            {
                // The first access loads the file or the default. A Save before any other access
                // loads first and then writes what it loaded.
                if (_instance == null)
                    _instance = Load();
                return _instance;
            }
        }

        public static Config Load()
        {
            if (File.Exists(FilePath))
                return JsonConvert.DeserializeObject<Config>(File.ReadAllText(FilePath), Settings);

            Config config = new Config();
            config.Printers.Add(new DicomPrintConfig());
            return config;
        }

        public static void Save()
        {
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Instance, Settings));
        }

        private sealed class PrinterNameConverter : JsonConverter<PrinterSettings>
        {
            public override void WriteJson(JsonWriter writer, PrinterSettings value, JsonSerializer serializer)
            {
                writer.WriteValue(value != null ? value.PrinterName : null);
            }

            public override PrinterSettings ReadJson(JsonReader reader, Type objectType, PrinterSettings existingValue, bool hasExistingValue, JsonSerializer serializer)
            {
                PrinterSettings settings = new PrinterSettings();
                // A null name in the file leaves the new PrinterSettings on the printer it starts
                // with.
                if (reader.Value != null)
                    settings.PrinterName = (string)reader.Value;
                return settings;
            }
        }
    }
}
