/*
 * Turns an entity name and an action into an HTTP call against the configured repository service
 * and returns the raw response text. Initialize deserializes the configuration into _config, and
 * every later request reads it. ExecuteRequest finds the entity and picks the verb. For GET it
 * fills the {name} placeholders in the method URL from the parameter dictionary; for POST and PUT
 * it sends the parameters as a form-encoded body. Parameter values that parse as XML are first
 * rewritten onto one line. A failed call is audited through the trace manager and raised as
 * InvalidRequestException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Mirora.R3D.Protocols.Web;
using Mirora.R3D.RepositoryManager.Exceptions;
using Mirora.R3D.TraceManagement;

namespace Mirora.R3D.RepositoryManager.Cidem
{
    public class CidemClient : WebClient
    {
        #region Properties

        /// <summary>
        /// Set by Initialize and read without a null check on every request path, so Initialize has
        /// to run first; a later Initialize replaces it.
        /// </summary>
        private Configuration _config;

        #endregion Properties

        #region Methods

        #region Private methods

        /// <summary>
        /// Replaces every occurrence of {paramName} in the URL template, so "/items/{id}" with id 7
        /// becomes "/items/7"; a template without that placeholder comes back unchanged.
        /// </summary>
        private string PlaceParameterValue(string request, string paramValue, string paramName)
        {
            return request.Replace("{" + paramName + "}", paramValue);
        }

        /// <summary>
        /// Parses the value as XML and writes it back with no declaration and no indentation, so an
        /// indented &lt;a&gt; element holding &lt;b&gt;1&lt;/b&gt; comes back as
        /// "&lt;a&gt;&lt;b&gt;1&lt;/b&gt;&lt;/a&gt;" and fits into one URL or form value. Text that
        /// fails to parse, such as "abc", is returned as it was.
        /// </summary>
        private string LinearizeXml(string xml)
        {
            try
            {
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.LoadXml(xml);

                XmlWriterSettings settings = new XmlWriterSettings()
                {
                    OmitXmlDeclaration = true,
                    Indent = false
                };

                using (StringWriter sWriter = new StringWriter())
                {
                    using (XmlWriter writer = XmlWriter.Create(sWriter, settings))
                    {
                        xmlDocument.WriteTo(writer);
                        writer.Flush();

                        return sWriter.GetStringBuilder().ToString();
                    }
                }
            }
            catch (XmlException)
            {
                // it's no xml, propabilty it's a normal text
                return xml;
            }
            catch (Exception)
            {
                // something is wrong witch the xml
                return xml;
            }
        }

        /// <summary>
        /// Builds the full GET address. For each parameter the method declares, the matching
        /// dictionary value is linearized, percent-escaped and substituted into the method URL, and
        /// then the base URL is put in front. Dictionary entries the method does not declare are
        /// ignored.
        /// </summary>
        private string ParseParameters(Method cidemMethod, Dictionary<string, string> parameters)
        {
            string request = cidemMethod.Url;
            foreach (var requestedParam in cidemMethod.ParametersList)
            {
                string paramValue = string.Empty;

                try
                {
                    // Single throws InvalidOperationException when the key is absent, which sends
                    // control to the missing-parameter handling below.
                    paramValue = parameters.Single(p => p.Key == requestedParam.Name).Value;
                    paramValue = LinearizeXml(paramValue);
                    if (paramValue != null)
                    {
                        // Percent-encodes reserved characters, so "a b&c" becomes "a%20b%26c" and
                        // cannot break the query string.
                        paramValue = Uri.EscapeDataString(paramValue);
                    }
                }
                catch (InvalidOperationException ex)
                {
                    // If the parameter isn't optional and there isn't a default value, throws the exception
                    if (!requestedParam.IsOptional)
                    {
                        // A missing required parameter falls back to its configured default. A
                        // missing optional one leaves paramValue empty, so its placeholder is
                        // replaced by nothing.
                        if (string.IsNullOrEmpty(requestedParam.DefaultValue))
                        {
                            throw new ParameterNotProvidedException(requestedParam.Name, ex);
                        }

                        // The default is substituted as configured, without the XML and escaping
                        // steps that supplied values go through.
                        paramValue = requestedParam.DefaultValue;
                    }
                }

                request = PlaceParameterValue(request, paramValue, requestedParam.Name);                
            }

            // BaseUrl and the filled template are joined with no separator, so one of them must
            // carry the slash.
            return string.Format("{0}{1}", _config.iRepositories.BaseUrl, request);
        }

        /// <summary>
        /// Builds an application/x-www-form-urlencoded body of name=value pairs joined by '&amp;',
        /// one pair per declared parameter in declaration order. Supplied values are linearized and
        /// URL-encoded, so "a b" is sent as "a+b".
        /// </summary>
        private string BuildPostData(Method cidemMethod, Dictionary<string, string> parameters)
        {
            string request = string.Empty;

            foreach (var requestedParam in cidemMethod.ParametersList)
            {
                string paramValue = string.Empty;

                try
                {
                    paramValue = parameters.Single(p => p.Key == requestedParam.Name).Value;
                    paramValue = System.Net.WebUtility.UrlEncode(LinearizeXml(paramValue));
                }
                catch (InvalidOperationException ex)
                {
                    // If the parameter isn't optional and there isn't a default value, throws the exception
                    if (!requestedParam.IsOptional)
                    {
                        if (string.IsNullOrEmpty(requestedParam.DefaultValue))
                        {
                            throw new ParameterNotProvidedException(requestedParam.Name, ex);
                        }

                        // As in ParseParameters, the default goes in unencoded. A missing optional
                        // parameter still appears, as "name=".
                        paramValue = requestedParam.DefaultValue;
                    }
                }

                request += string.Format("{0}={1}&", requestedParam.Name, paramValue);                
            }

            // Only the trailing separator is dropped: parameters a=1 and b=2 give "a=1&b=2", and a
            // method with no parameters gives an empty body.
            return request.TrimEnd('&');
        }

        /// <summary>
        /// Picks the GET method by the names of the supplied parameters, checks that it has a URL,
        /// and hands it to ParseParameters for the final address.
        /// </summary>
        private string BuildRequest(Entity entity, Actions operation, Dictionary<string, string> parameters)
        {
            Method cidemMethod = null;

            // It tries to select a method which contains the parameters the iRepositories called
            if ((cidemMethod = _config.iRepositories.GetMethod(entity, operation, parameters.Select(param => param.Key).ToList())) == null)
            {
                // Raised when no method for this action has all of its declared parameters among
                // the supplied keys.
                throw new MethodNotFoundException(entity.Name, operation, null);
            }

            if (string.IsNullOrEmpty(cidemMethod.Url))
            {
                throw new InvalidEntityConfigurationException("URL cannot be null or empty", entity.Name);
            }

            return ParseParameters(cidemMethod, parameters);
        }

        /// <summary>
        /// Writes one externalData event with the call times, request, response and provider. It
        /// does nothing when no main audit is set or the event cannot be started.
        /// </summary>
        private void LogDataRequest(string entityName, string request, string returnedValue, DateTime start, DateTime stop)
        {
            string eventID = string.Empty;

            if (TraceManager.Instance.MainAudit == null) return;

            if (TraceManager.Instance.MainAudit.StartEvent("externalData", false, out eventID).IsSuccess)
            {
                TraceManager.Instance.MainAudit.TraceEventInfo(eventID, "start", start.ToString());
                TraceManager.Instance.MainAudit.TraceEventInfo(eventID, "request", request);
                TraceManager.Instance.MainAudit.TraceEventInfo(eventID, "response", returnedValue);
                TraceManager.Instance.MainAudit.TraceEventInfo(eventID, "dataProvider", "cidem;" + entityName);
                TraceManager.Instance.MainAudit.TraceEventInfo(eventID, "stop", stop.ToString());
                TraceManager.Instance.MainAudit.StopEvent(eventID);
            }
        }
        #endregion Private methods

        #region Public methods

        /// <summary>
        /// If deserialization throws, the exception reaches the caller before the assignment, so
        /// the previous configuration stays in place.
        /// </summary>
        public void Initialize(string configurationXml)
        {
            if (string.IsNullOrEmpty(configurationXml))
            {
                throw new ArgumentException("XML cannot be null or empty.", "configurationXml");
            }

            _config = Configuration.IRepositories.Deserialize(configurationXml);
        }

        /// <summary>
        /// Returns the raw response body from the entity's method for this action. A missing
        /// entity, method or parameter, or a failed call, ends in an exception.
        /// </summary>
        public string ExecuteRequest(string entityName, Actions operation, Dictionary<string, string> parameters)
        {
            string response = string.Empty;
            // Taken before validation, so the audited start time covers the whole call.
            DateTime startTime = DateTime.Now;

            if (string.IsNullOrEmpty(entityName))
            {
                throw new ArgumentException("Entity name cannot be null or empty.", entityName);
            }

            // GetEntity already throws EntityNotFoundException for an unknown or duplicated name,
            // so that exception is what an unknown entity produces.
            Entity requestedEntity = _config.iRepositories.GetEntity(entityName);
            if (requestedEntity == null)
            {
                throw new ArgumentException("Entity name cannot be found in configuration", entityName);
            }

            // The verb comes from the first method with this action. The GET branch then picks its
            // own method by parameter names, so with several methods per action the verb and the
            // URL may come from different entries.
            Method cidemMethod = requestedEntity.MethodList.FirstOrDefault(e => e.Action == operation);
            if (cidemMethod != null)
            {
                bool requestFailed = false;
                string request = string.Empty;
                string requestData = string.Empty;
                // The match is case-sensitive and covers only GET, POST and PUT. Any other verb
                // sends nothing, leaves requestFailed false and returns an empty response.
                switch (cidemMethod.HttpVerb)
                {
                    case "GET":
                        request = BuildRequest(requestedEntity, operation, parameters);
                        requestFailed = !GetRequest(request, "text/plain", ref response);

                        break;
                    case "POST":
                        // POST and PUT use the method URL as written, with no placeholder
                        // substitution, and carry the parameters in the body instead.
                        request = string.Concat(_config.iRepositories.BaseUrl, cidemMethod.Url);
                        requestData = BuildPostData(cidemMethod, parameters);
                        requestFailed = !PostRequest(request, "application/x-www-form-urlencoded", requestData, ref response);

                        break;
                    case "PUT":                        
                        request = string.Concat(_config.iRepositories.BaseUrl, cidemMethod.Url);
                        requestData = BuildPostData(cidemMethod, parameters);
                        requestFailed = !PutRequest(request, "application/x-www-form-urlencoded", requestData, ref response);
                        break;
                }

                // A failed request, read or write, is audited and raised.
                if (requestFailed)
                {
                    LogDataRequest(entityName, request, "error", startTime, DateTime.Now);
                    // The response text filled in by the failed call becomes the exception
                    // message.
                    throw new InvalidRequestException(response, entityName, operation);
                }
            }
            else
            {
                throw new MethodNotFoundException(entityName, operation, null);
            }

            return response;
        }

        #endregion Public methods

        #endregion Methods
    }
}
