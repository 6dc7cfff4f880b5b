// Part of the stand-in for Autodesk Revit's API: the host-side hooks, which Revit itself does not
// have. Only tests and the example host call them; they play Revit and its user:
//   CreateApplication            - starts a session (Revit's Application); UIApplication then comes from
//                                  Revit's own constructor new UIApplication(application).
//   CreateUIControlledApplication - what Revit hands to IExternalApplication.OnStartup.
//   CreateCommandData            - what Revit hands to IExternalCommand.Execute.
//   SetActiveAddInId             - the add-in Revit is running (from the add-in manifest).
//   PickElements / PickPoint / PressEscape - the user's next answer to a pick prompt.
//   SetCalculatedValue           - a value Revit works out itself (duct and system flow, pressure drop).
//   RaiseIdling                  - Revit going idle.
// Documents are made with Revit's Application.NewProjectDocument / NewFamilyDocument, made active with
// Document.SaveAs and UIApplication.OpenAndActivateDocument (saving keeps the document in memory).
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;

namespace RevitStandIn
{
    public static class StandIn
    {
        public static Application CreateApplication(string versionNumber = "2020", LanguageType language = LanguageType.English_USA)
        {
            return new Application(versionNumber, language);
        }

        public static UIControlledApplication CreateUIControlledApplication(Application application)
        {
            return new UIControlledApplication(application);
        }

        public static ExternalCommandData CreateCommandData(UIApplication application)
        {
            return new ExternalCommandData(application);
        }

        public static void SetActiveAddInId(Application application, AddInId addInId)
        {
            application.ActiveAddInId = addInId;
        }

        /// <summary>Queues the elements the user picks at the next PickObject(s) prompt (none = Finish with nothing).</summary>
        public static void PickElements(UIDocument uiDocument, params ElementId[] elementIds)
        {
            uiDocument.Selection.Queue(elementIds.ToArray());
        }

        /// <summary>Queues the point the user clicks at the next PickPoint prompt.</summary>
        public static void PickPoint(UIDocument uiDocument, XYZ point)
        {
            uiDocument.Selection.Queue(point);
        }

        /// <summary>Queues Esc for the next pick prompt.</summary>
        public static void PressEscape(UIDocument uiDocument)
        {
            uiDocument.Selection.Queue(null);
        }

        /// <summary>Sets a read-only value that Revit calculates, such as a duct's or system's flow.</summary>
        public static void SetCalculatedValue(Element element, BuiltInParameter parameterId, double value)
        {
            var parameter = element.get_Parameter(parameterId);
            if (parameter == null || parameter.StorageType != StorageType.Double || parameter.IsComputed)
            {
                throw new System.ArgumentException("The element has no such number parameter.", nameof(parameterId));
            }
            parameter.SetInternal(value);
        }

        public static void RaiseIdling(UIApplication application)
        {
            application.Application.Idling?.Invoke(application, new IdlingEventArgs());
        }
    }
}
