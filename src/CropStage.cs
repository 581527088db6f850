using UnityEngine;
using Mivoza;

/// <summary>
/// Currently has no behaviour; both Unity callbacks are empty.
/// </summary>
public class CropStage : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
