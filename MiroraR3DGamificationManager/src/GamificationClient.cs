/*
 * Sends gamification events and score queries to a REST API and wraps every outcome in a
 * MethodResult with a numeric code and text. Initialize parses XML settings, while Init builds
 * settings from a bare URL; either one creates the JsonClient and fills _settings, and one of them
 * must run before the public calls. Each public method checks its user id, then a private helper
 * builds the endpoint URL from the stored base URL and posts it through the JsonClient with no
 * body. Exceptions raised on the way come back as EXCEPTION results holding the exception text
 * rather than reaching the caller.
 */
using System;

using Mirora.R3D.Protocols.Web.Rest.Json;
using Mirora.R3D.Common;
using Newtonsoft.Json;


namespace Mirora.R3D.GamificationManager
{
    public class GamificationClient
    {

        #region attributes
        /// <summary>
        /// Each call to Initialize or Init creates this anew. The notify methods test it for null
        /// before posting.
        /// </summary>
        private JsonClient _client;
        /// <summary>
        /// All public calls share this and read only apiSettings.ApiBaseUrl from it. Every
        /// Initialize or Init call replaces it, and a failed parse in Initialize sets it to null.
        /// </summary>
        private Configuration.Settings _settings;

        #endregion attributes
        /// <summary>
        /// Returns the transport's ReturnCode unchanged. The response body written into apiResult
        /// is never read.
        /// </summary>
        private int postNotifyUserAction(string apiUrl, string userGameId, string gameTitle, string actionTitle)
        {
            // Placeholders are out of order on purpose: {2} is gameTitle and {3} is actionTitle,
            // so the query lists actionTitle before gameTitle. The titles are escaped, so a title
            // with '&' or spaces stays one value.
            string apiCompleteUrl = String.Format("{0}/jsonws/gamification-portlet.gamification/notify-user-action?userGameId={1}&actionTitle={3}&gameTitle={2}", apiUrl, userGameId, Uri.EscapeDataString(gameTitle), Uri.EscapeDataString(actionTitle));
            string apiResult = string.Empty;
            return _client.ExecutePostGamificationRequest(apiCompleteUrl, null, ref apiResult).ReturnCode;
        }

        /// <summary>
        /// The ids are integers, so they go into the query without escaping. As in
        /// postNotifyUserAction, the reply body is ignored.
        /// </summary>
        private int postNotifyUserActionById(string apiUrl, string userGameId, int gameId, int actionId)
        {
            string apiCompleteUrl = String.Format("{0}/jsonws/gamification-portlet.gamification/notify-user-action-by-id?userGameId={1}&actionId={3}&gameId={2}", apiUrl, userGameId, gameId, actionId);
            string apiResult = string.Empty;
            return _client.ExecutePostGamificationRequest(apiCompleteUrl, null, ref apiResult).ReturnCode;
        }

        /// <summary>
        /// Returns a local ErrorCode when the request succeeds and the request's own ReturnCode
        /// when it fails. score keeps -1 unless a body was parsed.
        /// </summary>
        private int postGetUserScore(string apiUrl, string userId, string gameId, out int score)
        {
            score = -1;
            string apiCompleteUrl = String.Format("{0}/jsonws/gamification-portlet.gamification/get-user-score?userGameId={1}&gameId={2}", apiUrl, userId, gameId);
            string apiResult = string.Empty;
            MethodResult requestResult;
            // Assigning requestResult inside the condition keeps the failed result available for the return
            // below.
            if ((requestResult = _client.ExecutePostGamificationRequest(apiCompleteUrl, null, ref apiResult)).IsSuccess)
            {
                // A successful request with an empty body is reported as SCORE_NOT_FOUND, not
                // passed through as the request's code.
                if (!string.IsNullOrEmpty(apiResult))
                {
                    // A body without "attributes" deserializes with a null attributes, and the
                    // next line then throws; GetUserScore turns that into EXCEPTION.
                    Entities.PlayerScore.RootObject playerScore = JsonConvert.DeserializeObject<Entities.PlayerScore.RootObject>(apiResult);
                    // For a body such as {"id":3,"attributes":{"score":120},"type":"x"}, score
                    // becomes 120 and the method returns SUCCESS.
                    score = playerScore.attributes.score;
                    return (int)ErrorCode.SUCCESS;
                }
                else return (int)ErrorCode.SCORE_NOT_FOUND;
            }
            return requestResult.ReturnCode;
        }

        #region public interfaces
        /// <summary>
        /// Carica le impostazioni di configurazione dalla stringa xml passata come parametro e setta
        /// </summary>
        public MethodResult Initialize(string xmlConfig)
        {
            // A constructor never yields null, so this test always passes and
            // CLIENT_CREATION_FAILED is never returned.
            if ((_client = new JsonClient()) != null)
            {
                try
                {
                    // A null or empty string gives INVALID_PARAMETER, and _settings keeps whatever
                    // an earlier call left in it.
                    if (!string.IsNullOrEmpty(xmlConfig))
                    {
                        try
                        {
                            // Parse exceptions are swallowed here; a failed parse is reported only
                            // through _settings being null below.
                            _settings = Configuration.Settings.ApiSettings.DeserializeSettings(xmlConfig);
                        }
                        catch (Exception ex) { _settings = null; }

                        // After a failed parse _settings is null, so later score or notify calls
                        // end in EXCEPTION until a good configuration is loaded.
                        if (_settings == null)
                            return new MethodResult((int)ErrorCode.CREATE_SETTINGS_ERROR, ErrorCode.CREATE_SETTINGS_ERROR.ToDescriptionString());
                        else return new MethodResult((int) ErrorCode.SUCCESS, ErrorCode.SUCCESS.ToDescriptionString());
                    }
                    else return new MethodResult((int) ErrorCode.INVALID_PARAMETER, ErrorCode.INVALID_PARAMETER.ToDescriptionString());
                }
                catch (Exception ex)
                {
                    return new MethodResult((int)ErrorCode.EXCEPTION, ex.ToString());
                }
            }
            else return new MethodResult((int) ErrorCode.CLIENT_CREATION_FAILED, ErrorCode.CLIENT_CREATION_FAILED.ToDescriptionString());
        }

