/*
 * Trigger zone that, only while isEnable is set, freezes any entering object whose name contains
 * "Blood" and has a Blood component, then reports its transform through OnFindBlood.
 */
using System;

using UnityEngine;

public class BloodMask : MonoBehaviour
{
    public bool isEnable = false;

    public event Action<Transform> OnFindBlood;

    private void OnTriggerEnter2D(Collider2D collision)
    {
        Transform other = collision.transform;

        if (other.name.Contains("Blood") && isEnable)
        {
            Debug.Log(other.name);

            Blood blood = other.GetComponent<Blood>();

            if (blood != null)
            {
                blood.StopMove();

                if(OnFindBlood != null)
                {
                    OnFindBlood(other);
                }                
            }
        }
    }
}
