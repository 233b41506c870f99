// Stand-in for the host's extensible storage: schemas registered in memory, entities holding field values on elements.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    public class Schema
    {
        static readonly Dictionary<Guid, Schema> all = new Dictionary<Guid, Schema>();
        internal Schema(Guid guid, string name, List<Field> fields) { GUID = guid; SchemaName = name; this.fields = fields; }
        internal readonly List<Field> fields;
        public Guid GUID { get; }
        public string SchemaName { get; }
        public static Schema Lookup(Guid guid) => all.TryGetValue(guid, out var s) ? s : null;
        public static IList<Schema> ListSchemas() => all.Values.ToList();
        public Field GetField(string name) => fields.FirstOrDefault(f => f.FieldName == name);
        public IList<Field> ListFields() => fields;
        public bool ReadAccessGranted() => true;
        public bool WriteAccessGranted() => true;
        /// <summary>As in the host, a schema is registered once a session, whichever document it came with.</summary>
        internal static Schema Register(Schema s) { if (all.ContainsKey(s.GUID)) throw new Exceptions.InvalidOperationException("A schema with this GUID already exists."); all[s.GUID] = s; return s; }
    }

    public class Field
    {
        public string FieldName { get; internal set; }
        public Type ValueType { get; internal set; }
        public Type KeyType { get; internal set; }
        public ContainerType ContainerType { get; internal set; }
        public string Documentation { get; internal set; }
    }
    public enum ContainerType { Simple, Array, Map }

    public class FieldBuilder
    {
        internal readonly Field field;
        internal FieldBuilder(Field f) { field = f; }
        public FieldBuilder SetDocumentation(string d) { field.Documentation = d; return this; }
        public FieldBuilder SetSpec(ForgeTypeId spec) => this;
    }

    public class SchemaBuilder
    {
        readonly Guid guid; string name; readonly List<Field> fields = new List<Field>();
        public SchemaBuilder(Guid guid) { this.guid = guid; }
        public SchemaBuilder SetSchemaName(string n) { name = n; return this; }
        public SchemaBuilder SetReadAccessLevel(AccessLevel a) => this;
        public SchemaBuilder SetWriteAccessLevel(AccessLevel a) => this;
        public SchemaBuilder SetVendorId(string v) => this;
        public SchemaBuilder SetDocumentation(string d) => this;
        FieldBuilder Add(Field f) { fields.Add(f); return new FieldBuilder(f); }
        public FieldBuilder AddSimpleField(string n, Type t) => Add(new Field { FieldName = n, ValueType = t, ContainerType = ContainerType.Simple });
        public FieldBuilder AddArrayField(string n, Type t) => Add(new Field { FieldName = n, ValueType = t, ContainerType = ContainerType.Array });
        public FieldBuilder AddMapField(string n, Type k, Type v) => Add(new Field { FieldName = n, KeyType = k, ValueType = v, ContainerType = ContainerType.Map });
        public Schema Finish() => Schema.Register(new Schema(guid, name, fields));
    }

    public enum AccessLevel { Public, Vendor, Application }

    public class Entity
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public Entity() { }
        public Entity(Schema schema) { Schema = schema; }
        public Entity(Guid guid) { Schema = Schema.Lookup(guid); }
        public Schema Schema { get; }
        public bool IsValid() => Schema != null;
        public bool IsValidObject => true;
        public T Get<T>(string field) => Get<T>(Schema.GetField(field));
        public T Get<T>(Field field)
        {
            if (field == null) throw new Exceptions.ArgumentException("The field is not in the schema.");
            // As the host does, a map or an array is read as a copy of what is stored.
            if (values.TryGetValue(field.FieldName, out var v)) return field.ContainerType == ContainerType.Simple ? (T)v : (T)Activator.CreateInstance(v.GetType(), v);
            if (field.ContainerType == ContainerType.Map) return (T)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(field.KeyType, field.ValueType));
            if (field.ContainerType == ContainerType.Array) return (T)Activator.CreateInstance(typeof(List<>).MakeGenericType(field.ValueType));
            return field.ValueType == typeof(string) ? (T)(object)"" : default;
        }
        public T Get<T>(string field, ForgeTypeId unit) => Get<T>(field);
        public void Set<T>(string field, T value) => Set(Schema.GetField(field), value);
        public void Set<T>(Field field, T value)
        {
            if (field == null) throw new Exceptions.ArgumentException("The field is not in the schema.");
            values[field.FieldName] = value;
        }
        public void Set<T>(string field, T value, ForgeTypeId unit) => Set(field, value);
        public void Clear(string field) => values.Remove(field);
    }
}

namespace Autodesk.Revit.DB
{
    /// <summary>An element that only carries extensible storage.</summary>
    public class DataStorage : Element
    {
        public DataStorage(Document d) : base(d) { Name = "Data Storage"; }
        public static DataStorage Create(Document doc) { doc.CheckModifiable(); var d = new DataStorage(doc); doc.Add(d); return d; }
    }
}
