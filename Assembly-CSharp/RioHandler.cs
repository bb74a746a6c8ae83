/*
 * Wraps a RestDriver built from a config file path and exposes callback-based operations for one
 * use case at a time. LoadUseCase must run first. It records the knowledge space and collaboration
 * names, caches in geo_model the instances whose geolocation contains 'itemView', and starts a
 * model-event listener subscribed on the server. The Get methods for actors, potentials,
 * potentialities, actualities, communities and goods filter that cache, while sensors and
 * objectives are fetched from the server on each call. DeduceActions, Process, WaitForChanges and
 * StopProcess then carry a deduced process through deployment, execution, monitoring and deletion,
 * sharing processInstanceId and the listener properties.
 */
using gind_csharp_driver_rest;
using obtaza;
using gind_csharp_utils;
using fr_ixvitor_gind_model;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Xml;

public class RioHandler
{
    /// <summary>
    /// Created by LoadUseCase. Process later hands it the process instance id, the deploy result
    /// and the two process listeners.
    /// </summary>
    public LocalModelListener modelListener { get; private set; }
    /// <summary>
    /// Both process listeners are set by Process and cleared by StopProcess. WaitForChanges treats
    /// a null processResponseListener as no process to wait on.
    /// </summary>
    public LocalMonitoringExchangeListener monitoringListener { get; private set; }
    public LocalProcessListener processResponseListener { get; private set; }

    private RestDriver driver;
    private string configFilePath;
    /// <summary>
    /// Id returned when LoadUseCase subscribes modelListener to the event topic.
    /// </summary>
    private string subscriptionId;
    /// <summary>
    /// Both names stay empty until LoadUseCase runs, so ReloadCurrentUseCase refuses to reload
    /// before then. AffectGeolocalisationToTasks also folds them into objective ids.
    /// </summary>
    private string collaborationName = "";
    private string knowledgeSpaceName = "";
    /// <summary>
    /// Set by Process and used by StopProcess to delete the instance.
    /// </summary>
    private string processInstanceId;

    public RioHandler(string config)
    {
        this.configFilePath = config;
        // The driver acts as the default admin user for every request this handler makes.
        driver = new RestDriver(configFilePath, SystemUser.DEFAULT_ADMIN);
    }

    /// <summary>
    /// Holds the instance nodes from the last LoadUseCase query. The synchronous Get methods read
    /// it, so they need a finished load first.
    /// </summary>
    genericModel geo_model;

    /// <summary>
    /// Being async void, it returns to the caller at the first await and reports completion only
    /// through Callback. Callback receives the use case context once the event subscription is in
    /// place.
    /// </summary>
    public async void LoadUseCase(string space, string collab, Action<UsecaseContext> Callback)
    {
        // The names are stored before any await, so a later ReloadCurrentUseCase can reuse them.
        this.knowledgeSpaceName = space;
        this.collaborationName = collab;
        var usecaseContext = await driver.metaModelDriver.getUsecaseContext(this.knowledgeSpaceName, this.collaborationName);

        driver.metaModelDriver.setProjectMode(ProjectMode.Design);

        var query = "match (n:instance) where n.geolocation contains 'itemView' return n";
        var res = await driver.modelDriver.query(query);

        geo_model = res;

        // Fixed port 9997; a second load stops the first listener before starting another.
        modelListener?.stop();
        modelListener = new LocalModelListener(9997, "modelEvents", driver);
        modelListener.start();
        // The listener is started before this call because its callback address is what the server
        // receives for the event topic.
        subscriptionId = await driver.modelDriver.subscribeOn(new XmlQualifiedName("allNodeAndEventTopic", "http://www.ixvitor.gind.fr/EventType"), modelListener.callbackAddress);
        Callback?.Invoke(usecaseContext);
    }

    public void ReloadCurrentUseCase(Action<UsecaseContext> Callback)
    {
        // Whitespace-only names count as missing, and the callback then receives null instead of a
        // context.
        if (string.IsNullOrWhiteSpace(knowledgeSpaceName) || string.IsNullOrWhiteSpace(collaborationName))
        {
            UnityEngine.Debug.LogError("No spacename or collaboration name found !");
            Callback?.Invoke(null);
        }
        else
        {
            LoadUseCase(knowledgeSpaceName, collaborationName, Callback);
        }
    }

