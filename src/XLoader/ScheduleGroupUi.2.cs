using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Color = System.Drawing.Color;
using Document = Autodesk.Revit.DB.Document;
using Transaction = Autodesk.Revit.DB.Transaction;

namespace XLoader
{
    public partial class ScheduleGroupUi : Form
    {
        private Document Doc { get; set; }
        private ViewSchedule ViewSchedule { get; set; }
        private ParameterData ParameterIdWrite { get; set; }
        private ParameterData ParameterIdSource { get; set; }

        public ScheduleGroupUi(ViewSchedule viewSchedule)
        {
            InitializeComponent();
            ViewSchedule = viewSchedule;
            Doc = viewSchedule.Document;
            // The designed size becomes the smallest size the dialog can be resized to.
            MinimumSize = this.Size;

        }

        private void ScheduleGroupUi_Load(object sender, EventArgs e)
        {
            PopulateParameters();
        }

        internal void PopulateParameters()
        {
            IList<ScheduleFieldId> fieldOrder = ViewSchedule.Definition.GetFieldOrder();
            List<ParameterData> availableParam = new List<ParameterData>();
            List<ParameterData> exclusiveParam = new List<ParameterData>();

            foreach (ScheduleFieldId id in fieldOrder)
            {
                ScheduleField f = ViewSchedule.Definition.GetField(id);
                // Fields with no parameter behind them, such as counts or formulas, and Material
                // fields are left out of both lists.
                if (f.ParameterId == null || f.ParameterId == ElementId.InvalidElementId || f.FieldType == ScheduleFieldType.Material) continue;
                ParameterData p = null;
                // Built-in parameters have negative ids. Values that are not defined in
                // BuiltInParameter are skipped, so those fields are not offered.
                if (f.ParameterId.Value < -1)
                {
                    BuiltInParameter bip = BuiltInParameter.ALL_MODEL_TYPE_NAME;

                    if (Enum.TryParse(f.ParameterId.Value.ToString(), true, out bip)
                        && Enum.IsDefined(typeof(BuiltInParameter), bip))
                    {
                        p = new ParameterData(LabelUtils.GetLabelFor(bip), new ElementId(bip), f.FieldType);
                    }
                }
                else
                {
                    Element e = Doc.GetElement(f.ParameterId);
                    if (e is ParameterElement pe)
                    {
                        p = new ParameterData(pe.Name, pe.Id, f.FieldType);
                    }
                }

                if (p != null)
                {
                    // This condition is true for every spec, so each parameter is added to the
                    // target list as well.
                    if (f.GetSpecTypeId() != SpecTypeId.String.Text || f.GetSpecTypeId() != SpecTypeId.String.MultilineText)
                    {
                        exclusiveParam.Add(p);
                    }
                    availableParam.Add(p);
                }
            }

            boxSource.DataSource = availableParam;
            SetIndex(boxSource, availableParam, Properties.Settings.Default.ScheduleGroupSource);
            boxWrite.DataSource = exclusiveParam;
            SetIndex(boxWrite, exclusiveParam, Properties.Settings.Default.ScheduleGroupWrite);
        }

        /// <summary>
        /// Selects the item whose id matches the saved setting, and falls back to the first item
        /// when there is no match. An empty list leaves the selection untouched.
        /// </summary>
        internal void SetIndex(ComboBox control, List<ParameterData> available, long toSet)
        {
            IEnumerable<ParameterData> filterToBeSet = available.Where(t => t.ParameterId.Value == toSet);

            int indexToSet = 0;
            if (filterToBeSet.Any())
            {
                indexToSet = available.IndexOf(filterToBeSet.First());
                indexToSet = indexToSet < 0 ? 0 : indexToSet;
            }
            if (control.Items.Count > 0)
            {
                control.SelectedIndex = indexToSet;
            }
        }

