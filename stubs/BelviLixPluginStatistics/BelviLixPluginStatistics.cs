// Stand-in for the outside BelviLixPluginStatistics library (plugin usage statistics). Records are
// kept in memory and written to a local file under the temp folder on flush; no server is used.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BelviLixPluginStatistics
{
    /// <summary>
    /// Collects the statistics records of one plugin application. Inserts and updates are kept in
    /// separate lists until FlushStatistics writes them out.
    /// </summary>
    public class BelviLixPluginStatistics
    {
        private TelemetryServer server;

        /// <summary>
        /// Insert records not yet flushed
        /// </summary>
        public List<PluginStats> Inserts { get; } = new List<PluginStats>();

        /// <summary>
        /// Modify, delete and execute records not yet flushed
        /// </summary>
        public List<PluginStats> Updates { get; } = new List<PluginStats>();

        /// <summary>
        /// Chooses the store the records are flushed to: one file per server under the temp
        /// folder.
        /// </summary>
        public void InitializeStatistics(TelemetryServer server)
        {
            this.server = server;
        }

        public void AddInsertStatistics(PluginStats stats)
        {
            Inserts.Add(stats);
        }

        public void AddUpdateStatistics(PluginStats stats)
        {
            Updates.Add(stats);
        }

        /// <summary>
        /// Appends one tab-separated line per record to the server's file and empties both lists.
        /// </summary>
        public void FlushStatistics()
        {
            string folder = Path.Combine(Path.GetTempPath(), "BelviLixPluginStatistics");
            Directory.CreateDirectory(folder);
            var lines = Inserts.Select(s => Line("INS", s)).Concat(Updates.Select(s => Line("UPD", s))).ToList();
            File.AppendAllLines(Path.Combine(folder, server + ".log"), lines);
            Inserts.Clear();
            Updates.Clear();
        }

        private static string Line(string kind, PluginStats s)
        {
            return string.Join("\t", DateTime.Now.ToString("s"), kind, s.Action, s.Discipline, s.ManufacturerName, s.ManufacturerId, s.ModuleName,
                s.Platform, s.PlatformVersion, s.PluginName, s.PluginVersion, s.ProductCode, s.VariantCode, s.ProductClass, s.CustomClass);
        }
    }

    /// <summary>
    /// One usage record
    /// </summary>
    public class PluginStats
    {
        public Action Action { get; set; }
        public string ManufacturerName { get; set; }
        public string ManufacturerId { get; set; }
        public string ModuleName { get; set; }
        public string Platform { get; set; }
        public string PlatformVersion { get; set; }
        public string PluginName { get; set; }
        public string PluginVersion { get; set; }
        public string ProductCode { get; set; }
        public string VariantCode { get; set; }
        public string Discipline { get; set; }
        public string ProductClass { get; set; }
        public string CustomClass { get; set; }
    }

    /// <summary>
    /// Recorded action: 0-INS, 1-MOD, 2-DEL, 3-EXE
    /// </summary>
    public enum Action
    {
        Insert,
        Modify,
        Delete,
        Execute
    }

    /// <summary>
    /// Statistics store
    /// </summary>
    public enum TelemetryServer
    {
        South
    }
}
