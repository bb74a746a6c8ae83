/*
 * Deduces an action model for the objectives and places its tasks over the map. Tasks at the same
 * geographic position share one floating canvas. Inside a canvas, a task joins its source task's
 * column or opens a new one. GenerateModel first walks the "then" edges to give each task a depth:
 * 0 after a start node, otherwise one more than its source. It then spawns the tasks in that
 * recorded order, and columns pad with empty slots so each task sits at its depth. Between
 * StartDeploy and EndDeploy, status changes from the monitoring listener are queued and applied
 * one per frame.
 */
using System.Collections.Generic;
using UnityEngine;
using fr_ixvitor_gind_model;
using System.Linq;
using RIOModel;
using System;
using gind_csharp_utils;

public class DeduceMapInterface : MonoBehaviour
{
    [HideInInspector]
    public Transform root;
    public UI_TaskCanvas prefabCanvas;
    public UI_Task prefabTask;
    List<UI_Task> allSpawnedTasks;
    List<UI_TaskCanvas> spawnedCanvas;
    List<DepthNode> nodes;
    node[] tasks;
    edge[] edges;

    /// <summary>
    /// One record per placed task edge: the target waits for the source and is drawn at the given
    /// depth.
    /// </summary>
    struct DepthNode
    {
        public string source;//wait this source so 
        public string target; //this target
        public int depth; //at this depth
    }

    /// <summary>
    /// The root is read from the map config on each call. Finished receives the deduced model after
    /// the canvases are built.
    /// </summary>
    public void Deduce(RIOModel.Objective[] objectives, System.Action<genericModel> Finished)
    {
        root = RioManager.Config.map.transform;//Sorry for lazyness
        Reset();
        RioManager.Handler.DeduceActions(objectives, (deducedModel, ptasks) =>
        {
            // FindNodeById searches this task array from the callback, not the model's node list.
            tasks = ptasks;
            edges = deducedModel.edge;
            GenerateModel();

            Finished?.Invoke(deducedModel);
        });
    }

    /// <summary>
    /// Filled by listener events and drained in Update, one entry per frame.
    /// </summary>
    List<TaskStatus> taskQueue = new List<TaskStatus>();
    void Update()
    {
        if(taskQueue.Count > 0)
        {
            TaskStateChanged(taskQueue[0]);
            taskQueue.RemoveAt(0);
        }
    }

    public void Reset()
    {
        //clear all spawned stuff
        if (allSpawnedTasks != null)
        {
            // The null checks are needed because an achieved UI_Task destroys itself five seconds
            // later, so entries may already be gone.
            foreach (UI_Task t in allSpawnedTasks)
                if(t != null)
                    Destroy(t.gameObject);
        }
        allSpawnedTasks = new List<UI_Task>();

        if (spawnedCanvas != null)
        {
            foreach (UI_TaskCanvas c in spawnedCanvas)
                if(c != null)
                Destroy(c.gameObject);
        }
        spawnedCanvas = new List<UI_TaskCanvas>();
    }
    void GenerateModel()
    {
        List<edge> thenEdges = new List<edge>(edges.Where(x => x.mode == RelationModeType.then));

        //We need to sort children into the same canvas but different columns depending on oh depend their order
        nodes = new List<DepthNode>();


        while (thenEdges.Count > 0)
        {
            int countBefore = thenEdges.Count;
            //Search for origins
            for (int e = 0; e < thenEdges.Count; e++)
            {
                //find element with only origin
                int depth = -1;
                
                edge tmp = thenEdges[e];
                //Nothing can be before StartNode
                if (tmp.mode == RelationModeType.then)
                {
                    if (IsStartNode(tmp.source))
                    {
                        depth = 0;
                    }
                    else if (nodes.Exists(x=>x.target == tmp.source))
                    {
                        // A target recorded more than once (a join) follows its deepest record.
                        depth = nodes.Where(x=>x.target == tmp.source).Max(x=>x.depth) +1;
                    }

                    // A task edge with no known depth stays for a later pass. Edges to non-task
                    // targets are removed without being recorded.
                    if (IsTaskNode(tmp.target))
                    {
                        //Exemple
                        // Action - target 2 - at depth of 2
                        // Action - target 1 - at depth of 1
                        // Action - target 0 - at depth of 0
                        
                        if (depth < 0) continue;
                        //INFO - Maybe a task can exist more than one time.
                        nodes.Add(new DepthNode()
                        {
                            source = tmp.source,
                            target = tmp.target,
                            depth = depth,
                        });
                        Debug.Log(depth +" - "+ tmp.target);
                        thenEdges.RemoveAt(e); //All right, delete, forgot this container    
                        e--;
                    }
                    else
                    {
                        //Not a task, what he is ? (a join or something else)
                        thenEdges.RemoveAt(e); //All right, delete, forgot this container    
                        e--;
                    }
                }
            }
            // If a pass removed nothing, the loop stops instead of spinning forever.
            if (thenEdges.Count == countBefore)
                break;
        }


        // Records are in the order they were assigned, so a source task is spawned before the
        // tasks that follow it and FindColumnOfTask can find its column.
        foreach (DepthNode mynode in nodes)
        {
            node n = FindNodeById(mynode.target);
            // Canvases are matched by this position. HasSamePosition compares exact x and y, and
            // treats null as equal only to null.
            GeoPosition position = new UnityNode(n).geodata;
            //Get a uicanvas with the same position, or create a new position
            UI_TaskCanvas targetCanvas = FindCanvasWithLocalisation(position);
            UI_TaskColumn targetColumn;

            if (targetCanvas == null)
            {
                targetCanvas = CreateNewCanvas(position);
                targetColumn = targetCanvas.CreateColumn();
            }
            else
            {
                // A column is reused only when the source is a task already in this canvas. A
                // start source, or a source on another canvas, gets a new column.
                targetColumn = FindColumnOfTask(targetCanvas, mynode.source);
                if(targetColumn == null)
                {
                    targetColumn = targetCanvas.CreateColumn();
                }
            }

            SpawnTask(mynode, targetColumn);
        }
    }


