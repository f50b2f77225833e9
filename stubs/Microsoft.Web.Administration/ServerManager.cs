// Stand-in for IIS's Microsoft.Web.Administration (no IIS here): the IIS configuration is kept in
// the applicationHost.config file that the environment variable IIS_APPLICATIONHOST_CONFIG names.
using System;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public enum ObjectState { Started, Stopped }

    public enum ManagedPipelineMode { Classic }

    public enum ProcessModelIdentityType { ApplicationPoolIdentity }

    public class ServerManager : IDisposable
    {
        private readonly string path;
        private readonly XDocument document;

        public ServerManager()
        {
            // The path comes from IIS_APPLICATIONHOST_CONFIG here, not from the IIS installation
            // as in the real ServerManager.
            path = Environment.GetEnvironmentVariable("IIS_APPLICATIONHOST_CONFIG");
            document = XDocument.Load(path);
        }

        public SiteCollection Sites
        {
            get { return new SiteCollection(this, GetApplicationHostConfiguration().GetSection("system.applicationHost/sites").Element); }
        }

        public ApplicationPoolCollection ApplicationPools
        {
            get { return new ApplicationPoolCollection(GetApplicationHostConfiguration().GetSection("system.applicationHost/applicationPools").Element); }
        }

        public Configuration GetApplicationHostConfiguration()
        {
            return new Configuration(document.Root);
        }

        public void CommitChanges()
        {
            document.Save(path);
        }

        public void Dispose()
        {
        }
    }
}
