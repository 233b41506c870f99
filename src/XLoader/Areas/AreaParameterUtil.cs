/*
 * Declares the area-calculation shared parameters with fixed GUIDs, creates them in a Revit
 * document, and keeps area settings in extensible storage. InitShared first sets the category
 * bindings on each SharedProperty field and then passes all ten to SharedParameterUtils in one
 * call, so the bindings must be set before that call. AreaStorageEx reads its settings through
 * XStorageUtil and falls back to a fresh instance with defaults. It writes them back inside its
 * own transaction.
 */
using Autodesk.Revit.DB;

using System;

using NorvaNor.MultiXWorker;
using NorvaNor.SqlMigrations;

using XLabUtil;
using System.Collections.Generic;
using System.Windows.Controls;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace XLoader.Areas
{
    internal class AreaParameterUtil
    {
        /// <summary>
        /// Each GUID getter builds a new Guid from a constant string, so every access gives the
        /// same value. The SharedProperty fields below use these values to give each parameter a
        /// fixed identity.
        /// </summary>
        public static Guid GuidBRAb => new Guid("8e98f52e-efa8-4542-8097-30e26532b2a9");
        public static Guid GuidBRAe => new Guid("61b86048-cf00-4543-8998-0c6f8b880e37");
        public static Guid GuidBRAi => new Guid("bde5bd3c-c9cf-476b-9122-3a9b39531391");
        public static Guid GuidBRAs => new Guid("796c9325-cf88-402c-9e21-dd944da34450");
        public static Guid GuidZoneName => new Guid("721bf021-e0af-4e70-bdd9-3c2ac76499b9");
        public static Guid GuidZoneCategory => new Guid("b8c17ebf-e638-4de9-96e6-94d7495cd083");
        public static Guid GuidCommonArea => new Guid("e72ae710-6489-42c3-9027-74193cf3b768");

        public static Guid GuidOpenArea => new Guid("5931064b-a755-411e-a4ed-59aab3984ee8");


        public static Guid GuidBTABuilding => new Guid("19b4181c-3e31-430a-9caa-6f1951c65072");
        public static Guid GuidBTAApartment => new Guid("baf2a24e-233e-4322-9141-2d5ae420d7bb");

        /// <summary>
        /// Binding lists are set here rather than in the field initializers, so each call
        /// overwrites them on this instance's fields before the setup runs. The setup name gets a
        /// fresh Guid suffix, so two calls never pass the same name.
        /// </summary>
        public void InitShared(Document doc)
        {

            BRA_E.BindingCategoryIds = new List<long>() { (long)BuiltInCategory.OST_Areas };
            // BRA-b is the only parameter bound to two categories: areas and levels.
            BRA_B.BindingCategoryIds = new List<long>() { (long)BuiltInCategory.OST_Areas, (long)BuiltInCategory.OST_Levels };
            BRA_I.BindingCategoryIds = new List<long>() { (long)BuiltInCategory.OST_Levels };
            BRA_S.BindingCategoryIds = new List<long>() { (long)BuiltInCategory.OST_ProjectInformation };
            ZoneName.BindingCategoryIds = new List<long>() { (long)BuiltInCategory.OST_Rooms };
            ZoneCategory.BindingCategoryIds = new List<long>() { (long)BuiltInCategory.OST_Rooms };
            CommonAreas.BindingCategoryIds = new List<long>() { (long)BuiltInCategory.OST_Levels };
            OpenArea.BindingCategoryIds = new List<long>() { (long)BuiltInCategory.OST_Areas };
            BTABygning.BindingCategoryIds = new List<long>() { (long)BuiltInCategory.OST_ProjectInformation };
            BTABoligdel.BindingCategoryIds = new List<long>() { (long)BuiltInCategory.OST_ProjectInformation };

            // Adding a new SharedProperty field has no effect unless it is also added to this list
            // and given bindings above.
            List<SharedProperty> listOfParams = new List<SharedProperty>() { BRA_E, BRA_B, BRA_I, BRA_S, ZoneName, ZoneCategory, CommonAreas, OpenArea, BTABygning, BTABoligdel };
            var psu = new SharedParameterUtils();
            psu.CreateParameterSetup(doc, listOfParams, "AreaCalcuation_" + Guid.NewGuid().ToString());

        }

        /// <summary>
        /// Every parameter follows the same pattern: name, spec type, group, fixed GUID, an empty
        /// string argument and isReadonly true. Only some of them carry a description.
        /// </summary>
        protected SharedProperty BRA_E = new SharedProperty("BRA-e", SpecTypeId.Area, GroupTypeId.Area, GuidBRAe, "",
        isReadonly: true, description: "Her samles eksternt areal. Rom med ZoneCategory: BRA-e og samme ZoneName som Area-objektet");

        protected SharedProperty BRA_B = new SharedProperty("BRA-b", SpecTypeId.Area, GroupTypeId.Area, GuidBRAb, "",
        isReadonly: true, description: "Her samles Innglasset Balkongareal. Rom med ZoneCategory: BRA-b og samme ZoneName som Area-objektet");
        protected SharedProperty BRA_I = new SharedProperty("BRA-i", SpecTypeId.Area, GroupTypeId.Area, GuidBRAi, "",
        isReadonly: true, description: "Her samles BRA-i areal til BRA-s per Etasje");
        protected SharedProperty BRA_S = new SharedProperty("BRA-s", SpecTypeId.Area, GroupTypeId.Area, GuidBRAs, "",
        isReadonly: true);
        /// <summary>
        /// ZoneName and ZoneCategory are text parameters in the IFC group and are bound to rooms.
        /// The others are area values in the area group.
        /// </summary>
        protected SharedProperty ZoneName = new SharedProperty("ZoneName", SpecTypeId.String.Text, GroupTypeId.Ifc, GuidZoneName, "", description: "", isReadonly: true);
        protected SharedProperty ZoneCategory = new SharedProperty("ZoneCategory", SpecTypeId.String.Text, GroupTypeId.Ifc, GuidZoneCategory, "", description: "", isReadonly: true);

        protected SharedProperty BTABygning = new SharedProperty("BTA Bygning", SpecTypeId.Area, GroupTypeId.Area, GuidBTABuilding, "",
        isReadonly: true);

        protected SharedProperty BTABoligdel = new SharedProperty("BTA Boligdel", SpecTypeId.Area, GroupTypeId.Area, GuidBTAApartment, "",
        isReadonly: true);

        protected SharedProperty OpenArea = new SharedProperty("Åpent areal", SpecTypeId.Area, GroupTypeId.Area, GuidOpenArea, "",
        isReadonly: true);

        protected SharedProperty CommonAreas = new SharedProperty("Fellesfunksjoner", SpecTypeId.Area, GroupTypeId.Area, GuidCommonArea, "",
        isReadonly: true, description: "Her samles Fellesarealer for BRA-s per Etasje");
    }

    /// <summary>
    /// A settings object that is stored as a string field in a data storage element. GetSettings
    /// and SetSettings both pass the same schema GUID, schema name and storage name, so these three
    /// must stay in step.
    /// </summary>
    public class AreaStorageEx
    {
        public static Guid SchemaGuid = new Guid("9307E46B-BFB3-41AB-8A55-67929E6DB861");
        public static string SchemaName = "AreaStorageExV1";

        public static string DataStorageName = "D0DBA0F7-BA17-4616-9B74-99B1CF123D1E";
        /// <summary>
        /// Stays -1 until a value is loaded or set.
        /// </summary>
        public long ViewScheduleId { get; set; } = -1;
        public bool UseFilledRegions { get; set; }
        public bool IncludeLinks { get; set; }



        public AreaStorageEx()
        {
        }
        public static AreaStorageEx GetSettings(Document doc)
        {

            var res = XStorageUtil.ReadDataFromStringFieldStorage_<AreaStorageEx>(SchemaName, SchemaGuid.ToString(), DataStorageName, doc, false);

            // A null result means nothing was read. The caller then gets a new instance with
            // ViewScheduleId -1 and both flags false.
            if (res == null)
            {
                res = new AreaStorageEx();
                
            }

            return res;
        }


        public static bool SetSettings(AreaStorageEx data, Document doc)
        {
            bool res = false;

            // The write opens its own transaction, so the caller must not already have an open
            // transaction on doc.
            using (var tx = new Transaction(doc, "Save Area Settings"))
            {
                tx.Start();
                try
                {

                    res = XStorageUtil.WriteStringFieldToStorage(SchemaName, SchemaGuid.ToString(), DataStorageName, data, doc);

                }
                catch (Exception ex)
                {
                    // On an exception the message is shown, the transaction is rolled back and
                    // false is returned, so nothing from the failed write is committed.
                    System.Windows.Forms.MessageBox.Show(ex.Message);
                    tx.RollBack();

                    return false;
                }

                // The commit runs even when the write returned false, and the method then returns
                // that false.
                tx.Commit();
            }

            return res;
        }





    }



}
