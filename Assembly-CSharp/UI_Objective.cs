/*
 * Holds an objective's identifier and title. SetTitle also renames the GameObject, and the title
 * text serves as the objective name.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_Objective : MonoBehaviour
{
    string identifier;

    [SerializeField]
    Text title;
    public Button buttonUp, buttonDown;

    public void SetTitle(string id, string txt)
    {
        identifier = id;
        title.text = txt;
        name = txt;
    }

    public string Identifier { get => identifier; }
    public string ObjectiveName { get => title.text; }
}
