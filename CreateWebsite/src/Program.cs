/*
 * Sets up a local IIS server through Microsoft.Web.Administration to host a classic ASP site named
 * TMR, then grants IIS_IUSRS write access to its folders. Main gets the web folder from the
 * registry and opens one ServerManager that every step shares. Each step reads
 * applicationHost.config, edits a section or collection and commits. The order matters:
 * CreateWebIIS7 deletes and recreates the TMR site and TMRPool before the steps that look the site
 * up by name. Most steps catch their own exceptions and print them, so a failed step does not stop
 * the ones after it.
 */
using System;
using System.Data;
using System.DirectoryServices;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using Microsoft.Win32;
using System.Diagnostics;
using Microsoft.Web.Administration;

namespace CreateWebsite
{
    class Program
    {

        static void Main(string[] args)
        {

            // The IIS version only decides whether the banner is printed; it does not change which
            // configuration steps run.
            VersionInfo version = new VersionInfo();
            int iis_version = version.getIISversion();
            if (iis_version < 7)
            {
                Console.WriteLine("ConfigureWebsite, Copyright (c) 2012\r\n");
            }

            /* Configure HTTP IIS Enable global ASP pages */

            string tmr_iis_directory = @"C:\inetpub\wwwroot\TMR";
            Console.WriteLine("IIS Directory {0}", tmr_iis_directory);
            string root_registry = @"HKEY_LOCAL_MACHINE\SOFTWARE\ALVOVEL\TMR";

            // Registry.GetValue returns the default when the value is missing but null when the
            // key itself is missing, so the ?? covers the second case with the same fixed folder.
            string web_directory = (string)Registry.GetValue(root_registry, "WebDirectory", tmr_iis_directory) ?? tmr_iis_directory;


            // Disposing the ServerManager at the end of the block releases the configuration
            // handles; every change has already been saved by the per-step CommitChanges calls.
            using (ServerManager serverManager = new ServerManager())
            {
                /* Set .asp as executable in handler mappings */

                Console.WriteLine("Configure Handler Mappings...");
                ConfigureHandlerMappings(serverManager);

                Console.WriteLine("Configure Application...");
                // CreateWebIIS7 must run before ConfigureAddApplication,
                // ConfigureAnonymousAuthorization and StartTMRWebIIS7, because all three look for
                // a site named TMR and fail or skip when it is absent.
                CreateWebIIS7(serverManager, web_directory);
                ConfigureAddApplication(serverManager, web_directory);

                Console.WriteLine("Configure ASP settings...");
                ConfigureAspSettings(serverManager);


                /* Set ISAPI/CGI Restrictions */

                Console.WriteLine("Configure CGI/ISAPI Restrictions...");
                // The ISAPI path is built from the same web folder as the site, so a registry
                // override of WebDirectory also moves the allowed DLL path.
                ConfigureCgiIsapiRestrictions(serverManager, "TMservercom.dll", web_directory + @"\res\applet\TMservercom.dll", "TMServercom TMR Object");



                /* Set Request filtering tab with .dll extensions */

                Console.WriteLine("Configure Request Filtering...");
                ConfigureRequestFiltering(serverManager);

                /* Configure anonymous authorization */
                Console.WriteLine("Configure Anonymous Authorization..");
                ConfigureAnonymousAuthorization(serverManager);

                /* Other web directory folders for data write permissions */

                Console.WriteLine("Configure Folder Permissions...");
                // icacls is called with /T, so this first call already reaches the subfolders; the
                // calls after it apply the same grant to each listed subfolder again.
                SetPermissionsTMRWeb(web_directory);
                SetPermissionsTMRWeb(web_directory + @"\res\report");
                SetPermissionsTMRWeb(web_directory + @"\res\data");
                SetPermissionsTMRWeb(web_directory + @"\res\scripts");
                SetPermissionsTMRWeb(web_directory + @"\res\settings");
                SetPermissionsTMRWeb(web_directory + @"\res\recorder");


                /* Start TMR website in IIS */

                Console.WriteLine("Start TMR Website...");
                StartTMRWebIIS7(serverManager);

                Console.WriteLine("Done.");
            }

        }

