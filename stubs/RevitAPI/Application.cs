// Stands in for Autodesk Revit's API (Revit 2020): the application session. It makes new project and
// family documents from templates, keeps documents "saved" with Document.SaveAs in memory by path
// (no file is written), and holds what the session shares: the ribbon, the active document, the
// active add-in and the Idling handlers. A session is made by RevitStandIn.StandIn.CreateApplication.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.ApplicationServices
{
    public class Application : IDisposable
    {
        /// <summary>Family templates the session knows, by file name, with the category they give a family.</summary>
        private static readonly Dictionary<string, BuiltInCategory> FamilyTemplates = new Dictionary<string, BuiltInCategory>(StringComparer.OrdinalIgnoreCase)
        {
            { "Metric Mechanical Equipment.rft", BuiltInCategory.OST_MechanicalEquipment },
            { "Mechanical Equipment.rft", BuiltInCategory.OST_MechanicalEquipment },
            { "Metric Generic Model.rft", BuiltInCategory.OST_GenericModel },
            { "Generic Model.rft", BuiltInCategory.OST_GenericModel },
        };

        private readonly Dictionary<string, Document> saved = new Dictionary<string, Document>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, FamilyDefinition> savedFamilies = new Dictionary<string, FamilyDefinition>(StringComparer.OrdinalIgnoreCase);
        private int familyCount;
        private int projectCount;

        internal Application(string versionNumber, LanguageType language)
        {
            VersionNumber = versionNumber;
            Language = language;
            FamilyTemplatePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Autodesk", "RVT " + versionNumber, "Family Templates", "English");
        }

        public string VersionNumber { get; }
        public string VersionName => "Autodesk Revit " + VersionNumber;
        public LanguageType Language { get; }
        public string FamilyTemplatePath { get; }

        public Document NewFamilyDocument(string templateFileName)
        {
            // Only the bare file name is matched against the four names above, and the template
            // file is never opened, unlike Revit, which builds the family from the template file
            // at the given path.
            var name = Path.GetFileName((templateFileName ?? string.Empty).Replace('\\', '/'));
            if (!FamilyTemplates.TryGetValue(name, out var category))
            {
                throw new Exceptions.FileNotFoundException("The family template \"" + templateFileName + "\" does not exist.");
            }
            var document = new Document(this, true, "Family" + ++familyCount);
            document.RunInternal(() =>
            {
                document.OwnerFamily = document.AddElement(new Family(document, document.GetCategory(category)));
                var level = document.AddElement(new Level(document, 0));
                level.InitName("Ref. Level");
                var plan = document.AddElement(new ViewPlan(document, ViewType.FloorPlan, level));
                plan.InitName("Ref. Level");
                document.ActiveViewInternal = plan;
            });
            document.ForgetUndo();
            return document;
        }

        /// <summary>A new project has what a mechanical template brings: two levels with their plans,
        /// four elevations, the project browser, a rectangular and a round duct type and the supply, return
        /// and exhaust air system types. The first plan is active.</summary>
        public Document NewProjectDocument(string templateFileName)
        {
            // The template name is ignored here, so every project gets the same built-in contents,
            // unlike Revit, which builds the project from the template file.
            var document = new Document(this, false, "Project" + ++projectCount);
            document.RunInternal(() =>
            {
                View first = null;
                foreach (var elevation in new[] { 0.0, 4000 / 304.8 })
                {
                    var level = document.AddElement(new Level(document, elevation));
                    level.InitName(elevation == 0 ? "Level 1" : "Level 2");
                    var plan = document.AddElement(new ViewPlan(document, ViewType.FloorPlan, level));
                    plan.InitName(level.Name);
                    first = first ?? plan;
                }
                foreach (var name in new[] { "East", "North", "South", "West" })
                {
                    document.AddElement(new ViewSection(document, ViewType.Elevation)).InitName(name);
                }
                document.AddElement(new View(document, ViewType.ProjectBrowser, null)).InitName("Project Browser");
                document.AddElement(new DuctType(document, ConnectorProfileType.Rectangular, "Rectangular Duct", "Radius Elbows / Taps"));
                document.AddElement(new DuctType(document, ConnectorProfileType.Round, "Round Duct", "Taps"));
                foreach (var type in new[] { MEPSystemClassification.SupplyAir, MEPSystemClassification.ReturnAir, MEPSystemClassification.ExhaustAir })
                {
                    var systemType = document.AddElement(new MechanicalSystemType(document, type));
                    systemType.InitName(type == MEPSystemClassification.SupplyAir ? "Supply Air" : type == MEPSystemClassification.ReturnAir ? "Return Air" : "Exhaust Air");
                }
                document.ActiveViewInternal = first;
            });
            document.ForgetUndo();
            return document;
        }

        public void WriteJournalComment(string comment, bool timeStamp)
        {
            // The comment is kept only in the in-memory Journal list, unlike Revit, which writes
            // it to the session's journal file.
            Journal.Add(timeStamp ? DateTime.Now.ToString("s") + " " + comment : comment);
        }

        public void Dispose()
        {
        }

        internal List<string> Journal { get; } = new List<string>();
        internal Dictionary<Tab, List<RibbonPanel>> Ribbon { get; } = new Dictionary<Tab, List<RibbonPanel>>();
        internal EventHandler<IdlingEventArgs> Idling { get; set; }
        internal UIDocument ActiveUIDocument { get; set; }
        internal AddInId ActiveAddInId { get; set; } = new AddInId(Guid.Empty);

        internal void Save(string path, Document document)
        {
            saved[Key(path)] = document;
            if (document.IsFamilyDocument)
            {
                // A saved family file holds the family as it was when saved.
                savedFamilies[Key(path)] = FamilyDefinition.From(document);
            }
        }

        internal FamilyDefinition FindSavedFamily(string path)
        {
            return path != null && savedFamilies.TryGetValue(Key(path), out var definition) ? definition : null;
        }

        internal Document FindSaved(string path)
        {
            return path != null && saved.TryGetValue(Key(path), out var document) ? document : null;
        }

        internal List<RibbonPanel> Panels(Tab tab)
        {
            if (!Ribbon.TryGetValue(tab, out var panels))
            {
                panels = new List<RibbonPanel>();
                Ribbon[tab] = panels;
            }
            return panels;
        }

        private static string Key(string path) => path.Replace('\\', '/');
    }
}
