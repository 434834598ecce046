/*
 * Hands the repository configuration to the plug-in loader when the scene starts, and stores audit
 * events through its repositories. Other code reaches the component through the static Instance
 * lookup and calls SaveAuditFile with an event's XML, which is written as an "Event" entity.
 */
using UnityEngine;
using System.Xml.Serialization;
using Mirora.R3D.Core;
using System.Collections.Generic;
using Mirora.R3D.Common;
using Mirora.R3D.Core.Plugin;
using Mirora.R3D.Resource;
using Mirora.R3D.RepositoryManager;
using Mirora.R3D.Core.OperativeProcedure;
using UnityEngine.Networking;
using Mirora.R3D.Common.Repositories;
using Mirora.R3D.Core.PluginUtils;

public class RepositoryController : MonoBehaviour
{
    /// <summary>
    /// Filled lazily by Instance rather than in Awake, so it stays null until Instance is first
    /// called.
    /// </summary>
    private static RepositoryController _instance;

    /// <summary>
    /// Hands the repository configuration, Config/Repositories.xml in persistentDataPath, to the
    /// plug-in loader, which initializes the repositories with it on their first use.
    /// </summary>
    void Awake()
    {
        string configPath = System.IO.Path.Combine(Application.persistentDataPath, "Config", "Repositories.xml");
        // A missing file only logs an error, so later calls such as SaveAuditFile run without this
        // configuration having been passed on.
        if (System.IO.File.Exists(configPath))
            Mirora.R3D.Core.Plugin.PluginLoader.Initialize("IRepositories", System.IO.File.ReadAllText(configPath));
        else
            Debug.LogError("No repository configuration at " + configPath);
    }

    /// <summary>
    /// Searches the scene only while the cached reference is missing or destroyed, since Unity's
    /// object test treats destroyed objects as false. If no active RepositoryController exists, it
    /// logs an error and returns null.
    /// </summary>
    public static RepositoryController Instance()
    {
        if (!_instance)
        {
            _instance = FindObjectOfType(typeof(RepositoryController)) as RepositoryController;
            if (!_instance)
                Debug.LogError("There needs to be one active RepositoryController script on a GameObject in your scene.");
        }

        return _instance;
    }

    public bool SaveAuditFile(string eventXml)
    {
        Dictionary<string, string> fieldsValues = null;
        MethodResult oMethodResult = null;
        fieldsValues = new Dictionary<string, string>();
        CoreController.R3DMsgHandler("RepositoryController SaveAuditFile Entry Point");
        fieldsValues.Add("XML", eventXml);
        CoreController.R3DMsgHandler("eventXml: " + eventXml);

        // The entity gets a single field, XML, holding the event text. The method returns true
        // only when CreateEntity reports success; otherwise the ReturnMessage goes to the core
        // controller's message handler and it returns false.
        oMethodResult = Mirora.R3D.Core.Plugin.PluginLoader.Repositories.CreateEntity("Event", fieldsValues);
        if (oMethodResult.IsSuccess)
        {
            CoreController.R3DMsgHandler("RepositoryController SaveAuditFile Completed");
            return true;
        }
        else
            CoreController.R3DMsgHandler("RepositoryController SaveAuditFile CreateEntity failed: " + oMethodResult.ReturnMessage);
        return false;
    }
}
