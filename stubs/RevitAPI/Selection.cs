// Stands in for Autodesk Revit's API (Revit 2020, RevitAPIUI): the selection of a document. It returns
// what was set on it, and each PickObject / PickObjects / PickPoint takes the next answer that the host
// queued with RevitStandIn.StandIn (PickElements, PickPoint, PressEscape), the way a user would answer
// the prompt. Elements that the selection filter refuses cannot be picked. With no answer queued, or
// after PressEscape, a pick throws Revit's OperationCanceledException, as Esc does in Revit.
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI.Selection
{
    public enum ObjectType
    {
        Nothing = 0,
        Element = 1,
        PointOnElement = 2,
        Edge = 3,
        Face = 4,
        LinkedElement = 5,
        Subelement = 6,
    }

    public interface ISelectionFilter
    {
        bool AllowElement(Element elem);

        bool AllowReference(Reference reference, XYZ position);
    }

    public class Selection : System.IDisposable
    {
        private readonly Document document;
        private readonly Queue<object> answers = new Queue<object>();
        private List<ElementId> selected = new List<ElementId>();

        internal Selection(Document document)
        {
            this.document = document;
        }

        public ICollection<ElementId> GetElementIds() => selected.Where(id => document.GetElement(id) != null).ToList();

        public void SetElementIds(ICollection<ElementId> elementIds)
        {
            selected = elementIds?.ToList() ?? throw new Exceptions.ArgumentNullException("elementIds");
        }

        public Reference PickObject(ObjectType objectType) => PickObject(objectType, null, null);

        public Reference PickObject(ObjectType objectType, string statusPrompt) => PickObject(objectType, null, statusPrompt);

        public Reference PickObject(ObjectType objectType, ISelectionFilter selectionFilter) => PickObject(objectType, selectionFilter, null);

        /// <summary>
        /// The status prompt is ignored here, whereas Revit shows it in the status bar while the
        /// user picks.
        /// </summary>
        public Reference PickObject(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
        {
            var picked = Pick(objectType, selectionFilter);
            if (picked.Count == 0)
            {
                throw new Exceptions.OperationCanceledException();
            }
            return picked[0];
        }

        public IList<Reference> PickObjects(ObjectType objectType) => PickObjects(objectType, null, null);

        public IList<Reference> PickObjects(ObjectType objectType, string statusPrompt) => PickObjects(objectType, null, statusPrompt);

        public IList<Reference> PickObjects(ObjectType objectType, ISelectionFilter selectionFilter) => PickObjects(objectType, selectionFilter, null);

        public IList<Reference> PickObjects(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
        {
            return Pick(objectType, selectionFilter);
        }

        public XYZ PickPoint() => PickPoint(null);

        /// <summary>
        /// The queued point is returned without checking for a work plane, unlike Revit, which
        /// needs one set in the active view before a point can be picked.
        /// </summary>
        public XYZ PickPoint(string statusPrompt)
        {
            var answer = Next();
            if (!(answer is XYZ point))
            {
                throw new System.InvalidOperationException("Stand-in: the next queued answer is not a point.");
            }
            return point;
        }

        public void Dispose()
        {
        }

        internal void Queue(object answer) => answers.Enqueue(answer);

        private List<Reference> Pick(ObjectType objectType, ISelectionFilter selectionFilter)
        {
            // Only whole elements can be picked here; Revit also lets the user pick faces, edges,
            // points on elements, linked elements and subelements, which throw
            // NotSupportedException in this stub.
            if (objectType != ObjectType.Element)
            {
                throw new System.NotSupportedException("Stand-in: only whole elements can be picked.");
            }
            if (!(Next() is ElementId[] ids))
            {
                throw new System.InvalidOperationException("Stand-in: the next queued answer is not a set of elements.");
            }
            return ids.Select(id => document.GetElement(id))
                .Where(e => e != null && (selectionFilter == null || selectionFilter.AllowElement(e)))
                .Select(e => new Reference(e))
                .ToList();
        }

        private object Next()
        {
            if (answers.Count == 0 || answers.Peek() == null)
            {
                if (answers.Count > 0)
                {
                    answers.Dequeue();
                }
                throw new Exceptions.OperationCanceledException();
            }
            return answers.Dequeue();
        }
    }
}
