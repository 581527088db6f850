/*
 * Shows the flock info popup. It sets prefabName, calls the base Show, then fills the spawned
 * window using its FlockInfoPopupManager.
 */
using UnityEngine;
using Mivoza;

namespace UI
{
    public class FlockInfoPopup : PopupManager.Popup
    {
        public override void Show()
        {
            prefabName = nameof(FlockInfoPopup);
            
            base.Show();
            
            window.GetComponent<FlockInfoPopupManager>().Populate();
                
            window.Update(() => {   });
        }
    }
}
