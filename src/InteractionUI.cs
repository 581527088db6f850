/*
 * Holds inspector references to the move and enter buttons and their text labels.
 */
using TMPro;
using UnityEngine;

public class InteractionUI : MonoBehaviour
{
    public GameObject moveButton;
    public GameObject enterButton;
    public TextMeshProUGUI moveText;
    public TextMeshProUGUI enterText;
}
