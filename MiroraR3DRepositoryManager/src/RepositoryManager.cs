/*
 * Exposes the repository plugin operations over a CidemClient and reports each outcome as a
 * MethodResult code rather than an exception. An _isInitialized flag gates every request, so until
 * Initialize succeeds, entity calls only report that the plugin is uninitialized. Each entity
 * operation maps to one Actions value and forwards to the client. The two read operations then
 * parse the response as XML and cut out the elements named after the entity.
 */
using System;
using System.Collections.Generic;
using Mirora.R3D.Common;
using Mirora.R3D.Common.Repositories;
using Mirora.R3D.RepositoryManager.Cidem;
using Mirora.R3D.RepositoryManager.Exceptions;
using System.Linq;
using System.Xml;

namespace Mirora.R3D.RepositoryManager
{
    public class RepositoryManager : IRepositories
    {
        #region Properties

        private CidemClient _client;
        /// <summary>
        /// Set only by a successful Initialize and cleared by Dispose; ExecuteRequest checks it
        /// before touching the client.
        /// </summary>
        private bool _isInitialized;

        #endregion Properties

        #region Constructors

        public RepositoryManager()
        {
            _client = new CidemClient();
            _isInitialized = false;
        }

        #endregion Constructors

        #region Methods

        #region Private methods
        /// <summary>
        /// Runs one client request and turns every outcome into a MethodResult. The specific
        /// exceptions map to their own codes, and anything else maps to EXCEPTION with the full
        /// exception text. EntityNotFoundException and MethodNotFoundException derive from
        /// InvalidEntityConfigurationException and must stay ahead of the general branch. An
        /// InvalidEntityConfigurationException for an empty URL has no branch of its own and lands
        /// in EXCEPTION.
        /// </summary>
        private MethodResult ExecuteRequest(string entityName, Actions operation, Dictionary<string, string> parameters, out string response)
        {
            // response stays empty on every path except a successful request.
            response = string.Empty;

            if (string.IsNullOrEmpty(entityName))
            {
                return new MethodResult((int)ErrorCode.INVALID_PARAMETER, "entityName cannot be null or empty.");
            }

            MethodResult resultToReturn = null;
            try
            {
                if (_isInitialized)
                {
                    response = _client.ExecuteRequest(entityName, operation, parameters);

                    resultToReturn = new MethodResult((int)ErrorCode.SUCCESS, "Request executed");
                }
                else
                {
                    // Checked before the client is used, so after Dispose, while _client is null,
                    // requests report PLUGIN_UNINITIALIZED.
                    resultToReturn = new MethodResult((int)ErrorCode.PLUGIN_UNINITIALIZED, "Plugin isn't initialized");
                }
            }
            catch (EntityNotFoundException ex)
            {
                resultToReturn = new MethodResult((int)ErrorCode.ENTITY_NOT_FOUND, ex.Message);
            }
            catch (MethodNotFoundException ex)
            {
                resultToReturn = new MethodResult((int)ErrorCode.METHOD_NOT_FOUND, ex.Message);
            }
            catch (InvalidRequestException ex)
            {
                resultToReturn = new MethodResult((int)ErrorCode.CIDEM_REQUEST_FAILED, ex.Message);
            }
            catch (ParameterNotProvidedException ex)
            {
                resultToReturn = new MethodResult((int)ErrorCode.MISSING_PARAMETER, ex.Message);
            }
            catch (Exception ex)
            {
                resultToReturn = new MethodResult((int)ErrorCode.EXCEPTION, ex.ToString());
            }

            return resultToReturn;
        }

        /// <summary>
        /// Parses the response and returns the outer XML of every element named entityName at any
        /// depth, in document order. For "&lt;list&gt;&lt;user id='1'/&gt;&lt;user
        /// id='2'/&gt;&lt;/list&gt;" with entityName user, it yields two strings.
        /// </summary>
        private MethodResult ExtractEntitiesFromXml(string xmlList, string entityName, out List<string> entitiesList)
        {
            MethodResult resultToReturn = null;
            entitiesList = new List<string>();
            try
            {
                XmlDocument xmlResponse = new XmlDocument();
                xmlResponse.LoadXml(xmlList);

                // The name goes straight into an XPath expression. A name that is not a valid
                // XPath step raises XPathException, which is not an XmlException and so lands in
                // the general EXCEPTION branch.
                XmlNodeList list = xmlResponse.SelectNodes(string.Format("//{0}", entityName));

                entitiesList = list.Cast<XmlNode>().Select(node => node.OuterXml).ToList();

                //Trace the 0 entity situation
                if (entitiesList.Count > 0)
                {
                    resultToReturn = new MethodResult((int)ErrorCode.SUCCESS, "Entities retrieved");
                }
                else
                {
                    // No matching element is reported as ENTITY_NOT_FOUND, so a read that returns
                    // nothing is not a success.
                    resultToReturn = new MethodResult((int)ErrorCode.ENTITY_NOT_FOUND, "Entities not found");
                }
            }
                
            catch (XmlException ex)
            {
                // On a parse failure, entitiesList keeps the empty list assigned above.
                resultToReturn = new MethodResult((int)ErrorCode.BAD_XML, ex.Message);
            }
            catch (Exception ex)
            {
                resultToReturn = new MethodResult((int)ErrorCode.EXCEPTION, ex.ToString());
            }

            return resultToReturn;
        }
        #endregion Private methods

