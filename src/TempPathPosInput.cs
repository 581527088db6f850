/*
 * Records this tile's facing as 0 to 3 from its y rotation. A corner tile (type 0) looks one unit
 * to its left for another corner, then one unit forward from that one, and passes all three
 * objects to PathManager.CheckCorner.
 */
using UnityEngine;

public class TempPathPosInput : MonoBehaviour
{
    public Vector2 pos = new Vector2(0, 0);
    public int type;//0=corner
    public int rotation;

    void Awake()
    {
        float _rotY = Mathf.Round(this.gameObject.transform.eulerAngles.y);
        // Angles are rounded first, so 89.7 counts as 90. A rounded value outside the four cases,
        // such as 360 from 359.6, leaves rotation at its serialized value.
        switch (_rotY)
        {
            case 0:
                rotation = 0;
                break;
            case 90:
                rotation = 1;
                break;
            case 180:
                rotation = 2;
                break;
            case 270:
                rotation = 3;
                break;
        }

        if(type == 0)
        {
            CheckCorner();
        }
    }

    void CheckCorner()
    {
        // The own collider is disabled so the rays cannot report this object. It is re-enabled at
        // the end.
        this.gameObject.GetComponent<Collider>().enabled = false;

        RaycastHit hit;
        // 왼쪽 체크
        if (Physics.Raycast(this.gameObject.transform.position, Vector3.left, out hit, 1))
        {
            Debug.Log("hit01");
            // A neighbour on the left without TempPathPosInput is skipped.
            TempPathPosInput _hitInput = hit.transform.gameObject.GetComponent<TempPathPosInput>();
            if (_hitInput != null && _hitInput.type == 0)
            {
                Debug.Log("hit02");
                GameObject _tempObj = hit.transform.gameObject;

                // This raycast overwrites hit, which is why the left neighbour was saved in
                // _tempObj first.
                if (Physics.Raycast(hit.transform.position, Vector3.forward, out hit, 1))
                {
                    Debug.Log("hit03");
                    GameObject _tempObj02 = hit.transform.gameObject;

                    PathManager.instance.CheckCorner(this.gameObject, _tempObj, _tempObj02);
                }
            }
        }

        this.gameObject.GetComponent<Collider>().enabled = true;
    }

}
