/*
 * Holds the gamification API configuration read from XML. A root element named Configuration wraps
 * one ApiSettings element, whose child elements carry the API base URL and the training game and
 * task identifiers. XmlSerializer builds the objects through the parameterless constructors and
 * public setters. The constructor that takes arguments instead falls back to the DEFAULT_
 * constants for each null or empty value.
 */
using System;
using System.Xml.Serialization;

using Mirora.R3D.Common;
using Mirora.R3D.Common.Serialization;

namespace Mirora.R3D.GamificationManager.Configuration
{
    [Serializable]
    [XmlRootAttribute("Configuration")]
    public class Settings
    {
        [Serializable]
        public class ApiSettings
        {
            /// <summary>
            /// These are fallback values used only by the argument-taking constructor.
            /// Deserialization and the parameterless constructor never apply them.
            /// </summary>
            [XmlIgnore]
            public const string DEFAULT_API_BASE_URL = "http://203.0.113.10:8027/api";

            [XmlIgnore]
            public const string DEFAULT_TRAINING_GAMEID = "8";

            [XmlIgnore]
            public const string DEFAULT_TRAINING_GAMETITLE = "training";

            [XmlIgnore]
            public const string DEFAULT_HELP_HIMSELF_TASKID = "helphimself";

            [XmlIgnore]
            public const string DEFAULT_COMPLETE_HIMSELF_TASKID = "completehimself";

            /// <summary>
            /// These are backing fields for the properties below. They start as null and stay null
            /// for any element missing from the XML.
            /// </summary>
            private string _apiBaseUrl;
            private string _trainingGameId;
            private string _trainingGameTitle;
            private string _trainingHelpHimselfTaskId;
            private string _trainingCompleteHimselfTaskId;
            

            [XmlElement("apiBaseUrl")]
            public string ApiBaseUrl
            {
                get { return _apiBaseUrl; }
                set { _apiBaseUrl = value; }
            }
            
            [XmlElement("trainingGameId")]
            public string TrainingGameId
            {
                get { return _trainingGameId; }
                set { _trainingGameId = value; }
            }

            [XmlElement("trainingGameTitle")]
            public string TrainingGameTitle
            {
                get { return _trainingGameTitle; }
                set { _trainingGameTitle = value; }
            }

            [XmlElement("trainingHelpHimselfTaskId")]
            public string TrainingHelpHimselfTaskId
            {
                get { return _trainingHelpHimselfTaskId; }
                set { _trainingHelpHimselfTaskId = value; }
            }

            [XmlElement("trainingCompleteHimselfTaskId")]
            public string TrainingCompleteHimselfTaskId
            {
                get { return _trainingCompleteHimselfTaskId; }
                set { _trainingCompleteHimselfTaskId = value; }
            }

            public ApiSettings() { }
            /// <summary>
            /// Each argument that is null or empty is replaced by its constant. For example,
            /// passing "" as trainingGameId stores "8", while passing "12" stores "12".
            /// </summary>
            public ApiSettings(string apiBaseUrl, string trainingGameId, string trainingGameTitle, string trainingHelpHimselfTaskId, string trainingCompleteHimselfTaskId)
            {
                _apiBaseUrl = string.IsNullOrEmpty(apiBaseUrl) ? DEFAULT_API_BASE_URL : apiBaseUrl;
                _trainingGameId = string.IsNullOrEmpty(trainingGameId) ? DEFAULT_TRAINING_GAMEID : trainingGameId;
                _trainingGameTitle = string.IsNullOrEmpty(trainingGameTitle) ? DEFAULT_TRAINING_GAMETITLE : trainingGameTitle;
                _trainingHelpHimselfTaskId = string.IsNullOrEmpty(trainingHelpHimselfTaskId) ? DEFAULT_HELP_HIMSELF_TASKID : trainingHelpHimselfTaskId;
                _trainingCompleteHimselfTaskId = string.IsNullOrEmpty(trainingCompleteHimselfTaskId) ? DEFAULT_COMPLETE_HIMSELF_TASKID : trainingCompleteHimselfTaskId;
            }

            /// <summary>
            /// This is declared inside ApiSettings yet returns the outer Settings. The input must
            /// therefore be a whole document with the Configuration root, not a bare ApiSettings
            /// element.
            /// </summary>
            public static Settings DeserializeSettings(string xml)
            {
                return (XmlSerializer<Settings>.Deserialize(xml));
            }
        }

        /// <summary>
        /// This public field is serialized as the ApiSettings child element and is null when that
        /// element is absent from the XML.
        /// </summary>
        [XmlElement("ApiSettings")]
        public ApiSettings apiSettings;

        public Settings() { }
    }
}
