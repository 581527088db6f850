/*
 * Serializable snapshot of a Transform's position, Euler rotation and scale. GetGlobal and
 * GetLocal copy from the transform in world or local space, and SetGlobal and SetLocal write back
 * in that space. The fields don't record which space was captured, so pair GetGlobal with
 * SetGlobal and GetLocal with SetLocal. Scale is always local.
 */
using System;
using UnityEngine;

namespace Mivoza
{
    [Serializable]
    public class TransformPreset
    {
        public Transform transform;
        public Vector3 position;
        public Vector3 eulerAngles;
        public Vector3 localScale;

        public void SetGlobal()
        {
            transform.position = position;
            transform.eulerAngles = eulerAngles;
            transform.localScale = localScale;
        }

        public void SetLocal()
        {
            transform.localPosition = position;
            transform.localEulerAngles = eulerAngles;
            transform.localScale = localScale;
            Debug.Log("Setting preset for " + transform.gameObject.name);
        }

        public void GetGlobal()
        {
            position = transform.position;
            eulerAngles = transform.eulerAngles;
            localScale = transform.localScale;
        }

        public void GetLocal()
        {
            position = transform.localPosition;
            eulerAngles = transform.localEulerAngles;
            localScale = transform.localScale;
        }
    }
}