        static void ConfigureAddApplication(ServerManager serverManager, string TMR_web_dir)
        {
            try
            {

                // A fresh configuration is read here because CreateWebIIS7 has just committed the
                // new site, and the site must appear in the sites collection.
                Configuration config = serverManager.GetApplicationHostConfiguration();
                ConfigurationSection sitesSection = config.GetSection("system.applicationHost/sites");
                ConfigurationElementCollection sitesCollection = sitesSection.GetCollection();

                // The name is matched case-insensitively, so a site called "tmr" would also be
                // found.
                ConfigurationElement siteElement = FindElement(sitesCollection, "site", "name", "TMR");
                if (siteElement == null) throw new InvalidOperationException("Element not found!");

                ConfigurationElementCollection siteCollection = siteElement.GetCollection();
                // A new application element is added on each run; there is no check for an
                // existing /TMR application under the site.
                ConfigurationElement applicationElement = siteCollection.CreateElement("application");
                applicationElement["applicationpool"] = "TMRPool";
                applicationElement["path"] = @"/TMR";

                ConfigurationElementCollection applicationCollection = applicationElement.GetCollection();
                ConfigurationElement virtualDirectoryElement = applicationCollection.CreateElement("virtualDirectory");
                virtualDirectoryElement["path"] = @"/";
                virtualDirectoryElement["physicalPath"] = TMR_web_dir;

                applicationCollection.Add(virtualDirectoryElement);

                siteCollection.Add(applicationElement);
                serverManager.CommitChanges();


            }
            catch (Exception err)
            {
                Console.WriteLine("ConfigureAddApplication, Error: {0}", err.Message);
            }
        }

        /// <summary>
        /// Gets a collection element by tag name and attribute values, with keyValues given as
        /// name, value pairs: for ("site", "name", "TMR"), i=0 reads the name attribute and
        /// compares it to "TMR". keyValues must have an even length, because an odd count makes
        /// keyValues[i + 1] read past the end and throw IndexOutOfRangeException.
        /// </summary>
        static ConfigurationElement FindElement(ConfigurationElementCollection collection, string elementTagName, params string[] keyValues)
        {
            foreach (ConfigurationElement element in collection)
            {
                // Tag and value comparisons both ignore case, and the first element that matches
                // is returned.
                if (String.Equals(element.ElementTagName, elementTagName,
                    StringComparison.OrdinalIgnoreCase))
                {
                    bool matches = true;

                    for (int i = 0; i < keyValues.Length; i += 2)
                    {
                        object o = element.GetAttributeValue(keyValues[i]);
                        // A missing attribute is compared as null, so it matches only when the
                        // expected value is also null.
                        string value = null;
                        if (o != null)
                        {
                            value = o.ToString();
                        }

                        if (!String.Equals(value, keyValues[i + 1], StringComparison.OrdinalIgnoreCase))
                        {
                            matches = false;
                            break;
                        }
                    }
                    // With no key pairs, matches stays true and the first element with the right
                    // tag is returned.
                    if (matches)
                    {
                        return element;
                    }
                }
            }
            // Null means no match, and callers check for it before using the result.
            return null;
        }


        static void ConfigureAspSettings(ServerManager serverManager)
        {
            try
            {
                // These settings are written to the server-level asp section without a location,
                // so they apply to every site rather than to TMR alone.
                Configuration config = serverManager.GetApplicationHostConfiguration();
                ConfigurationSection aspSection = config.GetSection("system.webServer/asp");

                aspSection["enableparentpaths"] = true;
                aspSection["scriptErrorSentToBrowser"] = true;


                serverManager.CommitChanges();
            }
            catch (Exception err)
            {
                Console.WriteLine("ConfigureAspSettings, Error: {0}", err.Message);
            }
        }

