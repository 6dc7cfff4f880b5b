// Stands in for Autodesk Revit's API (Revit 2020, RevitAPIUI): the UI applications, UI documents,
// external command and application interfaces, and the ribbon (panels and buttons kept in memory for
// the session; creating a panel whose name is taken throws Revit's ArgumentException). Button images
// keep Revit's WPF ImageSource signatures but are held as plain objects, so only those members touch
// WPF. UIControlledApplication and ExternalCommandData are made by RevitStandIn.StandIn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;
using Application = Autodesk.Revit.ApplicationServices.Application;

namespace Autodesk.Revit.UI
{
    public enum Result
    {
        Failed = -1,
        Succeeded = 0,
        Cancelled = 1,
    }

    public enum Tab
    {
        AddIns = 0,
        Analyze = 1,
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);

        Result OnShutdown(UIControlledApplication application);
    }

    public class ExternalCommandData
    {
        internal ExternalCommandData(UIApplication application)
        {
            Application = application;
            JournalData = new Dictionary<string, string>();
            View = application.ActiveUIDocument?.ActiveView;
        }

        public UIApplication Application { get; set; }
        public IDictionary<string, string> JournalData { get; set; }
        public View View { get; set; }
    }

    public class UIApplication : IDisposable
    {
        public UIApplication(Application revitApp)
        {
            Application = revitApp ?? throw new Exceptions.ArgumentNullException("revitApp");
        }

        public Application Application { get; }
        public UIDocument ActiveUIDocument => Application.ActiveUIDocument;
        public AddInId ActiveAddInId => Application.ActiveAddInId;

        /// <summary>
        /// Handlers run only when the host calls StandIn.RaiseIdling; Revit raises this event on
        /// its own whenever it goes idle.
        /// </summary>
        public event EventHandler<IdlingEventArgs> Idling
        {
            add => Application.Idling += value;
            remove => Application.Idling -= value;
        }

        /// <summary>Opens a document saved in this session with Document.SaveAs and makes it active.</summary>
        public UIDocument OpenAndActivateDocument(string fileName)
        {
            var document = Application.FindSaved(fileName);
            if (document == null || !document.IsValidObject)
            {
                throw new Exceptions.FileNotFoundException("The file \"" + fileName + "\" does not exist.");
            }
            if (Application.ActiveUIDocument?.Document != document)
            {
                Application.ActiveUIDocument = new UIDocument(document);
            }
            return Application.ActiveUIDocument;
        }

        public RibbonPanel CreateRibbonPanel(string panelName) => Ribbons.Create(Application, Tab.AddIns, panelName);

        public RibbonPanel CreateRibbonPanel(Tab tab, string panelName) => Ribbons.Create(Application, tab, panelName);

        public List<RibbonPanel> GetRibbonPanels() => GetRibbonPanels(Tab.AddIns);

        public List<RibbonPanel> GetRibbonPanels(Tab tab) => Application.Panels(tab).ToList();

        public void Dispose()
        {
        }
    }

    public class UIControlledApplication
    {
        internal UIControlledApplication(Application application)
        {
            Session = application;
        }

        public AddInId ActiveAddInId => Session.ActiveAddInId;

        public event EventHandler<IdlingEventArgs> Idling
        {
            add => Session.Idling += value;
            remove => Session.Idling -= value;
        }

        public RibbonPanel CreateRibbonPanel(string panelName) => Ribbons.Create(Session, Tab.AddIns, panelName);

        public RibbonPanel CreateRibbonPanel(Tab tab, string panelName) => Ribbons.Create(Session, tab, panelName);

        public List<RibbonPanel> GetRibbonPanels() => GetRibbonPanels(Tab.AddIns);

        public List<RibbonPanel> GetRibbonPanels(Tab tab) => Session.Panels(tab).ToList();

        internal Application Session { get; }
    }

    public class UIDocument : IDisposable
    {
        public UIDocument(Document document)
        {
            Document = document ?? throw new Exceptions.ArgumentNullException("document");
            if (document.Selection == null)
            {
                document.Selection = new global::Autodesk.Revit.UI.Selection.Selection(document);
            }
        }

        public Document Document { get; }
        public UIApplication Application => new UIApplication(Document.Application);
        public global::Autodesk.Revit.UI.Selection.Selection Selection => Document.Selection;

        public View ActiveView
        {
            get => Document.ActiveViewInternal;
            set
            {
                if (value == null || value.Document != Document || !value.IsValidObject)
                {
                    throw new Exceptions.ArgumentException("The view is not a view of this document.", "ActiveView");
                }
                Document.ActiveViewInternal = value;
            }
        }

        /// <summary>
        /// Does nothing in this stub, whereas Revit redraws the active view.
        /// </summary>
        public void RefreshActiveView()
        {
        }

        public void Dispose()
        {
        }
    }

    /// <summary>Stand-in plumbing: the panel list of a session.</summary>
    internal static class Ribbons
    {
        internal static RibbonPanel Create(Application application, Tab tab, string panelName)
        {
            if (string.IsNullOrEmpty(panelName))
            {
                throw new Exceptions.ArgumentException("The panel name is empty.", "panelName");
            }
            var panels = application.Panels(tab);
            if (panels.Any(p => p.Name == panelName))
            {
                throw new Exceptions.ArgumentException("The panel \"" + panelName + "\" already exists on the tab.", "panelName");
            }
            var panel = new RibbonPanel(panelName);
            panels.Add(panel);
            return panel;
        }
    }

    public class RibbonPanel
    {
        private readonly List<RibbonItem> items = new List<RibbonItem>();

        internal RibbonPanel(string name)
        {
            Name = name;
            Title = name;
        }

        public string Name { get; set; }
        public string Title { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;

        public RibbonItem AddItem(RibbonItemData itemData)
        {
            if (itemData == null || string.IsNullOrEmpty(itemData.Name) || items.Any(i => i.Name == itemData.Name))
            {
                throw new Exceptions.ArgumentException("The item name is empty or already used on this panel.", "itemData");
            }
            RibbonItem item;
            if (itemData is SplitButtonData)
            {
                item = new SplitButton(itemData);
            }
            else if (itemData is PulldownButtonData)
            {
                item = new PulldownButton(itemData);
            }
            else if (itemData is PushButtonData pushButtonData)
            {
                item = new PushButton(pushButtonData);
            }
            else
            {
                throw new Exceptions.ArgumentException("The item data cannot be added to a panel.", "itemData");
            }
            items.Add(item);
            return item;
        }

        /// <summary>
        /// Records nothing in this stub, whereas Revit draws a separator on the panel after the
        /// items added so far.
        /// </summary>
        public void AddSeparator()
        {
        }

        public IList<RibbonItem> GetItems() => items.ToList();
    }

    public abstract class RibbonItemData
    {
        private object toolTipImage;

        internal RibbonItemData(string name, string text)
        {
            Name = name;
            Text = text;
        }

        public string Name { get; set; }
        public string Text { get; set; }
        public string ToolTip { get; set; }
        public string LongDescription { get; set; }

        public ImageSource ToolTipImage
        {
            get => (ImageSource)toolTipImage;
            set => toolTipImage = value;
        }

        internal object ToolTipImageObject => toolTipImage;
    }

    public abstract class ButtonData : RibbonItemData
    {
        private object image;
        private object largeImage;

        internal ButtonData(string name, string text) : base(name, text)
        {
        }

        public ImageSource Image
        {
            get => (ImageSource)image;
            set => image = value;
        }

        public ImageSource LargeImage
        {
            get => (ImageSource)largeImage;
            set => largeImage = value;
        }

        internal object ImageObject => image;
        internal object LargeImageObject => largeImage;
    }

    public class PushButtonData : ButtonData
    {
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text)
        {
            AssemblyName = assemblyName;
            ClassName = className;
        }

        public string AssemblyName { get; set; }
        public string ClassName { get; set; }
        public string AvailabilityClassName { get; set; }
    }

    public class PulldownButtonData : ButtonData
    {
        public PulldownButtonData(string name, string text) : base(name, text)
        {
        }
    }

    public class SplitButtonData : PulldownButtonData
    {
        public SplitButtonData(string name, string text) : base(name, text)
        {
        }
    }

    public abstract class RibbonItem
    {
        private object toolTipImage;

        internal RibbonItem(RibbonItemData data)
        {
            Name = data.Name;
            ItemText = data.Text;
            ToolTip = data.ToolTip;
            LongDescription = data.LongDescription;
            toolTipImage = data.ToolTipImageObject;
        }

        public string Name { get; }
        public string ItemText { get; set; }
        public string ToolTip { get; set; }
        public string LongDescription { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;

        public ImageSource ToolTipImage
        {
            get => (ImageSource)toolTipImage;
            set => toolTipImage = value;
        }
    }

    public abstract class RibbonButton : RibbonItem
    {
        private object image;
        private object largeImage;

        internal RibbonButton(RibbonItemData data) : base(data)
        {
            var button = data as ButtonData;
            image = button?.ImageObject;
            largeImage = button?.LargeImageObject;
        }

        public ImageSource Image
        {
            get => (ImageSource)image;
            set => image = value;
        }

        public ImageSource LargeImage
        {
            get => (ImageSource)largeImage;
            set => largeImage = value;
        }
    }

    public class PushButton : RibbonButton
    {
        internal PushButton(PushButtonData data) : base(data)
        {
            AssemblyName = data.AssemblyName;
            ClassName = data.ClassName;
            AvailabilityClassName = data.AvailabilityClassName;
        }

        public string AssemblyName { get; set; }
        public string ClassName { get; set; }
        public string AvailabilityClassName { get; set; }
    }

    public class PulldownButton : RibbonButton
    {
        private readonly List<PushButton> buttons = new List<PushButton>();

        internal PulldownButton(RibbonItemData data) : base(data)
        {
        }

        public PushButton AddPushButton(PushButtonData buttonData)
        {
            if (buttonData == null || string.IsNullOrEmpty(buttonData.Name) || buttons.Any(b => b.Name == buttonData.Name))
            {
                throw new Exceptions.ArgumentException("The button name is empty or already used in this button.", "buttonData");
            }
            var button = new PushButton(buttonData);
            buttons.Add(button);
            OnAdded(button);
            return button;
        }

        /// <summary>
        /// Records nothing in this stub, whereas Revit adds a separator line to the drop-down list.
        /// </summary>
        public void AddSeparator()
        {
        }

        public IList<PushButton> GetItems() => buttons.ToList();

        internal virtual void OnAdded(PushButton button)
        {
        }
    }

    public class SplitButton : PulldownButton
    {
        internal SplitButton(RibbonItemData data) : base(data)
        {
        }

        public PushButton CurrentButton { get; set; }
        public bool IsSynchronizedWithCurrentItem { get; set; } = true;

        internal override void OnAdded(PushButton button)
        {
            CurrentButton = CurrentButton ?? button;
        }
    }
}

namespace Autodesk.Revit.DB.Events
{
    public class RevitAPIEventArgs : EventArgs
    {
        internal RevitAPIEventArgs()
        {
        }
    }
}

namespace Autodesk.Revit.UI.Events
{
    public class IdlingEventArgs : DB.Events.RevitAPIEventArgs
    {
        internal IdlingEventArgs()
        {
        }
    }
}
