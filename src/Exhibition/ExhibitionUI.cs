using System;
using System.Collections;
using TMPro;
using UnityEngine;

/// <summary>
/// The exhibition's canvas: the settings and visitors list windows, the visitor profile and upload
/// windows made from their prefabs, a timed alert and a yes/no question.
/// </summary>
public class ExhibitionUI : MonoBehaviour
{
    [SerializeField] private SettingsWindow _settingsWindow;
    [SerializeField] private VisitorsListWindow _visitorsListWindow;
    [SerializeField] private VisitorProfileWindow _visitorProfileWindowPrefab;
    [SerializeField] private UploadFileWindow _uploadFileWindowPrefab;

    [SerializeField] private GameObject _allertPanel;
    [SerializeField] private TextMeshProUGUI _allertText;

    [SerializeField] private GameObject _questionPanel;
    [SerializeField] private TextMeshProUGUI _questionText;

    private VisitorProfileWindow _profileWindow;
    private Coroutine _allertHiding;
    private Action _onYes;
    private Action _onNo;

    /// <summary>
    /// The input provider: while the pointer is over the UI it holds back the scene's input.
    /// </summary>
    public IPointerHoverUiHandler UiHoverHandler => LanrolinApplication.Instance.InputProvider;

    /// <summary>
    /// Called once the communication provider exists and before it enters the exhibition, so that
    /// the visitors list hears the world channel connect.
    /// </summary>
    public void Initialize(ICommunicationProvider communicationProvider)
    {
        _settingsWindow.Initialize(this, communicationProvider);
        _visitorsListWindow.Initialize(this, communicationProvider);
    }

    public void SetActiveSettingsWindow(bool active)
    {
        SetWindowOpened(_settingsWindow, active);
    }

    public void SetVisitorsListsWindowOpened(bool opened)
    {
        SetWindowOpened(_visitorsListWindow, opened);
    }

    /// <summary>
    /// One profile window at a time: showing another profile closes the open one as its close
    /// button does.
    /// </summary>
    public void ShowVisitorProfile(UserProfile profile)
    {
        if (_profileWindow != null)
        {
            _profileWindow.OnCloseClick();
        }

        VisitorProfileWindow window = Instantiate(_visitorProfileWindowPrefab, transform);
        _profileWindow = window;
        window.OpenWindow();
        window.Initialize(profile, () =>
        {
            if (_profileWindow == window)
            {
                _profileWindow = null;
            }
        });
    }

    /// <summary>
    /// A new window for each upload to a stand's gallery ("present") or podium ("3d") slot; it
    /// destroys itself when closed.
    /// </summary>
    public void ShowUploadFileWindow(string type, int standId, int slot)
    {
        UploadFileWindow window = Instantiate(_uploadFileWindowPrefab, transform);
        window.Initialize(type, standId, slot);
        window.OpenWindow();
    }

    /// <summary>
    /// A new alert replaces the shown one and starts its own time.
    /// </summary>
    public void ShowAllert(string message, float seconds)
    {
        if (_allertHiding != null)
        {
            StopCoroutine(_allertHiding);
        }

        _allertText.text = message;
        _allertPanel.SetActive(true);
        _allertHiding = StartCoroutine(HideAllert(seconds));
    }

    /// <summary>
    /// A new question replaces an unanswered one, whose callbacks are then never called.
    /// </summary>
    public void ShowQuestion(string question, Action onYes, Action onNo)
    {
        _questionText.text = question;
        _onYes = onYes;
        _onNo = onNo;
        _questionPanel.SetActive(true);
    }

    public void OnQuestionYesClick()
    {
        AnswerQuestion(_onYes);
    }

    public void OnQuestionNoClick()
    {
        AnswerQuestion(_onNo);
    }

    private void AnswerQuestion(Action answer)
    {
        _questionPanel.SetActive(false);
        _onYes = null;
        _onNo = null;
        answer?.Invoke();
    }

    private IEnumerator HideAllert(float seconds)
    {
        float hideTime = Time.time + seconds;
        while (Time.time < hideTime)
        {
            yield return null;
        }

        _allertPanel.SetActive(false);
        _allertHiding = null;
    }

    private static void SetWindowOpened(UICanvasWindow window, bool opened)
    {
        if (opened)
        {
            window.OpenWindow();
        }
        else
        {
            window.CloseWindow();
        }
    }
}
