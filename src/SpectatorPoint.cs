/*
 * Keeps GameManager's spectatorPoints list limited to points that currently exist, by adding in
 * Awake and removing in OnDestroy.
 */
using System.Collections.Generic;

using UnityEngine;



public class SpectatorPoint : MonoBehaviour

{

    private void Awake()

    {

        GameManager.Instance.spectatorPoints.Add(this);

    }

    private void OnDestroy()

    {

        GameManager.Instance.spectatorPoints.Remove(this);

    }

}
