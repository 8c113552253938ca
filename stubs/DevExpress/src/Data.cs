// Part of the DevExpress WinForms v19.1 stand-in: reading rows and fields from a data source, and
// the XML layouts that grids and pivot grids save and restore.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace DevExpress.StandIn
{
    /// <summary>The rows of a DataTable, DataView or list, and their values by field name.</summary>
    internal static class DataAccess
    {
        public static List<object> Rows(object source)
        {
            if (source is DataTable table) return table.DefaultView.Cast<object>().ToList();
            if (source is IListSource listSource) source = listSource.GetList();
            if (source is IEnumerable items && !(source is string)) return items.Cast<object>().ToList();
            return new List<object>();
        }

        /// <summary>The row's value of the field; null when the row has no such field.</summary>
        public static object Value(object row, string field)
        {
            if (row == null || string.IsNullOrEmpty(field)) return null;
            if (row is DataRowView view) row = view.Row;
            if (row is DataRow dataRow) return dataRow.Table.Columns.Contains(field) ? dataRow[field] : null;
            return TypeDescriptor.GetProperties(row).Find(field, false)?.GetValue(row);
        }

        /// <summary>The plain fields of the source's rows: columns of a table, or the element type's properties that are not lists.</summary>
        public static List<string> Fields(object source)
        {
            if (source is DataTable table) return table.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToList();
            var type = ElementType(source);
            if (type == null) return new List<string>();
            return TypeDescriptor.GetProperties(type).Cast<PropertyDescriptor>().Where(p => !IsList(p.PropertyType)).Select(p => p.Name).ToList();
        }

        /// <summary>The properties of the source's rows that hold lists (the detail relations).</summary>
        public static List<PropertyDescriptor> Relations(object source)
        {
            var type = source is DataTable ? null : ElementType(source);
            if (type == null) return new List<PropertyDescriptor>();
            return TypeDescriptor.GetProperties(type).Cast<PropertyDescriptor>().Where(p => IsList(p.PropertyType)).ToList();
        }

        private static Type ElementType(object source)
        {
            if (source == null) return null;
            var list = source.GetType().GetInterfaces().Concat(new[] { source.GetType() })
                .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            if (list != null && list.GetGenericArguments()[0] != typeof(object)) return list.GetGenericArguments()[0];
            return Rows(source).FirstOrDefault()?.GetType();
        }

        private static bool IsList(Type type) { return type != typeof(string) && type != typeof(byte[]) && typeof(IEnumerable).IsAssignableFrom(type); }

        public static bool IsNumber(object value)
        {
            return value is decimal || value is double || value is float || value is int || value is long || value is short || value is byte;
        }
    }

    /// <summary>
    /// A grid's or pivot grid's layout as XML: one item per column or field with its properties
    /// (FieldName, Name, Caption, Visible, VisibleIndex, Width, Area, AreaIndex).
    /// </summary>
    internal static class LayoutXml
    {
        public static void Save(Stream stream, string application, string collection, IEnumerable<IDictionary<string, object>> items)
        {
            var list = items.ToList();
            var root = new XElement("XtraSerializer", new XAttribute("version", "1.0"), new XAttribute("application", application),
                new XElement("property", new XAttribute("name", collection), new XAttribute("iskey", "true"), new XAttribute("value", list.Count),
                    list.Select((item, i) => new XElement("property", new XAttribute("name", "Item" + (i + 1)), new XAttribute("isnull", "true"), new XAttribute("iskey", "true"),
                        item.Where(p => p.Value != null).Select(p => new XElement("property", new XAttribute("name", p.Key), Text(p.Value)))))));
            new XDocument(root).Save(stream);
        }

        private static string Text(object value) { return value is bool b ? (b ? "true" : "false") : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture); }

        /// <summary>Every item of any XML that names a FieldName or Name; nothing for XML it cannot read.</summary>
        public static List<Dictionary<string, string>> Load(Stream stream)
        {
            var result = new List<Dictionary<string, string>>();
            try
            {
                var doc = XDocument.Load(stream);
                foreach (var element in doc.Descendants())
                {
                    var values = element.Elements().Where(e => e.Attribute("name") != null && !e.HasElements)
                        .GroupBy(e => (string)e.Attribute("name")).ToDictionary(g => g.Key, g => g.First().Value);
                    if (values.ContainsKey("FieldName") || values.ContainsKey("Name")) result.Add(values);
                }
            }
            catch (Exception) { }
            return result;
        }

        public static bool? Bool(Dictionary<string, string> item, string name)
        {
            return item.TryGetValue(name, out var s) && bool.TryParse(s, out var b) ? b : (bool?)null;
        }

        public static int? Int(Dictionary<string, string> item, string name)
        {
            return item.TryGetValue(name, out var s) && int.TryParse(s, out var i) ? i : (int?)null;
        }
    }
}