        internal void UpdateParameter()
        {
            var sortedBy = ViewSchedule.Definition.GetSortGroupFields();

            FilteredElementCollector collector = new FilteredElementCollector(Doc, this.ViewSchedule.Id).WhereElementIsNotElementType();
            List<ValueGroup> groupValues = new List<ValueGroup>();
            foreach (Element element in collector)
            {
                // A single element that cannot be edited cancels the whole run before any
                // transaction starts, so nothing is written.
                if (!XUtils.ElementIsAvailable(element, out string who))
                {
                    MessageBox.Show(who + " needs to relinquish elements.");
                    return;
                }
                // Fields that come out empty add nothing to the key, so those elements group with
                // the ones whose field strings match once the empty ones are left out.
                string sortGroup = string.Empty;
                foreach (var item in sortedBy)
                {
                    var param = GetParameter(ViewSchedule.Definition.GetField(item.FieldId).ParameterId, element);
                    if (GetParameterString(param, out string value))
                    {
                        sortGroup += value;
                    }
                }

                string fixVaries = string.Empty;
                Element source = element;

                // Fields of type FromRoom read from the instance's room. If the element is not a
                // family instance, or has no room, the element itself is read instead.
                if (ParameterIdSource.ScheduleFieldType == ScheduleFieldType.FromRoom && element is FamilyInstance fam && fam.Room != null)
                {
                    source = fam.Room;
                }
                var takeValue = GetParameter(ParameterIdSource.ParameterId, source);

                GetParameterString(takeValue, out fixVaries);

                ValueGroup v = new ValueGroup(element, sortGroup, fixVaries); ;
                groupValues.Add(v);
            }

            // Elements whose sort/group field strings join into the same text fall into one group.
            // Because the values are joined with no separator, "1"+"23" and "12"+"3" produce the
            // same key.
            var group = groupValues.GroupBy(t => t.GroupKey);

            int count = 0;
            using (Transaction t = new Transaction(Doc, "Itemize Varies"))
            {
                t.Start();
                // Each group's result is written into every element of that group, all inside one
                // transaction. The count only includes parameters that exist and are writable.
                for (int i = 0; i < group.Count(); i++)
                {
                    var val = group.ElementAt(i);

                    string consolodatedValue = string.Empty;

                    var sorting = val.Where(s => !string.IsNullOrEmpty(s.ValueForFix)).Select(s => s.ValueForFix).ToList();

                    // Sorting happens before Distinct, and Distinct keeps first-seen order, so the
                    // joined list comes out naturally ordered with repeats removed. For example,
                    // "B10", "B2", "B2" becomes "B2\nB10\n".
                    sorting.Sort(new AlphanumComparator<string>());

                    foreach (var v in sorting.Distinct().ToList())
                    {
                        // Every value, the last one included, is followed by a newline. A group
                        // with no non-empty source values writes an empty string.
                        consolodatedValue += $"{v}{Environment.NewLine}";
                    }

                    foreach (var w in val)
                    {
                        var param = GetParameter(ParameterIdWrite.ParameterId, w.Element);
                        if (param != null && param.IsReadOnly == false)
                        {
                            param.Set(consolodatedValue);
                            count++;
                        }
                    }
                }

                t.Commit();
            }

            MessageBox.Show($"{count} elements updated.",
                "Update Count");
            this.Close();
        }

        internal class ValueGroup
        {
            public string GroupKey { get; set; }
            public string ValueForFix { get; set; }
            public Element Element { get; set; }

            public ValueGroup(Element element, string groupKey, string valueForFix)
            {
                GroupKey = groupKey;
                Element = element;
                ValueForFix = valueForFix;
            }
        }

        internal class ParameterData
        {
            public string ParameterName { get; set; } = string.Empty;
            public ElementId ParameterId { get; set; }
            public ScheduleFieldType ScheduleFieldType { get; set; }

            public ParameterData(string name, ElementId id, ScheduleFieldType fieldType)
            {
                ParameterId = id;
                ParameterName = name;
                ScheduleFieldType = fieldType;
            }

            public override string ToString()
            {
                return ParameterName;
            }
        }
        private bool ElementIsAvailable(Element element, out string owner)
        {
            owner = "";
            if (element == null) return false;

            bool available = true;
            Document doc = element.Document;

            if (doc.IsWorkshared == false)
                return true;

            var status = WorksharingUtils.GetCheckoutStatus(doc, element.Id, out owner);
            if (status == CheckoutStatus.OwnedByOtherUser)
            {
                available = false;
                owner = $"Element is owned by {owner}";
            }
            var modelStatus = WorksharingUtils.GetModelUpdatesStatus(doc, element.Id);
            if (modelStatus == ModelUpdatesStatus.DeletedInCentral)
            {
                available = false;
                owner = $"Element is {ModelUpdatesStatus.DeletedInCentral.ToString()}";
            }
            else if (modelStatus == ModelUpdatesStatus.UpdatedInCentral)
            {
                available = false;
                owner = $"Element is {ModelUpdatesStatus.UpdatedInCentral.ToString()}";
            }

            return available;
        }

