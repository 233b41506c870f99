using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using XLoader;

namespace XLabUtil
{
    /// <summary>
    /// The storage calls of the settings classes, handed on to StorageUtil. The data name each call
    /// carries names the stored setting for the caller; StorageUtil keeps every value in its one
    /// data field of the schema. Reads only look the storage up, so they need no open transaction;
    /// the writes create it, in the caller's open transaction.
    /// </summary>
    public static class XStorageUtil
    {
        public static bool WriteStringFieldToStorage(string schemaName, string schemaGuid, string dataName, object data, Document doc)
            => StorageUtil.WriteStringFieldToElement(schemaName, schemaGuid, data, StorageUtil.GetOrCreateStringFieldStorage(schemaName, schemaGuid, data.GetType(), doc));

        public static T ReadDataFromStringFieldStorage_<T>(string schemaName, string schemaGuid, string dataName, Document doc, bool readOnly)
            => StorageUtil.ReadDataFromStringFieldStorage_<T>(schemaName, schemaGuid, doc, true);

        public static bool WriteMapFieldToStorage(string schemaName, string schemaGuid, string dataName, string key, object data, Document doc)
            => StorageUtil.WriteMapFieldToStorage(schemaName, schemaGuid, key, data, doc);

        public static T ReadDataFromDataMapFieldStorage_<T>(string schemaName, string schemaGuid, string dataName, string key, Document doc, bool readOnly)
        {
            var storage = StorageUtil.GetDataStorage(schemaGuid, doc);
            return storage == null ? default(T) : StorageUtil.ReadDataMapFieldFromElement<T>(schemaGuid, key, storage);
        }

        /// <summary>
        /// The stored map of key to serialized value; empty when nothing is stored.
        /// </summary>
        public static IDictionary<string, string> ReadDataDictionary_(string schemaName, string schemaGuid, string dataName, Document doc, bool readOnly)
        {
            var storage = StorageUtil.GetDataStorage(schemaGuid, doc);
            Schema schema = Schema.Lookup(new Guid(schemaGuid));
            if (storage == null || schema == null)
            {
                return new Dictionary<string, string>();
            }
            return storage.GetEntity(schema).Get<IDictionary<string, string>>(schema.ListFields()[0]);
        }

        public static bool RenameDataMapFieldKey(Document doc, string schemaGuid, string dataName, string keyOld, string keyNew)
        {
            StorageUtil.RenameDataMapFieldKey(doc, schemaGuid, keyOld, keyNew);
            return true;
        }

        public static bool DeleteDataMapFieldKey(Document doc, string schemaGuid, string dataName, string key)
        {
            StorageUtil.DeleteDataMapFieldKey(doc, schemaGuid, key);
            return true;
        }
    }
}
