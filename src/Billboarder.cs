/*
 * Turns this object to face the walker in LateUpdate, after movement has run for the frame.
 */
using UnityEngine;

public class Billboarder : MonoBehaviour
{
    void OnEnable()
    {
        mTrans = transform;
        WalkControl c = FindObjectOfType<WalkControl>();
        walkerTransform = c.transform;
    }

    private Transform walkerTransform;
    private Transform mTrans;

    void LateUpdate()
    {
        mTrans.LookAt(walkerTransform);
    }

}
