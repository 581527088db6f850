/*
 * Holds a GridPosition exposed in the Unity inspector.
 */
using TMPro;
using UnityEngine;
using Mivoza;

public class DisplayGridPosition : MonoBehaviour
{
    [SerializeField] 
    public GridPosition gridPosition;
}
