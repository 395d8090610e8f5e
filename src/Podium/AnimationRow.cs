/*
 * Initialize must run before any click or highlight call, as both use the clip and callback it
 * stores; afterwards SetHighlightByAnimationName shows the highlight only on the row whose clip
 * has the given name.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// One clip in an animation list; a click reports the clip and the row's place in the list.
/// </summary>
public class AnimationRow : MonoBehaviour, IPointerClickHandler
{
    [SerializeField] private TMP_Text _nameField;
    [SerializeField] private GameObject _highlight;

    private AnimationState _animation;
    private Action<AnimationState, int> _clickCallback;

    public void Initialize(AnimationState animation, Action<AnimationState, int> clickCallback, bool highlight)
    {
        _animation = animation;
        _clickCallback = clickCallback;
        _nameField.text = animation.name;
        _highlight.SetActive(highlight);
    }

    public void SetHighlightByAnimationName(string animationName)
    {
        _highlight.SetActive(_animation.name == animationName);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        int index = 0;
        // The place is the row's sibling index, found by walking the parent's children from the
        // first, so the third child reports 2.
        while (transform.parent.GetChild(index) != transform)
        {
            index++;
        }

        _clickCallback(_animation, index);
    }
}