        /// <summary>
        /// Ids below -1 are treated as built-in parameters. Any other id has to resolve to a
        /// ParameterElement, otherwise this returns null.
        /// </summary>
        private static Parameter GetParameter(ElementId parameterId, Element element)
        {
            Parameter ret = null;

            if (parameterId.Value < -1)
            {
                BuiltInParameter bip = (BuiltInParameter)parameterId.Value;

                ret = GetParameter(element, bip);
            }
            else
            {
                if (element.Document.GetElement(parameterId) is ParameterElement pe)
                {
                    InternalDefinition def = pe.GetDefinition();

                    ret = GetParameter(element, def);
                }
            }
            return ret;
        }

        /// <summary>
        /// The instance is checked first, and then its type, so fields that come from the type
        /// still resolve for the instance.
        /// </summary>
        private static Parameter GetParameter(Element element, BuiltInParameter bip)
        {
            Parameter ret = element.get_Parameter(bip);
            if (ret == null && element.Document.GetElement(element.GetTypeId()) is ElementType type)
            {
                ret = type.get_Parameter(bip);
            }
            return ret;
        }

        private static Parameter GetParameter(Element element, InternalDefinition bip)
        {
            Parameter ret = element.get_Parameter(bip);
            if (ret == null && element.Document.GetElement(element.GetTypeId()) is ElementType type)
            {
                ret = type.get_Parameter(bip);
            }
            return ret;
        }

        private bool GetParameterString(Parameter parameter, out string value)
        {
            value = string.Empty;
            if (parameter == null) return false;
            // A Yes/No parameter without a value still goes on and is read with AsInteger, so an
            // unset box gives "NO".
            if (parameter.HasValue == false && parameter.Definition.GetDataType() != SpecTypeId.Boolean.YesNo) return false;

            if (parameter.StorageType == StorageType.ElementId)
            {
                Element element = parameter.Element;
                if (element == null) return false;

                // For family, family-and-type and type parameters, the name is read from the
                // element that owns the parameter, not from the id it stores.
                if (parameter.Id == new ElementId(BuiltInParameter.ELEM_FAMILY_PARAM))
                {
                    if (element is ElementType type)
                    {
                        value = type.FamilyName;
                    }
                }
                else if (parameter.Id == new ElementId(BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM))
                {
                    value = parameter.AsValueString();
                }
                else if (parameter.Id == new ElementId(BuiltInParameter.ELEM_TYPE_PARAM))
                {
                    if (element is ElementType eT)
                    {
                        value = eT.Name;
                    }
                }
                else
                {
                    // Any other id-valued parameter is written as the id number, not as the name
                    // of the element it points to.
                    value = parameter.AsElementId() + string.Empty;
                }
            }
            else if (parameter.StorageType == StorageType.Integer || parameter.StorageType == StorageType.Double)
            {
                if (parameter.Definition.GetDataType() == SpecTypeId.Boolean.YesNo)
                {
                    int i = parameter.AsInteger();
                    value = i == 0 ? "NO" : "YES";
                }
                else
                {
                    value = parameter.AsValueString();
                }
            }
            else
            {
                value = parameter.AsString();
            }
            // Values are trimmed, and the method returns false when nothing is left. Callers
            // therefore drop blank values.
            value = value ?? string.Empty;
            value = value.Trim();
            return (!string.IsNullOrEmpty(value));
        }

        private void btUpdate_Click(object sender, EventArgs e)
        {
            ParameterIdSource = boxSource.SelectedItem as ParameterData;
            ParameterIdWrite = boxWrite.SelectedItem as ParameterData;

            if (ParameterIdSource == null || ParameterIdWrite == null) return;

            // Using the same parameter as both source and target would overwrite the values while
            // they are still being read.
            if (ParameterIdSource.ParameterId.Value == ParameterIdWrite.ParameterId.Value)
            {
                MessageBox.Show("Can't write to and from the same parameter.");
                return;
            }

            if (MessageBox.Show("Parameters look correct?" + "\n" + "Dont update the <varies> parameter.", "Update", MessageBoxButtons.YesNo) != DialogResult.Yes)
            {
                MessageBox.Show("Cancelled");
                return;
            }

            UpdateParameter();

        }

