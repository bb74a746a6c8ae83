/*
 * Asks the handler to deduce an action model for the given objectives, then lays out its tasks as
 * UI columns. GenerateModel scans the "then" edges again and again. An edge leaving a start node
 * opens a new column, an edge whose source is already placed adds its target task to that column,
 * and an edge whose source is not yet placed waits for a later pass. Scanning stops when all edges
 * are used or a pass removes none. Reset destroys the previous columns and tasks first.
 */
using System.Collections.Generic;
using UnityEngine;
using fr_ixvitor_gind_model;
using System.Linq;
using RIOModel;

public class DeduceInterface : MonoBehaviour
{
    public Transform root;
    public UI_TaskColumn prefabColumn;
    public UI_Task prefabTask;
    public List<UI_Task> allSpawnedTasks;
    public List<UI_TaskColumn> spawnedColumns;
    genericModel model;
    node processNode;

    /// <summary>
    /// Reset runs before the request, and Finished is invoked only inside the callback, after
    /// GenerateModel has built the columns.
    /// </summary>
    public void Deduce(RIOModel.Objective[] objectives, System.Action Finished)
    {
        Reset();
        RioManager.Handler.DeduceActions(objectives, (deducedModel, process)=> {
            model = deducedModel;
            GenerateModel();

            Finished?.Invoke();
        });
    }

    private void Reset()
    {
        //clear all spawned stuff
        if (allSpawnedTasks != null)
        {
            foreach (UI_Task t in allSpawnedTasks)
                Destroy(t.gameObject);
        }
        allSpawnedTasks = new List<UI_Task>();

        if (spawnedColumns != null)
        {
            foreach (UI_TaskColumn c in spawnedColumns)
                Destroy(c.gameObject);
        }
        spawnedColumns = new List<UI_TaskColumn>();
    }
    void GenerateModel()
    {
       
        // Only "then" edges are copied here, so the mode check inside the loop always passes.
        List<edge> edges = new List<edge>(model.edge.Where(x => x.mode == RelationModeType.then));
        while (edges.Count > 0)
        {
            int countBefore = edges.Count;
            //Search for origins
            for (int e = 0; e < edges.Count; e++)
            {
                UI_TaskColumn targetColumn;

                //find element with only origin
                edge tmp = edges[e];

                //Nothing can be before StartNode
                if (tmp.mode == RelationModeType.then)
                {

                    // Each edge leaving a start node gets its own fresh column.
                    if (IsStartNode(tmp.source))
                        targetColumn = CreateNewColumn();
                    else
                    {
                        //Current edge Should be processed only if we can find the source edge
                        targetColumn = FindColumOfTask(tmp.source);
                        // The source is not placed yet, so the edge stays for a later pass.
                        // Example: if A→B comes before start→A, the first pass places A and skips
                        // A→B, and the second pass places B.
                        if (targetColumn == null)
                            continue;
                    }
                    if (IsTaskNode(tmp.target))
                    {
                        //INFO - Maybe a task can exist more than one time
                        if (!targetColumn.HasTask(tmp.target))
                            SpawnTask(FindNodeById(tmp.target), targetColumn, tmp.source);
                        else
                            Debug.Log("Task already exist " + tmp.target);
                    }
                    // The edge is also removed when its target is not a task, such as an end node,
                    // so such edges never hold the loop.
                    edges.RemoveAt(e); //All right, delete, forgot this container    
                    e--;
                }
            }
            // If a whole pass removed nothing, the remaining sources can never be placed, and this
            // break stops an endless loop.
            if (edges.Count == countBefore)
                break;
        }
        
    }


    node FindNodeById(string id)
    {
        // Single throws if no node, or more than one node, has this id.
        return model.node.Single(x => x.id == id);
    }
    bool IsStartNode(string id)
    {
        return id.StartsWith("start");
    }
    bool IsEndNode(string id)
    {
        return id.StartsWith("end");
    }
    bool IsTaskNode(string id)
    {
        return id.StartsWith("task");
    }
    bool NodeAlreadyExit(node task)
    {
        return allSpawnedTasks.Exists(n => n.UnityNode.rioNode.id == task.id);
    }
    bool NodeAlreadyExit(string id)
    {
        return allSpawnedTasks.Exists(n => n.UnityNode.rioNode.id == id);
    }

    UI_TaskColumn CreateNewColumn()
    {
        UI_TaskColumn n = Instantiate(prefabColumn, root);
        spawnedColumns.Add(n);
        return n;
    }
    UI_TaskColumn FindColumOfTask(string taskID)
    {
        foreach (var col in spawnedColumns)
        {
            if (col.HasTask(taskID)) { return col; }
        }
        return null;
    }

    void SpawnTask(node taskNode, UI_TaskColumn targetColumn, string sourceID)
    {
        UI_Task ui_task = Instantiate(prefabTask, targetColumn.transform);
        ui_task.SetNode(taskNode, sourceID);
        allSpawnedTasks.Add(ui_task);
        targetColumn.AddTask(ui_task);
        // spawnNumber starts at 1 and follows spawn order.
        ui_task.spawnNumber = allSpawnedTasks.Count;
    }
}