        /* Set Asp mapping to Execute not script only in the IIS applicationHost.config
         * e.g
         *      accessPolicy="Scriptornely,..XXXX   */
        static void ConfigureHandlerMappings(ServerManager serverManager)
        {
            /* Change handler mapping from read or write script only to execute */
            try
            {
                // Sets requireAccess to Execute on the ASPClassic and ISAPI-dll handlers, then
                // sets accessPolicy on the handlers section.
                Configuration config = serverManager.GetApplicationHostConfiguration();
                ConfigurationSection handlersSection = config.GetSection("system.webServer/handlers");
                ConfigurationElementCollection handlersCollection = handlersSection.GetCollection();
                bool   	updated = false;

                foreach (ConfigurationElement element in handlersCollection)
                {
                    // Every handler's name and requireAccess value is printed, so the console
                    // output grows with the number of registered handlers.
                    Console.WriteLine(@"ConfigurationElement: {0}", element["Name"]);
                    Console.WriteLine(@"ConfigurationElement: {0}", element["requireAccess"]);

                    // Equals on the attribute object is an exact, case-sensitive match, unlike
                    // FindElement.
                    if (element["Name"].Equals(@"ASPClassic"))
                    {
                        element["requireAccess"] = @"Execute";
                        updated = true;
                    }
                    else if (element["Name"].Equals(@"ISAPI-dll"))
                    {
                        element["requireAccess"] = @"Execute";
                        updated = true;
                    }
                }

                /* Only commit if something changed */
                if (updated==true)
                {
                    serverManager.CommitChanges();
                }

                /* Set the root handler map to Execute, this fixes some problems in IIS */
                Console.WriteLine($"\tSet handlers accessPolicy to Execute");
                // The configuration is read again after the first commit, and this accessPolicy
                // change is committed whether or not any handler was updated.
                Configuration  	config2 = serverManager.GetApplicationHostConfiguration();
                ConfigurationSection handlersSection2 = config2.GetSection("system.webServer/handlers");
                handlersSection2.SetAttributeValue("accessPolicy", 517);
                serverManager.CommitChanges();

            }
            catch (Exception err)
            {
                Console.WriteLine("ConfigureHandlerMappings, Error: {0}", err.Message);
            }

        }

        static void ConfigureAnonymousAuthorization(ServerManager serverManager)
        {

            try
            {
                Configuration config = serverManager.GetApplicationHostConfiguration();

                // The second argument is a location path, so the anonymous authentication settings
                // are written for the TMR site only.
                ConfigurationSection securitySection = config.GetSection("system.webServer/security/authentication/anonymousAuthentication", "TMR");
                securitySection["enabled"] = true;
                // Empty username and password values are written on the anonymous authentication
                // section for the TMR site.
                securitySection["username"] = "";
                securitySection["password"] = "";


                serverManager.CommitChanges();
            }
            catch (Exception err)
            {
                Console.WriteLine("ConfigureAnonymousAuthorization, Error: {0}", err.Message);
            }
        }

        static void ConfigureRequestFiltering(ServerManager serverManager)
        {
            bool dll_found = false;


            try
            {
                Configuration config = serverManager.GetApplicationHostConfiguration();
                ConfigurationSection requestFilteringSection = config.GetSection("system.webServer/security/requestFiltering");
                ConfigurationElementCollection fileExtensionsCollection = requestFilteringSection.GetCollection("fileExtensions");


                foreach (ConfigurationElement element in fileExtensionsCollection)
                {
                    // The match is a lowercase substring test, so any extension containing "dll"
                    // counts as present. An existing .dll entry is left unchanged whatever its
                    // allowed value.
                    string str = element["fileExtension"].ToString();
                    str = str.ToLower();

                    if (str.Contains("dll"))
                    {
                        dll_found = true;
                    }

                }

                /* if we don't find the file extension, add and allow it */
                if (!dll_found)
                {
                    Console.WriteLine("\t{0}......Add", ".dll");

                    ConfigurationElement addItem = fileExtensionsCollection.CreateElement("add");
                    addItem["fileExtension"] = @".dll";
                    addItem["allowed"] = true;

                    fileExtensionsCollection.Add(addItem);
                    // The commit runs only when the .dll entry was added; otherwise nothing is
                    // written.
                    serverManager.CommitChanges();
                }
                else
                {

                    Console.WriteLine("\t{0}......Already Added", ".dll");
                }


            }
            catch (Exception err)
            {
                Console.WriteLine("ConfigureRequestFiltering, Error: {0}", err.Message);
            }
        }


