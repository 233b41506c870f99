using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using NUnit.Framework;
using static Tests.Runner;

namespace Tests
{
    [TestFixture]
    public class JobTests
    {
        [Test]
        public void RibbonStartBuildsPanelOrHostReportsFailure()
        {
            string output = Start(out _, out _, Example("provisions.txt"));
            // Under Mono the WPF icon code in OnStartup cannot load, and the host reports it.
            bool panel = output.Contains("panel \"Telsatra Labs\"") && output.Contains("-> XLoader.CmdConvertProvisionToOpening");
            bool reported = output.Contains("External application XLoader.App failed to start") && output.Contains("PresentationCore");
            Assert.IsTrue(panel || reported, output);
        }

        [Test]
        public void ConvertProvisionCutsOneOpeningPerProvisionOverAFloor()
        {
            string output = Start(out var doc, out var result, Example("provisions.txt"), "CmdConvertProvisionToOpening");
            Assert.AreEqual(Result.Succeeded, result);
            var created = doc.Elements.OfType<Opening>().Where(o => o.Id.Value != 201).ToList();
            Assert.AreEqual(2, created.Count, output);
            Assert.IsTrue(created.All(o => o.HostId.Value == 10));
            Assert.That(output, Does.Contain("2 opening(s) created"));
            Assert.That(output, Does.Contain("[103] No valid host object"));
            Assert.That(output, Does.Contain("[104] Opening already created."));
        }

        [Test]
        public void AreaCalculationWritesZoneSumsAndKeepsSettings()
        {
            string output = Start(out var doc, out var result, Example("areas.txt"), "CmdAreaCalculation", "--ui", "click:btRun");
            Assert.AreEqual(Result.Succeeded, result, output);
            Assert.That(output, Does.Contain("Processed 5 Rooms and 4 Areas"));
            var areaA = doc.GetElement(new ElementId(11L));
            Assert.AreEqual(120, areaA.LookupParameter("BRA-b").AsDouble(), 1e-9);
            Assert.AreEqual(80, areaA.LookupParameter("BRA-e").AsDouble(), 1e-9);
            Assert.AreEqual(1220, doc.ProjectInformation.LookupParameter("BRA-s").AsDouble(), 1e-9);
            Assert.AreEqual(30, XLoader.Areas.AreaStorageEx.GetSettings(doc).ViewScheduleId);

            // A second document in the same session, where the settings schema is registered.
            output = Start(out doc, out _, Example("areas.txt"), "CmdAreaCalculation", "--ui", "click:btRun");
            Assert.AreEqual(30, XLoader.Areas.AreaStorageEx.GetSettings(doc).ViewScheduleId, output);
        }

        [Test]
        public void IsolateZonesHidesOtherZonesAndNeedsZoneName()
        {
            string output = Start(out var doc, out var result, Example("areas.txt"), "CmdHideOtherAreasAndRooms");
            Assert.AreEqual(Result.Succeeded, result, output);
            // Area 14, with no department, comes ahead of zone A's area and is hidden with zone B.
            Assert.That(output, Does.Contain("4 elements hidden"));
            var plan = (View)doc.GetElement(new ElementId(2L));
            Assert.IsTrue(new[] { 12L, 14L, 23L, 24L }.All(id => doc.GetElement(new ElementId(id)).IsHidden(plan)));
            Assert.IsFalse(doc.GetElement(new ElementId(21L)).IsHidden(plan));

            output = Start(out _, out result, Example("rooms-without-zonename.txt"), "CmdHideOtherAreasAndRooms");
            Assert.AreEqual(Result.Failed, result);
            Assert.That(output, Does.Contain("Parameter ZoneName does not exist on Rooms"));
        }

