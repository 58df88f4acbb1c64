/*
 * Serializable page record: name, PageUI, initial and last selection objects, orientable flag.
 */
using UnityEngine;

[System.Serializable]
public struct MainMenuUIPage {
    public string name;
    public PageUI pageUI;
    public GameObject initialSelection;
    public GameObject lastSelection;
    public bool orientable;
}
