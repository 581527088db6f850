/*
 * Sets the label text of one thought entry.
 */
using TMPro;
using UnityEngine;

public class ScrollSectionText : MonoBehaviour {

    public TextMeshProUGUI firstLine;
    public void SetText(string text) {
        firstLine.text = text;
    }

}
