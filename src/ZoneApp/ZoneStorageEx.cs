/*
 * Holds one named set of zone options and stores such sets in a Revit document through
 * XStorageUtil, keyed by setting name under fixed storage name, GUID and field name values. Save,
 * rename and delete catch any exception, show its message in a message box and return false. Reads
 * give back instances of this type, either one by key or all of them sorted by key.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Windows;
using System;
using XLabUtil.Geom;
using XLabUtil;
using Microsoft.Office.Interop.Excel;

namespace ZoneApp
{
    public class ZoneStorageEx
    {
        /// <summary>
        /// These three values are passed unchanged to the XStorageUtil calls below; rename and
        /// delete pass only the GUID and field name.
        /// </summary>
        public static readonly string ZoneStorageNameEx = "ZoneStorageV3";
        public static readonly string ZoneStorageGuidEx = "B83A07BE-ED89-4992-866A-5FC368D8BC08";
        public static readonly string ZoneStorageDataName = "0E27994A-C6BA-422E-9EA7-71479DEA064B";

        /// <summary>
        /// ElementFilter, ZoneFilter and LinkId start at -1, so a default instance from GetSettings
        /// carries -1 in each.
        /// </summary>
        public long ElementFilter { get; set; } = -1;

        public long ZoneFilter { get; set; } = -1;

        public List<ParameterItem> SourceParameters { get; set; } = new List<ParameterItem>();

        public List<ParameterItem> TargetParameters { get; set; } = new List<ParameterItem>();

        public bool RunInBatch { get; set; }

        public long LinkId { get; set; } = -1;

        public ZoneHeight SpatialHeight { get; set; }

        public ZoneStorageEx()
        {
        }

        public static bool SaveSetting(string name, object data, Document doc)
        {
            // Stays false when the write throws, so false covers both a failed write and an
            // exception.
            bool result = false;
            try
            {
                result = XStorageUtil.WriteMapFieldToStorage(ZoneStorageNameEx, ZoneStorageGuidEx, ZoneStorageDataName, name, data, doc);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

            return result;
        }

        public static bool RenameSetting(Document doc, string nameNew, string nameOld)
        {
            bool result = false;
            try
            {
                // The helper takes the old name first, the reverse of this method's parameter
                // order.
                result = XStorageUtil.RenameDataMapFieldKey(doc, ZoneStorageGuidEx, ZoneStorageDataName, nameOld, nameNew);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

            return result;
        }

        public static bool DeleteSetting(Document doc, string key)
        {
            bool result = false;
            try
            {
                result = XStorageUtil.DeleteDataMapFieldKey(doc, ZoneStorageGuidEx, ZoneStorageDataName, key);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

            return result;
        }

        public static ZoneStorageEx GetSettings(Document doc, string key)
        {
            var data = XStorageUtil.ReadDataFromDataMapFieldStorage_<ZoneStorageEx>(
                ZoneStorageNameEx, ZoneStorageGuidEx, ZoneStorageDataName, key, doc, true);
            if (data == null)
            {
                // A null read becomes a fresh default instance, so callers of GetSettings never
                // get null.
                data = new ZoneStorageEx();
            }
            return data;
        }

        public static IDictionary<string, ZoneStorageEx> GetAllSettings(Document doc)
        {
            var dict = XStorageUtil.ReadDataDictionary_(
                ZoneStorageNameEx, ZoneStorageGuidEx, ZoneStorageDataName, doc, true);

            // Entries are kept ordered by name with the default string comparer, e.g. keys "B",
            // "A" enumerate as "A", "B".
            IDictionary<string, ZoneStorageEx> result = new SortedDictionary<string, ZoneStorageEx>();
            foreach (var item in dict)
            {
                // Only the keys of the read dictionary are used; each is read again by key, and a
                // null result is added as null, unlike GetSettings.
                var data = XStorageUtil.ReadDataFromDataMapFieldStorage_<ZoneStorageEx>(
                ZoneStorageNameEx, ZoneStorageGuidEx, ZoneStorageDataName, item.Key, doc, true);
                result.Add(item.Key, data);
            }
            return result;
        }
    }
}
