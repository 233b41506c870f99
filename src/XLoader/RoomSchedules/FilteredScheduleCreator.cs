/*
 * Creates one filtered schedule, and optionally one sheet, for each distinct element type shown in
 * a source schedule, named after the text value of a chosen filter parameter on that type.
 * ExecuteSchedules reads each type's filter value and builds a schedule from a template, then
 * copies browser parameters and adds a field filter. A name already in use instead refreshes
 * titleblock values on sheets of that name. ExecuteSheets must run afterward, because it uses the
 * ScheduleItems list, and lays out each sheet like a template sheet.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;

namespace XLoader.RoomSchedules
{
    /// <summary>
    /// State is read once from the document in the constructor; afterwards only ExistingSchedules,
    /// ScheduleItems, PlacementData and Report change.
    /// </summary>
    internal class FilteredScheduleCreator
    {
        private Document Doc { get; set; }

        private ScheduleSheetSettings Settings { get; set; }

        private Dictionary<string, ElementId> ExistingSchedules { get; set; }

        /// <summary>
        /// Sheets that have a sheet number and are not placeholders, grouped by sheet name;
        /// captured once, so sheets created later by ExecuteSheets are not included.
        /// </summary>
        private IEnumerable<IGrouping<string, ViewSheet>> ExistingSheets { get; set; }

        /// <summary>
        /// Unset until ExecuteSheets assigns it; CreateSheet and CreateImageInstance read it, so
        /// they rely on that call having happened first.
        /// </summary>
        private PlacementData PlacementData { get; set; }

        /// <summary>
        /// Each folder item names a parameter of the current sheet browser organization whose value
        /// SetBrowserSorting copies from a template view to a new one.
        /// </summary>
        private IList<FolderItemInfo> SheetBrowser { get; set; }

        /// <summary>
        /// Filled by ExecuteSchedules with each newly created schedule, its filter value and type
        /// id; ExecuteSheets makes one sheet per entry, so names that already existed get no new
        /// sheet.
        /// </summary>
        private List<ScheduleItem> ScheduleItems { get; set; } = new List<ScheduleItem>();

        public List<string> Report { get; set; } = new List<string>();

        public FilteredScheduleCreator(Document doc, ScheduleSheetSettings settings) {
            Doc = doc;
            Settings = settings;

            // ToDictionary throws on a duplicate key, so this constructor fails if two
            // non-template schedules share a name. The dictionary is filled here and gains each
            // schedule CreateSchedule makes.
            ExistingSchedules = new FilteredElementCollector(Doc)
                .OfClass(typeof(ViewSchedule))
                .Cast<ViewSchedule>()
                .Where(t => t.ViewType == ViewType.Schedule)
                .Where(t => !t.IsTemplate)
                .ToDictionary(x => x.Name, x => x.Id);

            ExistingSheets = new FilteredElementCollector(Doc)
                .OfClass(typeof(ViewSheet))
                .Cast<ViewSheet>()
                .Where(t => !string.IsNullOrEmpty(t.SheetNumber))
                .Where(t => !t.IsPlaceholder)
                .GroupBy(t => t.Name);

            // The folder items are those the element at SheetTemplateID falls under in the current
            // sheet organization.
            BrowserOrganization organization = BrowserOrganization.GetCurrentBrowserOrganizationForSheets(Doc);
            SheetBrowser = organization.GetFolderItems(new ElementId(Settings.SheetTemplateID));
        }

        /// <summary>
        /// A type yields nothing when its filter value is missing or empty, when the template id
        /// does not resolve to a ViewSchedule, or when CreateSchedule returns null for an existing
        /// name. Because the new name is recorded at once, two types with the same filter value
        /// give a single schedule, tied to the first type met.
        /// </summary>
        public void ExecuteSchedules() {
            IEnumerable<ElementId> typeIds = GetTypesInView();
            ElementId filterParameter = new ElementId(Settings.FilterParameter);

            foreach (ElementId typeId in typeIds) {
                ElementType elementType = Doc.GetElement(typeId) as ElementType;

                if (elementType != null && GetFilterValue(elementType, filterParameter, out string filterValue)) {
                    ViewSchedule template = Doc.GetElement(new ElementId(Settings.ScheduleTemplateID)) as ViewSchedule;

                    if (template != null) {
                        ViewSchedule schedule = CreateSchedule(template, filterParameter, filterValue, elementType);

                        if (schedule != null) {
                            ScheduleItems.Add(new ScheduleItem(schedule, filterValue, elementType.Id.Value));
                            Report.Add("Create schedule: " + filterValue);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The source schedule comes from SourceScheduleID; if that id is not a ViewSchedule the
        /// result is empty.
        /// </summary>
        internal IEnumerable<ElementId> GetTypesInView() {
            ElementId sourceId = new ElementId(Settings.SourceScheduleID);
            ViewSchedule source = Doc.GetElement(sourceId) as ViewSchedule;
            return GetTypesInView(source);
        }

        /// <summary>
        /// Yields the distinct type ids of non-type elements visible in the view whose category is
        /// a model category that is visible in the UI and accepts bound parameters.
        /// </summary>
        internal IEnumerable<ElementId> GetTypesInView(ViewSchedule view) {
            if (view == null) {
                return Enumerable.Empty<ElementId>();
            }

            return new FilteredElementCollector(view.Document, view.Id)
                .WhereElementIsNotElementType()
                .Where(t => t.Category != null)
                .Where(t => t.Category.CategoryType == CategoryType.Model)
                .Where(t => t.Category.AllowsBoundParameters)
                .Where(t => t.Category.IsVisibleInUI)
                .Select(t => t.GetTypeId())
                .Distinct();
        }

        /// <summary>
        /// Applies the same element filtering as GetTypesInView but yields distinct category ids
        /// instead of type ids.
        /// </summary>
        internal IEnumerable<ElementId> GetCategoriesInView(View view) {
            return new FilteredElementCollector(view.Document, view.Id)
                .WhereElementIsNotElementType()
                .Where(t => t.Category != null)
                .Where(t => t.Category.CategoryType == CategoryType.Model)
                .Where(t => t.Category.AllowsBoundParameters)
                .Where(t => t.Category.IsVisibleInUI)
                .Select(t => t.Category.Id)
                .Distinct();
        }

        /// <summary>
        /// Ids below -1 are cast to built-in parameter values; other ids are looked up as
        /// ParameterElements and matched through their definition. Returns false with an empty
        /// value when the parameter is absent, the id is not a ParameterElement, or the text is
        /// null or empty; AsString gives null for non-text parameters, so those also fail.
        /// </summary>
        internal bool GetFilterValue(Element element, ElementId idParam, out string value) {
            value = "";
            Parameter parameter = null;

            if (idParam.Value < -1L) {
                BuiltInParameter builtInParameter = (BuiltInParameter)idParam.Value;
                parameter = element.get_Parameter(builtInParameter);
            } else {
                ParameterElement parameterElement = Doc.GetElement(idParam) as ParameterElement;

                if (parameterElement != null) {
                    InternalDefinition definition = parameterElement.GetDefinition();
                    parameter = element.get_Parameter(definition);
                }
            }

            if (parameter == null) {
                return false;
            }

            value = parameter.AsString() ?? "";

            if (string.IsNullOrEmpty(value)) {
                return false;
            }

            return true;
        }

        internal ViewSchedule CreateSchedule(ViewSchedule template, ElementId filterParameter, string filterValue, ElementType elemType) {
            ViewSchedule source = Doc.GetElement(new ElementId(Settings.SourceScheduleID)) as ViewSchedule;
            // The sanitized name is the key both for the schedule dictionary and for matching
            // sheet names below.
            string scheduleName = XUtils.ReplaceIllegalCharacters(filterValue);

            // For a name that already exists, no duplicate is made: every sheet with exactly that
            // name gets the type's values on its titleblock, and null tells the caller not to
            // queue a sheet.
            if (ExistingSchedules.ContainsKey(scheduleName)) {
                IEnumerable<ViewSheet> sheets = ExistingSheets
                    .Where(t => t.Key == scheduleName)
                    .SelectMany(t => t);

                if (sheets.Any()) {
                    foreach (ViewSheet sheet in sheets) {
                        UpdateTitleblockParameters(sheet, elemType);
                        Report.Add("Updated tileblock parameters on: " + sheet.SheetNumber + " " + sheet.Name);
                    }
                }

                return null;
            }

            ViewSchedule schedule = null;

            // The new schedule takes its category from the template's definition and the template
            // becomes its view template.
            using (Transaction transaction = new Transaction(Doc, "create_schedule")) {
                transaction.Start();
                schedule = ViewSchedule.CreateSchedule(Doc, template.Definition.CategoryId);
                schedule.ViewTemplateId = template.Id;
                schedule.Name = scheduleName;
                transaction.Commit();
            }
            // Recorded right away so a later type with the same filter value takes the
            // existing-name path during this run.
            ExistingSchedules.Add(scheduleName, schedule.Id);

            // Browser parameters are copied from the source schedule, then the filter is set, each
            // in its own transaction after the creation commit.
            SetBrowserSorting(source, schedule);
            SetScheduleFilter(Doc, filterParameter, filterValue, schedule);
            return schedule;
        }

        /// <summary>
        /// Does nothing unless the schedule has a field bound to the filter parameter; otherwise
        /// passes SetFilters a list holding one filter of the configured type that compares that
        /// field with filterValue.
        /// </summary>
        internal void SetScheduleFilter(Document doc, ElementId filterParameter, string filterValue, ViewSchedule scheduleView) {
            if (!HasFilterParameter(scheduleView.Definition, filterParameter, out ScheduleFieldId fieldId)) {
                return;
            }

            IList<ScheduleFilter> filters = new List<ScheduleFilter>();
            ScheduleFilter filter = new ScheduleFilter(fieldId, Settings.FilterType, filterValue);
            filters.Add(filter);

            using (Transaction transaction = new Transaction(doc, "set_filter")) {
                transaction.Start();
                scheduleView.Definition.SetFilters(filters);
                transaction.Commit();
            }
        }

        /// <summary>
        /// Scans fields in display order and returns the first whose ParameterId equals the
        /// requested id; fieldIdOut stays null when none matches.
        /// </summary>
        internal bool HasFilterParameter(ScheduleDefinition scheduleDefinition, ElementId idParameter, out ScheduleFieldId fieldIdOut) {
            IList<ScheduleFieldId> fieldOrder = scheduleDefinition.GetFieldOrder();
            fieldIdOut = null;

            foreach (ScheduleFieldId fieldId in fieldOrder) {
                if (scheduleDefinition.GetField(fieldId).ParameterId == idParameter) {
                    fieldIdOut = fieldId;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Writes only the top-left cell, and only when the section has at least one row.
        /// </summary>
        internal void SetHeader(TableSectionData tsd, string value) {
            if (tsd == null || tsd.NumberOfRows == 0) {
                return;
            }

            tsd.SetCellText(0, 0, value);
        }

        /// <summary>
        /// A TitleblockTypeID of -1 turns off sheet creation. Only ScheduleItems is iterated, so
        /// ExecuteSchedules must run first; the template sheet's layout is read once before the
        /// loop.
        /// </summary>
        public void ExecuteSheets() {
            if (Settings.TitleblockTypeID == -1L) {
                return;
            }

            PlacementData = GetPlacementData();
            ViewSheet sheetTemplate = Doc.GetElement(new ElementId(Settings.SheetTemplateID)) as ViewSheet;
            FamilySymbol titleblock = Doc.GetElement(new ElementId(Settings.TitleblockTypeID)) as FamilySymbol;

            for (int index = 0; index < ScheduleItems.Count; index++) {
                // Entries whose stored type id no longer resolves to an ElementType are skipped.
                ElementType elementType = Doc.GetElement(new ElementId(ScheduleItems[index].IdType)) as ElementType;

                if (elementType != null) {
                    string sheetName = XUtils.ReplaceIllegalCharacters(ScheduleItems[index].FilterValue);
                    ViewSheet sheet = CreateSheet(titleblock, sheetName);
                    Report.Add("Create sheet: " + sheetName);
                    // Per sheet: image, browser parameters, titleblock values, then the schedule
                    // at the template's schedule point; if the template had no schedule that point
                    // is null and no schedule is placed.
                    CreateImageInstance(sheet, sheetName);
                    SetBrowserSorting(sheetTemplate, sheet);
                    UpdateTitleblockParameters(sheet, elementType);
                    CreateScheduleSheetInstance(sheet.Id, ScheduleItems[index].ViewSchedule.Id, PlacementData.Schedule);
                }
            }
        }

        /// <summary>
        /// Reads the template sheet's layout: the first raster image as ImageData, the point of the
        /// first schedule instance that is not a titleblock revision schedule, and the location
        /// point of the first titleblock family instance. Each stays unset when the template lacks
        /// that element.
        /// </summary>
        internal PlacementData GetPlacementData() {
            ViewSheet sheetTemplate = Doc.GetElement(new ElementId(Settings.SheetTemplateID)) as ViewSheet;
            ElementMulticategoryFilter categoryFilter = new ElementMulticategoryFilter(new List<BuiltInCategory> {
                BuiltInCategory.OST_RasterImages,
                BuiltInCategory.OST_ScheduleGraphics,
                BuiltInCategory.OST_TitleBlocks
            });
            FilteredElementCollector collector = new FilteredElementCollector(Doc, sheetTemplate.Id)
                .WhereElementIsNotElementType()
                .WherePasses(categoryFilter);
            PlacementData placementData = new PlacementData();

            IEnumerable<Element> images = collector.Where(t => t is ImageInstance);

            if (images.Any()) {
                ImageInstance image = images.First() as ImageInstance;
                placementData.Image = new ImageData(image);
            }

            IEnumerable<ScheduleSheetInstance> schedules = collector
                .Where(t => t is ScheduleSheetInstance)
                .Cast<ScheduleSheetInstance>()
                .Where(t => !t.IsTitleblockRevisionSchedule);

            if (schedules.Any()) {
                ScheduleSheetInstance schedule = schedules.First();
                placementData.Schedule = schedule.Point;
            }

            IEnumerable<Element> titleblocks = collector
                .Where(t => t is FamilyInstance && t.Category.Id == new ElementId(BuiltInCategory.OST_TitleBlocks));

            if (titleblocks.Any()) {
                LocationPoint location = (titleblocks.First() as FamilyInstance).Location as LocationPoint;
                placementData.TitleblockPoint = location.Point;
            }

            return placementData;
        }

        /// <summary>
        /// Returns without change unless the sheet has exactly one dependent titleblock. Every type
        /// parameter is compared by definition name with every titleblock parameter, so each
        /// same-named titleblock parameter receives the value, all in one transaction.
        /// </summary>
        internal void UpdateTitleblockParameters(ViewSheet viewSheet, ElementType elementType) {
            if (elementType == null || viewSheet == null) {
                return;
            }

            ElementCategoryFilter titleblockFilter = new ElementCategoryFilter(BuiltInCategory.OST_TitleBlocks);
            IList<ElementId> titleblockIds = viewSheet.GetDependentElements(titleblockFilter);

            if (titleblockIds.Count != 1) {
                return;
            }

            ElementId titleblockId = titleblockIds.First();
            Element titleblock = Doc.GetElement(titleblockId);

            if (titleblock == null) {
                return;
            }

            WorksetTable worksetTable = Doc.GetWorksetTable();
            IList<Parameter> typeParameters = elementType.GetOrderedParameters();
            IList<Parameter> titleblockParameters = titleblock.GetOrderedParameters();

            using (Transaction transaction = new Transaction(Doc, "update_titleblock ")) {
                transaction.Start();

                foreach (Parameter typeParameter in typeParameters) {
                    foreach (Parameter titleblockParameter in titleblockParameters) {
                        if (titleblockParameter.Definition.Name == typeParameter.Definition.Name) {
                            XUtils.GetParameterValue(Doc, typeParameter, worksetTable, out object value);
                            XUtils.SetParameter(titleblockParameter, value);
                        }
                    }
                }

                transaction.Commit();
            }
        }

        /// <summary>
        /// The sheet is created with the given titleblock type and renamed; the document is
        /// regenerated before commit, and the titleblock is then found by collecting on the sheet.
        /// </summary>
        private ViewSheet CreateSheet(FamilySymbol titleblock, string sheetName) {
            ViewSheet sheet = null;

            using (Transaction transaction = new Transaction(Doc, "create_sheet_" + sheetName)) {
                transaction.Start();
                sheet = ViewSheet.Create(Doc, titleblock.Id);
                sheetName = XUtils.ReplaceIllegalCharacters(sheetName);
                sheet.Name = sheetName;
                Doc.Regenerate();
                transaction.Commit();
            }

            ElementCategoryFilter titleblockFilter = new ElementCategoryFilter(BuiltInCategory.OST_TitleBlocks);
            List<Element> titleblocks = new FilteredElementCollector(Doc, sheet.Id)
                .WhereElementIsNotElementType()
                .WherePasses(titleblockFilter)
                .ToList();

            if (!titleblocks.Any()) {
                return sheet;
            }

            using (Transaction transaction = new Transaction(Doc, "move_titleblock" + sheetName)) {
                transaction.Start();
                // MoveElement takes a translation vector, so the template titleblock's location
                // point is added to the new titleblock's current position rather than assigned as
                // its location.
                ElementTransformUtils.MoveElement(Doc, titleblocks.First().Id, PlacementData.TitleblockPoint);
                transaction.Commit();
            }

            return sheet;
        }

        /// <summary>
        /// Negative folder item ids are cast to built-in parameters, others are looked up as
        /// ParameterElements. The template's text, or empty for null, is written when both
        /// parameters exist and are writable. Used for new schedules with the source schedule as
        /// template and for new sheets with the template sheet.
        /// </summary>
        internal void SetBrowserSorting(View template, View newSheet) {
            using (Transaction transaction = new Transaction(Doc, "set_browser")) {
                transaction.Start();

                foreach (FolderItemInfo folderItem in SheetBrowser) {
                    Parameter templateParameter = null;
                    Parameter sheetParameter = null;

                    if (folderItem.ElementId.Value < 0L) {
                        BuiltInParameter builtInParameter = (BuiltInParameter)folderItem.ElementId.Value;
                        templateParameter = template.get_Parameter(builtInParameter);
                        sheetParameter = newSheet.get_Parameter(builtInParameter);
                    } else {
                        ParameterElement parameterElement = Doc.GetElement(folderItem.ElementId) as ParameterElement;

                        if (parameterElement != null) {
                            InternalDefinition definition = parameterElement.GetDefinition();
                            templateParameter = template.get_Parameter(definition);
                            sheetParameter = newSheet.get_Parameter(definition);
                        }
                    }

                    if (templateParameter != null && !templateParameter.IsReadOnly && sheetParameter != null && !sheetParameter.IsReadOnly) {
                        string value = templateParameter.AsString() ?? string.Empty;
                        sheetParameter.Set(value);
                    }
                }

                transaction.Commit();
            }
        }

        /// <summary>
        /// Returns null without opening a transaction when either id is null or invalid, or when no
        /// insertion point is known.
        /// </summary>
        private ScheduleSheetInstance CreateScheduleSheetInstance(ElementId idSheet, ElementId idSchedule, XYZ insertionPoint) {
            ScheduleSheetInstance instance = null;

            if (idSheet == null || idSheet == ElementId.InvalidElementId || idSchedule == null || idSchedule == ElementId.InvalidElementId) {
                return null;
            }

            insertionPoint = GetScheduleInsertionPoint(insertionPoint);

            if (insertionPoint == null) {
                return null;
            }

            using (Transaction transaction = new Transaction(Doc, "create_schedule_sheet_instance")) {
                transaction.Start();
                instance = ScheduleSheetInstance.Create(Doc, idSheet, idSchedule, insertionPoint);
                transaction.Commit();
            }

            return instance;
        }

        /// <summary>
        /// Keeps X and Y of the template point and sets Z to 0.
        /// </summary>
        private XYZ GetScheduleInsertionPoint(XYZ insertionPoint) {
            if (insertionPoint == null) {
                return null;
            }

            return new XYZ(insertionPoint.X, insertionPoint.Y, 0d);
        }

        /// <summary>
        /// With no image file named after the value, the template sheet's image is copied unchanged
        /// onto the new sheet with an identity transform, and false is returned even after the
        /// copy. With a file, a new image type is imported and placed top-left at the template
        /// image's point with its width and height; only this path can return true.
        /// </summary>
        internal bool CreateImageInstance(ViewSheet sheet, string value) {
            if (!GetImagePath(value, out string imagePath)) {
                if (PlacementData.Image == null) {
                    return false;
                }

                ImageInstance templateImage = Doc.GetElement(new ElementId(PlacementData.Image.ImageInstanceId)) as ImageInstance;

                if (templateImage == null) {
                    return false;
                }

                View ownerView = Doc.GetElement(templateImage.OwnerViewId) as View;

                using (Transaction transaction = new Transaction(Doc, "CreateImage")) {
                    transaction.Start();
                    ElementTransformUtils.CopyElements(ownerView, new List<ElementId> { templateImage.Id }, sheet, Transform.Identity, new CopyPasteOptions());
                    transaction.Commit();
                }

                return false;
            }

            // With no image on the template sheet there is no place or size for the new image.
            if (PlacementData.Image == null) {
                return false;
            }

            ImageTypeOptions typeOptions = new ImageTypeOptions(imagePath, true, ImageTypeSource.Import);
            ImagePlacementOptions placementOptions = new ImagePlacementOptions(PlacementData.Image.Point, BoxPlacement.TopLeft);
            ImageInstance image = null;

            using (Transaction transaction = new Transaction(Doc, "CreateImage")) {
                transaction.Start();
                ImageType imageType = ImageType.Create(Doc, typeOptions);
                image = ImageInstance.Create(Doc, sheet, imageType.Id, placementOptions);
                image.Width = PlacementData.Image.Size.X;
                image.Height = PlacementData.Image.Size.Y;
                transaction.Commit();
            }

            return image != null;
        }

        /// <summary>
        /// Tries value.png, then value.jpg, in the folder from GetImageFolder; a value of Level 1
        /// is first tried as Level 1.png. On false the path is not an image file and callers ignore
        /// it.
        /// </summary>
        internal bool GetImagePath(string value, out string path) {
            path = Doc.PathName;

            if (!GetImageFolder(out string imageFolder)) {
                return false;
            }

            path = Path.Combine(imageFolder, value + ".png");

            if (!File.Exists(path)) {
                path = Path.Combine(imageFolder, value + ".jpg");

                if (!File.Exists(path)) {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// An unsaved document, with an empty PathName, has no folder. An Image subfolder beside
        /// the document is preferred; if missing, a text global parameter named ImageFolder
        /// supplies the folder. True only when the chosen folder exists, so a non-text global
        /// parameter leaves the missing subfolder path and returns false.
        /// </summary>
        public bool GetImageFolder(out string imageFolder) {
            imageFolder = "";
            string documentPath = Doc.PathName;

            if (string.IsNullOrEmpty(documentPath)) {
                return false;
            }

            string documentFolder = Path.GetDirectoryName(documentPath);
            imageFolder = Path.Combine(documentFolder, "Image");

            if (!Directory.Exists(imageFolder)) {
                ElementId parameterId = GlobalParametersManager.FindByName(Doc, "ImageFolder");
                GlobalParameter globalParameter = Doc.GetElement(parameterId) as GlobalParameter;

                if (globalParameter == null) {
                    return false;
                }

                StringParameterValue folderValue = globalParameter.GetValue() as StringParameterValue;

                if (folderValue != null) {
                    imageFolder = folderValue.Value ?? "";
                }
            }

            return Directory.Exists(imageFolder);
        }
    }
}
