/*
 * Reacts to model-change events that arrive through the ModelListener base. Only node additions do
 * any work. The added node's id is trimmed to the part after its last "##" and the node is fetched
 * through the REST driver. If that node is an Actuality and a process instance id has been set, a
 * divergence detection runs. When the first report's divergence index is below 1.0, the process is
 * cancelled and both stored listeners are stopped. The setters therefore have to be called before
 * nodes start arriving.
 */
using System;
using System.Threading.Tasks;
using System.Xml;
using brivonor;
using fr_ixvitor_gind_model;
using UnityEngine;
using gind_csharp_driver_rest;

public class LocalModelListener : ModelListener
{
    /// <summary>
    /// Tells the detection method which event kind triggered it; only ADD leads to any work there.
    /// </summary>
    private enum Action {ADD, UPDATE, REMOVE};

    private RestDriver driver;
    private String processInstanceId;
    private DeployResult deployResult;
    private ProcessResponseListener myProcessResponseListener;
    private MonitoringExchangeListener myMonitoringListener;

    /// <summary>
    /// The port and service name go to the base listener. The driver is used for node lookup,
    /// detection and cancellation.
    /// </summary>
    public LocalModelListener(int port, String serviceName, RestDriver driver) : base(port, serviceName)
    {
        this.driver = driver;
    }

    public override void onAddEdgeEvent(addEdgeEvent response)
    {
    }
    public override void onAddNodeEvent(addNodeEvent response)
    {
        // The task is not awaited; an exception inside it is logged.
        detectCriticalDivergenceOnNodeAsync(response.node, Action.ADD).ContinueWith(t => Debug.LogException(t.Exception.InnerException), TaskContinuationOptions.OnlyOnFaulted);
    }
    public override void onRemoveEdgeEvent(removeEdgeEvent response)
    {
        Debug.Log("onRemoveEdgeEvent received !!!");
    }
    public override void onRemoveNodeEvent(removeNodeEvent response)
    {
        Debug.Log("onRemoveNodeEvent received !!!");
        // Because only ADD does work, this returns an already completed task.
        detectCriticalDivergenceOnNodeAsync(response.node, Action.REMOVE);
    }
    public override void onUpdateEdgeEvent(updateEdgeEvent response)
    {
    }
    public override void onUpdateNodeEvent(updateNodeEvent response)
    {
        Debug.Log("onUpdateNodeEvent received !!!");
        // Like removal, this ends at once, because the detection method ignores UPDATE.
        detectCriticalDivergenceOnNodeAsync(response.node, Action.UPDATE);
    }
    /// <summary>
    /// While this id is null, added Actuality nodes are fetched but detection is skipped.
    /// </summary>
    public void setProcessInstanceId(String processInstanceId)
    {
        this.processInstanceId = processInstanceId;
    }
    public void setDeployResult(DeployResult deployResult)
    {
        this.deployResult = deployResult;
    }
    /// <summary>
    /// This listener is stopped once divergence drops below 1.0, so it must be set before that can
    /// happen.
    /// </summary>
    public void setProcessResponseListener(ProcessResponseListener processResponseListener)
    {
        this.myProcessResponseListener = processResponseListener;
    }
    public void setMonitoringExchangeListener(MonitoringExchangeListener monitoringListener)
    {
        this.myMonitoringListener = monitoringListener;
    }

    private async Task detectCriticalDivergenceOnNodeAsync(node added_node, Action action) {
        if(action == Action.ADD) {
            String id_node = added_node.id;
            // Example: "a##b##c" has its last "##" at index 4, so the id becomes "c". A "##" only
            // at index 0 is not stripped.
            if(added_node.id.LastIndexOf("##") > 0) {
                id_node = added_node.id.Substring(added_node.id.LastIndexOf("##") + "##".Length);
            }
            var existingNode = await driver.modelDriver.getNodeById(id_node);
            // Both the local name and the namespace must match for the detection branch to run.
            if(existingNode.type == new XmlQualifiedName("Actuality", "http://fr.ixvitor.gind/collaborative-model")) {
                if(processInstanceId != null) {
                    var detectResponse = await driver.detectionDriver.detect(new FScoreStrategy(), processInstanceId);
                    Debug.Log("detection achieved !!!");
                    if(detectResponse.detectionReports != null && detectResponse.detectionReports.Length > 0) {
                        // Only the first report is read; any later reports are ignored.
                        var report = detectResponse.detectionReports[0];
                        // If Item is another type this cast throws, which faults the task;
                        // onAddNodeEvent then logs it.
                        var analyticDetectionReport = (AnalyticDetectionReportType) report.Item;
                        Debug.Log("divergenceIndice = " + analyticDetectionReport.divergenceIndice);
                        // Example: an index of 0.8 cancels the process, while exactly 1.0 keeps it
                        // running.
                        if(analyticDetectionReport.divergenceIndice < 1.0) {
                            //cancel process && stop listeners
                            var answer = await driver.processDriver.cancel(processInstanceId);
                            myProcessResponseListener.stop();
                            myMonitoringListener.stop();
                        }
                    }
                }
            }
        }
    }
}
