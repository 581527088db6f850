using UnityEngine;
using Mivoza;

public class TestBillboarding : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // The object copies the camera's rotation rather than looking at it, so every billboard
        // stays parallel to the view.
        transform.rotation = CameraFinder.main.transform.rotation;
    }
}
