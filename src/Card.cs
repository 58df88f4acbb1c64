/*
 * Serializable UI references for one card: root object, title and description texts, border
 * images, cover.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

[System.Serializable]
public struct Card {
    public GameObject gameObject;
    public TextMeshProUGUI title;
    public TextMeshProUGUI description;
    public Image [] borders;
    public Image cover;
}
