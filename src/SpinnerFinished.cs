/*
 * Relays an animation event call to the onFinished UnityEvent listeners.
 */
using UnityEngine;
using UnityEngine.Events;

public class SpinnerFinished : MonoBehaviour
{
  public UnityEvent onFinished;

  public void SpinnerFinishedAnim()
  {
    onFinished.Invoke();
  }
}
