using System;
using UnityEngine;

/// <summary>
/// The exhibition's windows: alerts, questions, the visitor profile, the settings and visitors lists.
/// </summary>
public class ExhibitionUI : MonoBehaviour
{
    public IPointerHoverUiHandler UiHoverHandler => throw new NotImplementedException();

    public void ShowQuestion(string question, Action onYes, Action onNo)
    {
        throw new NotImplementedException();
    }

    public void ShowAllert(string message, float seconds)
    {
        throw new NotImplementedException();
    }

    public void ShowVisitorProfile(UserProfile profile)
    {
        throw new NotImplementedException();
    }

    public void SetActiveSettingsWindow(bool active)
    {
        throw new NotImplementedException();
    }

    public void SetVisitorsListsWindowOpened(bool opened)
    {
        throw new NotImplementedException();
    }
}
