/*
 * Invokes a UnityEvent a set number of seconds after each time the component is enabled.
 */
using System.Collections;

using System.Collections.Generic;

using UnityEngine;

using UnityEngine.Events;



public class TimedEvent : MonoBehaviour

{

    public float time;

    public UnityEvent timedEvent;

    private void OnEnable()

    {

        StartCoroutine(EventDelay());

    }

    public IEnumerator EventDelay()

    {

        // Waits out the frame before the timer starts.
        yield return new WaitForEndOfFrame();

        // Uses real time, so the delay ignores Time.timeScale.
        yield return new WaitForSecondsRealtime(time);

        timedEvent.Invoke();

    }

}
