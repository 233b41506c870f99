/*
 * Stores objects in a Revit document's extensible storage as XML text produced by XmlSerializer.
 * The text goes into one field, named by _dataFieldName, in a schema identified by a GUID string.
 * That field is a map keyed by ElementId, a map keyed by string, or a single string, depending on
 * which Create*Schema method first registered the GUID. Writes first find a DataStorage element
 * that carries a valid entity of the schema; if none exists, they create the element and the
 * schema, seeded with a default instance of the data type, then serialize the data and set the
 * entity back on the element. Reads reverse this and return default(T) whenever the schema,
 * entity, key or usable XML is missing. WriteStringFieldToStorage and WriteMapFieldToElement open
 * their own Transaction; the other writing paths use SubTransactions or plain edits and rely on a
 * Transaction the caller already has open.
 */
namespace XLoader
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.ExtensibleStorage;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml.Serialization;


    /// <summary>
    /// Only static helpers with no state beyond one constant, so every call looks the schema up
    /// again by GUID through Schema.Lookup.
    /// </summary>
    public class StorageUtil
    {
        /// <summary>
        /// Every schema built here has exactly one field, with this name. Map and string layouts
        /// share the name and differ only in the field's type in the registered schema.
        /// </summary>
        private const string _dataFieldName = "DataFieldName";

        /// <summary>
        /// ElementId-keyed write: get or create the DataStorage for the schema, then merge the
        /// serialized data into its map under key. Both steps run SubTransactions, so a Transaction
        /// must already be open on the document.
        /// </summary>
        public static bool WriteMapFieldToStorage(string schemaName, string schemaGuidString, ElementId key, object data, Document document)
        {
            var dataStorage = GetOrCreateDataMapFieldStorage(schemaName, schemaGuidString, key, data.GetType(), document);
            // The && skips the write when no DataStorage was obtained, giving false. Otherwise the
            // result is false only when no schema could be obtained for the entity.
            return dataStorage != null && WriteDataMapFieldToElement(schemaName, schemaGuidString, key, data, dataStorage);
        }

        /// <summary>
        /// String-keyed counterpart. It should only be used with a GUID whose schema was built with
        /// string keys, because the map is read as IDictionary&lt;string, string&gt;.
        /// </summary>
        public static bool WriteMapFieldToStorage(string schemaName, string schemaGuidString, string key, object data, Document document)
        {
            var dataStorage = GetOrCreateDataMapFieldStorage(schemaName, schemaGuidString, key, data.GetType(), document);
            return dataStorage != null && WriteDataMapFieldToElement(schemaName, schemaGuidString, key, data, dataStorage);
        }

        public static bool WriteStringFieldToStorage(string schemaName, string schemaGuidString, object data, Document document)
        {
            bool returner = false;
            // Opens its own Transaction, so this method cannot be called while the caller holds
            // one open on the same document; the SubTransactions inside need this one.
            using (Transaction transaction = new Transaction(document, "save_data"))
            {
                transaction.Start();

                var dataStorage = GetOrCreateStringFieldStorage(schemaName, schemaGuidString, data.GetType(), document);
                if (dataStorage == null)
                {
                    // Returning here disposes the transaction without calling Commit, so nothing
                    // from this call is kept.
                    return false;
                }
                // If the storage was just created, it already holds a default instance of the data
                // type; this write replaces it with the real data.
                returner = WriteStringFieldToElement(schemaName, schemaGuidString, data, dataStorage);

                transaction.Commit();
            }
            return returner;
        }

        /// <summary>
        /// Unlike the storage writers, this stores the map on the element that key names, not on a
        /// DataStorage, and uses that same id as the map key. key must resolve to an element,
        /// because element.Document is read before the try. Any exception inside the try is turned
        /// into a rollback and a false result.
        /// </summary>
        public static bool WriteMapFieldToElement(string schemaName, string schemaGuidString, ElementId key, object data, Document document)
        {
            bool result = false;
            var element = document.GetElement(key);

            using (Transaction transaction = new Transaction(element.Document, "save_data"))
            {
                try
                {
                    transaction.Start();
                    Entity entity = null;
                    // Registers the schema if it is missing, which also seeds a default entry
                    // under key on the element. An invalid entity is replaced with a fresh empty
                    // one before the data is set.
                    if (GetSchemaEntity(ref entity, schemaName, schemaGuidString, key, element, data.GetType()))
                    {
                        SetDataMapFieldOnSchemaEntity(element, key, entity, data);
                        result = true;
                    }
                    transaction.Commit();
                }
                catch
                {
                    transaction.RollBack();
                    return false;
                }
            }
            return result;
        }

        /// <summary>
        /// Same steps as the ElementId GetOrCreateMapFieldSchemaEntity, with the parameters in
        /// another order. It returns false only when no schema could be obtained; the catch
        /// rethrows unchanged.
        /// </summary>
        private static bool GetSchemaEntity(ref Entity schemaEntity, string schemaName, string schemaGuidString, ElementId key, Element element, Type defaultDataType)
        {
            try
            {
                Schema schemaFromEntity = Schema.Lookup(new Guid(schemaGuidString));
                if (schemaFromEntity == null)
                {
                    schemaFromEntity = CreateMapFieldSchema(schemaName, schemaGuidString, key, element, defaultDataType);
                }
                if (schemaFromEntity == null)
                {
                    return false;
                }
                // GetEntity gives an invalid entity when the element carries none for this schema,
                // which is the normal case on a first write.
                schemaEntity = element.GetEntity(schemaFromEntity);

                if (!schemaEntity.IsValid())
                {
                    // at most only one instance of schemaEntity occurred, so delete and replace with a valid one
                    DeleteDataFromElement(element, schemaGuidString);
                    schemaEntity = new Entity(schemaFromEntity);
                }
            }
            catch (Exception)
            {
                throw;
            }

            return true;
        }

        /// <summary>
        /// Returns the first DataStorage that already holds a valid entity of this schema.
        /// Otherwise it creates a new DataStorage and registers or reuses the schema on it. A new
        /// DataStorage is made even when the schema is registered, as long as no DataStorage
        /// carries it.
        /// </summary>
        public static DataStorage GetOrCreateDataMapFieldStorage(string schemaName, string schemaGuid, ElementId key, Type dataType, Document document)
        {
            Element element = null;
            using (SubTransaction subTransaction = new SubTransaction(document))
            {
                subTransaction.Start();
                element = GetDataStorage(schemaGuid, document);
                if (element == null)
                {
                    element = DataStorage.Create(document);
                    // Building or looking up the schema also writes a default instance of
                    // dataType under the key, so a later GetDataStorage finds this element.
                    CreateMapFieldSchema(schemaName, schemaGuid, key, element, dataType);
                }
                subTransaction.Commit();
            }

            // element comes either from GetDataStorage or from DataStorage.Create; the type test
            // turns a null lookup into a null result.
            return element is DataStorage ? element as DataStorage : null;
        }

        /// <summary>
        /// String-key counterpart. A newly created storage gets a string-keyed map seeded with a
        /// default instance under key.
        /// </summary>
        public static DataStorage GetOrCreateDataMapFieldStorage(string schemaName, string schemaGuid, string key, Type dataType, Document document)
        {
            Element element = null;
            using (SubTransaction subTransaction = new SubTransaction(document))
            {
                subTransaction.Start();
                element = GetDataStorage(schemaGuid, document);
                if (element == null)
                {
                    element = DataStorage.Create(document);
                    CreateMapFieldSchema(schemaName, schemaGuid, key, element, dataType);
                }
                subTransaction.Commit();
            }

            return element is DataStorage ? element as DataStorage : null;
        }

        /// <summary>
        /// Single-string counterpart. A newly created storage holds the XML of a
        /// default-constructed dataType until the first real write.
        /// </summary>
        public static DataStorage GetOrCreateStringFieldStorage(string schemaName, string schemaGuid, Type dataType, Document document)
        {
            Element element = null;
            using (SubTransaction subTransaction = new SubTransaction(document))
            {
                subTransaction.Start();
                element = GetDataStorage(schemaGuid, document);
                if (element == null)
                {
                    element = DataStorage.Create(document);
                    CreateStringFieldSchema(schemaName, schemaGuid, element, dataType);
                }
                subTransaction.Commit();
            }

            return element is DataStorage ? element as DataStorage : null;
        }

        /// <summary>
        /// Looks up by GUID only: schemaName and dataType are not used and nothing is created. The
        /// result is null when no DataStorage carries a valid entity of the schema.
        /// </summary>
        public static DataStorage GetStringFieldStorage(string schemaName, string schemaGuid, Type dataType, Document document)
        {
            return GetDataStorage(schemaGuid, document);
        }

        /// <summary>
        /// With readOnly true nothing is created, and missing storage gives default(T). With
        /// readOnly false, missing storage is created and seeded with a new T under key, so the
        /// read returns that fresh instance and the call needs an open Transaction.
        /// </summary>
        public static T ReadDataFromDataMapFieldStorage_<T>(string schemaName, string schemaGuidString, ElementId key, Document document, bool readOnly)
        {
            var element = readOnly ? GetDataStorage(schemaGuidString, document) : GetOrCreateDataMapFieldStorage(schemaName, schemaGuidString, key, typeof(T), document);
            return element == null ? default(T) : ReadDataMapFieldFromElement<T>(schemaGuidString, key, element);
        }

        /// <summary>
        /// Same readOnly rule for the single string field: when false, a missing storage is created
        /// holding a serialized new T, which is then read back.
        /// </summary>
        public static T ReadDataFromStringFieldStorage_<T>(string schemaName, string schemaGuidString, Document document, bool readOnly)
        {
            var element = readOnly ? GetDataStorage(schemaGuidString, document) : GetOrCreateStringFieldStorage(schemaName, schemaGuidString, typeof(T), document);
            return element == null ? default(T) : ReadStringFieldFromElement<T>(schemaGuidString, element);
        }

        /// <summary>
        /// Differs from ReadDataMapFieldFromElement in parameter order and error handling. Only
        /// InvalidOperationException from Deserialize, which XmlSerializer raises for malformed or
        /// mismatched XML, becomes default(T); any other exception propagates.
        /// </summary>
        public static T ReadMapFieldFromElement<T>(string schemaGuidString, Element element, ElementId key)
        {
            if (element == null)
            {
                return default(T);
            }
            // new Guid throws FormatException for a malformed GUID string, and nothing here
            // catches it.
            Schema schemaFromEntity = Schema.Lookup(new Guid(schemaGuidString));
            
            if (schemaFromEntity == null)
            {
                return default(T);
            }
            Entity schemaEntity = element.GetEntity(schemaFromEntity);

            if (!schemaEntity.IsValid())
            {
                return default(T);
            }
            string text = null;
            // Assumes the schema was built with ElementId keys; the string-keyed layout must be
            // read through the string overload instead.
            var dictionary = schemaEntity.Get<IDictionary<ElementId, string>>(_dataFieldName);
            if (dictionary.ContainsKey(key))
            {
                text = dictionary[key];
            }
            // A key that is absent, or present with a null value, both end here as default(T).
            if (text == null)
            {
                return default(T);
            }
            // typeof(T) must match the runtime type that was serialized. For example, text written
            // from a Foo has a Foo root element; reading it with T = Bar makes Deserialize throw
            // InvalidOperationException, which the catch turns into default(T).
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
            using (StringReader stringReader = new StringReader(text))
            {
                T result;
                try
                {
                    result = (T)xmlSerializer.Deserialize(stringReader);
                    return result;
                }
                catch (InvalidOperationException)
                {
                    result = default(T);
                    return result;
                }
                catch
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Same lookup chain as ReadMapFieldFromElement, but every deserialization failure, of any
        /// exception type, becomes default(T).
        /// </summary>
        public static T ReadDataMapFieldFromElement<T>(string schemaGuidString, ElementId key, Element element)
        {
            if (element == null)
            {
                return default(T);
            }
            Schema schemaFromEntity = Schema.Lookup(new Guid(schemaGuidString));

            if (schemaFromEntity == null)
            {
                return default(T);
            }
            Entity schemaEntity = element.GetEntity(schemaFromEntity);

            if (!schemaEntity.IsValid())
            {
                return default(T);
            }
            string text = null;
            // The entity's map must be ElementId-keyed, matching the ElementId overload of
            // CreateMapFieldSchema.
            var dictionary = schemaEntity.Get<IDictionary<ElementId, string>>(_dataFieldName);
            if (dictionary.ContainsKey(key))
            {
                text = dictionary[key];
            }
            if (text == null)
            {
                return default(T);
            }
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
            using (StringReader stringReader = new StringReader(text))
            {
                T result;
                try
                {
                    result = (T)xmlSerializer.Deserialize(stringReader);
                    return result;
                }
                catch
                {
                    result = default(T);
                    return result;
                }
            }
        }

        /// <summary>
        /// String-keyed read; the schema must have been registered through the string-key
        /// CreateMapFieldSchema for this Get to match its field type.
        /// </summary>
        public static T ReadDataMapFieldFromElement<T>(string schemaGuidString, string key, Element element)
        {
            if (element == null)
            {
                return default(T);
            }
            Schema schemaFromEntity = Schema.Lookup(new Guid(schemaGuidString));

            if (schemaFromEntity == null)
            {
                return default(T);
            }
            Entity schemaEntity = element.GetEntity(schemaFromEntity);

            if (!schemaEntity.IsValid())
            {
                return default(T);
            }
            string text = null;
            var dictionary = schemaEntity.Get<IDictionary<string, string>>(_dataFieldName);
            if (dictionary.ContainsKey(key))
            {
                text = dictionary[key];
            }
            if (text == null)
            {
                return default(T);
            }
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
            using (StringReader stringReader = new StringReader(text))
            {
                T result;
                try
                {
                    result = (T)xmlSerializer.Deserialize(stringReader);
                    return result;
                }
                catch
                {
                    result = default(T);
                    return result;
                }
            }
        }

        /// <summary>
        /// Reads the single string field. The null, schema, entity and text checks mirror the map
        /// readers, and any deserialization failure becomes default(T).
        /// </summary>
        public static T ReadStringFieldFromElement<T>(string schemaGuidString, Element element)
        {
            if (element == null)
            {
                return default(T);
            }
            Schema schemaFromEntity = Schema.Lookup(new Guid(schemaGuidString));

            if (schemaFromEntity == null)
            {
                return default(T);
            }
            Entity schemaEntity = element.GetEntity(schemaFromEntity);

            if (!schemaEntity.IsValid())
            {
                return default(T);
            }
            string text = null;
            // The field holds one serialized object per element, written whole by
            // SetStringFieldOnSchemaEntity.
            text = schemaEntity.Get<string>(_dataFieldName);
            if (text == null)
            {
                return default(T);
            }
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
            using (StringReader stringReader = new StringReader(text))
            {
                T result;
                try
                {
                    result = (T)xmlSerializer.Deserialize(stringReader);
                    return result;
                }
                catch
                {
                    result = default(T);
                    return result;
                }
            }
        }

        /// <summary>
        /// Returns the whole ElementId-keyed map of the first DataStorage carrying the schema, with
        /// the values still as XML text. Any missing piece yields a new empty SortedDictionary
        /// rather than null, so callers can enumerate the result without null checks.
        /// </summary>
        public static IDictionary<ElementId, string> GetDataMapFieldFromElement(Document document, string schemaGuidString)
        {
            DataStorage dataStorage = GetDataStorage(schemaGuidString, document);
            if (dataStorage == null)
            {
                return new SortedDictionary<ElementId, string>();
            }
            Schema schemaFromEntity = Schema.Lookup(new Guid(schemaGuidString));
            if (schemaFromEntity == null)
            {
                return new SortedDictionary<ElementId, string>();
            }
            Entity element = dataStorage.GetEntity(schemaFromEntity);
            if (!element.IsValid())
            {
                return new SortedDictionary<ElementId, string>();
            }
            // Valid only for schemas built with ElementId keys.
            return element.Get<IDictionary<ElementId, string>>(_dataFieldName);
        }

        /// <summary>
        /// Moves the XML value stored under keyOld to keyNew in the string-keyed map of the
        /// schema's DataStorage. It returns silently when the storage, schema, entity or keyOld is
        /// missing. Example: map {"A": x} with keyOld "A" and keyNew "B" becomes {"B": x}. The
        /// write runs in a SubTransaction, so a Transaction must be open.
        /// </summary>
        public static void RenameDataMapFieldKey(Document document, string schemaGuidString, string keyOld, string keyNew)
        {
            DataStorage dataStorage = GetDataStorage(schemaGuidString, document);
            if (dataStorage == null)
            {
                return;
            }
            Schema schemaFromEntity = Schema.Lookup(new Guid(schemaGuidString));
            if (schemaFromEntity == null)
            {
                return;
            }
            Entity element = dataStorage.GetEntity(schemaFromEntity);
            if (!element.IsValid())
            {
                return;
            }
            // Edits to dict reach the document only through the Set and SetEntity calls below.
            var dict = element.Get<IDictionary<string, string>>(_dataFieldName);
            string text = string.Empty;
            if (dict.ContainsKey(keyOld))
            {
                text = dict[keyOld];
                dict.Remove(keyOld);
            }
            else
            {
                return;
            }
            // IDictionary.Add throws when keyNew is already present, for example when renaming "A"
            // to "B" in {"A": x, "B": y}. When keyOld equals keyNew, the Remove above frees the
            // key, so the value is put back unchanged.
            dict.Add(keyNew, text);

            using (SubTransaction subTransaction = new SubTransaction(document))
            {
                subTransaction.Start();
                element.Set(_dataFieldName, dict);
                dataStorage.SetEntity(element);
                subTransaction.Commit();
            }
        }

        /// <summary>
        /// Removes one key from the string-keyed map of the schema's DataStorage and leaves the
        /// other keys as they were. It returns silently when anything is missing, including the key
        /// itself, so no SubTransaction is opened in that case.
        /// </summary>
        public static void DeleteDataMapFieldKey(Document document, string schemaGuidString, string key)
        {
            DataStorage dataStorage = GetDataStorage(schemaGuidString, document);
            if (dataStorage == null)
            {
                return;
            }
            Schema schemaFromEntity = Schema.Lookup(new Guid(schemaGuidString));
            if (schemaFromEntity == null)
            {
                return;
            }
            Entity element = dataStorage.GetEntity(schemaFromEntity);
            if (!element.IsValid())
            {
                return;
            }
            var dict = element.Get<IDictionary<string, string>>(_dataFieldName);

            if (dict.ContainsKey(key))
            {
                dict.Remove(key);
            }
            else
            {
                return;
            }

            // Writes the shortened map back: Set updates the entity, and SetEntity stores it on
            // the DataStorage. Both need the open Transaction around this SubTransaction.
            using (SubTransaction subTransaction = new SubTransaction(document))
            {
                subTransaction.Start();
                element.Set(_dataFieldName, dict);
                dataStorage.SetEntity(element);
                subTransaction.Commit();
            }
        }

        /// <summary>
        /// Works on any element passed in. With a DataStorage from GetOrCreateDataMapFieldStorage,
        /// it merges data into the map under key and keeps the other keys. It returns false for a
        /// null element or when no schema could be obtained. Exceptions roll back the
        /// SubTransaction and are rethrown, unlike WriteMapFieldToElement, which swallows them.
        /// </summary>
        public static bool WriteDataMapFieldToElement(string schemaName, string schemaGuidString, ElementId key, object data, Element element)
        {
            bool result = false;
            if (element == null)
            {
                return false;
            }
            // Not in a using block: the catch rolls back on failure and the try commits on
            // success.
            SubTransaction subTransaction = new SubTransaction(element.Document);
            subTransaction.Start();
            try
            {
                Entity entity = null;
                if (GetOrCreateMapFieldSchemaEntity(ref entity, schemaName, key, schemaGuidString, element, data.GetType()))
                {
                    SetDataMapFieldOnSchemaEntity(element, key, entity, data);
                    result = true;
                }

                subTransaction.Commit();
            }
            catch (Exception)
            {
                subTransaction.RollBack();
                throw;
            }

            return result;
        }

        /// <summary>
        /// String-keyed counterpart; the GUID's schema must use string keys.
        /// </summary>
        public static bool WriteDataMapFieldToElement(string schemaName, string schemaGuidString, string key, object data, Element element)
        {
            bool result = false;
            if (element == null)
            {
                return false;
            }
            SubTransaction subTransaction = new SubTransaction(element.Document);
            subTransaction.Start();
            try
            {
                Entity entity = null;
                if (GetOrCreateMapFieldSchemaEntity(ref entity, schemaName, key, schemaGuidString, element, data.GetType()))
                {
                    SetDataMapFieldOnSchemaEntity(element, key, entity, data);
                    result = true;
                }

                subTransaction.Commit();
            }
            catch (Exception)
            {
                subTransaction.RollBack();
                throw;
            }

            return result;
        }

        /// <summary>
        /// Single-string counterpart. Each call replaces the whole field, so the element keeps only
        /// the latest object written for this schema.
        /// </summary>
        public static bool WriteStringFieldToElement(string schemaName, string schemaGuidString, object data, Element element)
        {
            bool result = false;
            if (element == null)
            {
                return false;
            }

            using (SubTransaction subTransaction = new SubTransaction(element.Document))
            {
                subTransaction.Start();
                try
                {
                    Entity entity = null;
                    if (GetOrCreateStringFieldSchemaEntity(ref entity, schemaName, schemaGuidString, element, data.GetType()))
                    {
                        // Sets the field to the XML of data and writes the entity onto element
                        // inside this SubTransaction.
                        SetStringFieldOnSchemaEntity(element, entity, data);
                        result = true;
                    }

                    subTransaction.Commit();
                }
                catch (Exception)
                {
                    subTransaction.RollBack();
                    throw;
                }
            }

            return result;
        }

        /// <summary>
        /// Removes this schema's entity, and with it every entry of its map, from the element. It
        /// returns false for a null element or an unregistered schema; otherwise it returns what
        /// DeleteEntity reports.
        /// </summary>
        public static bool DeleteDataFromElement(Element element, string strGuidSchema)
        {
            bool result = false;
            if (element == null)
            {
                return false;
            }
            Schema schemaFromEntity = Schema.Lookup(new Guid(strGuidSchema));
            if (schemaFromEntity != null)
            {
                result = element.DeleteEntity(schemaFromEntity);
            }
            return result;
        }

        /// <summary>
        /// Scans every DataStorage in the document and returns the first one, in collector order,
        /// that has a valid entity of the schema, or null. If the schema is not registered in the
        /// session, no scan is made. Every read and write path here goes through this scan.
        /// </summary>
        public static DataStorage GetDataStorage(string schemaGuid, Document document)
        {
            Element element = null;
            Schema schemaFromEntity = Schema.Lookup(new Guid(schemaGuid));
            if (schemaFromEntity != null)
            {
                Entity entity = null;
                ElementClassFilter elementClassFilter = new ElementClassFilter(typeof(DataStorage));
                var enumerator = new FilteredElementCollector(document).WherePasses(elementClassFilter).GetElementIterator();
                while (enumerator.MoveNext())
                {
                    DataStorage e = (DataStorage)enumerator.Current;
                    entity = e.GetEntity(schemaFromEntity);
                    // A DataStorage without this schema's entity returns an invalid entity, so
                    // IsValid is the actual test for a match.
                    if (entity != null && entity.IsValid())
                    {
                        element = e;
                        break;
                    }
                }
            }
            return element is DataStorage ? element as DataStorage : null;
        }

        /// <summary>
        /// A schema already registered in the session, by another document, is used as it is.
        /// </summary>
        private static Schema CreateMapFieldSchema(string schemaName, string schemaGuidString, ElementId key, Element element, Type defaultDataType)
        {
            // Builds a map field from ElementId to string under _dataFieldName. Readers and
            // writers that use ElementId keys depend on this key type.
            Schema result = null;
            using (SubTransaction subTransaction = new SubTransaction(element.Document))
            {
                subTransaction.Start();
                try
                {
                    SchemaBuilder schemaBuilder = new SchemaBuilder(new Guid(schemaGuidString));
                    schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
                    schemaBuilder.SetWriteAccessLevel(AccessLevel.Public);

                    schemaBuilder
                        .AddMapField(_dataFieldName, typeof(ElementId), typeof(string))
                        .SetDocumentation("Generic data field");
                    schemaBuilder.SetSchemaName(schemaName);
                    result = Schema.Lookup(new Guid(schemaGuidString)) ?? schemaBuilder.Finish();

                    // The fresh entity starts with an empty map, so after
                    // SetDataMapFieldOnSchemaEntity the element holds only key with a default
                    // instance of defaultDataType, replacing any entity of this schema it had.
                    Entity schemaEntity = new Entity(result);
                    // Activator.CreateInstance needs a parameterless constructor on
                    // defaultDataType. If it fails, the catch rolls back this SubTransaction and
                    // rethrows.
                    object obj = Activator.CreateInstance(defaultDataType);
                    SetDataMapFieldOnSchemaEntity(element, key, schemaEntity, obj);
                }
                catch (Exception)
                {
                    subTransaction.RollBack();
                    throw;
                }

                subTransaction.Commit();
            }
            return result;
        }

        /// <summary>
        /// Same steps as the ElementId overload, but the map is keyed by string, which the
        /// string-key readers, RenameDataMapFieldKey and DeleteDataMapFieldKey expect. The schema
        /// is taken from Lookup when the GUID is already registered, so a GUID first registered
        /// with ElementId keys keeps that layout.
        /// </summary>
        private static Schema CreateMapFieldSchema(string schemaName, string schemaGuidString, string key, Element element, Type defaultDataType)
        {
            Schema result = null;
            using (SubTransaction subTransaction = new SubTransaction(element.Document))
            {
                subTransaction.Start();
                try
                {
                    SchemaBuilder schemaBuilder = new SchemaBuilder(new Guid(schemaGuidString));
                    schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
                    schemaBuilder.SetWriteAccessLevel(AccessLevel.Public);

                    // Uses string as it's key
                    schemaBuilder
                        .AddMapField(_dataFieldName, typeof(string), typeof(string))
                        .SetDocumentation("Generic data field");
                    schemaBuilder.SetSchemaName(schemaName);
                    result = Schema.Lookup(new Guid(schemaGuidString)) ?? schemaBuilder.Finish();

                    Entity schemaEntity = new Entity(result);
                    object obj = Activator.CreateInstance(defaultDataType);
                    SetDataMapFieldOnSchemaEntity(element, key, schemaEntity, obj);
                }
                catch (Exception)
                {
                    subTransaction.RollBack();
                    throw;
                }

                subTransaction.Commit();
            }
            return result;
        }

        /// <summary>
        /// Builds a simple string field instead of a map, and seeds element with the XML of a
        /// default-constructed defaultDataType. The schema is taken from Lookup when the GUID is
        /// already registered, so the field's type comes from whichever layout registered it first.
        /// </summary>
        private static Schema CreateStringFieldSchema(string schemaName, string schemaGuidString, Element element, Type defaultDataType)
        {
            Schema result = null;
            using (SubTransaction subTransaction = new SubTransaction(element.Document))
            {
                subTransaction.Start();
                try
                {
                    SchemaBuilder schemaBuilder = new SchemaBuilder(new Guid(schemaGuidString));
                    schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
                    schemaBuilder.SetWriteAccessLevel(AccessLevel.Public);

                    schemaBuilder
                        .AddSimpleField(_dataFieldName, typeof(string))
                        .SetDocumentation("Generic data field");
                    schemaBuilder.SetSchemaName(schemaName);
                    result = Schema.Lookup(new Guid(schemaGuidString)) ?? schemaBuilder.Finish();

                    Entity schemaEntity = new Entity(result);
                    object obj = Activator.CreateInstance(defaultDataType);
                    SetStringFieldOnSchemaEntity(element, schemaEntity, obj);
                }
                catch (Exception)
                {
                    subTransaction.RollBack();
                    throw;
                }

                subTransaction.Commit();
            }
            return result;
        }

        /// <summary>
        /// Serializes data for its runtime type and inserts or updates the text under key. Example:
        /// map {1: a} with key 2 becomes {1: a, 2: b}; with key 1 it becomes {1: b}. Other keys are
        /// left untouched, and the caller supplies the transaction context.
        /// </summary>
        private static void SetDataMapFieldOnSchemaEntity(Element element, ElementId key, Entity schemaEntity, object data)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(data.GetType());
            using (StringWriter stringWriter = new StringWriter())
            {
                xmlSerializer.Serialize(stringWriter, data);
                var dictionary = schemaEntity.Get<IDictionary<ElementId, string>>(_dataFieldName);
                if (dictionary.ContainsKey(key))
                {
                    dictionary[key] = stringWriter.ToString();
                }
                else
                {
                    dictionary.Add(key, stringWriter.ToString());
                }
                // Both calls are needed: Set puts the edited map into the entity, and SetEntity
                // stores the entity on the element.
                schemaEntity.Set(_dataFieldName, dictionary);
                element.SetEntity(schemaEntity);
            }
        }

        /// <summary>
        /// String-keyed counterpart, with the same insert-or-update behavior.
        /// </summary>
        private static void SetDataMapFieldOnSchemaEntity(Element element, string key, Entity schemaEntity, object data)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(data.GetType());
            using (StringWriter stringWriter = new StringWriter())
            {
                xmlSerializer.Serialize(stringWriter, data);
                var dictionary = schemaEntity.Get<IDictionary<string, string>>(_dataFieldName);
                if (dictionary.ContainsKey(key))
                {
                    dictionary[key] = stringWriter.ToString();
                }
                else
                {
                    dictionary.Add(key, stringWriter.ToString());
                }
                schemaEntity.Set(_dataFieldName, dictionary);
                element.SetEntity(schemaEntity);
            }
        }

        /// <summary>
        /// Replaces the whole string field with the XML of data; unlike the map setters, there is
        /// no merge.
        /// </summary>
        private static void SetStringFieldOnSchemaEntity(Element element, Entity schemaEntity, object data)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(data.GetType());
            using (StringWriter stringWriter = new StringWriter())
            {
                xmlSerializer.Serialize(stringWriter, data);
                schemaEntity.Set(_dataFieldName, stringWriter.ToString());
                element.SetEntity(schemaEntity);
            }
        }

        /// <summary>
        /// Supplies the entity a map write should modify. The schema is registered if missing, and
        /// an invalid entity on the element is replaced with an empty one. It returns false only
        /// when no schema could be obtained.
        /// </summary>
        private static bool GetOrCreateMapFieldSchemaEntity(ref Entity schemaEntity, string schemaName, ElementId key, string schemaGuidString, Element element, Type defaultDataType)
        {
            try
            {
                Schema schemaFromEntity = Schema.Lookup(new Guid(schemaGuidString));
                if (schemaFromEntity == null)
                {
                    // CreateMapFieldSchema also writes a default entry under key onto element, so
                    // the GetEntity below then finds a valid entity, which the caller's write
                    // overwrites.
                    schemaFromEntity = CreateMapFieldSchema(schemaName, schemaGuidString, key, element, defaultDataType);
                }
                if (schemaFromEntity == null)
                {
                    return false;
                }
                schemaEntity = element.GetEntity(schemaFromEntity);

                if (!schemaEntity.IsValid())
                {
                    // at most only one instance of schemaEntity occurred, so delete and replace with a valid one
                    DeleteDataFromElement(element, schemaGuidString);
                    schemaEntity = new Entity(schemaFromEntity);
                }
            }
            catch (Exception)
            {
                throw;
            }

            return true;
        }

        /// <summary>
        /// String-key counterpart; a newly registered schema uses string keys.
        /// </summary>
        private static bool GetOrCreateMapFieldSchemaEntity(ref Entity schemaEntity, string schemaName, string key, string schemaGuidString, Element element, Type defaultDataType)
        {
            try
            {
                Schema schemaFromEntity = Schema.Lookup(new Guid(schemaGuidString));
                if (schemaFromEntity == null)
                {
                    schemaFromEntity = CreateMapFieldSchema(schemaName, schemaGuidString, key, element, defaultDataType);
                }
                if (schemaFromEntity == null)
                {
                    return false;
                }
                schemaEntity = element.GetEntity(schemaFromEntity);

                if (!schemaEntity.IsValid())
                {
                    // at most only one instance of schemaEntity occurred, so delete and replace with a valid one
                    DeleteDataFromElement(element, schemaGuidString);
                    schemaEntity = new Entity(schemaFromEntity);
                }
            }
            catch (Exception)
            {
                throw;
            }

            return true;
        }

        /// <summary>
        /// Single-string counterpart; a missing schema is built with CreateStringFieldSchema, which
        /// seeds a default-constructed defaultDataType.
        /// </summary>
        private static bool GetOrCreateStringFieldSchemaEntity(ref Entity schemaEntity, string schemaName, string schemaGuidString, Element element, Type defaultDataType)
        {
            try
            {
                Schema schemaFromEntity = Schema.Lookup(new Guid(schemaGuidString));
                if (schemaFromEntity == null)
                {
                    schemaFromEntity = CreateStringFieldSchema(schemaName, schemaGuidString, element, defaultDataType);
                }
                if (schemaFromEntity == null)
                {
                    return false;
                }
                schemaEntity = element.GetEntity(schemaFromEntity);

                if (!schemaEntity.IsValid())
                {
                    // at most only one instance of schemaEntity occurred, so delete and replace with a valid one
                    DeleteDataFromElement(element, schemaGuidString);
                    schemaEntity = new Entity(schemaFromEntity);
                }
            }
            catch (Exception)
            {
                throw;
            }

            return true;
        }

        /// <summary>
        /// Never registers a schema: it returns false when the GUID is unknown. Otherwise, like the
        /// other entity getters, it deletes an invalid entity and hands back an empty one that is
        /// not yet set on the element.
        /// </summary>
        private static bool GetMapFieldSchemaEntity(ref Entity schemaEntity, string schemaGuidString, Element element)
        {
            try
            {
                Schema schemaFromEntity = Schema.Lookup(new Guid(schemaGuidString));
                if (schemaFromEntity == null)
                {
                    return false;
                }
                schemaEntity = element.GetEntity(schemaFromEntity);

                if (!schemaEntity.IsValid())
                {
                    // at most only one instance of schemaEntity occurred, so delete and replace with a valid one
                    DeleteDataFromElement(element, schemaGuidString);
                    schemaEntity = new Entity(schemaFromEntity);
                }
            }
            catch (Exception)
            {
                throw;
            }

            return true;
        }
    }
}
