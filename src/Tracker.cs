/*
 * Drives a race progress slider from how far the tracked target has moved along negative Z.
 */
using System.Collections.Generic;

using UnityEngine;

using UnityEngine.UI;



public class Tracker : MonoBehaviour

{

    public Transform trackingTarget;

    public Slider progress;

    private void Update()

    {

        // Maps position to the slider value: z = -70 gives (70 - 20) * 2 = 100, and the Slider
        // clamps the result to its own min and max.
        progress.value = (-trackingTarget.position.z  - 20) *2;

    }

    private void Awake()
    {

        GameManager.Instance.slidersProgress.Add(progress);

        // Visibility is taken from startedRace only once, when the tracker is created.
        progress.gameObject.SetActive(GameManager.Instance.startedRace);

    }

    private void OnDestroy()

    {

        GameManager.Instance.slidersProgress.Remove(progress);

    }

}
