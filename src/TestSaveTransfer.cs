using UnityEngine;
using Mivoza;

public class TestSaveTransfer : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
    }

    public void Transfer()
    {
        string uploadData = "XXXXX";
        // The lambda captures uploadData, so it prints the code UploadData returned, provided the
        // callback runs after the call returns.
        uploadData = SaveTransfer.UploadData(s =>
        {
            print("Uploaded save data successfully! Use code " + uploadData + " to retrieve!");
        }, print);
    }

    public void Retrieve(string code)
    {
        SaveTransfer.GetData(code, s => print("Retrieved save data successfully! " + s), print);
    }
}