    public void GetActors(Action<RIOModel.Actor[]> Callback)
    {
        // Keeps only nodes whose first status is CREATED; the length check skips nodes with an
        // empty status array instead of indexing them. Each match is wrapped one-to-one, so an
        // empty cache gives an empty array rather than null.
        var actors = geo_model.node.Where(n => n.type.Name == "Person" && n.status.Length > 0 && n.status[0] == statusType.CREATED).ToArray();
        UnityEngine.Debug.Log("Actor: " + actors.Length);
        RIOModel.Actor[] res = new RIOModel.Actor[actors.Length];
        for (int i = 0; i < actors.Length; i++)
        {
            res[i] = new RIOModel.Actor(actors[i]);
        }
        Callback?.Invoke(res);
    }
    public void GetPotentialsWithRange(Action<RIOModel.Potential[]> Callback)
    {
        // Same CREATED filter as GetActors, applied to type name Potential.
        var potentials = geo_model.node.Where(n => n.type.Name == "Potential" && n.status.Length > 0 && n.status[0] == statusType.CREATED).ToArray();
        UnityEngine.Debug.Log("Potential With Range: " + potentials.Length);
        RIOModel.Potential[] res = new RIOModel.Potential[potentials.Length];
        for (int i = 0; i < potentials.Length; i++)
        {
            res[i] = new RIOModel.Potential(potentials[i]);
        }
        Callback?.Invoke(res);
    }
    public void GetPotentialities(Action<RIOModel.Potentiality[]> Callback)
    {
        // Same CREATED filter, applied to type name Potentiality.
        var potentialities = geo_model.node.Where(n => n.type.Name == "Potentiality" && n.status.Length > 0 && n.status[0] == statusType.CREATED).ToArray();
        UnityEngine.Debug.Log("Potentiality: " + potentialities.Length);
        RIOModel.Potentiality[] res = new RIOModel.Potentiality[potentialities.Length];
        for (int i = 0; i < potentialities.Length; i++)
        {
            res[i] = new RIOModel.Potentiality(potentialities[i]);
        }
        Callback?.Invoke(res);
    }
    public async void GetAllSensors(Action<RIOModel.Sensor[]> Callback)
    {
        // Queried from the server on every call, so this does not depend on the geo_model cache.
        var allSensorsResp = await driver.eventDriver.findSensorsByProtocol(Protocol.REST);
        var allSensors = new List<RealSensor>(allSensorsResp);
        RIOModel.Sensor[] sensors = new RIOModel.Sensor[allSensors.Count];
        UnityEngine.Debug.Log("Sensors: " + allSensors.Count);
        for (int i = 0; i < allSensors.Count; i++)
        {
            sensors[i] = new RIOModel.Sensor(allSensors[i]);
        }
        Callback?.Invoke(sensors);
    }
    public void GetActuality(Action<RIOModel.Actuality[]> Callback)
    {
        var actualities = geo_model.node.Where(n => n.type.Name == "Actuality" && n.status.Length > 0 && n.status[0] == statusType.CREATED).ToArray();
        UnityEngine.Debug.Log("Actuality: " + actualities.Length);
        RIOModel.Actuality[] res = new RIOModel.Actuality[actualities.Length];
        for (int i = 0; i < actualities.Length; i++)
        {
            res[i] = new RIOModel.Actuality(actualities[i]);
        }
        Callback?.Invoke(res);
    }
    public async void GetObjective(Action<RIOModel.Objective[]> Callback)
    {
        // Also fetched live: Objective nodes in the collaborative-model namespace with CREATED
        // status and no property filter.
        node[] nodes = await driver.modelDriver.getNodesByTypesAndOrProperties(new XmlQualifiedName[] { new XmlQualifiedName("Objective", "http://fr.ixvitor.gind/collaborative-model") }, null, statusType.CREATED);
        UnityEngine.Debug.Log("Objective: " + nodes.Length);
        RIOModel.Objective[] objectives = new RIOModel.Objective[nodes.Length];
        for (int i = 0; i < nodes.Length; i++)
        {
            objectives[i] = new RIOModel.Objective(nodes[i]);
        }
        Callback?.Invoke(objectives);
    }

