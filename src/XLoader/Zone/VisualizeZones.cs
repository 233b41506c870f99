/*
 * A WinForms dialog that picks a source model (the open document or one of its Revit links), a
 * parameter filter that defines zones, and a height mode. It then collects the matching elements
 * and passes them, with the link transform, to SpatialDivisionCalculator to visualize. The
 * constructor fills the link and filter lists from the host document, and changing the link
 * selection updates ZoneDoc, which the zone query reads. Filters are always read from the host
 * document, while elements are collected from ZoneDoc, with filter rules mapped into the link when
 * needed. A Delete button hands the host document and the Mass category to a debug-element helper.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using ZoneApp;

namespace XLoader.Zone
{
    public class VisualizeZones : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ComboBox cbLinks;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btCreate;
        private System.Windows.Forms.Button btClose;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox cbZones;
        private System.Windows.Forms.ComboBox cbZoneHeight;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button btDelete;

        UIApplication Uiapp { get; set; }

        /// <summary>
        /// The document zones are collected from: the selected link's document, or ElemDoc when the
        /// selection is not a link instance in ElemDoc.
        /// </summary>
        Document ZoneDoc { get; set; }

        /// <summary>
        /// The active document, which owns the filters and link instances listed in the dialog.
        /// </summary>
        Document ElemDoc { get; set; }

        List<XElementFilterItem> Zones { get; set; }

        List<LinkItem> Links { get; set; }

        bool IsInitializing { get; set; }

        /// <summary>
        /// ElemDoc must be set before the two Populate calls, because both of them query it.
        /// </summary>
        public VisualizeZones(UIApplication uiapp)
        {
            InitializeComponent();

            // Locks the designed size as the smallest size the user can resize the form to.
            this.MinimumSize = this.Size;

            Uiapp = uiapp;
            ElemDoc = Uiapp.ActiveUIDocument.Document;

            IsInitializing = true;

            PopulateLinks();
            PopulateZoneFilters();

            cbZoneHeight.Items.Add(ZoneHeight.ActualHeight);
            cbZoneHeight.Items.Add(ZoneHeight.ZoneHeightParameter);
            cbZoneHeight.Items.Add(ZoneHeight.NextBuildingStorey);
            // Defaults the height mode to ActualHeight, the first item.
            cbZoneHeight.SelectedIndex = 0;

            IsInitializing = false;
        }

        /// <summary>
        /// Selects the item whose LinkId equals toMatch, and falls back to the first item when
        /// toMatch is -1 or nothing matches. The list must be the combo's data source so that its
        /// indexes line up. For example, with [&lt;Current Model&gt; -1, A 12, B 34], toMatch 34
        /// selects index 2 and toMatch 99 selects index 0.
        /// </summary>
        internal void SetIndex(System.Windows.Forms.ComboBox control, List<LinkItem> list, long toMatch)
        {
            if (control.Items.Count == 0) return;

            if (toMatch == -1)
            {
                control.SelectedIndex = 0;
                return;
            }

            var matches = list.Where(t => t.LinkId == toMatch);
            int idx = 0;
            if (matches.Any())
            {
                idx = list.IndexOf(matches.First());
                idx = idx < 0 ? 0 : idx;
            }
            control.SelectedIndex = idx;
        }

        internal void SetIndex(System.Windows.Forms.ComboBox control, List<XElementFilterItem> list, long toMatch)
        {
            if (control.Items.Count == 0) return;

            if (toMatch == -1)
            {
                control.SelectedIndex = 0;
                return;
            }

            // Items with id -1, such as the <None> entry, are excluded before matching.
            var matches = list.Where(t => t.ElementFilterId != -1L).Where(t => t.ElementFilterId == toMatch);
            int idx = 0;
            if (matches.Any())
            {
                idx = list.IndexOf(matches.First());
                idx = idx < 0 ? 0 : idx;
            }
            control.SelectedIndex = idx;
        }

        /// <summary>
        /// Runs on each link selection change. A null selection, or an id that does not resolve to
        /// a RevitLinkInstance (such as the -1 of &lt;Current Model&gt;), falls back to the host.
        /// </summary>
        internal void SetDocument()
        {
            var linkItem = cbLinks.SelectedItem as LinkItem;
            if (linkItem != null)
            {
                RevitLinkInstance rvtLinkInstance = ElemDoc.GetElement(new ElementId(linkItem.LinkId)) as RevitLinkInstance;
                if (rvtLinkInstance != null)
                {
                    ZoneDoc = rvtLinkInstance.GetLinkDocument();
                    return;
                }
                else
                {
                    ZoneDoc = ElemDoc;
                    return;
                }
            }
            else
            {
                ZoneDoc = ElemDoc;
                return;
            }

        }

        /// <summary>
        /// Lists parameter filters that target exactly one category, kept when that category is
        /// Levels or a model category. The list is sorted by name, with a &lt;None&gt; entry (id
        /// -1) placed first.
        /// </summary>
        internal void PopulateZoneFilters()
        {
            ICollection<ParameterFilterElement> all = new FilteredElementCollector(ElemDoc).OfClass(typeof(ParameterFilterElement)).Cast<ParameterFilterElement>().ToList();

            var list = new List<XElementFilterItem>();

            foreach (ParameterFilterElement pfe in all)
            {
                var categories = pfe.GetCategories();
                if (categories.Count == 1)
                {
                    Category cat = Category.GetCategory(ElemDoc, categories.First());
                    if (cat.Id == new ElementId(BuiltInCategory.OST_Levels))
                    {
                        list.Add(new XElementFilterItem(pfe));
                    }
                    if (cat.CategoryType == CategoryType.Model)
                    {
                        list.Add(new XElementFilterItem(pfe));
                    }
                }
            }

            list = list.OrderBy(t => t.Name).ToList();
            Zones = list;
            Zones.Insert(0, new XElementFilterItem("<None>"));
            cbZones.DataSource = Zones;
        }

         internal void PopulateLinks()
        {
            // Links are sorted by name, with <Current Model> (id -1) first so that the host is the
            // default choice.
            Links = XUtils.GetRVTLinkedInstances(ElemDoc)
                .Select(t => new LinkItem(t.Id.Value, t.Name))
                .OrderBy(t => t.Name)
                 .ToList();
            Links.Insert(0, new LinkItem(-1, "<Current Model>"));

            cbLinks.DataSource = Links;
        }

        /// <summary>
        /// For a link, element coordinates map to the host through the link's total transform; the
        /// current model keeps the identity transform.
        /// </summary>
        void btCreate_Click(object sender, EventArgs e)
        {
            Transform revitTransform = Transform.Identity;

            LinkItem li = cbLinks.SelectedItem as LinkItem;
            RevitLinkInstance rvtLinkInstance = ElemDoc.GetElement(new ElementId(li.LinkId)) as RevitLinkInstance;
            if (rvtLinkInstance != null)
            {
                revitTransform = rvtLinkInstance.GetTotalTransform();
            }

            var rooms = GetZones(rvtLinkInstance, cbZones.SelectedItem as XElementFilterItem);
            // The <None> filter, and filters that cannot be resolved or mapped, all arrive here as
            // an empty list.
            if (rooms.Count == 0)
            {
                MessageBox.Show("No Zones found");
                return;
            }

            ZoneStorageEx zoneStorageEx = new ZoneStorageEx();
            // The cast holds because cbZoneHeight only contains the ZoneHeight values added in the
            // constructor.
            zoneStorageEx.SpatialHeight = (ZoneHeight)cbZoneHeight.SelectedItem;
            var zoneFilter = cbZones.SelectedItem as XElementFilterItem;
            zoneStorageEx.ZoneFilter = zoneFilter.ElementFilterId;

            SpatialDivisionCalculator calculator = new SpatialDivisionCalculator(Uiapp, zoneStorageEx);
            calculator.Visualize(rooms, revitTransform);

        }

        /// <summary>
        /// Builds one element filter from the chosen parameter filter and runs it against ZoneDoc.
        /// It returns an empty list for &lt;None&gt; (id -1), for a filter id not found in ElemDoc,
        /// for an element that is not a ParameterFilterElement, or for a filter that cannot be
        /// mapped into the link.
        /// </summary>
        List<Element> GetZones(RevitLinkInstance rli, XElementFilterItem zoneFilter)
        {
            var elementsList = new List<Element>();

            if (zoneFilter.ElementFilterId == -1L)
                return elementsList;

            ElementFilter finalFilter = null;

            ElementId efilter = new ElementId(zoneFilter.ElementFilterId);
            Element filterElement = ElemDoc.GetElement(efilter);
            if (filterElement == null)
                return elementsList;

            ICollection<ElementId> categories = new List<ElementId>();
            var elf = new LinkedElementFilterUtil(ElemDoc, ZoneDoc);
            ElementMulticategoryFilter elNewFilter = null;

            if (filterElement is ParameterFilterElement)
            {
                ParameterFilterElement pfe = filterElement as ParameterFilterElement;
                categories = pfe.GetCategories();
                ElementFilter pfilter = pfe.GetElementFilter();

                if (rli == null)
                {
                    elNewFilter = new ElementMulticategoryFilter(categories);
                    // A filter of categories alone has no rules, so its categories are the filter.
                    finalFilter = pfilter == null ? (ElementFilter)elNewFilter : new LogicalAndFilter(pfilter, elNewFilter);
                }
                else
                {
                    ElementLogicalFilter lFilter;
                    // If the filter cannot be mapped to the link, finalFilter stays null and no zones
                    // are returned.
                    if (elf.GetLinkedElementsByFilter(pfilter, out lFilter))
                    {
                        // The rules mapped into the link are combined with the filter's own
                        // category list.
                        elNewFilter = new ElementMulticategoryFilter(categories);
                        finalFilter = new LogicalAndFilter(lFilter, elNewFilter);
                    }
                }
            }

            if (finalFilter == null)
                return elementsList;

            // Level filters ignore their rules here and return the levels LevelUtil.FindAllLevels
            // gives for ZoneDoc, lowest ProjectElevation first. finalFilter must still be
            // non-null, so in a link the rules still have to map.
            if (categories.Contains(new ElementId(BuiltInCategory.OST_Levels)))
            {
                return LevelUtil.FindAllLevels(ZoneDoc).OrderBy(t => t.ProjectElevation).Cast<Element>().ToList();
            }
            else
            {
                return GetZones(ZoneDoc, finalFilter);
            }
        }

        /// <summary>
        /// Collects only instances (types are excluded) that pass the filter, then drops spatial
        /// elements with zero area.
        /// </summary>
        List<Element> GetZones(Document doc, ElementFilter filter)
        {
            if (filter == null)
                return new List<Element>();

            var roomList = new FilteredElementCollector(doc)
                .WhereElementIsNotElementType()
                .WherePasses(filter)
                .ToList();

            var retList = new List<Element>();

            foreach (var room in roomList)
            {
                if (!IsUnplacedSpatialElement(room))
                {
                    retList.Add(room);
                }
            }
            return retList;
        }

        /// <summary>
        /// Rooms, areas and spaces with an Area of exactly 0 count as unplaced; every other element
        /// type counts as placed.
        /// </summary>
        bool IsUnplacedSpatialElement(Element e)
        {
            if (e is Room)
                return (e as Room).Area == 0;

            if (e is Autodesk.Revit.DB.Area)
                return (e as Autodesk.Revit.DB.Area).Area == 0;

            if (e is Autodesk.Revit.DB.Mechanical.Space)
                return (e as Autodesk.Revit.DB.Mechanical.Space).Area == 0;

            return false;
        }

        void btClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        void cbLinks_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetDocument();
        }

        void cbZones_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Once the form loads, both combos start on their first entry, &lt;None&gt; and
        /// &lt;Current Model&gt;, because -1 selects index 0.
        /// </summary>
        void VisualizeZones_Load(object sender, EventArgs e)
        {
            SetIndex(cbZones, Zones, -1L);
            SetIndex(cbLinks, Links, -1L);
        }

        /// <summary>
        /// Passes the host document and the Mass category to XDebugUtils.DeleteDebugElements.
        /// </summary>
        void btDelete_Click(object sender, EventArgs e)
        {
            XDebugUtils.DeleteDebugElements(ElemDoc, BuiltInCategory.OST_Mass);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: creates and places the controls, and wires the Click,
        /// SelectedIndexChanged and Load handlers that drive the dialog.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VisualizeZones));
            this.cbLinks = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.btCreate = new System.Windows.Forms.Button();
            this.btClose = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.cbZones = new System.Windows.Forms.ComboBox();
            this.cbZoneHeight = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.btDelete = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // cbLinks
            // 
            this.cbLinks.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.cbLinks.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbLinks.FormattingEnabled = true;
            this.cbLinks.Location = new System.Drawing.Point(12, 36);
            this.cbLinks.Name = "cbLinks";
            this.cbLinks.Size = new System.Drawing.Size(342, 21);
            this.cbLinks.TabIndex = 0;
            this.cbLinks.SelectedIndexChanged += new System.EventHandler(this.cbLinks_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 17);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(282, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Project w 3D zones like Levels, Rooms, Areas, Familys etc";
            // 
            // btCreate
            // 
            this.btCreate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btCreate.Location = new System.Drawing.Point(441, 90);
            this.btCreate.Name = "btCreate";
            this.btCreate.Size = new System.Drawing.Size(75, 23);
            this.btCreate.TabIndex = 2;
            this.btCreate.Text = "Create";
            this.btCreate.UseVisualStyleBackColor = true;
            this.btCreate.Click += new System.EventHandler(this.btCreate_Click);
            // 
            // btClose
            // 
            this.btClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btClose.Location = new System.Drawing.Point(441, 134);
            this.btClose.Name = "btClose";
            this.btClose.Size = new System.Drawing.Size(75, 23);
            this.btClose.TabIndex = 3;
            this.btClose.Text = "Close";
            this.btClose.UseVisualStyleBackColor = true;
            this.btClose.Click += new System.EventHandler(this.btClose_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 73);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(37, 13);
            this.label2.TabIndex = 5;
            this.label2.Text = "Zones";
            // 
            // cbZones
            // 
            this.cbZones.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.cbZones.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbZones.FormattingEnabled = true;
            this.cbZones.Location = new System.Drawing.Point(15, 92);
            this.cbZones.Name = "cbZones";
            this.cbZones.Size = new System.Drawing.Size(339, 21);
            this.cbZones.TabIndex = 4;
            this.cbZones.SelectedIndexChanged += new System.EventHandler(this.cbZones_SelectedIndexChanged);
            // 
            // cbZoneHeight
            // 
            this.cbZoneHeight.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cbZoneHeight.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbZoneHeight.FormattingEnabled = true;
            this.cbZoneHeight.Location = new System.Drawing.Point(360, 36);
            this.cbZoneHeight.Name = "cbZoneHeight";
            this.cbZoneHeight.Size = new System.Drawing.Size(156, 21);
            this.cbZoneHeight.TabIndex = 6;
            // 
            // label3
            // 
            this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(357, 17);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(63, 13);
            this.label3.TabIndex = 5;
            this.label3.Text = "ZoneHeight";
            // 
            // btDelete
            // 
            this.btDelete.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btDelete.Location = new System.Drawing.Point(360, 90);
            this.btDelete.Name = "btDelete";
            this.btDelete.Size = new System.Drawing.Size(75, 23);
            this.btDelete.TabIndex = 2;
            this.btDelete.Text = "Delete";
            this.btDelete.UseVisualStyleBackColor = true;
            this.btDelete.Click += new System.EventHandler(this.btDelete_Click);
            // 
            // VisualizeZones
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(528, 169);
            this.Controls.Add(this.cbZoneHeight);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.cbZones);
            this.Controls.Add(this.btClose);
            this.Controls.Add(this.btDelete);
            this.Controls.Add(this.btCreate);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cbLinks);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "VisualizeZones";
            this.Text = "Visualize Zones (Mass)";
            this.Load += new System.EventHandler(this.VisualizeZones_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
