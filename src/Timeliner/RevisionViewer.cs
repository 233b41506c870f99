/*
 * Lists every revision of the active Revit document in a grid and a tree: one row per sheet,
 * revision and revision cloud, or one row per sheet and revision where a revision has no clouds on
 * that sheet. GetAllRevisions maps each sheet id to its revisions and their clouds, and
 * GetRevisionsCache turns that map into RevisionCache rows through AddToList and sorts them into
 * the static RevCache. Load and each Activated rebuild RevCache, rebind the grid (the Hide Issued
 * box can bind a list of unissued rows instead) and redraw the tree, grouped by week, date, sheet
 * and cloud or else by sheet. While m_updatingStarted is set, as during Load, PopulateTreeView
 * returns without touching the tree.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Timeliner
{
    public partial class RevisionViewer : System.Windows.Forms.Form
    {
        private const string _sheet = "Number";
        private const string _sheetname = "SheetName";
        private const string _viewname = "ViewName";
        private const string _revDate = "Date";
        private const string _revIndex = "RevisionIndex";
        private const string _revNum = "RevisionNumber";
        private const string _desc = "Description";
        private const string _cloudMark = "Mark";
        private const string _cloudComments = "Comments";

        /// <summary>
        /// Set only for the length of RevisionViewer_Load; PopulateTreeView and
        /// dataGridView1_CellValidated check it and return early while it is true.
        /// </summary>
        private bool m_updatingStarted;

        /// <summary>
        /// Static, so every open RevisionViewer shares one cache; each GetRevisionsCache call
        /// replaces the list object rather than filling it, so anything still bound to the old list
        /// must be rebound.
        /// </summary>
        private static SortableBindingList<RevisionCache> RevCache { get; set; } = new SortableBindingList<RevisionCache>();

        /// <summary>
        /// Read once in the constructor from the document active at that time; AddToList uses its
        /// RevisionNumbering to choose which revision value becomes RevisionIndex.
        /// </summary>
        private Autodesk.Revit.DB.RevisionSettings settings { get; set; }

        /// <summary>
        /// AddHeaders shows only the keys, in this order, as choices in its combo box cells.
        /// </summary>
        Dictionary<string, string> pairs = new Dictionary<string, string>() { { "RevisionYear", "_RevisionYear" }, { "RevisionWeek", "_RevisionWeek" }, { "RevisionDate", "_RevisionDate" } };

        /// <summary>
        /// Wraps a parameter definition so that a list control, which shows ToString, displays the
        /// definition's name.
        /// </summary>
        class ParameterItem
        {
            public InternalDefinition definition { get; set; }

            public ParameterItem(InternalDefinition def)
            {
                definition = def;
            }

            public override string ToString()
            {
                return definition.Name;
            }
        }

        private UIApplication _uiApp;
        public RevisionViewer(UIApplication uiApp)
        {
            InitializeComponent();

            // Taken after InitializeComponent, so the designed client size becomes the smallest
            // size the window can be dragged to.
            MinimumSize = Size;
            _uiApp = uiApp;

            dataGridView1.MultiSelect = true;

            // Reads ActiveUIDocument.Document without the null checks IsDocumentValid makes, so
            // the form must be created while a document is open.
            settings = RevisionSettings.GetRevisionSettings(_uiApp.ActiveUIDocument.Document);
        }

        class RowTagItem
        {
            public ElementId idSheet { get; set; }
            public ElementId idRevision { get; set; }
            /// <summary>
            /// The two-argument constructor leaves this at InvalidElementId, which marks a row that
            /// has no cloud.
            /// </summary>
            public ElementId idCloud { get; set; } = ElementId.InvalidElementId;

            public RowTagItem(ElementId idSheet, ElementId idRevision, ElementId idCloud)
            {
                this.idSheet = idSheet;
                this.idRevision = idRevision;
                this.idCloud = idCloud;
            }

            public RowTagItem(ElementId idSheet, ElementId idRevision)
            {
                this.idSheet = idSheet;
                this.idRevision = idRevision;
            }
        }

        /// <summary>
        /// Returns false when there is no active UI document or document, and also for family
        /// documents; RevisionViewer_Activated then skips the refresh entirely.
        /// </summary>
        private bool IsDocumentValid()
        {
            bool isValid = true;
            if (_uiApp.ActiveUIDocument == null) return false;
            if (_uiApp.ActiveUIDocument.Document == null) return false;
            if (_uiApp.ActiveUIDocument.Document.IsFamilyDocument == true) isValid = false;

            return isValid;
        }

        public void SaveUISettings()
        {
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Stores the label in both Text and Name and the data object in both Tag and NodeObject;
        /// PopulateTreeViewByTime matches sheets by Name and reads rows back through Tag.
        /// </summary>
        class TreeNodeItem : TreeNode
        {
            private object NodeObject { get; set; }

            public TreeNodeItem(string value, object dataObject)
            {
                Text = value;
                Name = value;
                Tag = dataObject;
                NodeObject = dataObject;
            }

            public TreeNodeItem()
            {

            }

            public object GetDataboundObject()
            {
                return NodeObject;
            }
        }

        /// <summary>
        /// Flattens the map from GetAllRevisions into rows. A revision with clouds on a sheet gives
        /// one row per cloud, with "&lt;cloud_mark&gt;" and "&lt;cloud_comments&gt;" filling empty
        /// values; a revision with no clouds gives one row with empty mark and comments.
        /// </summary>
        private void GetRevisionsCache()
        {
            Document doc = _uiApp.ActiveUIDocument.Document;
            SortableBindingList<RevisionCache> list = new SortableBindingList<RevisionCache>();
            Dictionary<ElementId, RevisionData> revisionSheet_clouds = GetAllRevisions();
            foreach (var item in revisionSheet_clouds)
            {
                ElementId idSheet = item.Key;
                // For the InvalidElementId key, which holds revisions placed on no sheet, this
                // lookup gives null, and AddToList then leaves the sheet fields empty.
                ViewSheet vs = doc.GetElement(item.Key) as ViewSheet;
                foreach (var revData in item.Value.revisionId_clouds)
                {
                    ElementId idRev = revData.Key;
                    Revision rev = doc.GetElement(idRev) as Revision;
                    if (revData.Value.Count > 0)
                    {
                        foreach (var cloud in revData.Value)
                        {
                            string mark = cloud.get_Parameter(BuiltInParameter.ALL_MODEL_MARK).AsString();
                            if (string.IsNullOrEmpty(mark)) mark = "<cloud_mark>";
                            string comments = cloud.get_Parameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS).AsString();
                            if (string.IsNullOrEmpty(comments)) comments = "<cloud_comments>";
                            AddToList(vs, rev, cloud, mark, comments, ref list);
                        }
                    }
                    else
                    {
                        AddToList(vs, rev, null, "", "", ref list);
                    }
                }
            }

            // Sorting by year, then week, then date and sheet number keeps one calendar
            // week's rows together. A revision whose date could not be parsed has week -1 and the
            // current year, so it sorts ahead of every parsed week of this year.
            RevCache = new SortableBindingList<RevisionCache>(list.OrderBy(t => t.RevisionYear).ThenBy(t => t.RevisionWeek).ThenBy(t => t.DateTime).ThenBy(t => t.SheetNumber).ToList());

        }


        /// <summary>
        /// Makes one root per distinct SheetName (revisions on no sheet group under the empty name)
        /// and one child per row, labelled with date, description, cloud comments and revision
        /// index in brackets; rows without a cloud show an empty comments part.
        /// </summary>
        private void PopulateTreeViewBySheet(SortableBindingList<RevisionCache> data)
        {
            var parents = data.GroupBy(t => t.SheetName);

            for (int i = 0; i < parents.Count(); i++)
            {
                var groupParent = parents.ElementAt(i);

                TreeNode[] childNodes = new TreeNode[groupParent.Count()];
                for (int x = 0; x < groupParent.Count(); x++)
                {
                    var pNode = groupParent.ElementAt(x);
                    childNodes[x] = new TreeNode(pNode.RevisionDate + " " + pNode.Description + " " + pNode.CloudComments + " (" + pNode.RevisionIndex + ")");
                }
                TreeNode newParentNode = new TreeNode(groupParent.Key, childNodes.ToArray());
                treeView1.Nodes.Add(newParentNode);
            }
        }

        /// <summary>
        /// Clears the tree and rebuilds it by sheet when radioButtonBySheet is checked, otherwise
        /// by time. Both radio buttons start hidden and unchecked, so the time layout is the one
        /// built unless the check state is changed in code.
        /// </summary>
        private void PopulateTreeView(SortableBindingList<RevisionCache> data)
        {
             if (m_updatingStarted) return;

            treeView1.Nodes.Clear();

            if (radioButtonBySheet.Checked == true)
            {
                PopulateTreeViewBySheet(data);
                return;
            }

            PopulateTreeViewByTime(data);
        }

        /// <summary>
        /// Builds four levels: a root per RevisionYearWeek key such as "2024 Week 7", ordered by
        /// SortByStringComparer; under it one node per distinct RevisionDate; under that one node
        /// per sheet with rows on that date; under each sheet one node per distinct cloud comment.
        /// </summary>
        private void PopulateTreeViewByTime(SortableBindingList<RevisionCache> data)
        {
            var parents = data.GroupBy(t => t.RevisionYearWeek).OrderBy(t => t.Key, new SortByStringComparer());

            for (int i = 0; i < parents.Count(); i++)
            {

                List<RevisionCache> parentData = parents.ElementAt(i).ToList();

                // Keeps the first row of each RevisionIndex, i.e. one row per revision in this
                // week; the root node's Tag holds this deferred query, not a list.
                var groupRegion = parentData.GroupBy(t => t.RevisionIndex).Select(g => g.First());

                TreeNode newParentNode = new TreeNodeItem(parents.ElementAt(i).Key, groupRegion);

                // Two revisions with the same date in one week share a single date node, labelled
                // with the day name, the dd.MM date and the first revision's description. For an
                // unparsed date the day is empty and dd.MM is taken from DateTime.Now, which
                // AddToList stored in its place.
                TreeNode[] regionNodes = groupRegion.GroupBy(t => t.RevisionDate).Select(t => t.First()).Select(t => new TreeNodeItem(t.RevisionDay +" (" + t.DateTime.ToString("dd.MM") + ") "+ t.Description, t)).ToArray();

                for (int r = 0; r < regionNodes.Length; r++)
                {
                    TreeNode currentDate = regionNodes[r];

                    // Rows of this week on the same date are grouped by SheetName, so a sheet
                    // appears once under a date even when several revisions or clouds on it share
                    // that date.
                    var sheetNodes = parentData.Where(t => t.RevisionDate == ((RevisionCache)currentDate.Tag).RevisionDate).
                        GroupBy(t => t.SheetName).Select(t => t.First()).Select(t => new TreeNodeItem(t.SheetName, t)).ToArray();

                    for (int s = 0; s < sheetNodes.Length; s++)
                    {
                        TreeNode currentSheet = sheetNodes[s];

                        foreach (var item in parentData.Where(t => t.RevisionDate == ((RevisionCache)currentDate.Tag).RevisionDate && t.SheetName == currentSheet.Name).
                            Where(t => t.idCloud != ElementId.InvalidElementId).GroupBy(t => t.CloudComments).Select(t => t.First()))
                        {
                            // Rows added without a cloud carry empty comments while clouds always
                            // have at least the placeholder text, so this check leaves only real
                            // clouds as leaf nodes.
                            if (item.CloudComments != "")
                            {
                                var newCloud = new TreeNodeItem(item.CloudComments, item);
                                currentSheet.Nodes.Add(newCloud);
                            }
                        }
                    }
                    currentDate.Nodes.AddRange(sheetNodes);
                }

                newParentNode.Nodes.AddRange(regionNodes);
                treeView1.Nodes.Add(newParentNode);
            }
        }

       /// <summary>
       /// Builds one RevisionCache row. If the revision date parses, it is rewritten as dd.MM.yy,
       /// and the week, the year of that week's Thursday and the day name are filled in; otherwise
       /// the raw date text is kept, week stays -1, the year is the current one, DateTime is the
       /// current time and the day is empty.
       /// </summary>
       private void AddToList(ViewSheet vs, Revision rev, RevisionCloud cloud, string mark, string comments, ref SortableBindingList<RevisionCache> list)
        {
            Document doc = _uiApp.ActiveUIDocument.Document;
            string revisionSequence = "";

            if (vs != null)
                revisionSequence = vs.GetRevisionNumberOnSheet(rev.Id);

            string revIndex;
            // With per-project numbering the index is the revision's sequence number; with any
            // other numbering setting it is the revision's RevisionNumber text.
            if (settings.RevisionNumbering == Autodesk.Revit.DB.RevisionNumbering.PerProject)
                revIndex = rev.SequenceNumber.ToString();
            else
                revIndex = rev.RevisionNumber;

            DateTime currentDate = DateTime.Now;
            string revisionDate = rev.RevisionDate;

            string day = "";

            int week = -1;

            int currentYear = System.Globalization.CultureInfo.CurrentCulture.Calendar.GetYear(currentDate);

            DateTime parsedDate;
            if (DateTime.TryParse(rev.RevisionDate, out parsedDate))
            {
                currentDate = parsedDate;
                revisionDate = parsedDate.ToString("dd.MM.yy");
                week = GetWeekNumber(parsedDate);
                // The year is read from the Thursday of the week, not from the date itself, so it
                // agrees with the week number: a Friday that opens January and falls in the last
                // week of December keeps December's year.
                currentYear = System.Globalization.CultureInfo.CurrentCulture.Calendar.GetYear(WeekThursday(parsedDate));
                day = System.Globalization.CultureInfo.CurrentCulture.Calendar.GetDayOfWeek(parsedDate).ToString();
            }

            RevisionCache revCache = new RevisionCache();

            string ownerName = "";

            if (cloud != null)
            {
                ownerName = doc.GetElement(cloud.OwnerViewId).Name;
                revCache.idCloud = cloud.Id;
            }

            revCache.idRevision = rev.Id;
            revCache.idSheet = vs != null ? vs.Id : ElementId.InvalidElementId;

            revCache.SheetNumber = vs != null ? vs.SheetNumber : "";
            revCache.SheetName = vs != null ? vs.SheetNumber + " " + vs.Name : "";
            revCache.OwnerViewName = ownerName;
            revCache.RevisionDate = revisionDate;
            revCache.RevisionDay = day;
            revCache.DateTime = currentDate;
            revCache.RevisionYear = currentYear;
            revCache.RevisionWeek = week;
            // Combines year and week into the grouping key for the time tree, e.g. year 2024 and
            // week 7 give "2024 Week 7", and an unparsed date gives the current year with "Week
            // -1".
            revCache.RevisionYearWeek = currentYear.ToString() + " Week " + week.ToString();
            revCache.RevisionIndex = revIndex;
            revCache.RevisionNumber = revisionSequence;
            revCache.Description = rev.Description;
            revCache.Issued = rev.Issued;
            revCache.IssuedBy = rev.IssuedBy;
            revCache.IssuedTo = rev.IssuedTo;
            revCache.CloudComments = comments;
            revCache.CloudMark = mark;

            list.Add(revCache);
        }

        /// <summary>
        /// WeekThursday maps Monday to Sunday onto 0 to 6 with (DayOfWeek + 6) % 7 and adds 3 minus
        /// that; for a Friday (DayOfWeek 5) this is 3 - 4 = -1, the day before.
        /// </summary>
        public int GetWeekNumber(DateTime date)
        {
            // The ISO 8601 week and its year are those of the week's Thursday, which FirstFourDayWeek
            // with Monday as the first day numbers right, e.g. 2021-01-01 is "2020 Week 53".
            return System.Globalization.CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(WeekThursday(date), System.Globalization.CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
        }

        /// <summary>The Thursday of the Monday-to-Sunday week that holds date.</summary>
        private static DateTime WeekThursday(DateTime date) => date.AddDays(3 - ((int)date.DayOfWeek + 6) % 7);

        /// <summary>
        /// Builds sheet id → (revision id → clouds) in three passes. First each cloud is filed
        /// under every sheet it appears on, and all revisions of those sheets are recorded. Then
        /// each non-template sheet's additional revisions that are not yet listed get an empty
        /// cloud list. Finally every Revision element recorded in neither pass goes under
        /// InvalidElementId with an empty list.
        /// </summary>
        private Dictionary<ElementId, RevisionData> GetAllRevisions()
        {
            Dictionary<ElementId, RevisionData> sheetId_clouds = new Dictionary<ElementId, RevisionData>();

            var clouds = new FilteredElementCollector(_uiApp.ActiveUIDocument.Document).OfClass(typeof(RevisionCloud));
            List<ElementId> allOwnerRevisionIds = new List<ElementId>();
            foreach (RevisionCloud cloud in clouds)
            {
                foreach (var item in cloud.GetSheetIds())
                {
                    ViewSheet vs = _uiApp.ActiveUIDocument.Document.GetElement(item) as ViewSheet;
                    // Records every revision on a sheet that holds a cloud, including revisions
                    // without a cloud there, so the final pass does not list them again as
                    // revisions on no sheet; duplicates here are harmless because Except yields
                    // distinct ids.
                    allOwnerRevisionIds.AddRange(vs.GetAllRevisionIds());

                    if (sheetId_clouds.ContainsKey(item))
                    {
                        // Several clouds on one sheet for the same revision collect into one list,
                        // which later gives one row per cloud.
                        if (sheetId_clouds[item].revisionId_clouds.ContainsKey(cloud.RevisionId))
                            sheetId_clouds[item].revisionId_clouds[cloud.RevisionId].Add(cloud);
                        else
                            sheetId_clouds[item].revisionId_clouds.Add(cloud.RevisionId, new List<RevisionCloud> { cloud });
                    }
                    else
                    {
                        RevisionData cloudData = new RevisionData();
                        cloudData.revisionId_clouds.Add(cloud.RevisionId, new List<RevisionCloud> { cloud });
                        sheetId_clouds.Add(item, cloudData);
                    }

                }
            }

            List<Autodesk.Revit.DB.ViewSheet> sheets = new Autodesk.Revit.DB.FilteredElementCollector(_uiApp.ActiveUIDocument.Document).OfClass(typeof(Autodesk.Revit.DB.ViewSheet)).Cast<Autodesk.Revit.DB.ViewSheet>().
                Where(t => t.IsTemplate == false).ToList();

            foreach (ViewSheet vs in sheets)
            {
                ICollection<ElementId> additionalRevisions = vs.GetAdditionalRevisionIds();

                if (additionalRevisions.Count > 0)
                {
                    if (sheetId_clouds.ContainsKey(vs.Id))
                    {
                        foreach (var ar in additionalRevisions)
                        {
                            if (!sheetId_clouds[vs.Id].revisionId_clouds.ContainsKey(ar))
                            {
                                allOwnerRevisionIds.Add(ar);
                                sheetId_clouds[vs.Id].revisionId_clouds.Add(ar, new List<RevisionCloud>());
                            }
                        }
                    }
                    else
                    {
                        RevisionData cloudData = new RevisionData();

                        foreach (var ar in additionalRevisions)
                        {
                            cloudData.revisionId_clouds.Add(ar, new List<RevisionCloud>());
                            allOwnerRevisionIds.Add(ar);
                        }

                        sheetId_clouds.Add(vs.Id, cloudData);
                    }

                }
            }

            var allRevIds = new FilteredElementCollector(_uiApp.ActiveUIDocument.Document).OfClass(typeof(Revision)).Select(t => t.Id);
            // Revisions never seen on any sheet; each is added once under InvalidElementId, where
            // AddToList sees a null sheet.
            IEnumerable<ElementId> onlyRevIds = allRevIds.Except(allOwnerRevisionIds);

            foreach (ElementId onlyRevId in onlyRevIds)
            {
                RevisionData cloudData = new RevisionData();
                cloudData.revisionId_clouds.Add(onlyRevId, new List<RevisionCloud>());

                if (sheetId_clouds.ContainsKey(ElementId.InvalidElementId))
                {
                    if (!sheetId_clouds[ElementId.InvalidElementId].revisionId_clouds.ContainsKey(onlyRevId))
                        sheetId_clouds[ElementId.InvalidElementId].revisionId_clouds.Add(onlyRevId, new List<RevisionCloud>());
                }
                else
                {
                    sheetId_clouds.Add(ElementId.InvalidElementId, cloudData);
                }
            }

            return sheetId_clouds;
        }


        /// <summary>
        /// Builds the cache and binds the grid before InitDataGridView, which needs the generated
        /// columns. PopulateTreeView runs while m_updatingStarted is still true, so the tree is
        /// filled by RevisionViewer_Activated.
        /// </summary>
        private void RevisionViewer_Load(object sender, EventArgs e)
        {
            m_updatingStarted = true;

            GetRevisionsCache();

            dataGridView1.DataSource = RevCache;
            InitDataGridView();

            PopulateTreeView(RevCache);

            m_updatingStarted = false;
        }

        /// <summary>
        /// Makes every column read-only except the first, which is left editable; with no columns
        /// the loop does nothing.
        /// </summary>
        internal void InitDataGridView()
        {
            for (int i = 0; i < dataGridView1.Columns.Count; i++)
            {
                if (i == 0)
                {
                    continue;
                }
                else
                {
                    dataGridView1.Columns[i].ReadOnly = true;
                }
            }
        }

        private void RevisionViewer_Activated(object sender, EventArgs e)
        {
            if (IsDocumentValid() == false) return;

            try
            {
                GetRevisionsCache();
                // GetRevisionsCache has just replaced RevCache with a new list, so the grid is
                // rebound here through the checkbox handler, which also keeps the Hide Issued
                // filter in force.
                checkBoxIssued_CheckedChanged(checkBoxIssued, EventArgs.Empty);
                InitDataGridView();

                PopulateTreeView(RevCache);

            }
            catch { }
        }

        /// <summary>
        /// Looks up the named RevisionCache property and, through reflection, sets the private
        /// Browsable field of the BrowsableAttribute the descriptor returns, which controls whether
        /// a bound grid generates a column for it; an unknown name returns without change.
        /// </summary>
        public static void SetBrowsableAttribute(string propertyName, bool isBrowsable)
        {
            PropertyDescriptor property = TypeDescriptor.GetProperties(typeof(RevisionCache))[propertyName];
            if (property == null)
                return;

            BrowsableAttribute attribute = (BrowsableAttribute)property.Attributes[typeof(BrowsableAttribute)];
            attribute.GetType().GetField("Browsable", System.Reflection.BindingFlags.IgnoreCase | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(attribute, isBrowsable);
        }
        #region Form Event Handlers

        private void RevisionViewer_FormClosed(object sender, FormClosedEventArgs e)
        {
        }

        private void RevisionViewer_FormClosing(object sender, FormClosingEventArgs e)
        {
            SaveUISettings();
        }

        #endregion

        #region DataGridView Event Handlers

        /// <summary>
        /// Places a combo box cell in each of the first three cells of row 0, each offering all
        /// keys of pairs and preselecting the key at the same position; it needs at least three
        /// columns, one row and three entries in pairs.
        /// </summary>
        public void AddHeaders()
        {
            for (int i = 0; i < 3; i++)
            {
                DataGridViewComboBoxCell comboBoxCell = new DataGridViewComboBoxCell();

                foreach (var pair in pairs)
                {
                    comboBoxCell.Items.Add(pair.Key);
                }

                dataGridView1[i, 0] = comboBoxCell;
                comboBoxCell.Value = pairs.ElementAt(i).Key;
            }
        }

       /// <summary>
       /// When checked, binds a new list holding only the rows whose Issued is false; when
       /// unchecked, binds RevCache itself, so changes made through the grid then reach the shared
       /// cache.
       /// </summary>
       private void checkBoxIssued_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBoxIssued.Checked == true)
            {
                var notissued = RevCache.Where(t => t.Issued == false);
               dataGridView1.DataSource = new SortableBindingList<RevisionCache>(notissued.ToList());
            }
            else
            {
                dataGridView1.DataSource = RevCache;
            }

            dataGridView1.Refresh();
        }


        private void dataGridView1_CellValidated(object sender, DataGridViewCellEventArgs e)
        {
            if (m_updatingStarted) return;
        }


        private void dataGridView1_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
           

        }

        /// <summary>
        /// Commits an edit as soon as the cell turns dirty, so a change such as a checkbox toggle
        /// reaches the bound row at once instead of when the cell loses focus.
        /// </summary>
        private void dataGridView1_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            if (dataGridView1.IsCurrentCellDirty)
            {
                dataGridView1.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
        }


        private void dataGridView1_SelectionChanged(object sender, EventArgs e)
        {
        }

        private void dataGridView1_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {
            DataGridView dgv = sender as DataGridView;

            // Clicks on the row header (column index -1) or on a read-only column return here; the
            // handler does nothing in any case.
            if (e.ColumnIndex < 0 || dgv.Columns[e.ColumnIndex].ReadOnly == true) return;
        }

        #endregion
    }
}
