/*
 * Leaving this trigger as the player opens the glider, counts as a hit and sets high drag.
 */
using UnityEngine;

public class Playzone : MonoBehaviour
{
    private void OnTriggerExit(Collider other)
    {
        if (other.gameObject == GameManager.Instance.Player)
        {
            GameManager.Instance.playerComponent.ActivateGlider();
            GameManager.Instance.playerComponent.TakeDamage();
            // Death inside TakeDamage sets drag to 0, so this later value of 10 holds until
            // Respawn resets it.
            GameManager.Instance.playerComponent.rb.drag = 10;
        }
    }
}
