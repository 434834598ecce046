/*
 * Runs a survey parsed from XML one question at a time and records the answers in the main audit
 * trace. Initialize parses the text, clones one hidden answer toggle from a template for each
 * answer, shows the first question and opens an audit event. Next and Previous walk a linked list
 * of questions, hiding the old question's toggles and showing the new one's. Each toggle change
 * writes a selected attribute back into the XML. Save traces every question with its selected and
 * correct answers and then closes the event, while Cancel only closes it. Both then destroy the
 * toggles, reset all state and hide the panel.
 */
using Mirora.R3D.Common;
using Mirora.R3D.TraceManagement;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SurveyWindow : MonoBehaviour
{
    #region Static Members

    /// <summary>
    /// Question and Answer elements are matched only in this namespace, so elements in any other
    /// namespace are ignored.
    /// </summary>
    private const string SURVEY_XML_NAMESPACE = "http://mirora.it/Suvey.xsd";
    private const string SURVEY_QUESTION_NAME = "Question";
    private const string SURVEY_ANSWER_NAME = "Answer";
    private const string SURVEY_TITLE_NAME = "SurveyTitle";
    private const string QUESTION_TEXT_NAME = "QuestionText";
    private const string ANSWER_TOGGLE_NAME = "AnswerToggle";
    private const string PREVIOUS_BUTTON_NAME = "PreviousButton";
    private const string NEXT_BUTTON_NAME = "NextButton";
    private const string SAVE_BUTTON_NAME = "SaveButton";
    private const string CANCEL_BUTTON_NAME = "CancelButton";

    /// <summary>
    /// Names of the audit event and of the info entries written under it.
    /// </summary>
    private const string AUDIT_SURVEY_NODE = "Survey";
    private const string AUDIT_SURVEY_START_NODE = "start";
    private const string AUDIT_SURVEY_QUESTION_NODE = "question";
    private const string AUDIT_SURVEY_USER_ANSWER_NODE = "answer";
    private const string AUDIT_SURVEY_CORRECT_ANSWER_NODE = "correctAnswer";
    private const string AUDIT_SURVEY_STOP_NODE = "stop";

    #endregion

    #region Serializable Members

    public Text _surveyTitleText;
    public Text _questionText;
    public Toggle _answerTemplateToggle;
    public Button _previousButton;
    public Button _nextButton;
    public Button _saveButton;
    public Button _cancelbutton;
    public GameObject _mainPanel;

    #endregion

    #region Private Members

    ToggleGroup _toggleGroup;
    /// <summary>
    /// Maps each question element that has child elements to its answer toggles, in document order.
    /// Questions missing from this map show no toggles.
    /// </summary>
    Dictionary<XElement, List<Toggle>> _answersToggle;

    string _survey;
    XDocument _surveyDoc;
    /// <summary>
    /// All Question elements in document order. _currentNode is the question on screen; it is null
    /// before Initialize and after teardown.
    /// </summary>
    LinkedList<XElement> _questions;
    LinkedListNode<XElement> _currentNode;

    string _tracerId;
    /// <summary>
    /// Set from StartEvent's success. When false, every trace write and the stop call are skipped.
    /// </summary>
    bool _tracerEnabled;
    private static SurveyWindow _instance;

    #endregion

    #region Events

    public event EventHandler HideEvent;

    #endregion

    #region Singleton

    /// <summary>
    /// Finds the first active SurveyWindow in the scene the first time it is needed and caches it.
    /// If none exists, it logs an error and returns null.
    /// </summary>
    public static SurveyWindow Instance()
    {
        if (!_instance)
        {
            _instance = FindObjectOfType(typeof(SurveyWindow)) as SurveyWindow;
            if (!_instance)
                Debug.LogError("There needs to be one active SurveyWindow script on a GameObject in your scene.");
        }

        return _instance;
    }

    #endregion

    #region Methods

    #region Unity

    // Use this for initialization
    void Start()
    {
        // Every MultipleChoice answer toggle, across all questions, shares the template's
        // ToggleGroup.
        _toggleGroup = _answerTemplateToggle.GetComponent<ToggleGroup>();

        _previousButton.onClick.AddListener(() => { Previous(); });
        _nextButton.onClick.AddListener(() => { Next(); });
        _saveButton.onClick.AddListener(() => { Save(); });
        _cancelbutton.onClick.AddListener(() => { Cancel(); });
    }

    // Update is called once per frame
    void Update()
    {

    }

    #endregion

    #region User

    public void Show()
    {
        _mainPanel.SetActive(true);
    }
    protected void OnHide()
    {
        _mainPanel.SetActive(false);
        // Subscribers receive null for both the sender and the event args.
        if (HideEvent != null)
            HideEvent(null, null);
    }

    #endregion

    #region Survey

    private void SetVisibility()
    {
        SetPreviousVisibility();
        SetNextVisibility();
        SetSaveVisibility();
    }

    private void SetPreviousVisibility()
    {
        _previousButton.gameObject.SetActive(_currentNode.Previous != null);
    }

    private void SetNextVisibility()
    {
        _nextButton.gameObject.SetActive(_currentNode.Next != null);
    }

    private void SetSaveVisibility()
    {
        // Save is shown only on the last question, the inverse of Next, so a one-question survey
        // shows only Save.
        _saveButton.gameObject.SetActive(_currentNode.Next == null);
    }

    public void Next()
    {
        if (_currentNode.Next != null)
        {
            _currentNode = _currentNode.Next;
            // After the move, the old question is the new Previous, and it is passed in so its
            // toggles get hidden.
            DisplaySurvey(_currentNode.Previous.Value);
        }

        SetVisibility();
    }

    public void Previous()
    {
        if (_currentNode.Previous != null)
        {
            _currentNode = _currentNode.Previous;
            DisplaySurvey(_currentNode.Next.Value);
        }

        SetVisibility();
    }

    public void Save()
    {
        foreach (XElement el in _questions)
        {
            // Each question produces three entries in order: its text, the selected answer texts
            // and the correct answer texts, with both answer lists joined by semicolons.
            TracerWrite(AUDIT_SURVEY_QUESTION_NODE, el.Attribute(XName.Get("text")).Value);

            List<string> selectedAnswers = new List<string>();
            List<string> correctAnswers = new List<string>();

            IEnumerable<XElement> answers = el.Descendants(XName.Get(SURVEY_ANSWER_NAME, SURVEY_XML_NAMESPACE));
            foreach (XElement answer in answers)
            {
                XAttribute selectAttr = answer.Attribute(XName.Get("selected"));
                XAttribute correctAttr = answer.Attribute(XName.Get("correct"));

                // Example: answer A selected, answer B correct and selected, and answer C neither
                // give answer "A;B" and correctAnswer "B". The comparison ignores case, so the
                // "True" written by OnAnswerClick matches.
                if (selectAttr != null && selectAttr.Value.ToLower() == "true")
                    selectedAnswers.Add(answer.Attribute(XName.Get("text")).Value);

                if (correctAttr != null && correctAttr.Value.ToLower() == "true")
                    correctAnswers.Add(answer.Attribute(XName.Get("text")).Value);
            }

            TracerWrite(AUDIT_SURVEY_USER_ANSWER_NODE, String.Join(";", selectedAnswers.ToArray()));
            TracerWrite(AUDIT_SURVEY_CORRECT_ANSWER_NODE, String.Join(";", correctAnswers.ToArray()));
        }

        // The stop must come before teardown, because DestroyAnswerObjects clears _tracerId.
        TracerStop();
        DestroyAnswerObjects();
    }

    private void Cancel()
    {
        TracerStop();
        DestroyAnswerObjects();
    }

    private void TracerStart()
    {
        // StartEvent fills _tracerId through its out parameter. If the start fails, all later
        // tracing for this survey is turned off.
        MethodResult result = TraceManager.Instance.MainAudit.StartEvent(AUDIT_SURVEY_NODE, false, out _tracerId);

        _tracerEnabled = result.IsSuccess;

        if (_tracerEnabled)
        {
            TraceManager.Instance.MainAudit.TraceEventInfo(_tracerId, AUDIT_SURVEY_START_NODE, DateTime.Now.ToString());
        }

    }

    private void TracerStop()
    {
        if (false == _tracerEnabled) return;

        TraceManager.Instance.MainAudit.TraceEventInfo(_tracerId, AUDIT_SURVEY_STOP_NODE, DateTime.Now.ToString());

        TraceManager.Instance.MainAudit.StopEvent(_tracerId);
    }

    private void TracerWrite(string name, string message)
    {
        if (false == _tracerEnabled) return;

        TraceManager.Instance.MainAudit.TraceEventInfo(_tracerId, name, message);
    }

    #endregion


    #region Panel

    public void Initialize(string survey)
    {
        // Empty text is rejected as well as null, both with ArgumentNullException.
        if (String.IsNullOrEmpty(survey))
            throw new ArgumentNullException("survey");

        _survey = survey;
        try
        {
            // The order matters: the toggles need the parsed questions, and the display needs both
            // the map and a current node. A survey with no questions leaves _currentNode null.
            ExtractXml();
            CreateAnswerObjects();
            DisplaySurvey(null);
            SetVisibility();

            // Only the template is hidden here; the clones get their active state from
            // DisplayAnswers.
            _answerTemplateToggle.gameObject.SetActive(false);

            TracerStart();
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }

    private void ExtractXml()
    {
        try
        {
            Debug.Log(_survey);
            _surveyDoc = XDocument.Parse(_survey);
            // Descendants also finds Question elements nested at any depth, not only direct
            // children of the root.
            _questions = new LinkedList<XElement>(_surveyDoc.Root.Descendants(XName.Get(SURVEY_QUESTION_NAME, SURVEY_XML_NAMESPACE)));
            _currentNode = _questions.First;
        }
        catch (Exception ex)
        {
            // Any failure during parsing comes out as an ArgumentException that wraps the original
            // error.
            throw new ArgumentException("Survey is not well formed", ex);
        }
    }

    private void CreateAnswerObjects()
    {
        _answersToggle = new Dictionary<XElement, List<Toggle>>();

        _surveyTitleText.text = _surveyDoc.Root.Attribute(XName.Get("name")).Value;

        foreach (XElement el in _questions)
        {
            if (!el.HasElements) continue;

            List<Toggle> answerToggleList = new List<Toggle>();
            foreach (XElement answerEl in el.Descendants(XName.Get(SURVEY_ANSWER_NAME, SURVEY_XML_NAMESPACE)))
            {
                // Each clone is placed beside the template with its local layout kept, given the
                // answer text as its label, and hidden until its question is shown.
                Toggle answerToggle = Instantiate(_answerTemplateToggle);
                answerToggle.transform.SetParent(_answerTemplateToggle.transform.parent, false);
                answerToggle.GetComponentInChildren<Text>().text = answerEl.Attribute(XName.Get("text")).Value;
                answerToggle.gameObject.SetActive(false);

                string type = el.Attribute(XName.Get("type")).Value;
                // Only the MultipleChoice type joins the shared group, which keeps at most one of
                // its toggles on; other types allow several selections.
                if (!String.IsNullOrEmpty(type) && type == "MultipleChoice")
                {
                    answerToggle.group = _toggleGroup;
                }

                // answerToggle is declared inside the loop, so each listener captures its own
                // toggle.
                answerToggle.onValueChanged.AddListener((v) => { OnAnswerClick(answerToggle, v); });

                answerToggleList.Add(answerToggle);
            }
            _answersToggle.Add(el, answerToggleList);
        }
    }

    private void DisplaySurvey(XElement previousQuestion)
    {
        DisplayQuestion();
        DisplayAnswers(previousQuestion);
    }

    private void DisplayQuestion()
    {
        _questionText.text = _currentNode.Value.Attribute(XName.Get("text")).Value;
    }

    private void DisplayAnswers(XElement elementToDeactivate)
    {
        // Hides the previous question's toggles before showing the current one's. A null argument
        // on the first display skips the hiding step.
        if (elementToDeactivate != null && _answersToggle.ContainsKey(elementToDeactivate))
        {
            foreach (Toggle answerToggle in _answersToggle[elementToDeactivate])
            {
                answerToggle.gameObject.SetActive(false);
            }
        }

        if (_answersToggle.ContainsKey(_currentNode.Value))
        {
            foreach (Toggle answerToggle in _answersToggle[_currentNode.Value])
            {
                answerToggle.gameObject.SetActive(true);
            }
        }
    }

    private void DestroyAnswerObjects()
    {
        foreach (KeyValuePair<XElement, List<Toggle>> entry in _answersToggle)
        {
            foreach (Toggle answerToggle in entry.Value)
            {
                // Listeners are removed before the toggles are destroyed; Unity defers the
                // destruction to the end of the frame.
                answerToggle.onValueChanged.RemoveAllListeners();
                Destroy(answerToggle.gameObject, 0f);
            }
            entry.Value.Clear();
        }
        _answersToggle.Clear();
        _answersToggle = null;

        _survey = String.Empty;
        _surveyDoc = null;
        _questions.Clear();
        _questions = null;
        _currentNode = null;

        _tracerId = String.Empty;

        OnHide();
    }

    private void OnAnswerClick(Toggle selectedAnswer, bool isOn)
    {
        // The clicked toggle is matched to its XML answer by label text within the current
        // question. Answer texts must therefore be unique per question, because SingleOrDefault
        // throws on duplicates.
        string answerText = selectedAnswer.GetComponentInChildren<Text>().text;

        XElement selectedEl = _currentNode.Value.Descendants(XName.Get(SURVEY_ANSWER_NAME, SURVEY_XML_NAMESPACE)).SingleOrDefault(el => el.Attribute(XName.Get("text")).Value == answerText);
        if (selectedEl != null)
        {
            XAttribute selectAttr = selectedEl.Attribute(XName.Get("selected"));

            if (selectAttr != null)
            {
                // bool.ToString stores "True" or "False", which Save compares without regard to
                // case.
                selectAttr.Value = isOn.ToString();
            }
            else
            {
                selectedEl.Add(new XAttribute(XName.Get("selected"), isOn.ToString()));
            }

        }
    }

    #endregion

    #endregion
}
