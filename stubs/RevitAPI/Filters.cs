// Stands in for Autodesk Revit's API (Revit 2020): element filters and FilteredElementCollector, which
// filter the elements of a document for real (by runtime class, category, element-type or not).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public abstract class ElementFilter : APIObject
    {
        internal ElementFilter(bool inverted)
        {
            Inverted = inverted;
        }

        public bool Inverted { get; }

        public bool PassesFilter(Element element) => Matches(element) != Inverted;

        public bool PassesFilter(Document document, ElementId id)
        {
            var element = document.GetElement(id);
            return element != null && PassesFilter(element);
        }

        internal abstract bool Matches(Element element);
    }

    public class ElementClassFilter : ElementFilter
    {
        private readonly Type elementClass;

        public ElementClassFilter(Type type) : this(type, false)
        {
        }

        public ElementClassFilter(Type type, bool inverted) : base(inverted)
        {
            if (type == null || !typeof(Element).IsAssignableFrom(type))
            {
                throw new Exceptions.ArgumentException("The type is not an element class.", "type");
            }
            elementClass = type;
        }

        internal override bool Matches(Element element) => elementClass.IsInstanceOfType(element);
    }

    public class ElementCategoryFilter : ElementFilter
    {
        public ElementCategoryFilter(BuiltInCategory category) : this(new ElementId(category), false)
        {
        }

        public ElementCategoryFilter(BuiltInCategory category, bool inverted) : this(new ElementId(category), inverted)
        {
        }

        public ElementCategoryFilter(ElementId categoryId) : this(categoryId, false)
        {
        }

        public ElementCategoryFilter(ElementId categoryId, bool inverted) : base(inverted)
        {
            CategoryId = categoryId;
        }

        public ElementId CategoryId { get; }

        internal override bool Matches(Element element) => element.Category != null && element.Category.Id == CategoryId;
    }

    public class ElementIsElementTypeFilter : ElementFilter
    {
        public ElementIsElementTypeFilter() : this(false)
        {
        }

        public ElementIsElementTypeFilter(bool inverted) : base(inverted)
        {
        }

        internal override bool Matches(Element element) => element is ElementType;
    }

    public class LogicalAndFilter : ElementFilter
    {
        private readonly List<ElementFilter> filters;

        public LogicalAndFilter(ElementFilter filter1, ElementFilter filter2) : this(new List<ElementFilter> { filter1, filter2 })
        {
        }

        public LogicalAndFilter(IList<ElementFilter> filters) : base(false)
        {
            if (filters == null || filters.Count == 0 || filters.Any(f => f == null))
            {
                throw new Exceptions.ArgumentException("The list of filters is empty or holds null.", "filters");
            }
            this.filters = filters.ToList();
        }

        internal override bool Matches(Element element) => filters.All(f => f.PassesFilter(element));
    }

    public class LogicalOrFilter : ElementFilter
    {
        private readonly List<ElementFilter> filters;

        public LogicalOrFilter(ElementFilter filter1, ElementFilter filter2) : this(new List<ElementFilter> { filter1, filter2 })
        {
        }

        public LogicalOrFilter(IList<ElementFilter> filters) : base(false)
        {
            if (filters == null || filters.Count == 0 || filters.Any(f => f == null))
            {
                throw new Exceptions.ArgumentException("The list of filters is empty or holds null.", "filters");
            }
            this.filters = filters.ToList();
        }

        internal override bool Matches(Element element) => filters.Any(f => f.PassesFilter(element));
    }

    public class FilteredElementCollector : IEnumerable<Element>, IDisposable
    {
        private readonly Document document;
        private readonly List<ElementFilter> filters = new List<ElementFilter>();

        public FilteredElementCollector(Document document)
        {
            this.document = document ?? throw new Exceptions.ArgumentNullException("document");
        }

        public FilteredElementCollector OfClass(Type type) => WherePasses(new ElementClassFilter(type));

        public FilteredElementCollector OfCategory(BuiltInCategory category) => WherePasses(new ElementCategoryFilter(category));

        public FilteredElementCollector OfCategoryId(ElementId categoryId) => WherePasses(new ElementCategoryFilter(categoryId));

        public FilteredElementCollector WhereElementIsElementType() => WherePasses(new ElementIsElementTypeFilter());

        public FilteredElementCollector WhereElementIsNotElementType() => WherePasses(new ElementIsElementTypeFilter(true));

        public FilteredElementCollector WherePasses(ElementFilter filter)
        {
            filters.Add(filter ?? throw new Exceptions.ArgumentNullException("filter"));
            return this;
        }

        public IList<Element> ToElements() => Evaluate().ToList();

        public ICollection<ElementId> ToElementIds() => Evaluate().Select(e => e.Id).ToList();

        public Element FirstElement() => Evaluate().FirstOrDefault();

        public ElementId FirstElementId() => FirstElement()?.Id ?? ElementId.InvalidElementId;

        public int GetElementCount() => Evaluate().Count();

        public IEnumerator<Element> GetEnumerator() => Evaluate().ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Does nothing in this stub, unlike Revit, where Dispose frees the collector's native
        /// object.
        /// </summary>
        public void Dispose()
        {
        }

        private IEnumerable<Element> Evaluate()
        {
            if (filters.Count == 0)
            {
                throw new Exceptions.InvalidOperationException("The collector does not have a filter applied. Extraction or iteration of elements is not permitted without a filter.");
            }
            return document.AllElements().Where(e => filters.All(f => f.PassesFilter(e))).ToList();
        }
    }
}
