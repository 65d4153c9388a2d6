// Stand-in for SharePoint Server 2010's user profile service (Microsoft.Office.Server and
// Microsoft.Office.Server.UserProfiles), which can't be had here: profiles and the property list
// live in memory; the host fills them. Only the members that the project calls, and the two the
// host fills them with (CreateUserProfile, Properties.Add).
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint;

namespace Microsoft.Office.Server
{
    /// <summary>
    /// Profiles and property names are process-wide statics behind locks; GetUserProfile hands out
    /// a copy whose changes reach the store only through Commit, which replaces the stored profile
    /// whole, so the last commit wins.
    /// </summary>
    public class ServerContext
    {
        ServerContext(SPSite site) { Site = site; }

        internal SPSite Site { get; private set; }

        public static ServerContext GetContext(SPSite site)
        {
            return new ServerContext(site);
        }
    }
}

namespace Microsoft.Office.Server.UserProfiles
{
    public class UserProfileManager
    {
        static readonly Dictionary<string, Dictionary<string, List<object>>> profiles =
            new Dictionary<string, Dictionary<string, List<object>>>(StringComparer.OrdinalIgnoreCase);
        static readonly PropertyCollection properties = new PropertyCollection();
        readonly ServerContext context;

        public UserProfileManager(ServerContext context) { this.context = context; }

        public PropertyCollection Properties { get { return properties; } }
        /// <summary>
        /// Built from the request's authority plus /my/, not from a configured My Site host as in
        /// SharePoint.
        /// </summary>
        public string MySiteHostUrl { get { return context.Site.Url + "/my/"; } }

        public bool UserExists(string accountName)
        {
            lock (profiles) return profiles.ContainsKey(accountName);
        }

        /// <summary>A copy of the stored profile; Commit() saves what was changed on it.</summary>
        public UserProfile GetUserProfile(string accountName)
        {
            lock (profiles)
            {
                Dictionary<string, List<object>> stored;
                // An unknown account gives ArgumentException here, where SharePoint throws
                // UserNotFoundException, so a catch for that type will not fire.
                if (!profiles.TryGetValue(accountName, out stored)) throw new ArgumentException("User Not Found: Could not load profile data from the database.");
                return new UserProfile(this, accountName, stored.ToDictionary(p => p.Key, p => p.Value.ToList(), StringComparer.OrdinalIgnoreCase));
            }
        }

        public UserProfile CreateUserProfile(string accountName)
        {
            lock (profiles) profiles[accountName] = new Dictionary<string, List<object>>(StringComparer.OrdinalIgnoreCase);
            return GetUserProfile(accountName);
        }

        internal void Save(string accountName, Dictionary<string, List<object>> values)
        {
            lock (profiles) profiles[accountName] = values;
        }
    }

    public class PropertyCollection
    {
        readonly List<Property> properties = new List<Property>();

        /// <summary>Null when no property has that name.</summary>
        public Property GetPropertyByName(string name)
        {
            lock (properties) return properties.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public void Add(string name)
        {
            lock (properties) if (GetPropertyByName(name) == null) properties.Add(new Property(name));
        }
    }

    public class Property
    {
        internal Property(string name) { Name = name; }
        public string Name { get; private set; }
    }

    public class UserProfile
    {
        readonly UserProfileManager manager;
        readonly string accountName;
        readonly Dictionary<string, List<object>> values;

        internal UserProfile(UserProfileManager manager, string accountName, Dictionary<string, List<object>> values)
        {
            this.manager = manager;
            this.accountName = accountName;
            this.values = values;
        }

        public UserProfileValueCollection this[string propertyName]
        {
            get
            {
                if (manager.Properties.GetPropertyByName(propertyName) == null)
                    throw new ArgumentException("Property Not Defined: " + propertyName);
                List<object> list;
                if (!values.TryGetValue(propertyName, out list)) values[propertyName] = list = new List<object>();
                return new UserProfileValueCollection(list);
            }
        }

        public string DisplayName
        {
            get { List<object> name; return values.TryGetValue("PreferredName", out name) && name.Count > 0 ? name[0].ToString() : accountName; }
        }

        public Uri PublicUrl
        {
            get { return new Uri(manager.MySiteHostUrl + "Person.aspx?accountname=" + Uri.EscapeDataString(accountName)); }
        }

        public void Commit()
        {
            manager.Save(accountName, values.ToDictionary(p => p.Key, p => p.Value.ToList(), StringComparer.OrdinalIgnoreCase));
        }
    }

    public class UserProfileValueCollection
    {
        readonly List<object> values;

        internal UserProfileValueCollection(List<object> values) { this.values = values; }

        /// <summary>The first value; null when there is none.</summary>
        public object Value
        {
            get { return values.Count > 0 ? values[0] : null; }
            set { values.Clear(); if (value != null) values.Add(value); }
        }

        public void Clear() { values.Clear(); }
        public int Add(object value) { values.Add(value); return values.Count - 1; }

        public override string ToString()
        {
            return string.Join(", ", values);
        }
    }
}
