using BelviLix.Plugins.Models.AHU;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

namespace BelviLix.Plugins.Application.Download
{
    /// <summary>
    /// Fetches the drawing files that a designed project's units and their components name.
    /// </summary>
    public class DownLoadingAssistant
    {
        /// <summary>
        /// Address the files are read from, ending with a separator: a web or file URI, or a local
        /// folder. Each file is read as this address followed by the file name.
        /// </summary>
        public string DownloadUri { get; set; }

        /// <summary>
        /// Folder the file names are relative to, so "guid\a.dxf" is written to
        /// DownloadPath\guid\a.dxf.
        /// </summary>
        public string DownloadPath { get; set; }

        public AhuProject Project { get; set; }

        /// <summary>
        /// Downloads each named file once, replacing a file already there. An empty DownloadUri
        /// means that the sizing tool wrote the files into the download folder itself, and nothing
        /// is fetched. A file that cannot be read fails the download.
        /// </summary>
        public void RunDownload()
        {
            if (string.IsNullOrEmpty(DownloadUri))
            {
                return;
            }

            List<string> fileNames = Project.Ahus
                .SelectMany(ahu => new[] { ahu.DxfFileName }.Concat(ahu.Childs.Select(child => child.DxfFileName)))
                .Where(fileName => !string.IsNullOrEmpty(fileName))
                .Distinct()
                .ToList();

            using (WebClient client = new WebClient())
            {
                foreach (string fileName in fileNames)
                {
                    string target = Path.Combine(DownloadPath, fileName);
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    client.DownloadFile(DownloadUri + Path.GetFileName(fileName), target);
                }
            }
        }
    }
}
