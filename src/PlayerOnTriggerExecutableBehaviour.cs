using UnityEngine;

//Abstract class for determining behaviour for lanrolin interactions and local/remote user collaborations
public abstract class PlayerOnTriggerExecutableBehaviour : MonoBehaviour
{
    /// <summary>
    /// Enter and exit handlers come as a pair, and every subclass must implement both.
    /// </summary>
    public abstract void OnTriggerEnterExecute();

    public abstract void OnTriggerExitExecute();
}
