// Example host: does for a Revit add-in what Revit does, with the in-memory Revit stand-in. It reads
// the add-in manifest (.addin), loads the assembly it names, creates the external application and
// calls OnStartup with a UIControlledApplication, then runs the external command named on the command
// line against a new project document, and calls OnShutdown at the end.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RevitStandIn;

namespace RevitHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // A manifest given first, else the first one in the AddIns folder beside the host.
            string addInsFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AddIns");
            string manifest = args.Length > 0 && args[0].EndsWith(".addin", StringComparison.OrdinalIgnoreCase) ? args[0] :
                Directory.Exists(addInsFolder) ? Directory.GetFiles(addInsFolder, "*.addin").FirstOrDefault() : null;
            string commandName = args.Skip(args.Length > 0 && args[0] == manifest ? 1 : 0).FirstOrDefault();
            if (manifest == null || !File.Exists(manifest))
            {
                Console.WriteLine("Usage: RevitHost [<add-in manifest (.addin)>] [<command class name, e.g. Insert>]");
                return 2;
            }
            // The add-in builds Windows paths ("<temp>\<app>\<session>\...") and clears the folder
            // above its session folder; on Linux only MONO_IOMAP=all makes "\" a separator.
            if (Type.GetType("Mono.Runtime") != null && Path.AltDirectorySeparatorChar != '\\')
            {
                Console.WriteLine("Run under Mono with MONO_IOMAP=all: the add-in's paths use \"\\\".");
                return 2;
            }

            string manifestFolder = Path.GetDirectoryName(Path.GetFullPath(manifest));
            XElement[] addIns = XDocument.Load(manifest).Root.Elements("AddIn").ToArray();
            XElement applicationAddIn = addIns.FirstOrDefault(a => (string)a.Attribute("Type") == "Application");
            XElement commandAddIn = commandName != null ? addIns.FirstOrDefault(a => (string)a.Attribute("Type") == "Command" && ((string)a.Element("FullClassName")).Split('.').Last() == commandName) : null;
            if (applicationAddIn == null || (commandName != null && commandAddIn == null))
            {
                Console.WriteLine("The manifest names no application" + (commandName != null ? " or no command \"" + commandName + "\"" : "") + ". Commands: " +
                    string.Join(", ", addIns.Where(a => (string)a.Attribute("Type") == "Command").Select(a => ((string)a.Element("FullClassName")).Split('.').Last())));
                return 2;
            }

            // Assemblies asked for by name (e.g. a resource reader) are looked for in the add-in's
            // folder too.
            string addInFolder = Path.GetDirectoryName(Path.Combine(manifestFolder, (string)applicationAddIn.Element("Assembly")));
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
            {
                string file = Path.Combine(addInFolder, new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(file) ? Assembly.LoadFrom(file) : null;
            };

            Application session = StandIn.CreateApplication();
            Document document = session.NewProjectDocument("DefaultMetric.rte");
            string documentPath = Path.Combine(Path.GetTempPath(), "RevitHost.rvt");
            document.SaveAs(documentPath);
            UIApplication uiApplication = new UIApplication(session);
            uiApplication.OpenAndActivateDocument(documentPath);
            UIControlledApplication controlledApplication = StandIn.CreateUIControlledApplication(session);

            IExternalApplication application = null;
            if (Run("Create " + (string)applicationAddIn.Element("FullClassName"), () => Create(applicationAddIn, manifestFolder, session, out application)) != Result.Succeeded)
            {
                return 1;
            }
            int exitCode = Run("OnStartup", () => application.OnStartup(controlledApplication)) == Result.Succeeded ? 0 : 1;
            foreach (RibbonPanel panel in controlledApplication.GetRibbonPanels(Tab.AddIns))
            {
                Console.WriteLine("Ribbon panel \"" + panel.Name + "\": " + (panel.GetItems().Count == 0 ? "no buttons" : string.Join(", ", panel.GetItems().Select(i => i.ItemText))));
            }

            if (commandAddIn != null)
            {
                IExternalCommand command = null;
                string message = string.Empty;
                Result result = Run("Create " + (string)commandAddIn.Element("FullClassName"), () => Create(commandAddIn, manifestFolder, session, out command));
                if (result == Result.Succeeded)
                {
                    result = Run(commandName, () => command.Execute(StandIn.CreateCommandData(uiApplication), ref message, new ElementSet()));
                }
                if (!string.IsNullOrEmpty(message))
                {
                    Console.WriteLine(commandName + " message: " + message);
                }
                exitCode = result == Result.Succeeded ? exitCode : 1;
            }

            Run("OnShutdown", () => application.OnShutdown(controlledApplication));
            return exitCode;
        }

        /// <summary>
        /// Loads the assembly of a manifest entry (its path is relative to the manifest) and creates
        /// the class it names, with the entry's add-in id active.
        /// </summary>
        private static Result Create<T>(XElement addIn, string manifestFolder, Application session, out T instance)
        {
            Assembly assembly = Assembly.LoadFrom(Path.Combine(manifestFolder, (string)addIn.Element("Assembly")));
            StandIn.SetActiveAddInId(session, new AddInId(new Guid((string)addIn.Element("AddInId"))));
            instance = (T)Activator.CreateInstance(assembly.GetType((string)addIn.Element("FullClassName"), true));
            return Result.Succeeded;
        }

        /// <summary>
        /// Runs one call into the add-in and prints its result, or the exception that ended it.
        /// </summary>
        private static Result Run(string name, Func<Result> call)
        {
            try
            {
                Result result = call();
                Console.WriteLine(name + ": " + result);
                return result;
            }
            catch (Exception ex)
            {
                Exception inner = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                bool wpf = inner.ToString().Contains("PresentationFramework") || inner.ToString().Contains("PresentationCore") || inner.ToString().Contains("WindowsBase");
                Console.WriteLine(name + " failed: " + inner.GetType().Name + ": " + inner.Message);
                if (wpf)
                {
                    Console.WriteLine("  It reached WPF (a dialog, message box or image), which does not run under Mono.");
                }
                return Result.Failed;
            }
        }
    }
}