        /// <summary>
        /// Sets up the client from just a base URL, without XML. The training ids and title stay
        /// null because the parameterless ApiSettings constructor applies no defaults.
        /// </summary>
        public MethodResult Init(string apiURL)
        {
            if ((_client = new JsonClient()) != null)
            {
                try
                {
                    // An empty URL returns INVALID_PARAMETER without touching _settings.
                    if (!string.IsNullOrEmpty(apiURL))
                    {
                        try
                        {
                            _settings = new Configuration.Settings();
                            _settings.apiSettings = new Configuration.Settings.ApiSettings();
                            _settings.apiSettings.ApiBaseUrl = apiURL;
                        }
                        catch (Exception ex) { }

                        if (_settings == null)
                            return new MethodResult((int)ErrorCode.CREATE_SETTINGS_ERROR, ErrorCode.CREATE_SETTINGS_ERROR.ToDescriptionString());
                        else return new MethodResult((int)ErrorCode.SUCCESS, ErrorCode.SUCCESS.ToDescriptionString());
                    }
                    else return new MethodResult((int)ErrorCode.INVALID_PARAMETER, ErrorCode.INVALID_PARAMETER.ToDescriptionString());
                }
                catch (Exception ex)
                {
                    return new MethodResult((int)ErrorCode.EXCEPTION, ex.ToString());
                }
            }
            else return new MethodResult((int)ErrorCode.CLIENT_CREATION_FAILED, ErrorCode.CLIENT_CREATION_FAILED.ToDescriptionString());
        }



        /// <summary>
        /// Call Initialize or Init first: otherwise _settings is null and the access below throws,
        /// which is returned as EXCEPTION.
        /// </summary>
        public MethodResult GetUserScore(string userId, string currentGameId, out int playerScore)
        {
            // Preset so the caller's out value is -1 on every early return, including
            // MISSING_PARAMETER and EXCEPTION.
            playerScore = -1;

            try
            {
                if (!string.IsNullOrEmpty(userId))
                {
                    // currentGameId is not checked. A null id is formatted as an empty gameId
                    // value in the query.
                    int backendErrorCode = this.postGetUserScore(_settings.apiSettings.ApiBaseUrl, userId, currentGameId, out playerScore);
                    // The int is cast back to ErrorCode only to look up its description text.
                    return new MethodResult(backendErrorCode, ErrorCodeExt.ToDescriptionString((ErrorCode)backendErrorCode));
                }
                else return new MethodResult((int)ErrorCode.MISSING_PARAMETER, ErrorCode.MISSING_PARAMETER.ToDescriptionString());
            }
            catch (Exception ex)
            {
                return new MethodResult((int)ErrorCode.EXCEPTION, ex.ToString());
            }
        }

        /// <summary>
        /// Posts a named action for a named game. The titles are passed through unchecked, and a
        /// null title ends in EXCEPTION because Uri.EscapeDataString throws on null.
        /// </summary>
        public MethodResult NotifyUserAction(string userId, string currentGameTitle, string currentActionTitle)
        {
            try
            {
                if (!string.IsNullOrEmpty(userId))
                {
                    // Checks the client but not _settings, so an uninitialized client fails with
                    // EXCEPTION, not PLUGIN_UNINITIALIZED.
                    if (_client != null)
                    {
                        int backendErrorCode = this.postNotifyUserAction(_settings.apiSettings.ApiBaseUrl, userId, currentGameTitle, currentActionTitle);
                        return new MethodResult(backendErrorCode, ErrorCodeExt.ToDescriptionString((ErrorCode)backendErrorCode));
                    }
                    else return new MethodResult((int)ErrorCode.PLUGIN_UNINITIALIZED, ErrorCode.PLUGIN_UNINITIALIZED.ToDescriptionString());
                }
                else return new MethodResult((int)ErrorCode.MISSING_PARAMETER, ErrorCode.MISSING_PARAMETER.ToDescriptionString());
            }
            catch (Exception ex)
            {
                return new MethodResult((int)ErrorCode.EXCEPTION, ex.ToString());
            }
        }

        /// <summary>
        /// Follows the same flow as NotifyUserAction but uses numeric ids, so no title escaping is
        /// involved.
        /// </summary>
        public MethodResult NotifyUserActionById(string userId, int currentGameId, int currentActionId)
        {
            try
            {
                if (!string.IsNullOrEmpty(userId))
                {
                    if (_client != null)
                    {
                        int backendErrorCode = this.postNotifyUserActionById(_settings.apiSettings.ApiBaseUrl, userId, currentGameId, currentActionId);
                        return new MethodResult(backendErrorCode, ErrorCodeExt.ToDescriptionString((ErrorCode)backendErrorCode));
                    }
                    else return new MethodResult((int)ErrorCode.PLUGIN_UNINITIALIZED, ErrorCode.PLUGIN_UNINITIALIZED.ToDescriptionString());
                }
                else return new MethodResult((int)ErrorCode.MISSING_PARAMETER, ErrorCode.MISSING_PARAMETER.ToDescriptionString());
            }
            catch (Exception ex)
            {
                return new MethodResult((int)ErrorCode.EXCEPTION, ex.ToString());
            }
        }
        #endregion public interfaces
    }

}
