/*
 * Gathers task tiles under one rect whose width is the base size times the task count; three tasks
 * at base 500 give 1500.
 */
using System.Collections.Generic;
using UnityEngine;

public class UI_TaskGroup : MonoBehaviour
{
    List<UI_Task> tasks = new List<UI_Task>();
    RectTransform rectTrsm;

    float baseSize = 0;

    public void SetBaseSize(float s)
    {
        baseSize = s;
    }

    public void AddTask(UI_Task task)
    {
        // A task that already belongs to any group is left where it is.
        if (tasks.Contains(task) || task.group != null) return;
        tasks.Add(task);
        task.transform.parent = transform;
        task.group = this;

        if (rectTrsm == null)
            rectTrsm = GetComponent<RectTransform>();

        rectTrsm.sizeDelta = new Vector2(CurrentWidth, rectTrsm.sizeDelta.y);
    }

    public float CurrentWidth { get => baseSize * tasks.Count; }
}
