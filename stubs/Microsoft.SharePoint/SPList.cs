// Stand-in for SharePoint 2010's lists, fields, items and CAML queries (Microsoft.SharePoint.dll):
// in memory, with only the members that the project calls. See shared/DESIGN.md.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Microsoft.SharePoint
{
    public enum SPListTemplateType { GenericList = 100, Survey = 102, Events = 106, DiscussionBoard = 108 }

    public enum SPBaseType { GenericList = 0, DiscussionBoard = 3, Survey = 4 }

    public enum SPFieldType { Integer = 1, Text = 2, Note = 3, DateTime = 4, Counter = 5, Choice = 6, MultiChoice = 15, File = 18, User = 20 }

    public class SPListCollection : IEnumerable
    {
        readonly List<SPList> lists = new List<SPList>();
        readonly SPWeb web;

        internal SPListCollection(SPWeb web) { this.web = web; }

        public SPList this[string title]
        {
            get
            {
                lock (lists)
                {
                    SPList list = lists.FirstOrDefault(l => string.Equals(l.Title, title, StringComparison.OrdinalIgnoreCase));
                    if (list == null) throw new ArgumentException("List '" + title + "' does not exist at site with URL '" + web.Url + "'.");
                    return list;
                }
            }
        }

        public SPList this[Guid id]
        {
            get
            {
                lock (lists)
                {
                    SPList list = lists.FirstOrDefault(l => l.ID == id);
                    if (list == null) throw new ArgumentException("List does not exist.");
                    return list;
                }
            }
        }

        public Guid Add(string title, string description, SPListTemplateType templateType)
        {
            lock (lists)
            {
                if (lists.Any(l => string.Equals(l.Title, title, StringComparison.OrdinalIgnoreCase)))
                    throw new SPException("A list, survey, discussion board, or document library with the specified title already exists in this Web site.");
                SPList list = new SPList(web, title, description, templateType);
                lists.Add(list);
                return list.ID;
            }
        }

        public IEnumerator GetEnumerator()
        {
            lock (lists) return lists.ToList().GetEnumerator();
        }
    }

    public class SPException : Exception
    {
        public SPException(string message) : base(message) { }
    }

    public class SPList
    {
        readonly List<SPListItem> items = new List<SPListItem>();
        int lastId;

        internal SPList(SPWeb web, string title, string description, SPListTemplateType templateType)
        {
            ID = Guid.NewGuid();
            ParentWeb = web;
            Title = title;
            BaseTemplate = templateType;
            BaseType = templateType == SPListTemplateType.Survey ? SPBaseType.Survey
                : templateType == SPListTemplateType.DiscussionBoard ? SPBaseType.DiscussionBoard : SPBaseType.GenericList;
            Fields = new SPFieldCollection(this);
            Fields.AddBuiltIn("ID", "ID", SPFieldType.Counter);
            Fields.AddBuiltIn("Title", "Title", SPFieldType.Text);
            Fields.AddBuiltIn("Created", "Created", SPFieldType.DateTime);
            Fields.AddBuiltIn("Modified", "Modified", SPFieldType.DateTime);
            Fields.AddBuiltIn("Author", "Created By", SPFieldType.User);
            Fields.AddBuiltIn("Editor", "Modified By", SPFieldType.User);
            Fields.AddBuiltIn("FileLeafRef", "Name", SPFieldType.File);
            if (templateType == SPListTemplateType.Events)
            {
                Fields.AddBuiltIn("EventDate", "Start Time", SPFieldType.DateTime);
                Fields.AddBuiltIn("EndDate", "End Time", SPFieldType.DateTime);
            }
            if (templateType == SPListTemplateType.DiscussionBoard)
            {
                Fields.AddBuiltIn("Body", "Body", SPFieldType.Note);
                Fields.AddBuiltIn("ItemChildCount", "Item Child Count", SPFieldType.Integer);
                Fields.AddBuiltIn("ParentFolderId", "Parent Folder Id", SPFieldType.Integer);
                Fields.AddBuiltIn("DiscussionLastUpdated", "Last Updated", SPFieldType.DateTime);
            }
        }

        public Guid ID { get; private set; }
        public SPWeb ParentWeb { get; private set; }
        public string Title { get; set; }
        public SPBaseType BaseType { get; private set; }
        public SPListTemplateType BaseTemplate { get; private set; }
        /// <summary>
        /// WriteSecurity is only stored here. SharePoint uses it to limit which items users may
        /// edit.
        /// </summary>
        public int WriteSecurity { get; set; }
        public SPFieldCollection Fields { get; private set; }

        internal string RootFolderUrl { get { return "Lists/" + Title; } }

        public string DefaultViewUrl
        {
            get { return "/" + RootFolderUrl + (BaseTemplate == SPListTemplateType.Events ? "/calendar.aspx" : "/AllItems.aspx"); }
        }

        internal List<SPListItem> AllItems
        {
            get { lock (items) return items.ToList(); }
        }

        /// <summary>Every item that is not a folder, in any folder.</summary>
        public SPListItemCollection Items
        {
            get { return new SPListItemCollection(this, AllItems.Where(i => !i.IsFolder), null); }
        }

        public SPListItem GetItemById(int id)
        {
            SPListItem item = AllItems.FirstOrDefault(i => i.ID == id);
            if (item == null) throw new ArgumentException("Item does not exist. It may have been deleted by another user.");
            return item;
        }

        /// <summary>The root folder's items, filtered and ordered by the query's CAML.</summary>
        public SPListItemCollection GetItems(SPQuery query)
        {
            IEnumerable<SPListItem> found = AllItems.Where(i => i.Folder == null);
            XmlElement root = Caml.Parse(query.Query);
            XmlElement where = root == null ? null : root["Where"];
            if (where != null && where.FirstChild is XmlElement)
                found = found.Where(i => Caml.Matches(i, (XmlElement)where.FirstChild));
            XmlElement orderBy = root == null ? null : root["OrderBy"];
            if (orderBy != null)
                found = Caml.Order(found, orderBy);
            return new SPListItemCollection(this, found, query.ViewFields);
        }

        /// <summary>
        /// Update does nothing here. SharePoint's Update writes the list's changed properties, such
        /// as Title, to the content database.
        /// </summary>
        public void Update() { }

        internal void Save(SPListItem item)
        {
            lock (items)
            {
                if (item.ID == 0)
                {
                    item.Values["ID"] = ++lastId;
                    items.Add(item);
                }
            }
        }
    }

    public class SPFieldCollection : IEnumerable
    {
        readonly List<SPField> fields = new List<SPField>();
        readonly SPList list;

        internal SPFieldCollection(SPList list) { this.list = list; }

        internal void AddBuiltIn(string internalName, string title, SPFieldType type)
        {
            fields.Add(type == SPFieldType.User ? new SPFieldUser(list, internalName, title) : new SPField(list, internalName, title, type));
        }

        public string Add(string displayName, SPFieldType type, bool required, bool compactName, StringCollection choices)
        {
            // Only spaces become _x0020_ here. SharePoint also encodes other special characters
            // this way and limits the internal name's length.
            string internalName = displayName.Replace(" ", "_x0020_");
            SPField field;
            if (type == SPFieldType.Choice) field = new SPFieldChoice(list, internalName, displayName);
            else if (type == SPFieldType.MultiChoice) field = new SPFieldMultiChoice(list, internalName, displayName, type);
            else field = new SPField(list, internalName, displayName, type);
            field.Required = required;
            SPFieldMultiChoice choiceField = field as SPFieldMultiChoice;
            if (choiceField != null && choices != null)
                foreach (string choice in choices) choiceField.Choices.Add(choice);
            lock (fields) fields.Add(field);
            return internalName;
        }

        internal SPField Find(string name)
        {
            lock (fields)
                return fields.FirstOrDefault(f => f.InternalName == name) ?? fields.FirstOrDefault(f => f.Title == name);
        }

        public SPField this[string name]
        {
            get
            {
                SPField field = Find(name);
                if (field == null) throw new ArgumentException("Value does not fall within the expected range.");
                return field;
            }
        }

        public SPField this[Guid id]
        {
            get
            {
                lock (fields)
                {
                    SPField field = fields.FirstOrDefault(f => f.Id == id);
                    if (field == null) throw new ArgumentException("Value does not fall within the expected range.");
                    return field;
                }
            }
        }

        public IEnumerator GetEnumerator()
        {
            lock (fields) return fields.ToList().GetEnumerator();
        }
    }

    public class SPField
    {
        internal SPField(SPList list, string internalName, string title, SPFieldType type)
        {
            ParentList = list;
            InternalName = internalName;
            Title = title;
            Type = type;
            // Here every field's id is an MD5 hash of its internal name, so fields of the same
            // name share one id across lists, custom fields included. In SharePoint, built-in
            // fields have fixed ids and a newly added field gets a new id.
            Id = SPBuiltInFieldId.For(internalName);
        }

        public SPList ParentList { get; private set; }
        public Guid Id { get; private set; }
        public string InternalName { get; private set; }
        public string StaticName { get { return InternalName; } }
        public string Title { get; private set; }
        public SPFieldType Type { get; private set; }
        public bool Required { get; set; }

        public virtual string GetFieldValueAsText(object value)
        {
            return value == null ? string.Empty : value.ToString();
        }
    }

    public class SPFieldMultiChoice : SPField
    {
        internal SPFieldMultiChoice(SPList list, string internalName, string title, SPFieldType type)
            : base(list, internalName, title, type)
        {
            Choices = new StringCollection();
        }

        public StringCollection Choices { get; private set; }
    }

    public class SPFieldChoice : SPFieldMultiChoice
    {
        internal SPFieldChoice(SPList list, string internalName, string title)
            : base(list, internalName, title, SPFieldType.Choice) { }
    }

    /// <summary>A user field: its values read "ID;#Name".</summary>
    public class SPFieldUser : SPField
    {
        internal SPFieldUser(SPList list, string internalName, string title)
            : base(list, internalName, title, SPFieldType.User) { }

        public object GetFieldValue(string value)
        {
            return new SPFieldUserValue(ParentList.ParentWeb, value);
        }

        public override string GetFieldValueAsText(object value)
        {
            return value == null ? string.Empty : new SPFieldUserValue(ParentList.ParentWeb, value.ToString()).LookupValue;
        }
    }

    public class SPFieldUserValue
    {
        public SPFieldUserValue(SPWeb web, string fieldValue)
        {
            string[] parts = fieldValue.Split(new[] { ";#" }, StringSplitOptions.None);
            LookupId = int.Parse(parts[0], CultureInfo.InvariantCulture);
            LookupValue = parts.Length > 1 ? parts[1] : string.Empty;
            User = web.GetUserById(LookupId);
        }

        internal int LookupId { get; private set; }
        internal string LookupValue { get; private set; }
        public SPUser User { get; private set; }
    }

    /// <summary>Field ids of the stand-in's built-in fields, made from their internal names.</summary>
    public static class SPBuiltInFieldId
    {
        public static readonly Guid ID = For("ID");
        public static readonly Guid Title = For("Title");
        public static readonly Guid Author = For("Author");
        public static readonly Guid Body = For("Body");

        internal static Guid For(string internalName)
        {
            using (MD5 md5 = MD5.Create())
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(internalName)));
        }
    }

    public class SPListItem
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        internal SPListItem(SPList list, SPListItem folder, bool isFolder)
        {
            ParentList = list;
            Folder = folder;
            IsFolder = isFolder;
            UniqueId = Guid.NewGuid();
        }

        public SPList ParentList { get; private set; }
        public SPFieldCollection Fields { get { return ParentList.Fields; } }
        public Guid UniqueId { get; private set; }
        internal SPListItem Folder { get; private set; }
        internal bool IsFolder { get; private set; }

        public int ID { get { object id; return Values.TryGetValue("ID", out id) ? (int)id : 0; } }
        public string Title { get { return this["Title"] as string; } }

        public string Url
        {
            get
            {
                string folder = Folder == null ? ParentList.RootFolderUrl : Folder.Url;
                object name = this["FileLeafRef"];
                return folder + "/" + (IsFolder ? name : ID + "_.000");
            }
        }

        public object this[string fieldName]
        {
            get { return Get(Fields[fieldName]); }
            set { Set(Fields[fieldName], value); }
        }

        public object this[Guid fieldId]
        {
            get { return Get(Fields[fieldId]); }
            set { Set(Fields[fieldId], value); }
        }

        object Get(SPField field)
        {
            object value;
            return Values.TryGetValue(field.InternalName, out value) ? value : null;
        }

        void Set(SPField field, object value)
        {
            SPUser user = value as SPUser;
            Values[field.InternalName] = user != null ? user.ID + ";#" + user.Name : value;
        }

        /// <summary>Saves the item: a new one gets its ID, Created, Modified and Author.</summary>
        public void Update()
        {
            bool isNew = ID == 0;
            SPUser user = ParentList.ParentWeb.CurrentUser;
            DateTime now = DateTime.Now;
            if (isNew && Get(Fields["Created"]) == null) this["Created"] = now;
            if (isNew && Get(Fields["Author"]) == null) this["Author"] = user;
            this["Modified"] = now;
            this["Editor"] = user;
            if (isNew && ParentList.BaseType == SPBaseType.DiscussionBoard)
            {
                if (IsFolder)
                {
                    Values["ItemChildCount"] = 0;
                }
                else if (Folder != null)
                {
                    Values["ParentFolderId"] = Folder.ID;
                    Folder.Values["ItemChildCount"] = (int)(Folder.Values["ItemChildCount"] ?? 0) + 1;
                    Folder.Values["DiscussionLastUpdated"] = now;
                }
                Values["DiscussionLastUpdated"] = now;
            }
            ParentList.Save(this);
        }
    }

    public class SPListItemCollection : IEnumerable
    {
        readonly List<SPListItem> items;
        readonly string viewFields;

        internal SPListItemCollection(SPList list, IEnumerable<SPListItem> items, string viewFields)
        {
            List = list;
            this.items = items.ToList();
            this.viewFields = viewFields;
        }

        internal SPList List { get; private set; }
        public int Count { get { return items.Count; } }

        /// <summary>An unsaved item in the list's root folder.</summary>
        public SPListItem Add()
        {
            return new SPListItem(List, null, false);
        }

        /// <summary>A column for each ViewFields FieldRef (every field when there are none); null when there are no items.</summary>
        public DataTable GetDataTable()
        {
            if (items.Count == 0) return null;
            List<SPField> fields = new List<SPField>();
            XmlElement refs = Caml.Parse(viewFields);
            if (refs != null && refs.SelectNodes("FieldRef").Count > 0)
                foreach (XmlElement fieldRef in refs.SelectNodes("FieldRef")) fields.Add(List.Fields[fieldRef.GetAttribute("Name")]);
            else
                fields.AddRange(List.Fields.Cast<SPField>());
            DataTable table = new DataTable();
            foreach (SPField field in fields)
                table.Columns.Add(field.InternalName, Caml.ColumnType(field.Type));
            foreach (SPListItem item in items)
            {
                DataRow row = table.NewRow();
                foreach (SPField field in fields)
                {
                    object value = item[field.InternalName];
                    row[field.InternalName] = value == null ? DBNull.Value
                        : field.Type == SPFieldType.User ? field.GetFieldValueAsText(value) : value;
                }
                table.Rows.Add(row);
            }
            return table;
        }

        public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
    }

    public class SPQuery
    {
        public string Query { get; set; }
        public string ViewFields { get; set; }
        /// <summary>
        /// GetItems never reads ExpandRecurrence or CalendarDate in this stub. SharePoint uses them
        /// to expand recurring calendar events.
        /// </summary>
        public bool ExpandRecurrence { get; set; }
        public DateTime CalendarDate { get; set; }
    }

    /// <summary>The part of CAML that the project's queries use.</summary>
    static class Caml
    {
        /// <summary>The text wrapped in one element; null when it is not well-formed.</summary>
        internal static XmlElement Parse(string text)
        {
            if (string.IsNullOrEmpty(text)) return null;
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml("<Query>" + text + "</Query>");
            }
            catch (XmlException)
            {
                return null;
            }
            return doc.DocumentElement;
        }

        internal static Type ColumnType(SPFieldType type)
        {
            switch (type)
            {
                case SPFieldType.Counter:
                case SPFieldType.Integer: return typeof(int);
                case SPFieldType.DateTime: return typeof(DateTime);
                default: return typeof(string);
            }
        }

        internal static bool Matches(SPListItem item, XmlElement condition)
        {
            List<XmlElement> operands = condition.ChildNodes.OfType<XmlElement>().ToList();
            switch (condition.Name)
            {
                case "And": return Matches(item, operands[0]) && Matches(item, operands[1]);
                case "Or": return Matches(item, operands[0]) || Matches(item, operands[1]);
            }
            XmlElement fieldRef = condition["FieldRef"];
            XmlElement valueElement = condition["Value"];
            SPField field = item.Fields[fieldRef.GetAttribute("Name")];
            object value = item[field.InternalName];
            int? order = Compare(field, value, valueElement);
            switch (condition.Name)
            {
                case "Eq": return order == 0;
                case "Neq": return order != 0;
                case "Lt": return order < 0;
                case "Leq": return order <= 0;
                case "Gt": return order > 0;
                case "Geq": return order >= 0;
                // Only And, Or and these six comparisons are handled here. Other elements that
                // SharePoint accepts, such as IsNull, Contains or DateRangesOverlap, throw
                // SPException.
                default: throw new SPException("Unsupported CAML element " + condition.Name);
            }
        }

        /// <summary>The item's value against the query's; null when the item has none.</summary>
        static int? Compare(SPField field, object value, XmlElement valueElement)
        {
            if (value == null) return null;
            string text = valueElement.InnerText;
            switch (valueElement.GetAttribute("Type"))
            {
                case "DateTime":
                    DateTime given = DateTime.Parse(text.TrimEnd('Z'), CultureInfo.InvariantCulture);
                    DateTime actual = Convert.ToDateTime(value);
                    return valueElement.GetAttribute("IncludeTimeValue").Equals("TRUE", StringComparison.OrdinalIgnoreCase)
                        ? actual.CompareTo(given) : actual.Date.CompareTo(given.Date);
                case "Integer":
                case "Counter":
                case "Number":
                    return Convert.ToDecimal(value).CompareTo(decimal.Parse(text, CultureInfo.InvariantCulture));
                case "User":
                    return string.Compare(field.GetFieldValueAsText(value), text, StringComparison.OrdinalIgnoreCase);
                default:
                    return string.CompareOrdinal(value.ToString(), text);
            }
        }

        internal static IEnumerable<SPListItem> Order(IEnumerable<SPListItem> items, XmlElement orderBy)
        {
            IOrderedEnumerable<SPListItem> ordered = null;
            foreach (XmlElement fieldRef in orderBy.SelectNodes("FieldRef"))
            {
                string name = fieldRef.GetAttribute("Name");
                bool descending = fieldRef.GetAttribute("Ascending").Equals("FALSE", StringComparison.OrdinalIgnoreCase);
                Func<SPListItem, object> key = i => i[name];
                if (ordered == null)
                    ordered = descending ? items.OrderByDescending(key, Comparer<object>.Default) : items.OrderBy(key, Comparer<object>.Default);
                else
                    ordered = descending ? ordered.ThenByDescending(key, Comparer<object>.Default) : ordered.ThenBy(key, Comparer<object>.Default);
            }
            return ordered ?? items;
        }
    }
}