        /// <summary>
        /// The choice is only saved when both boxes are set and different, so an invalid pair never
        /// replaces the last good one.
        /// </summary>
        private void ScheduleGroupUi_FormClosing(object sender, FormClosingEventArgs e)
        {
            ParameterIdSource = boxSource.SelectedItem as ParameterData;
            ParameterIdWrite = boxWrite.SelectedItem as ParameterData;

            if (ParameterIdSource == null || ParameterIdWrite == null) return;
            if (ParameterIdSource.ParameterId.Value == ParameterIdWrite.ParameterId.Value) return;

            Properties.Settings.Default.ScheduleGroupSource = ParameterIdSource.ParameterId.Value;
            Properties.Settings.Default.ScheduleGroupWrite = ParameterIdWrite.ParameterId.Value;
            Properties.Settings.Default.Save();
        }

        public class AlphanumComparator<T> : IComparer<T>
        {
            private enum ChunkType { Alphanumeric, Numeric };

            /// <summary>
            /// Returns true when ch belongs to the same kind of run (digits or non-digits) as
            /// otherCh, the first character of the current chunk.
            /// </summary>
            private bool InChunk(char ch, char otherCh)
            {
                ChunkType type = ChunkType.Alphanumeric;

                if (char.IsDigit(otherCh))
                    type = ChunkType.Numeric;

                if ((type == ChunkType.Alphanumeric && char.IsDigit(ch))
                    || (type == ChunkType.Numeric && !char.IsDigit(ch)))
                {
                    return false;
                }

                return true;
            }

            public int Compare(T x, T y)
            {
                var s1 = x as string;
                var s2 = y as string;
                // Anything that is not a string compares as equal to everything.
                if (s1 == null || s2 == null)
                {
                    return 0;
                }

                int thisMarker = 0;
                int thatMarker = 0;
                long ulongA = 0;
                // Compares chunk by chunk: runs of digits against runs of digits compare by
                // numeric value, and anything else compares as strings. For example, "A2" sorts
                // before "A10" because 2 < 10, where plain string order would put "A10" first.
                while ((thisMarker < s1.Length) || (thatMarker < s2.Length))
                {
                    // Once one string runs out while the other still has characters, the shorter
                    // string sorts first: "A1" comes before "A1B".
                    if (thisMarker >= s1.Length)
                    {
                        return -1;
                    }
                    else if (thatMarker >= s2.Length)
                    {
                        return 1;
                    }
                    char thisCh = s1[thisMarker];
                    char thatCh = s2[thatMarker];

                    StringBuilder thisChunk = new StringBuilder();
                    StringBuilder thatChunk = new StringBuilder();

                    // The first character always starts a chunk. After that, characters are added
                    // only while they stay the same kind as that first one.
                    while ((thisMarker < s1.Length) && (thisChunk.Length == 0 || InChunk(thisCh, thisChunk[0])))
                    {
                        thisChunk.Append(thisCh);
                        thisMarker++;

                        if (thisMarker < s1.Length)
                        {
                            thisCh = s1[thisMarker];
                        }
                    }

                    while ((thatMarker < s2.Length) && (thatChunk.Length == 0 || InChunk(thatCh, thatChunk[0])))
                    {
                        thatChunk.Append(thatCh);
                        thatMarker++;

                        if (thatMarker < s2.Length)
                        {
                            thatCh = s2[thatMarker];
                        }
                    }

                    int result = 0;
                    // If both chunks contain numeric characters, sort them numerically
                    if (char.IsDigit(thisChunk[0]) && char.IsDigit(thatChunk[0]))
                    {
                        // Each digit run is parsed as a 64-bit integer, so a run longer than the
                        // Int64 range makes Convert.ToInt64 throw. Leading zeros drop out, so
                        // "007" and "7" compare equal here.
                        long thisNumericChunk1 = Convert.ToInt64(thisChunk.ToString());
                        ulongA = Convert.ToInt64(thatChunk.ToString());

                        if (thisNumericChunk1 < ulongA)
                        {
                            result = -1;
                        }

                        if (thisNumericChunk1 > ulongA)
                        {
                            result = 1;
                        }
                    }
                    else
                    {
                        // Non-numeric chunks use the culture-sensitive string.CompareTo, so the
                        // order of letters and case follows the current culture.
                        result = thisChunk.ToString().CompareTo(thatChunk.ToString());
                    }

                    if (result != 0)
                    {
                        return result;
                    }
                }

                return 0;
            }
        }
    }
}
