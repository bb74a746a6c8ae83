using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A vertical list of tasks, with empty padding slots on top to push tasks down to their depth row.
/// </summary>
public class UI_TaskColumn : MonoBehaviour
{
    public UI_TaskGroup prefabTaskGroup;
    public UI_Task prefabEmptyTask;
    List<UI_Task> ownedTasks = new List<UI_Task>();
    List<UI_TaskGroup> groupTasks = new List<UI_TaskGroup>();
    float baseSize = 0;
    float currentWidth = 500;

    UI_TaskCanvas canvas;

public float Width { get => currentWidth;}
    //Keep the amount of empty task on top of ownedTasks that we have spawned here
    int emptyTaskCount = 0;


    public void AddTaskWithDepth(UI_Task task, int depth)
    {
        AddTask(task);

        // Empty tasks are inserted at the front until the list is longer than the depth, e.g.
        // depth 2 with one task gives two empties in front of it.
        while(ownedTasks.Count <= depth)
        {
            //We need an empty task, use by default the current ui_task prefab
            UI_Task empty = Instantiate(prefabEmptyTask, transform);
            ownedTasks.Insert(0, empty);
            // Moves the empty slot to the top of the sibling order, so the layout matches the list
            // order.
            empty.transform.SetAsFirstSibling();
            emptyTaskCount++;
        }
    }

    //Do not put instantiate objects in this area, because ownedTasks.Remove(); is planned for each objects
    public void AddTask(UI_Task task)
    {
        if (!ownedTasks.Contains(task))
        {
            ownedTasks.Add(task);

            // Tasks that follow one another and share a source are put into one group, side by
            // side.
            if (HasSameSourceThanLast(task.source))
            {
                // The task before the one just added.
                var lastTask = ownedTasks[ownedTasks.Count-2];
                //Same source than me ? Set us in the same Group
                UI_TaskGroup targetGroup = lastTask.group;

                if(targetGroup != null)
                {
                    targetGroup.AddTask(task);
                }
                else
                {
                    targetGroup = CreateTaskGroup();
                    targetGroup.AddTask(lastTask);
                    targetGroup.AddTask(task);
                }
                RefreshSize(targetGroup);
            }
        }
    }

    public void TryRemoveOneEmpty()
    {
        if (emptyTaskCount > 0 && ownedTasks.Count > 0)
        {
            // Removes the topmost padding slot; the index assumes padding is still at the front of
            // the list.
            Destroy(ownedTasks[0].gameObject,2.5f);
            ownedTasks.RemoveAt(0);
            emptyTaskCount--;
        }
    }
    
    void RefreshSize(UI_TaskGroup group)
    {
        float my_width = group.CurrentWidth;
        // The column only ever grows, and growing it also widens the canvas.
        if (my_width > currentWidth)
        {
            var rect = GetComponent<RectTransform>();
            rect.sizeDelta = new Vector2(my_width, rect.sizeDelta.y);
            currentWidth = my_width;
            if (canvas == null)
                canvas = GetComponentInParent<UI_TaskCanvas>();
            canvas.RefreshWidth();
        }
    }

    public bool HasSameSourceThanLast(string source)
    {
        if (ownedTasks.Count >= 2)
        {
            // The last entry is the task just added, so the entry before it is its predecessor.
            if(source == ownedTasks[ownedTasks.Count-2].source) //Look second last use custom prefab 
            {
                return true;
            }
        }
        return false;
    }
    public bool HasTask(string id)
    {
        // Empty padding tasks have no node and never match.
        return ownedTasks.Exists(x => x.UnityNode != null && x.UnityNode.rioNode.id == id);
    }
    public void ClearTasks()
    {
        // The padding slots are this column's own, so they go with the list.
        for (int i = 0; i < emptyTaskCount; i++)
            Destroy(ownedTasks[i].gameObject);
        emptyTaskCount = 0;
        ownedTasks.Clear();
    }

    UI_TaskGroup CreateTaskGroup()
    {
        if (baseSize == 0)
        {
            // The base width is taken from the layout once, the first time a group is made.
            baseSize = GetComponent<RectTransform>().rect.width;
            currentWidth = baseSize;
        }
        UI_TaskGroup nGroup = Instantiate(prefabTaskGroup, transform);
        groupTasks.Add(nGroup);
        nGroup.SetBaseSize(baseSize);
        return nGroup;
    }
}