        [Test]
        public void ZonesWriteZoneValuesIntoElementsInsideAndResetTheRest()
        {
            string output = Start(out var doc, out var result, Example("zones.txt"), "CmdZoneUI",
                "--ui", "cbZones=Zone rooms;cbElements=Furniture and walls;cbSource=ZoneName;cbTarget=Zone;click:btRun");
            Assert.AreEqual(Result.Succeeded, result, output);
            string Zone(long id) => doc.GetElement(new ElementId(id)).LookupParameter("Zone").AsString();
            Assert.AreEqual("A", Zone(21), output);
            Assert.AreEqual("B", Zone(22));
            // The exterior wall is tested at its inside face, in room B, not at its centreline.
            Assert.AreEqual("B", Zone(25));
            Assert.That(Zone(23), Is.Null.Or.Empty);
            // Room C has no ZoneName: its chair gets no value, not zone B's.
            Assert.That(Zone(24), Is.Null.Or.Empty);
            Assert.That(output, Does.Contain("4 element(s) in the element filter was updated"));
        }

        [Test]
        public void VisualizeZonesCreatesOneShapePerZoneAndDeletesThem()
        {
            string output = Start(out var doc, out _, Example("zones.txt"), "CmdZoneVisualizeUI", "--ui", "cbZones=Zone rooms;click:btCreate");
            var shapes = doc.Elements.OfType<DirectShape>().ToList();
            Assert.AreEqual(3, shapes.Count, output);
            Assert.AreEqual(20, shapes[0].get_BoundingBox(null).Max.X - shapes[0].get_BoundingBox(null).Min.X, 0.01);

            output = Start(out doc, out _, Example("zones.txt"), "CmdZoneVisualizeUI", "--ui", "cbZones=Zone rooms;click:btCreate;click:btDelete");
            Assert.IsEmpty(doc.Elements.OfType<DirectShape>(), output);
        }

        [Test]
        public void ExportSchedulesSavesSettingsThenStopsAtWpfUnderMono()
        {
            string output = Start(out var doc, out _, Example("schedules.txt"), "CmdExportSchedules",
                "--ui", "dgvSchedules[0,0]=true;tbFolder=/tmp/export;click:btExport");
            var door = XLoader.LocalExportSettings.GetSettings(doc, new ElementId(32L));
            Assert.IsTrue(door.Export, output);
            Assert.AreEqual("/tmp/export/Door schedule.xlsx", door.ExistingPath);
            Assert.IsFalse(XLoader.LocalExportSettings.GetSettings(doc, new ElementId(31L)).Export);
            Assert.AreEqual("/tmp/export", XLoader.GlobalExportSettings.GetSettings(doc).FolderNewFiles);
            Assert.That(output, Does.Contain("PresentationFramework"));
        }

        [Test]
        public void ScheduleSheetsMakeOneSheetAndFilteredSchedulePerTypeOrShowTheSetupSteps()
        {
            string output = Start(out var doc, out _, Example("schedules.txt"), "CmdCreateRoomSheets", "--ui", "cbParameter=All Model Type Mark;click:btCreate");
            var sheet = doc.Elements.OfType<ViewSheet>().Single(s => s.Name == "D-900");
            var instance = doc.Elements.OfType<ScheduleSheetInstance>().Single(i => i.OwnerViewId == sheet.Id);
            var body = ((ViewSchedule)doc.GetElement(instance.ScheduleId)).GetTableData().GetSectionData(SectionType.Body);
            // Both door types marked D-900 share its one schedule and sheet.
            Assert.AreEqual("D3", body.GetCellText(body.NumberOfRows - 1, 0), output);
            Assert.AreEqual("D1", body.GetCellText(body.NumberOfRows - 2, 0));
            Assert.AreEqual(1, doc.Elements.OfType<ViewSheet>().Count(s => s.Name == "D-1000"));

            // An image file for a sheet, but no image on the template sheet to place it by.
            string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "sheets-image");
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(dir, "Image"));
            System.IO.File.Copy(Example("schedules.txt"), System.IO.Path.Combine(dir, "schedules.txt"), true);
            System.IO.File.WriteAllText(System.IO.Path.Combine(dir, "Image", "D-900.png"), "");
            output = Start(out doc, out _, System.IO.Path.Combine(dir, "schedules.txt"), "CmdCreateRoomSheets", "--ui", "cbParameter=All Model Type Mark;click:btCreate");
            Assert.AreEqual(1, doc.Elements.OfType<ViewSheet>().Count(s => s.Name == "D-1000"), output);

