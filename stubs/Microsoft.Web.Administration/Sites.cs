// Stand-in for IIS's Microsoft.Web.Administration (no IIS here): sites and application pools as
// elements of applicationHost.config; a started site is kept there as serverAutoStart="true".
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public class SiteCollection
    {
        private readonly ServerManager manager;
        private readonly XElement sites;

        internal SiteCollection(ServerManager manager, XElement sites)
        {
            this.manager = manager;
            this.sites = sites;
        }

        public Site this[string name]
        {
            get
            {
                XElement site = sites.Elements("site").FirstOrDefault(e => (string)e.Attribute("name") == name);
                return site == null ? null : new Site(manager, site);
            }
        }

        public Site Add(string name, string bindingProtocol, string bindingInformation, string physicalPath)
        {
            int id = sites.Elements("site").Select(e => (int?)e.Attribute("id") ?? 0).DefaultIfEmpty(0).Max() + 1;
            XElement site = new XElement("site", new XAttribute("name", name), new XAttribute("id", id),
                new XElement("application", new XAttribute("path", "/"),
                    new XElement("virtualDirectory", new XAttribute("path", "/"), new XAttribute("physicalPath", physicalPath))),
                new XElement("bindings",
                    new XElement("binding", new XAttribute("protocol", bindingProtocol), new XAttribute("bindingInformation", bindingInformation))));
            sites.Add(site);
            return new Site(manager, site);
        }

        public void Remove(Site site)
        {
            site.Element.Remove();
        }
    }

    public class Site
    {
        private readonly ServerManager manager;
        internal readonly XElement Element;

        internal Site(ServerManager manager, XElement element)
        {
            this.manager = manager;
            Element = element;
        }

        /// <summary>
        /// State is read from serverAutoStart in the file here. IIS instead reports whether the
        /// site is actually running.
        /// </summary>
        public ObjectState State
        {
            get { return (string)Element.Attribute("serverAutoStart") == "true" ? ObjectState.Started : ObjectState.Stopped; }
        }

        /// <summary>
        /// In this stub, Start only sets serverAutoStart and saves the file, whereas IIS starts the
        /// running site.
        /// </summary>
        public void Start()
        {
            Element.SetAttributeValue("serverAutoStart", "true");
            manager.CommitChanges();
        }
    }

    public class ApplicationPoolCollection
    {
        private readonly XElement pools;

        internal ApplicationPoolCollection(XElement pools)
        {
            this.pools = pools;
        }

        public ApplicationPool this[string name]
        {
            get
            {
                XElement pool = pools.Elements("add").FirstOrDefault(e => (string)e.Attribute("name") == name);
                return pool == null ? null : new ApplicationPool(pool);
            }
        }

        public ApplicationPool Add(string name)
        {
            XElement pool = new XElement("add", new XAttribute("name", name));
            pools.Add(pool);
            return new ApplicationPool(pool);
        }

        public void Remove(ApplicationPool pool)
        {
            pool.Element.Remove();
        }
    }

    public class ApplicationPool
    {
        internal readonly XElement Element;

        internal ApplicationPool(XElement element)
        {
            Element = element;
        }

        /// <summary>
        /// In this stub these properties can only be set; the IIS classes can also read them.
        /// </summary>
        public ManagedPipelineMode ManagedPipelineMode
        {
            set { Element.SetAttributeValue("managedPipelineMode", value.ToString()); }
        }

        public bool Enable32BitAppOnWin64
        {
            set { Element.SetAttributeValue("enable32BitAppOnWin64", value ? "true" : "false"); }
        }

        public ApplicationPoolProcessModel ProcessModel
        {
            get { return new ApplicationPoolProcessModel(Configuration.Descend(Element, "processModel")); }
        }
    }

    public class ApplicationPoolProcessModel
    {
        private readonly XElement element;

        internal ApplicationPoolProcessModel(XElement element)
        {
            this.element = element;
        }

        public ProcessModelIdentityType IdentityType
        {
            set { element.SetAttributeValue("identityType", value.ToString()); }
        }

        public string UserName
        {
            set { element.SetAttributeValue("userName", value); }
        }
    }
}