        #region Public methods

        #region IRepositories

        /// <summary>
        /// Initializes once: a second call reports PLUGIN_ALREADY_INITIALIZED and keeps the current
        /// configuration. If the client throws, the flag stays false and the call can be repeated.
        /// </summary>
        public MethodResult Initialize(string settings)
        {
            MethodResult resultToReturn = null;

            if (!_isInitialized)
            {
                if (string.IsNullOrEmpty(settings))
                {
                    return new MethodResult((int)ErrorCode.INVALID_PARAMETER, "settings cannot be null or empty.");
                }

                try
                {
                    // _client is null only after Dispose, so a disposed manager gets a fresh
                    // client here.
                    if (_client == null)
                    {
                        _client = new CidemClient();
                    }

                    _client.Initialize(settings);
                    _isInitialized = true;

                    resultToReturn = new MethodResult((int)ErrorCode.SUCCESS, "Plugin initialized");
                }
                catch (Exception ex)
                {
                    resultToReturn = new MethodResult((int)ErrorCode.EXCEPTION, ex.ToString());
                }
            }
            else
            {
                resultToReturn = new MethodResult((int)ErrorCode.PLUGIN_ALREADY_INITIALIZED, "Plugin already initialized");
            }

            return resultToReturn;
        }

        /// <summary>
        /// Drops the client and clears the flag, after which Initialize can run again.
        /// </summary>
        public MethodResult Dispose()
        {
            _client = null;
            _isInitialized = false;

            return new MethodResult((int)ErrorCode.SUCCESS, "Plugin disposed");
        }

        /// <summary>
        /// The response body is discarded and only the outcome code reaches the caller, as in
        /// UpdateEntity and DeleteEntity.
        /// </summary>
        public MethodResult CreateEntity(string entityName, Dictionary<string, string> parameters)
        {
            string response = string.Empty;

            return ExecuteRequest(entityName, Actions.Create, parameters, out response);
        }

        public MethodResult ReadEntity(string entityName, Dictionary<string, string> parameters, out string entityData)
        {
            entityData = string.Empty;
            MethodResult resultToReturn;

            // Only a successful request is parsed; otherwise the request result is returned with
            // an empty entityData.
            if ((resultToReturn = ExecuteRequest(entityName, Actions.Read, parameters, out entityData)).IsSuccess)
            {
                List<string> entitiesList = new List<string>();

                resultToReturn = ExtractEntitiesFromXml(entityData, entityName, out entitiesList);

                // All matches are concatenated with no separator. A failed extraction leaves
                // entityData empty rather than holding the raw response.
                entityData = string.Join("", entitiesList.ToArray());
            }

            return resultToReturn;
        }

        public MethodResult ReadEntities(string entityName, Dictionary<string, string> parameters, out List<string> entitiesData)
        {
            string response = string.Empty;
            entitiesData = new List<string>();

            MethodResult resultToReturn;
            // Uses ReadList rather than Read, so the entity needs a readList method in the
            // configuration.
            if ((resultToReturn = ExecuteRequest(entityName, Actions.ReadList, parameters, out response)).IsSuccess)
            {
                // Each matching element comes back as its own list entry.
                resultToReturn = ExtractEntitiesFromXml(response, entityName, out entitiesData);                
            }

            return resultToReturn;
        }

        public MethodResult UpdateEntity(string entityName, Dictionary<string, string> parameters)
        {
            string response = string.Empty;

            return ExecuteRequest(entityName, Actions.Update, parameters, out response);
        }

        public MethodResult DeleteEntity(string entityName, Dictionary<string, string> parameters)
        {
            string response = string.Empty;

            return ExecuteRequest(entityName, Actions.Delete, parameters, out response);
        }
        #endregion IRepositories
        #endregion Public methods

        #endregion Methods
    }
}
