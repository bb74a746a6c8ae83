/*
 * Loads objectives from the handler and spawns one UI row for each under objectiveRoot. Up and
 * down buttons let the user reorder the rows. Each move swaps two rows both in objectivesSpawned
 * and in the transform hierarchy, so the list order always matches the visible order.
 * GetObjectives sorts the loaded objectives by that order. Reset destroys the rows and is also
 * called before every respawn.
 */
using RIOModel;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ObjectiveInterface : MonoBehaviour
{
    RioHandler handler;

    /// <summary>
    /// Null from the start of a load until its callback brings a non-null array.
    /// </summary>
    List<Objective> objectives;
    /// <summary>
    /// Kept in the same order as the rows' sibling order, which GetObjectives and the move methods
    /// rely on.
    /// </summary>
    List<UI_Objective> objectivesSpawned;

    [Header("Objectives")]
    public Transform objectiveRoot;
    public UI_Objective objectivePrefab;

    /// <summary>
    /// The callback runs only if the handler returns a non-null array; otherwise objectives stays
    /// null.
    /// </summary>
    public void LoadObjectives(Action<Objective[]> Callback)
    {
        if (objectivesSpawned == null)
            objectivesSpawned = new List<UI_Objective>();

        objectives = null;
        handler = RioManager.Handler;
        handler.GetObjective((Objective[] objs) => {

            if (objs == null)
                return;

            objectives = new List<Objective>(objs);
            ResfreshObjectivesUI();
            Callback?.Invoke(objectives.ToArray());
        });
    }

    /// <summary>
    /// The order follows the UI rows, as reordered. Throws if called before a successful load.
    /// </summary>
    public Objective[] GetObjectives() { return objectives.OrderBy(o => objectivesSpawned.FindIndex(ui => ui.Identifier == o.id)).ToArray(); }


    /// <summary>
    /// Needs objectivesSpawned, which LoadObjectives creates, to exist already.
    /// </summary>
    public void Reset() {
        foreach (UI_Objective ui in objectivesSpawned) {
            GameObject.Destroy(ui.gameObject);
        }

        objectivesSpawned.Clear();
    }

    void ResfreshObjectivesUI()
    {
        Reset();
        if (objectives == null)
            return;

        foreach (Objective o in objectives) {
            SpawnNewObjective(o);
        }
    }

    void SpawnNewObjective(Objective objective)
    {
        UI_Objective uo =  Instantiate(objectivePrefab, objectiveRoot);
        uo.SetTitle(objective.id, objective.name);

        // The lambda captures the objective's id rather than an index, so the button still finds
        // its row after moves.
        uo.buttonUp.onClick.AddListener(() =>  {
            PushUp(objective.id);
        });
        uo.buttonDown.onClick.AddListener(() => {
            PushDown(objective.id);
        });

        objectivesSpawned.Add(uo);
        
    }

    void PushUp(string id)
    {
        // Finds the row's index by scanning the list; if no row matches, 0 is kept and the next
        // check ends the move.
        int currentIndex = 0;
        for (int i = 0; i < objectivesSpawned.Count; i++)
        {
            if (objectivesSpawned[i].Identifier == id) {
                currentIndex = i;
            }
        }

        if (currentIndex == 0)
            return;

        int targetIndex = currentIndex - 1;
        // Example: with rows [A,B,C], PushUp on C moves it from index 2 to 1, giving [A,C,B] on
        // screen and in the list.
        objectivesSpawned[currentIndex].transform.SetSiblingIndex(targetIndex);
        UI_Objective tmp = objectivesSpawned[targetIndex];
        objectivesSpawned[targetIndex] = objectivesSpawned[currentIndex];
        objectivesSpawned[currentIndex] = tmp;
    }

    void PushDown(string id)
    {
        int currentIndex = 0;
        for (int i = 0; i < objectivesSpawned.Count; i++)
        {
            if (objectivesSpawned[i].Identifier == id) {
                currentIndex = i;
            }
        }

        int targetIndex = currentIndex + 1;
        // The last row cannot move down; a single row never moves either way.
        if (targetIndex >= objectivesSpawned.Count)
            return;

        objectivesSpawned[currentIndex].transform.SetSiblingIndex(targetIndex);
        UI_Objective tmp = objectivesSpawned[targetIndex];
        objectivesSpawned[targetIndex] = objectivesSpawned[currentIndex];
        objectivesSpawned[currentIndex] = tmp;
    }

}
