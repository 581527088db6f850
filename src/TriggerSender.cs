/*
 * Forwards Unity trigger-enter events to the onTriggerEnter UnityEvent, passing the entering
 * collider; nothing is invoked while the event is null.
 */
using UnityEngine;
using UnityEngine.Events;
using Sirenix.OdinInspector;

public class TriggerSender : MonoBehaviour
{
   public UnityEvent<Collider> onTriggerEnter;

   private void OnTriggerEnter(Collider other)
   {
      onTriggerEnter?.Invoke(other);
   }
}