        static void ConfigureCgiIsapiRestrictions(ServerManager serverManager, string dllname, string dllpath, string dlldescription)
        {
            bool	dll_found = false;

            // This lookup runs outside any try, so an exception while reading the
            // isapiCgiRestriction section reaches Main, which does not catch it.
            Configuration config = serverManager.GetApplicationHostConfiguration();
            ConfigurationSection cgiRestrictions = config.GetSection("system.webServer/security/isapiCgiRestriction");
            ConfigurationElementCollection isapiRestrictionsCollection = cgiRestrictions.GetCollection();

            foreach (ConfigurationElement element in isapiRestrictionsCollection)
            {
                string str = element["path"].ToString();
                str = str.ToLower();

                // The match is a case-insensitive substring of the stored path against the DLL
                // file name, so an entry for TMservercom.dll in any folder counts as already
                // enabled.
                if (str.Contains(dllname.ToLower()))
                {
                    dll_found = true;
                }

            }

            /* if we don't find the dll, add and enable it */
            if (!dll_found)
            {
                Console.WriteLine("\t{0}......Enable", dllname);
                try
                {
                    ConfigurationElement addItem = isapiRestrictionsCollection.CreateElement("add");
                    addItem["allowed"] = true;
                    addItem["path"] = dllpath;
                    addItem["allowed"] = true;
                    // Every entry this method adds goes into the same TMRgroup group, with the
                    // caller's description.
                    addItem["groupId"] = @"TMRgroup";
                    addItem["description"] = dlldescription;

                    isapiRestrictionsCollection.Add(addItem);
                    serverManager.CommitChanges();
                }
                catch (Exception err)
                {
                    Console.WriteLine("ConfigureCgiIsaspiRestrictions, Error adding {0}: {1} ", dllname, err.Message);
                }
            }
            else
            {
                Console.WriteLine("\t{0}......Already Enabled", dllname);
            }

        }


        static void StartTMRWebIIS7(ServerManager serverManager)
        {
            // The Sites indexer returns null when no site has that name, for example when creating
            // the site failed in CreateWebIIS7.
            if (serverManager.Sites["TMR"] == null)
            {
                Console.WriteLine("Can not find TMR Website... Exiting");
                return;

            }

            try
            {
                // Only a Stopped site is started; a site that is Started, Starting or Stopping is
                // left as it is.
                if (serverManager.Sites["TMR"].State == ObjectState.Stopped)
                {
                    serverManager.Sites["TMR"].Start();
                }
            }
            catch (Exception err)
            {
                Console.WriteLine("Error starting TMR site: {0}", err.Message);
            }
        }

        static void CreateWebIIS7(ServerManager serverManager,string  web_dir)
        {
            try
            {
                // An existing TMR site and TMRPool are deleted first, so each run rebuilds them
                // from scratch. A failure here returns before anything is created.
                if (serverManager.Sites["TMR"] != null)
                {
                    serverManager.Sites.Remove(serverManager.Sites["TMR"]);
                    serverManager.CommitChanges();
                }
                if (serverManager.ApplicationPools["TMRPool"] != null)
                {
                    serverManager.ApplicationPools.Remove(serverManager.ApplicationPools["TMRPool"]);
                    serverManager.CommitChanges();
                }
            }
            catch (Exception err)
            {
                Console.WriteLine("Error Accessing Server IIS web sites.: {0}", err.Message);
                return;
            }

            /* Add the Application Pool */
            try
            {

                if (serverManager.ApplicationPools["TMRPool"] == null)
                {
                    serverManager.ApplicationPools.Add("TMRPool");
                    // The pool runs in Classic pipeline mode, allows 32-bit processes on 64-bit
                    // Windows, and uses the ApplicationPoolIdentity account.
                    serverManager.ApplicationPools["TMRPool"].ManagedPipelineMode = ManagedPipelineMode.Classic;
                    serverManager.ApplicationPools["TMRPool"].Enable32BitAppOnWin64 = true;
                    serverManager.ApplicationPools["TMRPool"].ProcessModel.IdentityType = ProcessModelIdentityType.ApplicationPoolIdentity;
                    serverManager.ApplicationPools["TMRPool"].ProcessModel.UserName = "Anonymous";
                    serverManager.CommitChanges();
                }
            }
            catch (Exception err)
            {
                Console.WriteLine("Error Creating/Starting TMRPool: {0}", err.Message);
            }

            /* Add the site */
            try
            {
                // The binding "*:999:" listens on all addresses on port 999 with no host header,
                // and web_dir becomes the root physical path. If the port is already taken, the
                // error is printed and the site is not started later.
                serverManager.Sites.Add("TMR", "http", "*:999:", web_dir);
                serverManager.CommitChanges();
            }
            catch (Exception err)
            {
                Console.WriteLine("Exception adding TMR website {0}, {1}", web_dir, err.Message);
            }


        }


