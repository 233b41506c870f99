using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace XLoader
{
    /// <summary>
    /// Reads and writes parameter values, and creates shared parameters bound to categories.
    /// </summary>
    public static class SharedParameterFactory
    {
        /// <summary>
        /// Writes the value unless the parameter is read-only or already holds it; with
        /// useTransaction the write runs in its own transaction.
        /// </summary>
        private static bool Set(Parameter parameter, bool useTransaction, System.Func<bool> write, bool unchanged)
        {
            if (parameter == null || parameter.IsReadOnly)
            {
                return false;
            }
            if (unchanged)
            {
                return true;
            }
            if (!useTransaction)
            {
                return write();
            }
            using (var t = new Transaction(parameter.Element.Document, "Set " + parameter.Definition.Name))
            {
                t.Start();
                bool result = write();
                t.Commit();
                return result;
            }
        }

        public static bool SetStringParameter(string value, Parameter parameter, bool useTransaction)
            => Set(parameter, useTransaction, () => parameter.Set(value), parameter?.AsString() == value);

        public static bool SetIntParameter(int value, Parameter parameter, bool useTransaction)
            => Set(parameter, useTransaction, () => parameter.Set(value), parameter != null && parameter.HasValue && parameter.AsInteger() == value);

        public static bool SetDoubleParameter(double value, Parameter parameter, bool useTransaction)
            => Set(parameter, useTransaction, () => parameter.Set(value), parameter != null && parameter.HasValue && parameter.AsDouble() == value);

        public static bool SetElementIdParameter(ElementId value, Parameter parameter, bool useTransaction)
            => Set(parameter, useTransaction, () => parameter.Set(value), parameter != null && parameter.AsElementId() == value);

        /// <summary>
        /// False when the element has no parameter of that name or it holds no text; value is then
        /// empty.
        /// </summary>
        public static bool GetStringValueSafe(Element element, string parameterName, out string value)
        {
            Parameter parameter = element?.LookupParameter(parameterName);
            value = parameter == null ? string.Empty : parameter.AsString() ?? parameter.AsValueString() ?? string.Empty;
            return !string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// Creates the definition in the group of the shared parameter file, or finds it there, and
        /// binds it as an instance parameter to the categories. The caller holds the transaction.
        /// </summary>
        public static bool CreateAndBind(Document doc, DefinitionGroup group, string name, ForgeTypeId dataType, System.Guid guid, string description, ForgeTypeId groupType, IEnumerable<long> categoryIds)
        {
            Definition definition = group.Definitions[name] ?? group.Definitions.Create(
                new ExternalDefinitionCreationOptions(name, dataType) { GUID = guid, Description = description ?? "" });
            var categories = new CategorySet();
            foreach (long id in categoryIds)
            {
                categories.Insert(Category.GetCategory(doc, new ElementId(id)));
            }
            var binding = new InstanceBinding(categories);
            return doc.ParameterBindings.Insert(definition, binding, groupType) || doc.ParameterBindings.ReInsert(definition, binding, groupType);
        }
    }
}
