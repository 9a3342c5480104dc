/*
 * Sends trigger contacts between the player and scene objects to the game managers. Objects named
 * "Plane" are ignored. A "Packet" tag counts as a pickup, and other tags go to ARGameManager.
 * Exits are passed on only for numeric tags.
 */
using System;
using UnityEngine;

public class PlayerCollider : MonoBehaviour
{
    public void OnTriggerEnter(Collider other)
    {
        if (!other.name.Equals("Plane"))
        {
            switch (other.tag)
            {
                case "Packet":
                    // Marks the packet as collected before hiding it, so its handler still sees
                    // the pickup.
                    other.gameObject.GetComponent<CylinderHandler>().pickedUp = true;
                    other.gameObject.SetActive(false);
                    ARGameManager.instance.pickUpObject.SetActive(true);
                    break;
                default:
                    ARGameManager.instance.TriggerEntered(other.tag);
                    break;
            }
            // Runs for every non-Plane trigger, packets included.
            FitnessHandler.instance.UpdateCurrentDistance(other.tag, other.transform.position);
        }
    }

    public void OnTriggerExit(Collider other)
    {
        // Int32.Parse throws on a non-numeric tag. The empty catch then skips TriggerExit, so only
        // numeric tags get through.
        try
        {
            Int32.Parse(other.tag);
            ARGameManager.instance.TriggerExit(other.tag);
        }
        catch (Exception)
        {
        }
    }

    private void OnTriggerStay(Collider other)
    {
        // Stay events stop reaching the manager once the tap button has been shown.
        if (!other.tag.Equals("Packet") && !other.name.Equals("Plane") && !other.tag.Equals("Untagged") && !ARGameManager.instance.showedTapButton)
        {
            ARGameManager.instance.TriggerStay(other.tag);
        }
    }
}