            output = Start(out _, out _, Example("zones.txt"), "CmdCreateRoomSheets");
            Assert.That(output, Does.Contain("1. Active view needs to be a Sheet."));
        }

        [Test]
        public void ItemizeVariesWritesEachGroupsValuesOrRefusesAnItemizedSchedule()
        {
            string output = Start(out var doc, out _, Example("sheet.txt"), "CmdItemizeVaries", "--pick", "41",
                "--ui", "boxSource=Room Number;boxWrite=Numbers;click:btUpdate", "--ui", "click:Yes");
            string Numbers(long id) => doc.GetElement(new ElementId(id)).LookupParameter("Numbers").AsString();
            string nl = System.Environment.NewLine;
            Assert.AreEqual("101" + nl + "102" + nl, Numbers(11), output);
            Assert.AreEqual(Numbers(11), Numbers(12));
            Assert.AreEqual("201" + nl, Numbers(13));

            // Doors grouped on floor and unit: 1 and 12 is another group than 11 and 2.
            output = Start(out doc, out _, Example("sheet.txt"), "CmdItemizeVaries", "--pick", "45",
                "--ui", "boxSource=All Model Mark;boxWrite=Marks;click:btUpdate", "--ui", "click:Yes");
            string Marks(long id) => doc.GetElement(new ElementId(id)).LookupParameter("Marks").AsString();
            Assert.AreEqual("D1-12a" + nl + "D1-12b" + nl, Marks(21), output);
            Assert.AreEqual("D11-2a" + nl + "D11-2b" + nl, Marks(23));

            output = Start(out _, out _, Example("sheet.txt"), "CmdItemizeVaries", "--pick", "42");
            Assert.That(output, Does.Contain("Schedule is itemized or does not contain any grouping"));
        }

        [Test]
        public void ScheduleWidthTakesTheDetailLinesLengthAndRefusesShortLines()
        {
            string output = Start(out var doc, out _, Example("sheet.txt"), "CmdScheduleWidth", "--pick", "43,41,42");
            foreach (long id in new[] { 31L, 32L })
                Assert.AreEqual(1.5, ((ViewSchedule)doc.GetElement(new ElementId(id))).GetTableData().Width, 1e-9, output);

            output = Start(out doc, out _, Example("sheet.txt"), "CmdScheduleWidth", "--pick", "44,41");
            Assert.That(output, Does.Contain("Curve too short"));
            Assert.AreEqual(0.6, ((ViewSchedule)doc.GetElement(new ElementId(31L))).GetTableData().Width, 1e-9);
        }

        [Test]
        public void ScheduleFieldWidthCopiesThePickedSchedulesColumnWidths()
        {
            string output = Start(out var doc, out _, Example("sheet.txt"), "CmdScheduleFieldWidth", "--pick", "41");
            var list = ((ViewSchedule)doc.GetElement(new ElementId(32L))).Definition;
            Assert.AreEqual(new[] { 0.1, 0.25, 0.2 }, list.GetFieldOrder().Select(f => list.GetField(f).SheetColumnWidth).ToArray(), output);
        }

        [Test]
        public void RevisionsListEachRevisionWithItsSheetAndCloudsUnlessReadOnly()
        {
            string output = Start(out _, out _, Example("sheet.txt"), "CmdRevisionsUI");
            Assert.That(output, Does.Contain("| Rooms renumbered | A200 Rooms | Rooms | 1 | 1 | C1 | Numbers changed"));
            Assert.That(output, Does.Contain("| Kitchen added |  |  | 2 |"));
            Assert.That(output, Does.Contain("| 2026 Week 53\n  |   Friday (01.01) New year"));

            // The issued filter stays when the user comes back to the dialog.
            output = Start(out _, out _, Example("sheet.txt"), "CmdRevisionsUI", "--ui", "checkBoxIssued=true;activate");
            Assert.That(output, Does.Not.Contain("| Rooms renumbered |"));

            output = Start(out _, out var result, Example("readonly.txt"), "CmdRevisionsUI");
            Assert.AreEqual(Result.Succeeded, result);
            Assert.That(output, Does.Not.Contain("[Dialog]"));
        }
    }
}
