// Stand-in for the host's enumerations: only the values the add-in names. Built-in ids are negative, as in the host.
namespace Autodesk.Revit.DB
{
    public enum BuiltInParameter { INVALID = -1, ALL_MODEL_INSTANCE_COMMENTS = -1000001, ALL_MODEL_MARK = -1000002, ELEM_FAMILY_AND_TYPE_PARAM = -1000003, ELEM_FAMILY_PARAM = -1000004, ELEM_TYPE_PARAM = -1000005, EXTRUSION_END_PARAM = -1000006, FAMILY_BASE_LEVEL_PARAM = -1000007, FAMILY_LEVEL_PARAM = -1000008, HOST_AREA_COMPUTED = -1000009, INSTANCE_SCHEDULE_ONLY_LEVEL_PARAM = -1000010, LEADER_SHOULDER_VISIBLE = -1000011, LEVEL_IS_BUILDING_STORY = -1000012, LINE_WIDTH = -1000013, ROOF_BASE_LEVEL_PARAM = -1000014, ROOM_DEPARTMENT = -1000015, ROOM_NAME = -1000016, SCHEDULE_FILTER_PARAM = -1000017, STAIRS_BASE_LEVEL_PARAM = -1000018, TEXT_BACKGROUND = -1000019, TEXT_FONT = -1000020, TEXT_HORIZONTAL_ALIGN = -1000021, TEXT_INDENT = -1000022, TEXT_LEADER_OFFSET = -1000023, TEXT_SIZE = -1000024, TEXT_TAB_SIZE = -1000025, TEXT_WIDTH_SCALE = -1000026, TRUSS_LEVEL_PARAM = -1000027, WALL_BASE_CONSTRAINT = -1000028, VIEWER_SCHEDULE_FILTERS = -1000900, ROOM_AREA = -1000030, ROOM_NUMBER = -1000031, SHEET_NUMBER = -1000032, ALL_MODEL_TYPE_MARK = -1000033 }
    public enum BuiltInCategory { INVALID = -1, OST_Areas = -2000001, OST_CableTray = -2000002, OST_CableTrayFitting = -2000003, OST_Casework = -2000004, OST_Ceilings = -2000005, OST_Columns = -2000006, OST_CommunicationDevices = -2000007, OST_Conduit = -2000008, OST_ConduitFitting = -2000009, OST_CurtaSystem = -2000010, OST_CurtainWallMullions = -2000011, OST_CurtainWallPanels = -2000012, OST_DataDevices = -2000013, OST_DetailComponents = -2000014, OST_Doors = -2000015, OST_DuctAccessory = -2000016, OST_DuctCurves = -2000017, OST_DuctFitting = -2000018, OST_DuctTerminal = -2000019, OST_ElectricalCircuit = -2000020, OST_ElectricalEquipment = -2000021, OST_ElectricalFixtures = -2000022, OST_Entourage = -2000023, OST_FireAlarmDevices = -2000024, OST_FlexDuctCurves = -2000025, OST_FlexPipeCurves = -2000026, OST_Floors = -2000027, OST_Furniture = -2000028, OST_FurnitureSystems = -2000029, OST_GenericModel = -2000030, OST_Levels = -2000031, OST_LightingDevices = -2000032, OST_LightingFixtures = -2000033, OST_Lines = -2000034, OST_MEPSpaces = -2000035, OST_Mass = -2000036, OST_MechanicalEquipment = -2000037, OST_NurseCallDevices = -2000038, OST_Parking = -2000039, OST_PipeAccessory = -2000040, OST_PipeCurves = -2000041, OST_PipeFitting = -2000042, OST_Planting = -2000043, OST_PlumbingFixtures = -2000044, OST_ProjectInformation = -2000045, OST_Ramps = -2000046, OST_RasterImages = -2000047, OST_Rebar = -2000048, OST_Roads = -2000049, OST_Roofs = -2000050, OST_Rooms = -2000051, OST_ScheduleGraphics = -2000052, OST_SecurityDevices = -2000053, OST_Site = -2000054, OST_SpecialityEquipment = -2000055, OST_Sprinklers = -2000056, OST_Stairs = -2000057, OST_StairsRailing = -2000058, OST_StructuralColumns = -2000059, OST_StructuralFoundation = -2000060, OST_StructuralFraming = -2000061, OST_StructuralStiffener = -2000062, OST_StructuralTruss = -2000063, OST_TelephoneDevices = -2000064, OST_TitleBlocks = -2000065, OST_Topography = -2000066, OST_Walls = -2000067, OST_Windows = -2000068, OST_Wire = -2000069, OST_FloorOpening = -2000070, OST_GenericAnnotation = -2000071, OST_SharedBasePoint = -2000072 }
    public enum ViewType { Undefined, FloorPlan, CeilingPlan, Elevation, ThreeD, Schedule, DrawingSheet, ProjectBrowser, Report, DraftingView, Legend, SystemBrowser, EngineeringPlan, AreaPlan, Section, Detail, CostReport, LoadsReport, PresureLossReport, ColumnSchedule, PanelSchedule, Walkthrough, Rendering, Internal }
    public enum StorageType { None, Integer, Double, String, ElementId }
    public enum ScheduleFieldType { Instance, ElementType, Count, ViewBased, Formula, Percentage, Room, FromRoom, ToRoom, ProjectInfo, Material, MaterialQuantity, RevitLinkInstance, RevitLinkType, StructuralMaterial, Space, Analytical }
    public enum SectionType { None = -1, Header = 0, Body = 1, Summary = 2, Footer = 3 }
    public enum ScheduleFilterType { Equal, NotEqual, GreaterThan, GreaterThanOrEqual, LessThan, LessThanOrEqual, Contains, NotContains, BeginsWith, NotBeginsWith, EndsWith, NotEndsWith, HasParameter, HasValue, HasNoValue }
    public enum ScheduleSortOrder { Ascending, Descending }
    public enum ScheduleHorizontalAlignment { Left, Center, Right }
    public enum HorizontalAlignmentStyle { Left, Center, Right }
    public enum ScheduleFieldDisplayType { Standard, Totals, MinMax, Max, Min }
    public enum ViewDetailLevel { Undefined, Coarse, Medium, Fine }
    public enum CellType { Text, Parameter, ParameterText, Graphic, Blank, Inherited, Calculated, CustomField, CombinedParameter }
    public enum SetComparisonResult { Disjoint = 4, Overlap = 8, Subset = 16, Superset = 32, Equal = 64 }
    public enum SpatialElementBoundaryLocation { Finish, Center, CoreBoundary, CoreCenter }
    public enum SpatialElementType { Room, Area, Space }
    public enum HorizontalTextAlignment { Left, Center, Right }
    public enum VerticalTextAlignment { Top, Middle, Bottom }
    public enum BooleanOperationsType { Union, Difference, Intersect }
    public enum ViewDuplicateOption { Duplicate, AsDependent, WithDetailing }
    public enum ElementTypeGroup { TextNoteType, FilledRegionType, ViewTypeSheet, ViewTypeSchedule }
    public enum GraphicsStyleType { Projection, Cut }
    public enum CategoryType { Invalid, Model, Annotation, Internal, AnalyticalModel }
    public enum CheckoutStatus { OwnedByCurrentUser, OwnedByOtherUser, NotOwned }
    public enum ModelUpdatesStatus { CurrentWithCentral, NotYetInCentral, DeletedInCentral, UpdatedInCentral }
    public enum ImageTypeSource { Import, Link }
    public enum BoxPlacement { Center, TopLeft, TopRight, BottomLeft, BottomRight }
    public enum RevisionVisibility { Hidden, TagVisible, CloudAndTagVisible }
    public enum RevisionNumbering { PerProject, PerSheet }
    public enum ViewFamily { Invalid, FloorPlan, ThreeDimensional, Schedule, Sheet, Drafting }
    public enum CurveElementType { Invalid, ModelCurve, DetailCurve }
    public enum UnitSystem { Imperial, Metric }
    public enum LinkedFileStatus { Invalid, Loaded, Unloaded, NotFound, LocallyUnloaded }
    public enum WallFunction { Interior, Exterior, Foundation, Retaining, Soffit, CoreShaft }
    public enum WallKind { Unknown, Basic, Curtain, Stacked }
    public enum DatumExtentType { Model, ViewSpecific }
    public enum DisplayStyle { Undefined, Wireframe, HLR, Shading, ShadingWithEdges, Realistic }
    public enum AdaptivePointType { PlacementPoint, ShapeHandlePoint, ReferencePoint }
}