    node FindNodeById(string id)
    {
        // Single throws if the id matches zero or several tasks.
        return tasks.Single(x => x.id == id);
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

    UI_TaskCanvas CreateNewCanvas(GeoPosition pos)
    {
        UI_TaskCanvas n = Instantiate(prefabCanvas, root);
        // Modify Z pos so it appears over the map
        var v = n.transform.localPosition;
        // Localise then resets Y to 2500 when a position is known, so 2800 remains only for
        // canvases without a position.
        n.transform.localPosition = new Vector3(v.x, 2800, v.z);
        spawnedCanvas.Add(n);
        n.Localise(pos);
        return n;
    }
    UI_TaskCanvas FindCanvasWithLocalisation(GeoPosition pos)
    {
        foreach (var activeCanvas in spawnedCanvas)
        {
            if (activeCanvas.HasSamePosition(pos))
            {
                return activeCanvas;
            }
        }
        return null;
    }
    UI_TaskColumn FindColumnOfTask(UI_TaskCanvas canvas, string taskID)
    {
        // Start and other non-task sources never share a column.
        if (!IsTaskNode(taskID)) return null; //Not correct situation for start node or decision node
        foreach (var col in canvas.columns)
        {
            if (col.HasTask(taskID)) return col;
        }
        return null;
    }
    void SpawnTask(DepthNode taskNode, UI_TaskColumn targetColumn)
    {
        UI_Task ui_task = Instantiate(prefabTask, targetColumn.transform);
        ui_task.SetNode(FindNodeById(taskNode.target), taskNode.source);
        allSpawnedTasks.Add(ui_task);
        // AddTaskWithDepth inserts empty slots on top until the column holds more entries than
        // depth.
        targetColumn.AddTaskWithDepth(ui_task, taskNode.depth);
        ui_task.spawnNumber = allSpawnedTasks.Count;
    }

    public void StartDeploy()
    {
        // Subscription is skipped when the handler or its listener is absent. EndDeploy removes
        // the same handler.
        if(RioManager.Handler != null && RioManager.Handler.monitoringListener != null)
            RioManager.Handler.monitoringListener.onTaskChanged += TaskAddToQueue;
    }

    private void TaskAddToQueue(TaskStatus task)
    {
        taskQueue.Add(task);
    }

    public void EndDeploy()
    {
        if (RioManager.Handler != null && RioManager.Handler.monitoringListener != null)
            RioManager.Handler.monitoringListener.onTaskChanged -= TaskAddToQueue;
    }

    private void TaskStateChanged(TaskStatus task)
    {
        Debug.Log("TaskChanged:"+task.id);
        // Every spawned task with a matching id gets the status, not just the first.
        foreach(UI_Task sptask in allSpawnedTasks)
        {
            if(sptask.UnityNode.id == task.id)
            {
                sptask.SetStatus(task);
                // Only the achieved state moves the following tasks forward.
                if (task.achievedStatus == HumanTaskUtil.AchievedType.achieved)
                {
                    TaskDoneRefresh(task.id);
                }
            }
        }
    }

    //Progression must start from here
    void TaskDoneRefresh(string id)
    {
        foreach (UI_Task sptask in allSpawnedTasks)
        {
            //Just a refresh of vision, nothing change
            if (sptask.source == id)
            {
                // Each task whose source is the finished task asks its column to drop one padding
                // slot, moving that column up one step.
                sptask.TriggerProgession();
            }
        }
    }
}