    public void GetCommunity(Action<RIOModel.Community[]> Callback)
    {
        var communities = geo_model.node.Where(n => n.type.Name == "Community" && n.status.Length > 0 && n.status[0] == statusType.CREATED).ToArray();
        UnityEngine.Debug.Log("Community: " + communities.Length);
        RIOModel.Community[] res = new RIOModel.Community[communities.Length];
        for (int i = 0; i < communities.Length; i++)
        {
            res[i] = new RIOModel.Community(communities[i]);
        }
        Callback?.Invoke(res);
    }
    public void GetGood(Action<RIOModel.Good[]> Callback)
    {
        var goods = geo_model.node.Where(n => n.type.Name == "Good" && n.status.Length > 0 && n.status[0] == statusType.CREATED).ToArray();
        UnityEngine.Debug.Log("Good: " + goods.Length);
        RIOModel.Good[] res = new RIOModel.Good[goods.Length];
        for (int i = 0; i < goods.Length; i++)
        {
            res[i] = new RIOModel.Good(goods[i]);
        }
        Callback?.Invoke(res);
    }
    /// <summary>
    /// Pushes one new Actuality node with a fresh "node-" plus UUID id and only a name property.
    /// The push is not awaited and geo_model is not updated, so GetActuality will not return the
    /// node until the use case is reloaded.
    /// </summary>
    public void AddActuality(string actuName = "Actuality_1")
    {
        var client = driver.modelDriver;
        client.push(new genericModel
        {
            node = new[] {
                new node {
                    property = new[] {
                        new property { name = "name", value = actuName},
                    },
                    id ="node-" + Util.generateUUID(),
                    type = new XmlQualifiedName("Actuality", "http://fr.ixvitor.gind/collaborative-model"),
                    status = new[]{statusType.CREATED},
                },
            }
        });
    }

    public async void DeduceActions(RIOModel.Objective[] objectives, Action<genericModel, node[]> Callback)
    {

        report[] reports;

        // With objectives, deduction is steered by a SatisfactionStrategy over their nodes; a null
        // or empty array falls back to a plain deduce.
        if (objectives != null && objectives.Length > 0)
        {
            var objectiveNode = objectives.Select(x => x.rioNode).ToArray();
            SatisfactionStrategy strat = new SatisfactionStrategy(objectiveNode);
            reports = await driver.processDriver.deduce(strat);
        }
        else
        {
            reports = await driver.processDriver.deduce();
        }

        // Only the first report is read, and its Item is cast to a result carrying the deduced
        // genericModel.
        result process_result = (result)reports[0].Item;
        Console.WriteLine("\tDeploy process... ");
        genericModel process_model = process_result.genericModel;

        node[] processNodes = GenericModelUtil.getNodesByType(new XmlQualifiedName("Process", "http://fr.ixvitor.gind/collaborative-model"), process_model);
        node processNode = processNodes[0];
        // Task nodes take geolocations from the objectives they satisfy before the model and tasks
        // are passed to Callback.
        var tasks = GenericModelUtil.getNodesByType(new XmlQualifiedName("Task", "http://fr.ixvitor.gind/collaborative-model"), process_model);
        tasks = await AffectGeolocalisationToTasks(tasks);
        Callback?.Invoke(process_model, tasks);
    }
    public async void Process(genericModel process_model, Action<LocalMonitoringExchangeListener> Callback)
    {
        Console.WriteLine("\tDeploy process... ");

        node[] processNodes = GenericModelUtil.getNodesByType(new XmlQualifiedName("Process", "http://fr.ixvitor.gind/collaborative-model"), process_model);
        // Only the first Process node of the model is deployed and run.
        node processNode = processNodes[0];

        var deployResult = await driver.processDriver.deploy(processNode);

        // The request names the process by its id and its 'name' property, targets the deployed
        // endpoint and sets onlyCurrentUser.
        RunProcessRequest request = new RunProcessRequest
        {
            sampledProcess = new sampledProcess
            {
                id = processNode.id,
                name = (PropertyUtil.findPropertyByName("name", processNode.property, false)).value
            },
            endpointAddress = deployResult.endpointAddress,
            requestHeaderContext = new RequestHeaderContext
            {
                onlyCurrentUser = true,
            }
        };
        // The monitoring and response listeners use fixed ports 9998 and 9999. Each is started
        // before its callback address is given to the server.
        monitoringListener = new LocalMonitoringExchangeListener(9998, "exchangesCallbackServer");
        monitoringListener.start();
        processResponseListener = new LocalProcessListener(9999, "myRespProcess");
        processResponseListener.start();
        processInstanceId = await driver.processDriver.runASync(request, processResponseListener.callbackAddress);
        // modelListener comes from LoadUseCase, so Process needs a completed load. It receives
        // everything needed to follow this run.
        modelListener.setProcessInstanceId(processInstanceId);
        modelListener.setDeployResult(deployResult);
        modelListener.setMonitoringExchangeListener(monitoringListener);
        modelListener.setProcessResponseListener(processResponseListener);

        UnityEngine.Debug.Log("\tprocess started");


        // Supervision and the exchange subscription are requested only after the run starts,
        // because both need the instance id. Callback gets the monitoring listener once both
        // requests finish.
        var superviseResp = await driver.processDriver.supervise(processInstanceId);
        var subscribeResp = await driver.processDriver.subscribeExchangesByInstance(processInstanceId, monitoringListener.callbackAddress);

        UnityEngine.Debug.Log("\tsubscription achieved");

        Callback?.Invoke(monitoringListener);
    }

