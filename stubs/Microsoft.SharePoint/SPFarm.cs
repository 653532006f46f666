// Stand-in for SharePoint's farm (Microsoft.SharePoint.Administration.SPFarm), not the real
// product. The topology (ids, servers, web applications, site collections, Central
// Administration, the hive and data folders) comes from the settings file farm.xml in the
// application's folder; Update() keeps the property bag in the data folder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Administration
{
    public class SPFarm
    {
        static readonly object loadLock = new object();
        static SPFarm local;

        readonly Hashtable properties = new Hashtable();
        readonly List<SPServer> servers = new List<SPServer>();
        readonly List<SPService> services = new List<SPService>();
        readonly SPFeatureDefinitionCollection featureDefinitions = new SPFeatureDefinitionCollection();
        readonly Dictionary<string, XElement> fieldTypes = new Dictionary<string, XElement>();
        Guid id;
        string propertiesFile;
        SPAdministrationWebApplication administration;

        /// <summary>
        /// The farm of this host, read from farm.xml on first use.
        /// </summary>
        public static SPFarm Local
        {
            get
            {
                lock (loadLock)
                {
                    if (local == null)
                    {
                        // Unlike SharePoint, where SPFarm.Local comes from the configuration
                        // database and is null on a server not joined to a farm, this stub builds
                        // the farm from farm.xml beside the application and throws if that file is
                        // missing or malformed.
                        local = new SPFarm(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "farm.xml"));
                    }
                    return local;
                }
            }
        }

        SPFarm(string settingsFile)
        {
            XElement farm = XDocument.Load(settingsFile).Root;
            string folder = Path.GetDirectoryName(Path.GetFullPath(settingsFile));
            id = new Guid((string)farm.Attribute("Id"));
            foreach (XElement server in farm.Elements("Server"))
            {
                servers.Add(new SPServer(new Guid((string)server.Attribute("Id")), (string)server.Attribute("Name"),
                    (SPServerRole)Enum.Parse(typeof(SPServerRole), (string)server.Attribute("Role"))));
            }
            SPWebService contentService = new SPWebService();
            foreach (XElement webApp in farm.Elements("WebApplication"))
            {
                contentService.WebApplications.Add(new SPWebApplication(webApp));
            }
            services.Add(contentService);
            XElement admin = farm.Element("CentralAdministration");
            administration = new SPAdministrationWebApplication(admin);

            string features = Path.Combine(Path.Combine(Path.Combine(folder, (string)farm.Attribute("Hive")), "TEMPLATE"), "FEATURES");
            foreach (string featureFolder in Directory.GetDirectories(features))
            {
                featureDefinitions.Add(new SPFeatureDefinition(Path.Combine(featureFolder, "feature.xml")));
            }

            foreach (string file in Directory.GetFiles(Path.Combine(Path.GetDirectoryName(features), "XML"), "fldtypes_*.xml"))
            {
                foreach (XElement fieldType in XDocument.Load(file).Root.Elements("FieldType"))
                {
                    fieldTypes[SPField.FieldTypeValue(fieldType, "TypeName")] = fieldType;
                }
            }

            propertiesFile = Path.Combine(Path.Combine(folder, (string)farm.Attribute("Data")), "farm.properties.xml");
            if (File.Exists(propertiesFile))
            {
                foreach (XElement property in XDocument.Load(propertiesFile).Root.Elements("Property"))
                {
                    properties[(string)property.Attribute("Key")] = (string)property.Attribute("Value");
                }
            }
        }

        public Guid Id
        {
            get { return id; }
        }

        public Hashtable Properties
        {
            get { return properties; }
        }

        public List<SPServer> Servers
        {
            get { return servers; }
        }

        public List<SPService> Services
        {
            get { return services; }
        }

        public SPFeatureDefinitionCollection FeatureDefinitions
        {
            get { return featureDefinitions; }
        }

        /// <summary>
        /// The custom field types of the hive's TEMPLATE/XML/fldtypes_*.xml, by type name.
        /// </summary>
        internal Dictionary<string, XElement> FieldTypes
        {
            get { return fieldTypes; }
        }

        /// <summary>
        /// The site collection of Central Administration, which owns the requests under /_admin/.
        /// </summary>
        internal SPSite CentralAdministration
        {
            get { return administration.Sites[0]; }
        }

        internal SPAdministrationWebApplication AdministrationWebApplication
        {
            get { return administration; }
        }

        /// <summary>
        /// Writes the property bag to the data folder, so it outlives the host process.
        /// </summary>
        public void Update()
        {
            XElement root = new XElement("Properties");
            foreach (DictionaryEntry entry in properties)
            {
                // Each value is saved as its string form and read back as a string, and the bag
                // goes to a file, unlike SharePoint, which persists Properties with their types in
                // the configuration database.
                root.Add(new XElement("Property", new XAttribute("Key", entry.Key), new XAttribute("Value", Convert.ToString(entry.Value))));
            }
            Directory.CreateDirectory(Path.GetDirectoryName(propertiesFile));
            root.Save(propertiesFile);
        }
    }
}
