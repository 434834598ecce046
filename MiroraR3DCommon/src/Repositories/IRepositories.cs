/*
 * Describes a create, read, update and delete store. Each entity kind is named by a string and
 * selected or filled through a string-to-string parameter dictionary. Reads return data as strings
 * through out parameters, with one string per entity from ReadEntities.
 */
using System.Collections.Generic;

namespace Mirora.R3D.Common.Repositories
{
    /// <summary>
    /// Public interface for the R3DRepositories
    /// </summary>
    public interface IRepositories
    {
        /// <summary>
        /// Setup takes a single settings string rather than a dictionary.
        /// </summary>
        MethodResult Initialize(string settings);
        MethodResult Dispose();
        MethodResult CreateEntity(string entityName, Dictionary<string, string> parameters);
        MethodResult ReadEntity(string entityName, Dictionary<string, string> parameters, out string entityData);
        MethodResult ReadEntities(string entityName, Dictionary<string, string> parameters, out List<string> entitiesData);
        MethodResult UpdateEntity(string entityName, Dictionary<string, string> parameters);
        MethodResult DeleteEntity(string entityName, Dictionary<string, string> parameters);
    }
}
