using Mirora.R3D.Common;
using Mirora.R3D.Common.Devices;
using Mirora.R3D.LinkSmartDevices;
using Mirora.R3D.RepositoryManager;
using System;
using System.Collections.Generic;

namespace Mirora.R3D.Core.Plugin
{
    /// <summary>
    /// Static, process-wide state. The plug-ins are created lazily and have no locking, so two
    /// threads reading a property for the first time at once may each create an instance.
    /// </summary>
    public static class PluginLoader
    {
        // keep track of the configuration for every plugin
        static Dictionary<string, string> pluginsConfigurations = new Dictionary<string, string>();     
        /// <summary>
        /// Only the latest failure is kept, and a later success does not clear it.
        /// </summary>
        static string lastError = string.Empty;

        // Provide the last error
        // during the loading of a plugin
        public static string GetLastError()
        {
            return lastError;
        }

        // Set the configuration file
        // for the plugin '<key>' 
        public static void Initialize(string key, string configurationSection)
        {
            // add or update the configuration section for the plugin
            pluginsConfigurations[key] = configurationSection;
        }

        // Middleware
        static IDevices deviceManager = null;
        /// <summary>
        /// The device manager is created once. If its Initialize fails it is still cached and
        /// returned, and the error is recorded only in lastError.
        /// </summary>
        public static IDevices MiddlewareIntegration
        {
            get
            {
                if (deviceManager == null)
                {
                    try
                    {
                        // create a new device manager                        
                        deviceManager = new DeviceManager();

                        // retrieve the ocnfiguration for 
                        var config = string.Empty;
                        // Initialize must be called with "IDevices" before the first read of this
                        // property. A configuration added later is never applied, because deviceManager is
                        // already set.
                        if (pluginsConfigurations.TryGetValue("IDevices", out config))
                        {
                            // compsoe the config path
                            var result = deviceManager.Initialize(config);
                            if (!result.IsSuccess)
                            {
                                lastError = result.ReturnMessage;
                            }
                        }                            
                    }
                    catch (Exception ex)
                    {
                        // If the constructor itself throws, deviceManager stays null. Then null is returned,
                        // and the next read tries to create it again.
                        lastError = ex.ToString();
                    }
                }

                return deviceManager;
            }
        }

        // Repositories
        static RepositoryManager.RepositoryManager repositoryManager = null;
        /// <summary>
        /// Unlike MiddlewareIntegration, nothing here catches exceptions and the result of
        /// Initialize is ignored.
        /// </summary>
        public static RepositoryManager.RepositoryManager Repositories
        {
            get
            {
                if (repositoryManager == null)
                {
                    // create a new repository manager
                    repositoryManager = new RepositoryManager.RepositoryManager();

                    // retrieve the ocnfiguration for 
                    var config = string.Empty;
                    // The "IRepositories" configuration must be registered before the first read.
                    // Without it the manager is returned uninitialized.
                    if (pluginsConfigurations.TryGetValue("IRepositories", out config))
                    {
                        // compsoe the config path
                        repositoryManager.Initialize(config);
                    }
                }

                return repositoryManager;
            }
        }
    }
}
