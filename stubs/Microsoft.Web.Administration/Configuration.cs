// Stand-in for IIS's Microsoft.Web.Administration (no IIS here): configuration sections and
// elements over the XML of applicationHost.config.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public class Configuration
    {
        private readonly XElement root;

        internal Configuration(XElement root)
        {
            this.root = root;
        }

        /// <summary>
        /// In this stub, missing path elements are created. In IIS, a section path the schema does
        /// not define throws instead.
        /// </summary>
        public ConfigurationSection GetSection(string sectionPath)
        {
            return new ConfigurationSection(Descend(root, sectionPath));
        }

        public ConfigurationSection GetSection(string sectionPath, string locationPath)
        {
            XElement location = root.Elements("location").FirstOrDefault(e => (string)e.Attribute("path") == locationPath);
            if (location == null)
            {
                location = new XElement("location", new XAttribute("path", locationPath));
                root.Add(location);
            }
            return new ConfigurationSection(Descend(location, sectionPath));
        }

        // Finds the element at the path of names, creating what is missing.
        internal static XElement Descend(XElement parent, string sectionPath)
        {
            foreach (string name in sectionPath.Split('/'))
            {
                XElement child = parent.Element(name);
                if (child == null)
                {
                    child = new XElement(name);
                    parent.Add(child);
                }
                parent = child;
            }
            return parent;
        }
    }

    public class ConfigurationElement
    {
        internal readonly XElement Element;

        internal ConfigurationElement(XElement element)
        {
            Element = element;
        }

        public string ElementTagName
        {
            get { return Element.Name.LocalName; }
        }

        public object this[string attributeName]
        {
            get { return GetAttributeValue(attributeName); }
            set { SetAttributeValue(attributeName, value); }
        }

        /// <summary>
        /// In this stub, values come back as strings and a missing attribute gives null. The IIS
        /// library returns values typed by the schema, such as bool or long, and gives the schema
        /// default for an unset attribute.
        /// </summary>
        public object GetAttributeValue(string attributeName)
        {
            XAttribute attribute = FindAttribute(attributeName);
            return attribute == null ? null : attribute.Value;
        }

        public void SetAttributeValue(string attributeName, object value)
        {
            string text = value is bool ? value.ToString().ToLowerInvariant() : value.ToString();
            XAttribute attribute = FindAttribute(attributeName);
            if (attribute == null)
            {
                Element.Add(new XAttribute(attributeName, text));
            }
            else
            {
                attribute.Value = text;
            }
        }

        public ConfigurationElementCollection GetCollection()
        {
            return new ConfigurationElementCollection(Element);
        }

        public ConfigurationElementCollection GetCollection(string collectionName)
        {
            return new ConfigurationElementCollection(Configuration.Descend(Element, collectionName));
        }

        private XAttribute FindAttribute(string attributeName)
        {
            return Element.Attributes().FirstOrDefault(a => string.Equals(a.Name.LocalName, attributeName, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class ConfigurationSection : ConfigurationElement
    {
        internal ConfigurationSection(XElement element) : base(element)
        {
        }
    }

    public class ConfigurationElementCollection : IEnumerable<ConfigurationElement>
    {
        private readonly XElement container;

        internal ConfigurationElementCollection(XElement container)
        {
            this.container = container;
        }

        public ConfigurationElement CreateElement(string elementTagName)
        {
            return new ConfigurationElement(new XElement(elementTagName));
        }

        public void Add(ConfigurationElement element)
        {
            container.Add(element.Element);
        }

        public IEnumerator<ConfigurationElement> GetEnumerator()
        {
            foreach (XElement element in container.Elements())
            {
                yield return new ConfigurationElement(element);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
