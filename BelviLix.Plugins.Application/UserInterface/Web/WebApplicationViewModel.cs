using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BelviLix.Plugins.UserInterface.Web
{
    /// <summary>
    /// Data exchanged with the web sizing tool: what is sent to it in the address's query, where
    /// its result is downloaded from, and the downloaded result.
    /// </summary>
    public class WebApplicationViewModel
    {
        public WebApplicationViewModel(string applicationName, bool callerIsRevitPlugin)
        {
            ApplicationName = applicationName;
            CallerIsRevitPlugin = callerIsRevitPlugin;
        }

        public string ApplicationName { get; private set; }
        public bool CallerIsRevitPlugin { get; private set; }
        public string SessionID { get; set; }
        public string DownloadUri { get; set; }
        public string AirFlowSupply_ls { get; set; }
        public string AirFlowExtract_ls { get; set; }
        public string PressureDropSupply_Pa { get; set; }
        public string PressureDropExtract_Pa { get; set; }
        public string PressureDropOutdoor_Pa { get; set; }
        public string PressureDropExhaust_Pa { get; set; }
        public string SpecialName { get; set; }
        public string SpecialValue { get; set; }
        public string PostAction { get; set; }
        public string ProjectID { get; set; }
        public string AhuID { get; set; }
        public string Address { get; set; }
        public string LogOutAddress { get; set; }
        public string DownloadingResults { get; set; }

        /// <summary>
        /// The query sent to the tool, UTF-8 encoded: "name=value" pairs joined with "&amp;", each
        /// named as its property and escaped. Empty values are left out, the special value goes
        /// under SpecialName, and CallerIsRevitPlugin is sent only when true. Nothing set gives no
        /// bytes.
        /// </summary>
        public byte[] GetPostData()
        {
            var pairs = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>(nameof(SessionID), SessionID),
                new KeyValuePair<string, string>(nameof(AirFlowSupply_ls), AirFlowSupply_ls),
                new KeyValuePair<string, string>(nameof(AirFlowExtract_ls), AirFlowExtract_ls),
                new KeyValuePair<string, string>(nameof(PressureDropSupply_Pa), PressureDropSupply_Pa),
                new KeyValuePair<string, string>(nameof(PressureDropExtract_Pa), PressureDropExtract_Pa),
                new KeyValuePair<string, string>(nameof(PressureDropOutdoor_Pa), PressureDropOutdoor_Pa),
                new KeyValuePair<string, string>(nameof(PressureDropExhaust_Pa), PressureDropExhaust_Pa),
                new KeyValuePair<string, string>(SpecialName, SpecialValue),
                new KeyValuePair<string, string>(nameof(PostAction), PostAction),
                new KeyValuePair<string, string>(nameof(ProjectID), ProjectID),
                new KeyValuePair<string, string>(nameof(AhuID), AhuID),
                new KeyValuePair<string, string>(nameof(CallerIsRevitPlugin), CallerIsRevitPlugin ? "true" : null)
            };

            string query = string.Join("&", pairs
                .Where(pair => !string.IsNullOrEmpty(pair.Key) && !string.IsNullOrEmpty(pair.Value))
                .Select(pair => Uri.EscapeDataString(pair.Key) + "=" + Uri.EscapeDataString(pair.Value)));
            return Encoding.UTF8.GetBytes(query);
        }
    }
}
