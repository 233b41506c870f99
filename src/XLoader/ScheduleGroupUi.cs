/*
 * Lets the user pick two fields of a schedule and, for each set of elements that share the same
 * values in the schedule's sort/group fields, writes the sorted, de-duplicated values of the
 * source field into the target text field of every element in that set. On load,
 * PopulateParameters fills both drop-downs from the schedule fields and restores the last saved
 * choice through SetIndex. The Update button reads the two selections into ParameterIdSource and
 * ParameterIdWrite, checks them, asks for confirmation and then runs UpdateParameter, which relies
 * on those two properties already being set. Closing the form saves the selection to user
 * settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using System.Windows.Forms;
using DialogResult = System.Windows.Forms.DialogResult;

namespace XLoader
{
    public class ScheduleGroupUi : System.Windows.Forms.Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private ComboBox boxSource;
        private ComboBox boxWrite;
        private Label label1;
        private Label label2;
        private Button btUpdate;


        private Document Doc { get; set; }
        private ViewSchedule ViewSchedule { get; set; }

        /// <summary>
        /// The parameter the combined values are written to
        /// </summary>
        private ParameterData ParameterIdWrite { get; set; }

        /// <summary>
        /// The <varies> parameter whose values are combined
        /// </summary>
        private ParameterData ParameterIdSource { get; set; }


        /// <summary>
        /// Takes the document from the schedule, so every lookup and write happens in the
        /// schedule's own document.
        /// </summary>
        public ScheduleGroupUi(ViewSchedule viewSchedule)
        {
            InitializeComponent();
            ViewSchedule = viewSchedule;
            Doc = viewSchedule.Document;
            // Set after InitializeComponent so the designer size becomes the floor: the user can
            // enlarge the form but not shrink it below that size.
            MinimumSize = Size;
        }

        private void ScheduleGroupUi_Load(object sender, EventArgs e)
        {
            PopulateParameters();
        }

        internal void PopulateParameters()
        {
            // Uses the schedule's field order, so both lists follow the column order the user
            // sees.
            var order = ViewSchedule.Definition.GetFieldOrder();
            var allAvailable = new List<ParameterData>();
            var writable = new List<ParameterData>();

            foreach (var fieldId in order)
            {
                var field = ViewSchedule.Definition.GetField(fieldId);
                // Fields with no parameter behind them cannot be read or written by parameter id,
                // so they are skipped. Material fields are skipped as well.
                if (field.ParameterId == null ||
                    field.ParameterId == ElementId.InvalidElementId ||
                    field.FieldType == ScheduleFieldType.Material)
                {
                    continue;
                }

                ParameterData paraData = null;
                // Ids below -1 are built-in parameters. Enum.TryParse accepts any numeric string,
                // even one with no matching member, so IsDefined is what keeps out ids that have
                // no label.
                if (field.ParameterId.Value < -1)
                {
                    //Try to find the enum data value
                    if (Enum.TryParse(field.ParameterId.Value.ToString(), true, out BuiltInParameter bip))
                    {
                        if (Enum.IsDefined(typeof(BuiltInParameter), bip))
                        {
                            paraData = new ParameterData(LabelUtils.GetLabelFor(bip), new ElementId(bip), field.FieldType);
                        }
                    }
                }
                else
                {
                    // Other ids must resolve to a ParameterElement. Anything else gives null and
                    // the field is left out.
                    var pf = Doc.GetElement(field.ParameterId) as ParameterElement;
                    if (pf != null)
                    {
                        paraData = new ParameterData(pf.Name, pf.Id, field.FieldType);
                    }

                }

                if (paraData != null)
                {
                    // Every resolved field can be a source, but only text and multiline text
                    // fields can be targets, because the combined value is a string.
                    if (field.GetSpecTypeId() == SpecTypeId.String.Text ||
                        field.GetSpecTypeId() == SpecTypeId.String.MultilineText)
                    {
                        writable.Add(paraData);
                    }
                    allAvailable.Add(paraData);
                }
            }


            // No DisplayMember is set, so each item is shown through ParameterData.ToString, which
            // is the parameter name.
            boxSource.DataSource = allAvailable;
            SetIndex(boxSource, allAvailable, Properties.Settings.Default.ScheduleGroupSource);


            boxWrite.DataSource = writable;
            SetIndex(boxWrite, writable, Properties.Settings.Default.ScheduleGroupWrite);


        }

        /// <summary>
        /// Selects the first item whose id equals the saved id, or index 0 when there is no match.
        /// For example, if the items have ids [a, b, c] and c was saved, index 2 is selected. An
        /// empty combo is left alone, because setting index 0 on it would throw.
        /// </summary>
        internal void SetIndex(ComboBox control, List<ParameterData> available, long toSet)
        {
            var filter = available.Where(t => t.ParameterId.Value == toSet);

            //Set the index to match the one found in the settings
            int index = 0;
            if (filter.Any())
            {
                index = available.IndexOf(filter.First());
                index = index < 0 ? 0 : index;
            }

            if (control.Items.Count > 0)
            {
                control.SelectedIndex = index;
            }
        }

        /// <summary>
        /// One row of working data: an element from the schedule, the text key of its group, and
        /// its trimmed source value (empty when it has none).
        /// </summary>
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

        /// <summary>
        /// Works in two passes. First it reads a group key and a source value from every element,
        /// making no changes. Then it writes the combined values for each group inside a single
        /// transaction.
        /// </summary>
        internal void UpdateParameter()
        {
            // The key is built from every sort/group field in the definition, in that order.
            var groupFields = ViewSchedule.Definition.GetSortGroupFields();

            // Passing the view id limits the collector to elements shown in the schedule, and
            // element types are excluded.
            FilteredElementCollector collector =
                new FilteredElementCollector(Doc, ViewSchedule.Id)
                    .WhereElementIsNotElementType();


            var valueGroups = new List<ValueGroup>();

            foreach (var element in collector)
            {
                // This check runs during the read pass, before the transaction starts, so an
                // unavailable element stops the whole update and nothing has been written yet.
                if (!XUtils.ElementIsAvailable(element, out var owner))
                {
                    MessageBox.Show($"{owner} needs to relinquish elements.");
                    return;
                }

                //Collect the grouped values
                var groupKey = string.Empty;
                // Each group value is ended by a separator that no value holds. For example, "L1"
                // and "Door" give "L1\u0001Door\u0001", so "1" and "12" differ from "11" and "2",
                // and a field with no value still keeps its place in the key.
                foreach (var groupField in groupFields)
                {
                    var parameter = GetParameter(ViewSchedule.Definition.GetField(groupField.FieldId).ParameterId, element);
                    if (GetParameterString(parameter, out var stringValue))
                    {
                        groupKey += stringValue;
                    }
                    groupKey += "\u0001";
                }

                //Get the value to fix
                string valueToFix = string.Empty;

                Element targetElement = element;
                // For fields of type FromRoom, the value is read from the room of a family
                // instance. Other elements, or instances without a room, are read directly.
                if (ParameterIdSource.ScheduleFieldType == ScheduleFieldType.FromRoom)
                {
                    if (element is FamilyInstance instance && instance.Room != null)
                    {
                        targetElement = instance.Room;
                    }
                }

                var valueToFixParameter = GetParameter(ParameterIdSource.ParameterId, targetElement);
                // The return value is ignored. A missing value leaves an empty string, and empty
                // strings are dropped when values are combined.
                GetParameterString(valueToFixParameter, out valueToFix);





                var valueGroup = new ValueGroup(element, groupKey, valueToFix);
                valueGroups.Add(valueGroup);
            }


            //Itemize the values
            var itemizedGroups = valueGroups.GroupBy(t => t.GroupKey);
            // Counts parameter writes. Each element belongs to exactly one group, so each element
            // is counted at most once.
            int updatedCount = 0;

            // All writes share one transaction, so they commit together and appear as a single
            // undoable step named "Itemize Varies".
            using (Transaction trans = new Transaction(Doc, "Itemize Varies"))
            {
                trans.Start();
                // GroupBy keeps groups in the order their keys first appear in the collector.
                for (int i = 0; i < itemizedGroups.Count(); i++)
                {
                    var @group = itemizedGroups.ElementAt(i);
                    //Combine and paste the values
                    var combined = string.Empty;

                    // Empty values are removed and the rest are sorted before duplicates are
                    // dropped. For example, "A10", "A2", "A2" sorts to "A2", "A2", "A10", and
                    // after Distinct becomes "A2", "A10". Each value is then followed by a
                    // newline, including the last one.
                    List<string> values = @group.Where(s => !string.IsNullOrEmpty(s.ValueForFix)).Select(s => s.ValueForFix).ToList();
                    values.Sort(new AlphanumComparator<string>());

                    var distinct = values.Distinct().ToList();

                    foreach (var str in distinct)
                    {
                        combined += str + System.Environment.NewLine;
                    }

                    //Write to target parameter
                    foreach (var valueGroup in group)
                    {
                        // Every element in the group gets the same text, including elements whose
                        // own source value was empty. Elements whose target is missing or
                        // read-only are skipped and not counted. When the target is found only on
                        // the element's type, the write changes the type, which all of its
                        // instances share.
                        var paraToEdit = GetParameter(ParameterIdWrite.ParameterId, valueGroup.Element);
                        if (paraToEdit != null && !paraToEdit.IsReadOnly)
                        {
                            paraToEdit.Set(combined);
                            updatedCount++;
                        }
                    }
                }

                trans.Commit();
            }

            MessageBox.Show(updatedCount + " elements updated.", "Update Count");
            // Closing raises FormClosing, which saves the parameter choice that was just used.
            Close();
        }

        /// <summary>
        /// Returns true for any element in a document that is not workshared. Otherwise it fails
        /// when another user owns the element, or when the central model has deleted or updated it.
        /// If both conditions hit, the owner text is overwritten with the model-status message.
        /// </summary>
        private bool ElementIsAvailable(Element element, out string owner)
        {
            owner = "";
            if (element == null)
            {
                return false;
            }

             bool available = true;
            if (!element.Document.IsWorkshared)
            {
                return true;
            }

            CheckoutStatus checkoutStatus = WorksharingUtils.GetCheckoutStatus(element.Document, element.Id, out var ownerStr);
            if (checkoutStatus == CheckoutStatus.OwnedByOtherUser)
            {
                available = false;
                owner = "Element is owned by " + ownerStr;
            }

            ModelUpdatesStatus modelUpdatesStatus = WorksharingUtils.GetModelUpdatesStatus(element.Document, element.Id);
            switch (modelUpdatesStatus)
            {
                case ModelUpdatesStatus.DeletedInCentral:
                    available = false;
                    owner = "Element is " + ModelUpdatesStatus.DeletedInCentral;
                    break;
                case ModelUpdatesStatus.UpdatedInCentral:
                    available = false;
                    owner = "Element is " + ModelUpdatesStatus.UpdatedInCentral;
                    break;
            }

            return available;
        }

        /// <summary>
        /// Ids below -1 are cast directly to BuiltInParameter. Any other id is resolved through its
        /// ParameterElement definition. The result is null when neither route finds the parameter.
        /// </summary>
        private static Parameter GetParameter(ElementId parameterId, Element element)
        {
            Parameter para = null;
            if (parameterId.Value < -1)
            {
                var bip = (BuiltInParameter)parameterId.Value;
                para = GetParameter(element, bip);
            }
            else
            {
                var parameterElement = element.Document.GetElement(parameterId) as ParameterElement;
                if (parameterElement != null)
                {
                    var definition = parameterElement.GetDefinition();
                    para = GetParameter(element, definition);
                }
            }

            return para;
        }

        /// <summary>
        /// Looks on the instance first and then on its type, so fields that live on the type still
        /// resolve for instance elements.
        /// </summary>
        private static Parameter GetParameter(Element element, BuiltInParameter bip)
        {
            Parameter para = element.get_Parameter(bip);
            if (para == null)
            {
                var type = element.Document.GetElement(element.GetTypeId()) as ElementType;
                if (type != null)
                {
                    para = type.get_Parameter(bip);
                }
            }

            return para;
        }
        /// <summary>
        /// Same instance-then-type lookup as the built-in overload, but matched by definition.
        /// </summary>
        private static Parameter GetParameter(Element element, InternalDefinition bip)
        {
            Parameter para = element.get_Parameter(bip);
            if (para == null)
            {
                var type = element.Document.GetElement(element.GetTypeId()) as ElementType;
                if (type != null)
                {
                    para = type.get_Parameter(bip);
                }
            }

            return para;
        }

        /// <summary>
        /// Converts a parameter to display text and returns true only when the trimmed result is
        /// not empty. A null parameter, or an unset parameter that is not Yes/No, gives false with
        /// an empty value.
        /// </summary>
        private bool GetParameterString(Parameter parameter, out string value)
        {
            value = string.Empty;

            if (parameter == null)
            {
                return false;
            }

            // Yes/No parameters are let through even without a value. They are then read with
            // AsInteger below.
            if (!parameter.HasValue && parameter.Definition.GetDataType() !=SpecTypeId.Boolean.YesNo)
            {
                return false;
            }

            if (parameter.StorageType == StorageType.ElementId)
            {
                var element = parameter.Element;
                if (element == null)
                {
                    return false;
                }
                // Family name and type name come from the parameter's owner when it is an
                // ElementType, else from the owner's type.
                if (parameter.Id == new ElementId(BuiltInParameter.ELEM_FAMILY_PARAM))
                {
                    if ((element as ElementType ?? element.Document.GetElement(element.GetTypeId())) is ElementType type)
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
                    if ((element as ElementType ?? element.Document.GetElement(element.GetTypeId())) is ElementType type)
                    {
                        value = type.Name;
                    }
                }
                else
                {
                    // Any other element id is written as the id's text, not as a name.
                    value = parameter.AsElementId().ToString();
                }
            }
            else if (parameter.StorageType == StorageType.Integer || parameter.StorageType == StorageType.Double)
            {
                if (parameter.Definition.GetDataType() ==SpecTypeId.Boolean.YesNo)
                {
                    var isTrue = parameter.AsInteger();
                    // Zero reads as "NO" and any other integer as "YES".
                    value = isTrue == 0 ? "NO" : "YES";
                }
                else
                {
                    // Numbers are formatted by AsValueString, so the text follows the document's
                    // units.
                    value = parameter.AsValueString();
                }
            }
            else
            {
                value = parameter.AsString();
            }

            // AsString and AsValueString can return null, so the value is coalesced before
            // trimming.
            value = value ?? string.Empty;
            value = value.Trim();
            return !string.IsNullOrEmpty(value);
        }

        private void btUpdate_Click(object sender, EventArgs e)
        {
            // These properties are what UpdateParameter reads, so they must be set here before it
            // runs.
            ParameterIdSource = boxSource.SelectedItem as ParameterData;
            ParameterIdWrite = boxWrite.SelectedItem as ParameterData;

            if (ParameterIdSource == null || ParameterIdWrite == null)
            {
                return;
            }

            // Compares the numeric id values, so choosing the same parameter in both lists is
            // refused.
            if (ParameterIdSource.ParameterId.Value == ParameterIdWrite.ParameterId.Value)
            {
                MessageBox.Show("Can't write to and from the same parameter.");
                return;
            }

            var answer = MessageBox.Show("Parameters look correct?\nDont update the <varies> parameter.", "Update",
                MessageBoxButtons.YesNo);
            // Any answer other than Yes cancels and leaves the form open for another try.
            if (answer != DialogResult.Yes)
            {
                MessageBox.Show("Cancelled");
                return;
            }

            UpdateParameter();
        }

        /// <summary>
        /// Saves the ids only when both are selected and different, so an unusable pair is never
        /// stored for SetIndex to restore.
        /// </summary>
        private void ScheduleGroupUi_FormClosing(object sender, FormClosingEventArgs e)
        {


            ParameterIdSource = boxSource.SelectedItem as ParameterData;
            ParameterIdWrite = boxWrite.SelectedItem as ParameterData;


            if (ParameterIdSource == null || ParameterIdWrite == null)
            {
                return;
            }

            if (ParameterIdSource.ParameterId.Value == ParameterIdWrite.ParameterId.Value)
            {
                return;
            }

            Properties.Settings.Default.ScheduleGroupSource = ParameterIdSource.ParameterId.Value;
            Properties.Settings.Default.ScheduleGroupWrite = ParameterIdWrite.ParameterId.Value;

            Properties.Settings.Default.Save();
        }


        /// <summary>
        ///     Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Natural-order comparer. It splits each string into runs of digits and runs of
        /// non-digits, compares digit runs by numeric value, and compares other runs with the
        /// culture-aware string.CompareTo.
        /// </summary>
        public class AlphanumComparator<T> : IComparer<T>
        {
            /// <summary>
            /// Returns true when ch is the same kind as otherCh (both digits or both non-digits).
            /// Here otherCh is the first character of the chunk being built.
            /// </summary>
            private bool InChunk(char ch, char otherCh)
            {
                ChunkType type = ChunkType.Alphanumeric;

                if (char.IsDigit(otherCh))
                {
                    type = ChunkType.Numeric;
                }

                if ((type == ChunkType.Alphanumeric && char.IsDigit(ch))
                    || (type == ChunkType.Numeric && !char.IsDigit(ch)))
                {
                    return false;
                }

                return true;
            }

            public int Compare(T x, T y)
            {
                string s1 = x as string;
                string s2 = y as string;
                // A null or non-string argument compares as equal to anything.
                if (s1 == null || s2 == null)
                {
                    return 0;
                }

                int thisMarker = 0;
                int thatMarker = 0;

                while (thisMarker < s1.Length || thatMarker < s2.Length)
                {
                    // When one string runs out first while the other still has characters, the
                    // shorter string sorts first. For example, "A" sorts before "A1".
                    if (thisMarker >= s1.Length)
                    {
                        return -1;
                    }
                    if (thatMarker >= s2.Length)
                    {
                        return 1;
                    }
                    char thisCh = s1[thisMarker];
                    char thatCh = s2[thatMarker];

                    var thisChunk = new System.Text.StringBuilder();
                    var thatChunk = new System.Text.StringBuilder();

                    // Extends the chunk while each next character matches the kind of the chunk's
                    // first character. For example, "A12b" splits into "A", "12", "b".
                    while (thisMarker < s1.Length && (thisChunk.Length == 0 || InChunk(thisCh, thisChunk[0])))
                    {
                        thisChunk.Append(thisCh);
                        thisMarker++;

                        if (thisMarker < s1.Length)
                        {
                            thisCh = s1[thisMarker];
                        }
                    }

                    while (thatMarker < s2.Length && (thatChunk.Length == 0 || InChunk(thatCh, thatChunk[0])))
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
                        System.Numerics.BigInteger thisNumericChunk = System.Numerics.BigInteger.Parse(thisChunk.ToString());
                        System.Numerics.BigInteger thatNumericChunk = System.Numerics.BigInteger.Parse(thatChunk.ToString());

                        if (thisNumericChunk < thatNumericChunk)
                        {
                            result = -1;
                        }

                        if (thisNumericChunk > thatNumericChunk)
                        {
                            result = 1;
                        }
                    }
                    else
                    {
                        result = thisChunk.ToString().CompareTo(thatChunk.ToString());
                    }

                    if (result != 0)
                    {
                        return result;
                    }
                }

                return 0;
            }

            private enum ChunkType { Alphanumeric, Numeric };
        }

        /// <summary>
        /// One selectable field: its parameter id, its schedule field type (checked against
        /// FromRoom in UpdateParameter), and the name shown in the drop-downs.
        /// </summary>
        internal class ParameterData
        {
            public ElementId ParameterId { get; set; }
            public ScheduleFieldType ScheduleFieldType { get; set; }
            public string ParameterName { get; set; } = string.Empty;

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







        /// <summary>
        ///     Required method for Designer support - do not modify
        ///     the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScheduleGroupUi));
            boxSource = new ComboBox();
            boxWrite = new ComboBox();
            label1 = new Label();
            label2 = new Label();
            btUpdate = new Button();
            SuspendLayout();
            // 
            // boxSource
            // 
            boxSource.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            boxSource.DropDownStyle = ComboBoxStyle.DropDownList;
            boxSource.FormattingEnabled = true;
            boxSource.Location = new System.Drawing.Point(12, 44);
            boxSource.Name = "boxSource";
            boxSource.Size = new System.Drawing.Size(293, 21);
            boxSource.TabIndex = 0;
            // 
            // boxWrite
            // 
            boxWrite.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            boxWrite.DropDownStyle = ComboBoxStyle.DropDownList;
            boxWrite.FormattingEnabled = true;
            boxWrite.Location = new System.Drawing.Point(12, 111);
            boxWrite.Name = "boxWrite";
            boxWrite.Size = new System.Drawing.Size(293, 21);
            boxWrite.TabIndex = 1;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(13, 20);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(216, 13);
            label1.TabIndex = 2;
            label1.Text = "Source Parameter. (The <varies> parameter)";
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(9, 87);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(92, 13);
            label2.TabIndex = 2;
            label2.Text = "Target Parameter:";
            // 
            // btUpdate
            // 
            btUpdate.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btUpdate.Location = new System.Drawing.Point(230, 159);
            btUpdate.Name = "btUpdate";
            btUpdate.Size = new System.Drawing.Size(75, 23);
            btUpdate.TabIndex = 3;
            btUpdate.Text = "Update";
            btUpdate.UseVisualStyleBackColor = true;
            btUpdate.Click += btUpdate_Click;
            // 
            // ScheduleGroupUi
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(321, 191);
            Controls.Add(btUpdate);
            Controls.Add(label2);
            Controls.Add(label1);
            Controls.Add(boxWrite);
            Controls.Add(boxSource);
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ScheduleGroupUi";
            Text = "Itemize Varies";
            FormClosing += ScheduleGroupUi_FormClosing;
            Load += ScheduleGroupUi_Load;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
