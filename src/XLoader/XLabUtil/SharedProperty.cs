using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.DB;
using XLoader;

namespace XLabUtil
{
    /// <summary>
    /// A shared parameter to set up: its name, data type, group, Guid and the categories it binds to.
    /// </summary>
    public class SharedProperty
    {
        public SharedProperty(string name, ForgeTypeId dataType, ForgeTypeId groupType, Guid guid, string defaultValue, bool isReadonly = false, string description = "")
        {
            Name = name;
            DataType = dataType;
            GroupType = groupType;
            Guid = guid;
            DefaultValue = defaultValue;
            IsReadonly = isReadonly;
            Description = description;
        }

        public string Name { get; }
        public ForgeTypeId DataType { get; }
        public ForgeTypeId GroupType { get; }
        public Guid Guid { get; }
        public string DefaultValue { get; }
        public bool IsReadonly { get; }
        public string Description { get; }
        public List<long> BindingCategoryIds { get; set; } = new List<long>();
    }

    /// <summary>
    /// Creates a set of shared parameters in the application's shared parameter file and binds them.
    /// </summary>
    public class SharedParameterUtils
    {
        /// <summary>
        /// Adds every property to a group named setupName, in one transaction. The application's
        /// shared parameter file is used, or a file in the temp folder when none is set.
        /// </summary>
        public bool CreateParameterSetup(Document doc, List<SharedProperty> properties, string setupName)
        {
            var app = doc.Application;
            if (string.IsNullOrEmpty(app.SharedParametersFilename))
            {
                app.SharedParametersFilename = Path.Combine(Path.GetTempPath(), "XLoaderSharedParameters.txt");
            }
            DefinitionFile file = app.OpenSharedParameterFile();
            DefinitionGroup group = file.Groups[setupName] ?? file.Groups.Create(setupName);
            using (var t = new Transaction(doc, "Create shared parameters"))
            {
                t.Start();
                foreach (var p in properties)
                {
                    SharedParameterFactory.CreateAndBind(doc, group, p.Name, p.DataType, p.Guid, p.Description, p.GroupType, p.BindingCategoryIds);
                }
                t.Commit();
            }
            return true;
        }
    }
}
