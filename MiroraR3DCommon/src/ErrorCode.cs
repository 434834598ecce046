/*
 * Numbers every error code. Each region starts at an explicit hex value, and each member without
 * one is one more than the member before it, so codes stay grouped by hundreds. The main runs are
 * 100–105, 200–201, 301–302, 400–409, 500–509, 601–608, 701–706, 801–809 and 901–904.
 */
namespace Mirora.R3D.Common {
    public enum ErrorCode {
        #region Common Errors
        //Generic Success
        SUCCESS = 0x00,
        //Generic Exception
        EXCEPTION = 0x29A,
        /// <summary>
        /// 0x64 is 100, so INIT_FAILED is 101 and FILE_NOT_FOUND is 105.
        /// </summary>
        INVALID_PARAMETER = 0x64,
        INIT_FAILED,
        PLUGIN_UNINITIALIZED,
        PLUGIN_ALREADY_INITIALIZED,
        INVALID_PATH,
        FILE_NOT_FOUND,
        #endregion
        #region URL, WebService and Upload Errors
        INVALID_URL = 0xC8, 
        INVALID_POST_DATA,        
        /// <summary>
        /// 0x3E7 is 999, set apart from the 200 run that the URL codes start.
        /// </summary>
        WEB_EXCEPTION = 0x3E7,
        #endregion
        #region LinkSmart Errors
        /// <summary>
        /// 0x12D is 301, so CREATE_REST_CLIENT_FAILED is 302. The run then restarts at 0x190 (400),
        /// which makes INVALID_TYPE 409.
        /// </summary>
        UNINITIALIZED = 0x12D,
        CREATE_REST_CLIENT_FAILED,
        LINKSMART_CLIENT_FAILED = 0x190,
        GET_VALUE_FAILED,
        SUBSCRIPTION_FAILED,
        INVALID_DEVICE_PROTOCOLS,
        SET_VALUE_FAILED,
        UNSUSCRIBE_FAILED,
        DATA_PROVIDER_PARSING_ERROR,
        DATA_PROVIDER_NOT_FOUND,
        DATA_PROVIDER_ALREADY_PRESENT,
        INVALID_TYPE,
        #endregion
        #region MongoDb Errors
        ENTITY_NOT_FOUND = 0x1F4,
        METHOD_NOT_FOUND,
        CIDEM_REQUEST_FAILED,
        MISSING_PARAMETER,
        BAD_XML,
        CLIENT_CREATION_FAILED,
        SCORE_NOT_FOUND,
        PLAYER_SCORE_PARSE_ERROR,
        SCORE_RESPONSE_NULL,
        CREATE_SETTINGS_ERROR,
        #endregion
        #region Tracer Errors        
        //SESSION
        SESSION_OPEN = 0x259,
        SESSION_CLOSED,
        OPEN_NODES_MISMATCH,
        NODE_NOT_FOUND,
        PARENT_NODE_NOT_FOUND,
        XMLDOC_MALFORMED,
        OPEN_ATTRIBUTE_NOT_FOUND,
        NODE_CLOSED,

        // MANAGER
        MAIN_ERROR_INIT_FAILED = 0x2BD,
        MAIN_AUDIT_INIT_FAILED,
        MAIN_ERROR_DISPOSE_FAILED,
        MAIN_AUDIT_DISPOSE_FAILED,
        CUSTOM_TRACER_DISPOSE_FAILED,

        /// <summary>
        /// This member has no explicit value, so it continues the manager run: 701 plus five gives
        /// 706.
        /// </summary>
        TRACE_NODE_EMPTY,
        #endregion

        #region MQTT Errors
        CONNECTION_MQTT_FAILED = 0x321,
        CANT_SUBSCRIBE_ANNOUNCEMENT,
        CANT_SUBSCRIBE_MESSAGE,
        CLIENT_ALREADY_CONNECTED,
        CLIENT_DICONNECTED,
        DISCONNECT_MQTT_FAILED,
        CANT_UNSUBSCRIBE_ANNOUNCEMENT,
        CANT_UNSUBSCRIBE_MESSAGE,
        CONTACT_NOT_FOUND,
        #endregion

        #region Player Manager Errors
        //Starter
        DEVICE_MANAGER_NULL = 0x385, 
        ALREADY_STARTED, 
        ALREADY_STOPPED, 
        PROVIDER_ID_PARAM_MISSING, 
        #endregion
    }
}
