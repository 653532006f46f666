// Stand-in for SharePoint's features (Microsoft.SharePoint, Microsoft.SharePoint.Administration),
// not the real product: definitions are read from the hive's TEMPLATE/FEATURES/*/feature.xml;
// activating one on a site collection runs its receiver, and the elements of its manifests
// (custom actions) then belong to the site collection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint.Administration
{
    public class SPFeatureDefinition
    {
        static readonly XNamespace ns = "http://schemas.microsoft.com/sharepoint/";

        readonly Guid id;
        readonly List<SPFeatureProperty> properties = new List<SPFeatureProperty>();
        readonly string receiverType;
        readonly List<string> elementManifests = new List<string>();

        internal SPFeatureDefinition(string file)
        {
            XElement feature = XDocument.Load(file).Root;
            foreach (XElement manifest in feature.Descendants(ns + "ElementManifest"))
            {
                elementManifests.Add(Path.Combine(Path.GetDirectoryName(file), (string)manifest.Attribute("Location")));
            }
            id = new Guid((string)feature.Attribute("Id"));
            if (feature.Attribute("ReceiverClass") != null)
            {
                receiverType = (string)feature.Attribute("ReceiverClass") + ", " + (string)feature.Attribute("ReceiverAssembly");
            }
            foreach (XElement property in feature.Descendants(ns + "Property"))
            {
                properties.Add(new SPFeatureProperty((string)property.Attribute("Key"), (string)property.Attribute("Value")));
            }
        }

        public Guid Id
        {
            get { return id; }
        }

        public List<SPFeatureProperty> Properties
        {
            get { return properties; }
        }

        /// <summary>
        /// The elements of the feature's element manifests, such as its custom actions.
        /// </summary>
        public SPElementDefinitionCollection GetElementDefinitions(CultureInfo culture)
        {
            // The culture is ignored here, so the elements come back exactly as the manifests hold
            // them; SharePoint uses the culture to give the localized element definitions.
            SPElementDefinitionCollection elements = new SPElementDefinitionCollection();
            foreach (string manifest in elementManifests)
            {
                XmlDocument document = new XmlDocument();
                document.Load(manifest);
                foreach (XmlNode element in document.DocumentElement.ChildNodes)
                {
                    if (element.NodeType == XmlNodeType.Element)
                    {
                        elements.Add(new SPElementDefinition(element));
                    }
                }
            }
            return elements;
        }

        /// <summary>
        /// The assembly-qualified name of the receiver class, or null when it has none.
        /// </summary>
        internal string ReceiverType
        {
            get { return receiverType; }
        }
    }

    public class SPFeatureDefinitionCollection : List<SPFeatureDefinition>
    {
    }

    public class SPElementDefinition
    {
        internal SPElementDefinition(XmlNode xmlDefinition)
        {
            XmlDefinition = xmlDefinition;
        }

        public string ElementType
        {
            get { return XmlDefinition.LocalName; }
        }

        public XmlNode XmlDefinition { get; private set; }
    }

    public class SPElementDefinitionCollection : List<SPElementDefinition>
    {
    }
}

namespace Microsoft.SharePoint
{
    public class SPFeatureProperty
    {
        readonly string name;
        readonly string value;

        internal SPFeatureProperty(string name, string value)
        {
            this.name = name;
            this.value = value;
        }

        public string Name
        {
            get { return name; }
        }

        public string Value
        {
            get { return value; }
        }
    }

    public class SPFeature
    {
        internal SPFeature(SPFeatureDefinition definition)
        {
            Definition = definition;
        }

        public SPFeatureDefinition Definition { get; private set; }
    }

    /// <summary>
    /// The features activated on a site collection.
    /// </summary>
    public class SPFeatureCollection : IEnumerable
    {
        readonly List<SPFeature> features = new List<SPFeature>();

        public IEnumerator GetEnumerator()
        {
            return features.GetEnumerator();
        }

        /// <summary>
        /// Activates a feature: runs the FeatureActivated of its definition's receiver, and its
        /// elements (custom actions) then belong to the site collection.
        /// </summary>
        public void Add(Guid featureId)
        {
            // A feature that is already in the collection is activated and added again here,
            // whereas SharePoint refuses to activate a feature that is already active.
            SPFeatureDefinition definition = SPFarm.Local.FeatureDefinitions.Find(delegate(SPFeatureDefinition d) { return d.Id == featureId; });
            if (definition == null)
            {
                throw new ArgumentException("The feature " + featureId + " is not installed.");
            }
            if (definition.ReceiverType != null)
            {
                SPFeatureReceiver receiver = (SPFeatureReceiver)Activator.CreateInstance(Type.GetType(definition.ReceiverType, true));
                // The receiver gets properties that carry nothing in this stub; SharePoint's
                // properties give the receiver the feature and its definition.
                receiver.FeatureActivated(new SPFeatureReceiverProperties());
            }
            features.Add(new SPFeature(definition));
        }
    }

    /// <summary>
    /// This stub defines only FeatureActivated; SharePoint's receiver also has FeatureDeactivating,
    /// FeatureInstalled, FeatureUninstalling and FeatureUpgrading.
    /// </summary>
    public abstract class SPFeatureReceiver
    {
        public virtual void FeatureActivated(SPFeatureReceiverProperties properties)
        {
        }
    }

    public class SPFeatureReceiverProperties
    {
    }
}
