/*
 * Holds the fields of an insertion dialog. The constructor copies the title, airflow and user code
 * as given and derives the prompt label and one platform flag from the platform id. Offset is left
 * at zero by the constructor.
 */
using System;

namespace BelviLix.Plugins.Application.ViewModels
{
    public class InsertViewModel
    {
        public InsertViewModel(string applicationName, string platformId, double defaultAirFlow, string userCode = "")
        {
            DialogTitle = applicationName;
            SetMainTextLabel(platformId);
            AirFlow = defaultAirFlow;
            UserCode = userCode;
        }

        public string DialogTitle { get; set; }
        public bool AutoCadPlatform { get; set; }
        public bool RevitPlatform { get; set; }
        public string MainTextLabel { get; set; }
        public double AirFlow { get; set; }
        public string UserCode { get; set; } = string.Empty;
        public double Offset { get; set; }

        private void SetMainTextLabel(string platformId)
        {
            // The id is lowercased, so matching ignores case. "mcaca" selects the
            // airflow-and-user-code prompt, and "mcrevit" or "revit" select the installation-level
            // prompt. Any other id leaves MainTextLabel null and both platform flags false.
            switch(platformId.ToLower())
            {
                case "mcaca":
                    MainTextLabel = "Set the device airflow and the user code.";
                    AutoCadPlatform = true;
                    break;
                case "mcrevit":
                case "revit":
                    MainTextLabel = "Set the device airflow and the installation level.";
                    RevitPlatform = true;
                    break;
            }
        }
    }
}