    public async void WaitForChanges(Action<bool> Callback)
    {
        // Null before Process has run, or after StopProcess.
        if (processResponseListener == null)
        {
            Callback?.Invoke(false);
            return;
        }
        // Polls once a second while the listener reports ready, and returns true once it stops
        // being ready, or false once it is cleared by StopProcess.
        while (processResponseListener != null && processResponseListener.isReady())
        {
            await Task.Delay(TimeSpan.FromSeconds(1));
        }
        Callback?.Invoke(processResponseListener != null);

    }

    /// <summary>
    /// Sets each task's geolocation in place from the Actuality or Potentiality that its objective
    /// concerns, and returns the same array.
    /// </summary>
    public async Task<node[]> AffectGeolocalisationToTasks(node[] tasks)
    {

        foreach (var task in tasks)
        {
            nodeBrokenEdge[] createdBys = GenericModelUtil.getBrokenEdgesByType(new XmlQualifiedName("Created_By", "http://fr.ixvitor.gind/collaborative-model"), task);
            // A task is left unchanged if it has no Created_By edge, or if its first such edge has
            // no 'satisfies' property.
            if (createdBys.Length > 0)
            {
                nodeBrokenEdge createdBy = createdBys[0];
                property satisfies = PropertyUtil.findPropertyByName("satisfies", createdBy.edge.property, false);
                if (satisfies != null)
                {
                    string satisfiesValue = satisfies.value;
                    // The 'satisfies' value is a JSON array; each element becomes a row of
                    // properties, and only the first row's id is used.
                    List<List<property>> properties = PropertyUtil.convertJSONArrayToTable(JArray.Parse(satisfiesValue));
                    string objectiveId = PropertyUtil.findPropertyByName("id", properties.First().ToArray(), false).value;
                    // The id is matched against modelNodeId in suffixed form. For example, obj1
                    // becomes obj1_c__ plus the friendly collaboration name, then _k__ plus the
                    // friendly space name.
                    objectiveId = objectiveId + "_c__" + RegExpHelper.toRegexFriendlyName(collaborationName) + "_k__" + RegExpHelper.toRegexFriendlyName(knowledgeSpaceName);
                    // Backslashes are doubled before quotes are escaped, so the backslashes added
                    // for quotes are not doubled again; a"b becomes a\"b inside the double-quoted
                    // literal.
                    string escapedObjectiveId = objectiveId == null ? null : objectiveId.Replace("\\", "\\\\").Replace("\"", "\\\"");
                    genericModel ap_model = await driver.modelDriver.query("match (o:`" + QNameUtil.collab("Objective") + "` { modelNodeId: \"" + escapedObjectiveId + "\"} )-[c:`" + QNameUtil.collab("Concerns") + "`]->(ap) where ap:`" + QNameUtil.collab("Actuality") + "` or ap:`" + QNameUtil.collab("Potentiality") + "` return ap");
                    // Takes the first matching Actuality or Potentiality; with no match the task
                    // keeps its own geolocation.
                    if (ap_model.node != null && ap_model.node.Length > 0)
                        task.geolocation = ap_model.node[0].geolocation;
                }
            }
        }
        return tasks;
    }
    public async void StopProcess(Action Callback = null)
    {

        // Any exception from the delete is swallowed, so the listeners below are still stopped.
        try
        {
            var resDelete = await driver.processDriver.delete(processInstanceId);
        }
        catch (Exception)
        {
        }
        // Clearing these fields ends any running WaitForChanges loop with false.
        if (processResponseListener != null)
        {
            processResponseListener.stop();
            processResponseListener = null;
        }
        if (monitoringListener != null)
        {
            monitoringListener.stop();
            monitoringListener = null;
        }
        Callback?.Invoke();
    }

    /// <summary>
    /// Stops the model listener first, then everything StopProcess stops. Callback runs after
    /// StopProcess has cleared the process listeners.
    /// </summary>
    public void Exit(Action Callback = null)
    {
        if (modelListener != null)
        {
            modelListener.stop();
            modelListener = null;
        }
        StopProcess(Callback);
    }
}
