using UnityEngine;
using TMPro;

/// <summary>
/// One page of the main menu: its object is shown while the page is current.
/// </summary>
public class PageUI : MonoBehaviour
{
  [Header("Components")]
  public TextMeshProUGUI title;

  //========================================================================
  public void Show(bool show, string name)
  {
    title.text = name;
    gameObject.SetActive(show);
  }
}