        static void SetPermissionsTMRWeb(string folder_to_change)
        {
            Console.WriteLine("\t{0}     Add {1}:Write", folder_to_change, "IIS_IUSRS");
            // The quotes wrap the folder path so icacls treats a path with spaces as one argument.
            const Char quote = '\u0022';        // Unicode for "
            using (Process p = new Process())
            {
                p.EnableRaisingEvents = false;
                p.StartInfo.FileName = "icacls";
                // /grant:r replaces any explicit grant IIS_IUSRS already has, (OI)(CI) passes it
                // down to files and subfolders, RXW gives read, execute and write, and /T applies
                // it through the whole tree, for example "C:\inetpub\wwwroot\TMR" /grant:r
                // "IIS_IUSRS":(OI)(CI)RXW /T.
                p.StartInfo.Arguments = $"{quote}{folder_to_change}{quote} /grant:r {quote}IIS_IUSRS{quote}:(OI)(CI)RXW /T";
                p.Start();
                // The call waits for icacls to finish without reading its exit code, so a failed
                // grant is not reported here. If icacls cannot be started, the exception reaches
                // the caller.
                p.WaitForExit();
            }
        }

        // Older Style
        static void SetPermissionsTMRWeb1(string folder_to_change)
        {

            // Adds a FullControl allow rule for IIS_IUSRS through the .NET ACL API. The
            // constructor used sets no inheritance flags, so the rule covers only the folder
            // itself, not its files or subfolders.
            string access_user = "IIS_IUSRS";


            Console.WriteLine("Add Write Access for {0} {1}", access_user, folder_to_change);
            try
            {
                DirectoryInfo dInfo = new DirectoryInfo(folder_to_change);
                if (dInfo.Exists)
                {
                    DirectorySecurity dSecurity = dInfo.GetAccessControl();
                    dSecurity.AddAccessRule(new FileSystemAccessRule(access_user,
                                           FileSystemRights.FullControl,
                                           AccessControlType.Allow));

                    // The changed ACL is written back only after the rule has been added to the
                    // copy read by GetAccessControl.
                    dInfo.SetAccessControl(dSecurity);
                }
                else
                {
                    Console.WriteLine("Directory doesnt exist {0}", folder_to_change);
                    return;
                }

            }
            catch (Exception err)
            {
                Console.WriteLine("Error setting security, {0}", err.Message);
            }

        }

        // Older Style
        static void SetApplicationIdentity()
        {
            // Changes DefaultAppPool through the ADSI IIS path instead of ServerManager.
            string strAppPoolsPath = @"IIS://localhost/W3SVC/AppPools";

            // Modify the DefaultAppPool identity

            string strNewAppPoolName = @"DefaultAppPool";
            int newAppPoolIdentityType = 3;
            string strDomainName = @"Anonymous";

            DirectoryEntry appPool;
            DirectoryEntry appPools = new DirectoryEntry(strAppPoolsPath);
            // Children.Find throws if no DefaultAppPool entry of class IIsApplicationPool exists,
            // and nothing here catches it.
            appPool = appPools.Children.Find(strNewAppPoolName, @"IIsApplicationPool");
            appPool.InvokeSet(@"AppPoolIdentityType", new object[] { newAppPoolIdentityType });
            appPool.InvokeSet(@"Anonymous", new object[] { strDomainName });

            // Update the AppPool with the new entries.
            appPool.Invoke(@"SetInfo", null);
            // SetInfo saves the InvokeSet properties to the IIS store, and CommitChanges then
            // flushes the DirectoryEntry's own cached changes.
            appPool.CommitChanges();


        }


    }

}
