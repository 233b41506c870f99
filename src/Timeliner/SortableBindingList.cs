using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Timeliner
{
    /// <summary>
    /// A binding list that a DataGridView can sort by clicking a column header.
    /// </summary>
    public class SortableBindingList<T> : BindingList<T>
    {
        private bool isSorted;
        private ListSortDirection sortDirection;
        private PropertyDescriptor sortProperty;

        public SortableBindingList() { }

        public SortableBindingList(IList<T> list) : base(list) { }

        protected override bool SupportsSortingCore => true;
        protected override bool IsSortedCore => isSorted;
        protected override ListSortDirection SortDirectionCore => sortDirection;
        protected override PropertyDescriptor SortPropertyCore => sortProperty;

        protected override void ApplySortCore(PropertyDescriptor prop, ListSortDirection direction)
        {
            var sorted = direction == ListSortDirection.Ascending
                ? Items.OrderBy(t => prop.GetValue(t)).ToList()
                : Items.OrderByDescending(t => prop.GetValue(t)).ToList();
            Items.Clear();
            foreach (var item in sorted) Items.Add(item);
            isSorted = true;
            sortDirection = direction;
            sortProperty = prop;
            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        protected override void RemoveSortCore() => isSorted = false;
    }

    /// <summary>
    /// The clouds of one sheet, grouped by the revision they belong to.
    /// </summary>
    public class RevisionData
    {
        public Dictionary<Autodesk.Revit.DB.ElementId, List<Autodesk.Revit.DB.RevisionCloud>> revisionId_clouds { get; } = new Dictionary<Autodesk.Revit.DB.ElementId, List<Autodesk.Revit.DB.RevisionCloud>>();
    }
}
