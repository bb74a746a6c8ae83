/*
 * A task tile. SetNode binds it to a model node and reads its column, background and title.
 * SetStatus only stores incoming states, and Update compares them with the last applied ones,
 * changing the sprite once per change. An achieved tile is destroyed five seconds later.
 * TriggerProgession asks the owning column to drop one padding slot, and OnClick toggles the
 * enclosing canvas's map cursor.
 */
using UnityEngine;
using fr_ixvitor_gind_model;
using System.Linq;
using RIOModel;
using gind_csharp_utils;
using UnityEngine.UI;

public class UI_Task : MonoBehaviour
{
    public Sprite _taskToDoSprite, _taskDoneSprite, _taskAcceptedSprite, _taskRejectedSprite, _taskErrorSprite;
    public UnityNode UnityNode { get; private set; }

    static Color ACCEPTED_COLOR = Color.blue;
    static Color REJECT_COLOR = Color.red;
    static Color ACHIEVED_COLOR = Color.green;
    static Color ERROR_COLOR = Color.cyan;


    /// <summary>
    /// Pending states written by SetStatus. The two fields below hold the states last applied by
    /// Update.
    /// </summary>
    HumanTaskUtil.AchievedType newAchieved;
    HumanTaskUtil.AcceptanceType newAcceptance;
    HumanTaskUtil.AchievedType achieved;
    HumanTaskUtil.AcceptanceType acceptance;

    public int spawnNumber; //Order when generated
    public string source;
    public string identifier;
    UI_TaskCanvas canvas;
    public UI_TaskGroup group;
    Text title;
    Image background;

    UI_TaskColumn column;

    public void SetNode(node n, string sourceID)
    {
        // Callers instantiate the tile under a column's transform before calling this, so the
        // parent lookup finds that column.
        column = GetComponentInParent<UI_TaskColumn>();
        
        background = GetComponent<Image>();
        UnityNode = new UnityNode(n);
        source = sourceID;
        identifier = n.id;
        // The title comes from the node's "name" property; Single throws if there is none, or more
        // than one.
        title = GetComponentInChildren<Text>();
        //Get Name from property
        title.text = n.property.Single(p => p.name == "name").value;
    }

    private void Update()
    {
        //Change sprite depending on acceptance
        if (newAcceptance != acceptance)
        {
            acceptance = newAcceptance;
            // Acceptance values other than accepted or rejected leave the sprite unchanged.
            if (acceptance == HumanTaskUtil.AcceptanceType.accepted)
            {
                background.sprite = _taskAcceptedSprite;
            }else if (acceptance == HumanTaskUtil.AcceptanceType.rejected)
            {
                background.sprite = _taskRejectedSprite;
            }
        }

        //Change sprite depending on achieved
        if (newAchieved != achieved)
        {
            achieved = newAchieved;

            if (achieved == HumanTaskUtil.AchievedType.achieved)
            {
                background.sprite = _taskDoneSprite;
                // The tile is destroyed after a five-second delay, so the done sprite shows first.
                Destroy(gameObject,5);
            }else if(achieved == HumanTaskUtil.AchievedType.error)
            {
                background.sprite = _taskErrorSprite;
            }
        }
    }

    public void SetStatus(TaskStatus task)
    {
        newAchieved = task.achievedStatus;
        newAcceptance = task.acceptanceStatus;
    }

    public void TriggerProgession()
    {
        Debug.Log("Trigger progression");
        if (column != null)
            column.TryRemoveOneEmpty();
    }

    public void OnClick()
    {
        // The canvas is looked up once, on the first click.
        if (canvas == null)
            canvas = GetComponentInParent<UI_TaskCanvas>();
        canvas.ToggleCursor();
    }
}
