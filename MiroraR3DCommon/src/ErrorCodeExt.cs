/*
 * Maps each ErrorCode to a fixed English text. The static constructor fills one dictionary, and
 * the ToDescriptionString extension looks a code up in it, so callers write
 * code.ToDescriptionString() to get text for a result. The table is built before the first call
 * reaches it. Nothing in this class writes to it again, so every later call only reads it.
 */
using System;
using System.Collections.Generic;

namespace Mirora.R3D.Common
{
    /// <summary>
    /// Extension methods that give readable text for ErrorCode values.
    /// </summary>
    public static class ErrorCodeExt
    {
        /// <summary>
        /// Filled once by the static constructor and read by ToDescriptionString.
        /// </summary>
        private static Dictionary<ErrorCode, string> _errorCodeDescription;

        #region Constructor
        /// <summary>
        /// Runs once, before the first use of this class. Dictionary.Add throws on a repeated key,
        /// and an exception here leaves the whole class unusable for the process, so each code may
        /// be listed only once.
        /// </summary>
        static ErrorCodeExt()
        {
            // The dictionary compares enum keys by their underlying value. If two ErrorCode
            // members shared one number, they would count as a repeated key and make the later Add
            // throw.
            _errorCodeDescription = new Dictionary<ErrorCode, string>();
            // Keys are enum members. Adding a member to ErrorCode does not add an entry here.
            _errorCodeDescription.Add(ErrorCode.SUCCESS, "Success");
            // The first entries cover general failures: exceptions, parameters, plug-in state,
            // paths, URLs and web calls.
            _errorCodeDescription.Add(ErrorCode.EXCEPTION, "Exception");
            _errorCodeDescription.Add(ErrorCode.INVALID_PARAMETER, "Invalid parameter");
            _errorCodeDescription.Add(ErrorCode.INIT_FAILED, "Initialization failed");
            // This entry and the next form a pair of texts for calls made in the wrong order,
            // before or after initialization.
            _errorCodeDescription.Add(ErrorCode.PLUGIN_UNINITIALIZED, "Plugin not initialized");
            _errorCodeDescription.Add(ErrorCode.PLUGIN_ALREADY_INITIALIZED, "Plugin already initialized");
            _errorCodeDescription.Add(ErrorCode.INVALID_PATH, "Invalid path");
            _errorCodeDescription.Add(ErrorCode.FILE_NOT_FOUND, "File not found");
            _errorCodeDescription.Add(ErrorCode.INVALID_URL, "Invalid Url");
            _errorCodeDescription.Add(ErrorCode.INVALID_POST_DATA, "Invalid post data");
            _errorCodeDescription.Add(ErrorCode.WEB_EXCEPTION, "Web exception");
            // From here the texts speak of clients, getting and setting values, subscriptions and
            // data providers.
            _errorCodeDescription.Add(ErrorCode.UNINITIALIZED, "Not initialized");
            _errorCodeDescription.Add(ErrorCode.CREATE_REST_CLIENT_FAILED, "Rest Client instantiating failed");
            _errorCodeDescription.Add(ErrorCode.LINKSMART_CLIENT_FAILED, "Linksmart Client instantiating failed");
            _errorCodeDescription.Add(ErrorCode.GET_VALUE_FAILED, "Retrieving value failed");
            _errorCodeDescription.Add(ErrorCode.SUBSCRIPTION_FAILED, "Subscription failed");
            _errorCodeDescription.Add(ErrorCode.INVALID_DEVICE_PROTOCOLS, "Invalid device protocols");
            _errorCodeDescription.Add(ErrorCode.SET_VALUE_FAILED, "Setting value failed");
            _errorCodeDescription.Add(ErrorCode.UNSUSCRIBE_FAILED, "Unsubscription failed");
            _errorCodeDescription.Add(ErrorCode.DATA_PROVIDER_PARSING_ERROR, "Data provider failed on parsing");
            _errorCodeDescription.Add(ErrorCode.DATA_PROVIDER_NOT_FOUND, "Data provider not found");
            _errorCodeDescription.Add(ErrorCode.DATA_PROVIDER_ALREADY_PRESENT, "Data provider already present");
            _errorCodeDescription.Add(ErrorCode.INVALID_TYPE, "Invalid type");
            _errorCodeDescription.Add(ErrorCode.ENTITY_NOT_FOUND, "Entity not found");
            _errorCodeDescription.Add(ErrorCode.METHOD_NOT_FOUND, "Method not found");
            _errorCodeDescription.Add(ErrorCode.CIDEM_REQUEST_FAILED, "Cidem request failed");
            _errorCodeDescription.Add(ErrorCode.MISSING_PARAMETER, "Missing parameter");
            // BAD_XML here and XMLDOC_MALFORMED further down are separate keys with near-identical
            // texts. Only the keys must be unique, so repeated wording is allowed.
            _errorCodeDescription.Add(ErrorCode.BAD_XML, "Xml not well formed");
            _errorCodeDescription.Add(ErrorCode.CLIENT_CREATION_FAILED, "Client instantiating failed");
            _errorCodeDescription.Add(ErrorCode.SCORE_NOT_FOUND, "Score not found");
            _errorCodeDescription.Add(ErrorCode.PLAYER_SCORE_PARSE_ERROR, "Parsing play score failed");
            _errorCodeDescription.Add(ErrorCode.SCORE_RESPONSE_NULL, "Score response is null");
            _errorCodeDescription.Add(ErrorCode.CREATE_SETTINGS_ERROR, "Create setting error");
            // The session and node entries describe a trace document: one open session, nodes that
            // must be found, opened and closed in step, and the XML that holds them.
            _errorCodeDescription.Add(ErrorCode.SESSION_OPEN, "There is already an open session");
            _errorCodeDescription.Add(ErrorCode.SESSION_CLOSED, "Session is closed");
            _errorCodeDescription.Add(ErrorCode.OPEN_NODES_MISMATCH, "Too many open nodes");
            _errorCodeDescription.Add(ErrorCode.NODE_NOT_FOUND, "Trace node not found");
            _errorCodeDescription.Add(ErrorCode.PARENT_NODE_NOT_FOUND, "Parent node not found");
            _errorCodeDescription.Add(ErrorCode.XMLDOC_MALFORMED, "The XML document is not well formed");
            _errorCodeDescription.Add(ErrorCode.OPEN_ATTRIBUTE_NOT_FOUND, "Open attribute not found");
            _errorCodeDescription.Add(ErrorCode.NODE_CLOSED, "Node is closed");
            _errorCodeDescription.Add(ErrorCode.MAIN_ERROR_INIT_FAILED, "MainError initialization failed");
            _errorCodeDescription.Add(ErrorCode.MAIN_AUDIT_INIT_FAILED, "MainAudit initialization failed");
            _errorCodeDescription.Add(ErrorCode.MAIN_ERROR_DISPOSE_FAILED, "MainError dispose failed");
            _errorCodeDescription.Add(ErrorCode.MAIN_AUDIT_DISPOSE_FAILED, "MainAudit dispose failed");
            _errorCodeDescription.Add(ErrorCode.CUSTOM_TRACER_DISPOSE_FAILED, "CustomTracer dispose failed");
            _errorCodeDescription.Add(ErrorCode.TRACE_NODE_EMPTY, "Trace document is empty");
            // The remaining entries are about the MQTT connection, its announcement and message
            // topics, contacts, the device manager and starting or stopping detection.
            _errorCodeDescription.Add(ErrorCode.CONNECTION_MQTT_FAILED, "Connection to MQTT server failed");
            _errorCodeDescription.Add(ErrorCode.CANT_SUBSCRIBE_ANNOUNCEMENT, "Subscription to Announcement topic failed");
            _errorCodeDescription.Add(ErrorCode.CANT_SUBSCRIBE_MESSAGE, "Subscription to Message topic failed");
            _errorCodeDescription.Add(ErrorCode.CLIENT_ALREADY_CONNECTED, "Client is already connected to MQTT server");
            _errorCodeDescription.Add(ErrorCode.CLIENT_DICONNECTED, "Client is not connected to MQTT server");
            _errorCodeDescription.Add(ErrorCode.DISCONNECT_MQTT_FAILED, "Disconnect from MQTT server failed");
            _errorCodeDescription.Add(ErrorCode.CANT_UNSUBSCRIBE_ANNOUNCEMENT, "Unsubscription to Announcement topic failed");
            _errorCodeDescription.Add(ErrorCode.CANT_UNSUBSCRIBE_MESSAGE, "Unsubscription to Message topic failed");
            _errorCodeDescription.Add(ErrorCode.CONTACT_NOT_FOUND, "Contact not found");
            _errorCodeDescription.Add(ErrorCode.DEVICE_MANAGER_NULL, "IDevices instance is null");
            _errorCodeDescription.Add(ErrorCode.ALREADY_STARTED, "Detection is already started");
            _errorCodeDescription.Add(ErrorCode.ALREADY_STOPPED, "Detection is already stopped");
            _errorCodeDescription.Add(ErrorCode.PROVIDER_ID_PARAM_MISSING, "GestureRecognitionLinksmartId parameter is missing");
        }
        #endregion Constructor

        /// <summary>
        /// Reads the description table above. A code without an entry gives an empty string.
        /// </summary>
        public static string ToDescriptionString(this ErrorCode errorCode)
        {
            // When TryGetValue finds no entry it sets this to null, and the ternary below never
            // returns that null.
            string description;
            // For example, ErrorCode.BAD_XML returns "Xml not well formed". A value with no entry,
            // such as an unlisted integer cast to ErrorCode, returns String.Empty instead of
            // throwing, so callers cannot tell a missing entry from an empty description.
            return _errorCodeDescription.TryGetValue(errorCode, out description) ? description : String.Empty;
        }
    }
}
