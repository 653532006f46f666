// Stand-in for SharePoint's features (Microsoft.SharePoint, Microsoft.SharePoint.Administration),
// not the real product: definitions are read from the hive's TEMPLATE/FEATURES/*/feature.xml;
// activating one on a site collection runs its receiver.
using System;
using System.Collections.Generic;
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

        internal SPFeatureDefinition(string file)
        {
            XElement feature = XDocument.Load(file).Root;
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

    public class SPFeatureCollection
    {
        /// <summary>
        /// Activates a feature: runs the FeatureActivated of its definition's receiver.
        /// </summary>
        public void Add(Guid featureId)
        {
            SPFeatureDefinition definition = SPFarm.Local.FeatureDefinitions.Find(delegate(SPFeatureDefinition d) { return d.Id == featureId; });
            if (definition == null)
            {
                throw new ArgumentException("The feature " + featureId + " is not installed.");
            }
            if (definition.ReceiverType != null)
            {
                SPFeatureReceiver receiver = (SPFeatureReceiver)Activator.CreateInstance(Type.GetType(definition.ReceiverType, true));
                receiver.FeatureActivated(new SPFeatureReceiverProperties());
            }
        }
    }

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
