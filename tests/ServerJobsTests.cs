using brivonor;
using fenrato;
using fr_ixvitor_gind_model;
using gind_csharp_driver_rest;
using gind_csharp_utils;
using Newtonsoft.Json.Linq;
using obtaza;
using stand_in;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml;
using Xunit;

// Each job of the stand-in for the back-end servers, through RestDriver as a caller builds it; every test gets a fresh server.
public class ServerJobsTests : IDisposable
{
    /// <summary>
    /// Open uses these space and collaboration names, and UseCase reads them back from the context.
    /// </summary>
    const string Collab = "R-IO Suite WorkSpace", Aude = "Aude Flooding";
    static readonly string Root = FindRoot(AppContext.BaseDirectory), Config = Path.Combine(Root, "unified_config.properties");
    /// <summary>
    /// xUnit builds a new instance for each test, so this initializer starts one server per test;
    /// Dispose stops it before the next test reuses the same ports.
    /// </summary>
    readonly IDisposable server = StubServer.Start(Path.Combine(Root, "stubs", "Server", "seed.json"), Config);
    public void Dispose() => server.Dispose();

    /// <summary>
    /// Walks up from the output folder, trimming either separator. It throws once GetDirectoryName
    /// gives null at the file system root without having found gind.sln.
    /// </summary>
    static string FindRoot(string dir) => File.Exists(Path.Combine(dir, "gind.sln")) ? dir : FindRoot(Path.GetDirectoryName(dir.TrimEnd('/', '\\')) ?? throw new Exception("no repository root"));
    /// <summary>
    /// Every type name in these tests lives in the collaborative namespace, so T only adds that
    /// namespace to a local name.
    /// </summary>
    static XmlQualifiedName T(string name) => new XmlQualifiedName(name, QNameUtil.COLLAB_NS);
    /// <summary>
    /// A minimal node with the CREATED status and a single name property, enough for the server to
    /// accept it.
    /// </summary>
    static node Node(string id, string type, string name) => new node { id = id, type = T(type), status = new[] { statusType.CREATED }, property = new[] { new property { name = "name", value = name } } };
    static string Prop(node n, string name) => PropertyUtil.findPropertyByName(name, n.property).value;
    /// <summary>
    /// Polls at most 200 times, 25 ms apart (about 5 s), and stops early once ok holds. It then
    /// asserts once more, so a timeout fails the test instead of passing silently.
    /// </summary>
    static async Task Until(Func<Task<bool>> ok) { for (int i = 0; i < 200 && !await ok(); i++) await Task.Delay(25); Assert.True(await ok()); }
    static Task Until(Func<bool> ok) => Until(() => Task.FromResult(ok()));
    /// <summary>
    /// Returns the status code without throwing on errors, so tests can check that a listener
    /// answers 500.
    /// </summary>
    static async Task<System.Net.HttpStatusCode> Post(string url, string body) { using var http = new HttpClient(); return (await http.PostAsync(url, new StringContent(body))).StatusCode; }

    /// <summary>
    /// getUsecaseContext selects the knowledge space within the collaboration, and the model,
    /// process and detection calls that follow act on it; the context also lands on
    /// SystemUser.DEFAULT_ADMIN.
    /// </summary>
    static async Task<RestDriver> Open(string space = Aude)
    {
        var d = new RestDriver(Config, SystemUser.DEFAULT_ADMIN);
        await d.metaModelDriver.getUsecaseContext(space, Collab);
        return d;
    }

    static async Task<(DeployResult deployed, string id, genericModel model)> Run(RestDriver d, string callback, params string[] objectiveIds)
    {
        var objectives = await d.modelDriver.getNodesByTypesAndOrProperties(new[] { T("Objective") }, null, statusType.Item);
        var model = (await d.processDriver.deduce(new SatisfactionStrategy(objectiveIds.Select(i => objectives.Single(o => o.id == i)).ToArray())))[0].Item.genericModel;
        var process = GenericModelUtil.getNodesByType(T("Process"), model)[0];
        var deployed = await d.processDriver.deploy(process);
        // The run names the process by its id and name property and sends it to the endpoint
        // address that deploy returned.
        var request = new RunProcessRequest { sampledProcess = new sampledProcess { id = process.id, name = Prop(process, "name") }, endpointAddress = deployed.endpointAddress, requestHeaderContext = new RequestHeaderContext { onlyCurrentUser = true } };
        return (deployed, await d.processDriver.runASync(request, callback), model);
    }

    /// <summary>
    /// Writes each model event as one line, so ModelEvents can compare the whole ordered sequence.
    /// An added node's line ends with the type name of its first geolocation item, or with nothing
    /// when it has no geolocation.
    /// </summary>
    class Events : ModelListener
    {
        public readonly ConcurrentQueue<string> Got = new();
        public Events(int port) : base(port, "modelEvents") { }
        public override void onAddNodeEvent(addNodeEvent r) => Got.Enqueue("addNode " + r.node.id + " " + r.node.geolocation?[0].Item.GetType().Name);
        public override void onUpdateNodeEvent(updateNodeEvent r) => Got.Enqueue("updateNode " + Prop(r.node, "name"));
        public override void onRemoveNodeEvent(removeNodeEvent r) => Got.Enqueue("removeNode " + r.node.id);
        public override void onAddEdgeEvent(addEdgeEvent r) => Got.Enqueue("addEdge " + r.edge.id);
        public override void onUpdateEdgeEvent(updateEdgeEvent r) => Got.Enqueue("updateEdge " + r.edge.id);
        public override void onRemoveEdgeEvent(removeEdgeEvent r) => Got.Enqueue("removeEdge " + r.edge.id);
    }

    /// <summary>
    /// Records only the ids of the tasks pushed to this user's callback.
    /// </summary>
    class Inbox : AppTaskListener
    {
        public readonly ConcurrentQueue<string> Got = new();
        public Inbox(int port) : base(port) { }
        public override void onReceiveTask(AppTask task) => Got.Enqueue(task.getId());
    }

    class Monitor : MonitoringExchangeListener
    {
        public readonly ConcurrentQueue<monitoringInstanceProgression> Got = new();
        public Monitor(int port) : base(port, "exchanges") { }
        public override void onReceiveMonitoringProcessInstanceProgressionEvent(monitoringProcessInstanceProgressionEvent e) => Got.Enqueue(e.monitoringInstanceProgression);
    }

    class Responses : ProcessResponseListener
    {
        public readonly ConcurrentQueue<sendASyncResponse> Got = new();
        public Responses(int port) : base(port, "responses") { }
        public override void onReceiveProcessResponse(sendASyncResponse r) => Got.Enqueue(r);
    }

    /// <summary>
    /// The repository config puts the model server on localhost 9102. A copy of it without the
    /// r-iota lines must fail and name that key.
    /// </summary>
    [Fact]
    public void Connect()
    {
        var d = new RestDriver(Config, SystemUser.DEFAULT_ADMIN);
        Assert.Equal("http://localhost:9102/r-ioda", RestDriver.RIODA_SERVER_ADDRESS);
        // String concatenation never gives null, so this only checks that the three getters do not
        // throw.
        Assert.NotNull(d.getVersion() + d.getCreationDate() + d.getUnityVersion());
        string partial = Path.GetTempFileName();
        File.WriteAllLines(partial, File.ReadAllLines(Config).Where(l => !l.StartsWith("r-iota")));
        try { Assert.Contains("r-iota...port", Assert.Throws<Exception>(() => new RestDriver(partial, SystemUser.DEFAULT_ADMIN)).Message); }
        finally { File.Delete(partial); }
    }

    [Fact]
    public async Task UseCase()
    {
        var d = await Open();
        var c = SystemUser.DEFAULT_ADMIN.getUsecaseContext();
        Assert.Equal((Aude, Collab, "collaborative"), (c.getKnowledgeSpaceName(), c.getCollaborationName(), c.getEffectiveDomain().name));
        d.metaModelDriver.setProjectMode(ProjectMode.Design);
        // setProjectMode changes the same context object that getUsecaseContext returned, not a
        // copy.
        Assert.Equal(ProjectMode.Design, c.projectMode);
        await Assert.ThrowsAsync<Exception>(() => d.metaModelDriver.getUsecaseContext("Unknown Space", Collab));
        // Asking for another known space returns that space's context, while an unknown one
        // throws.
        Assert.Equal("WELVIREL PRIBENIA Crisis", (await d.metaModelDriver.getUsecaseContext("WELVIREL PRIBENIA Crisis", Collab)).knowledgeSpaceName);
    }

    [Fact]
    public async Task Models()
    {
        var d = await Open(); var m = d.modelDriver;
        // push is not awaited, so the test polls until the CREATED Goods number two: the node just
        // pushed and one already there.
        m.push(new genericModel { node = new[] { Node("sand\"bags", "Good", "Sandbags") } });
        await Until(async () => (await m.getNodesByTypesAndOrProperties(new[] { T("Good") }, null, statusType.CREATED)).Length == 2);
        // Pushing the same id again replaces its name, and the new edge is added; pushpull answers
        // with the whole model.
        var all = await m.pushpull(new genericModel { node = new[] { Node("sand\"bags", "Good", "Sandbag stock") }, edge = new[] { new edge { id = "protects_1", type = T("Protects"), source = "sand\"bags", target = "community_1" } } });
        Assert.Equal("Sandbag stock", Prop(all.node.Single(n => n.id == "sand\"bags"), "name"));
        Assert.Contains(all.edge, e => e.id == "protects_1");
        Assert.Equal(all.node.Length, (await m.reload()).node.Length);
        // A node without id, type or properties is rejected, and the awaited push throws.
        await Assert.ThrowsAsync<Exception>(() => m.push(new genericModel { node = new[] { new node() } }));
        // The query text carries a quoted string and an '&'; exactly one node matches either name.
        Assert.Single((await m.query("match (n:instance) where n.name = 'Sandbag stock' or n.name = 'Pump #2 & hose' return n")).node);

        Assert.Equal(10, (await m.query("match (n:instance) where n.geolocation contains 'itemView' return n")).node.Length);
        Assert.Equal(4, (await m.query("match (n:instance:`" + QNameUtil.collab("Objective") + "`) return n")).node.Length);
        // Builds the quoted modelNodeId literal: the id followed by a suffix made from the
        // collaboration and space names with spaces as underscores, with backslashes and quotes
        // escaped as in a JSON string. For the id sand"bags it gives
        // "sand\"bags_c__R_IO_Suite_WorkSpace_k__Aude_Flooding", quotes included.
        string Mid(string id) => "\"" + (id + "_c__R_IO_Suite_WorkSpace_k__Aude_Flooding").Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        Assert.Equal("potentiality_1", (await m.query("match (o:`" + QNameUtil.collab("Objective") + "` { modelNodeId: " + Mid("objective_3") + "} )-[c:`" + QNameUtil.collab("Concerns") + "`]->(ap) where ap:`"
            + QNameUtil.collab("Actuality") + "` or ap:`" + QNameUtil.collab("Potentiality") + "` return ap")).node.Single().id);
        Assert.Equal("community_1", (await m.query("match (g { modelNodeId: " + Mid("sand\"bags") + "})-[:`" + QNameUtil.collab("Protects") + "`]->(c) return c")).node.Single().id);
        // A query that deletes is refused with an exception.
        await Assert.ThrowsAsync<Exception>(() => m.query("match (n) delete n"));

        Assert.Equal(4, (await m.getNodesByTypesAndOrProperties(new[] { T("Objective") }, null, statusType.Item)).Length);
        Assert.Equal("sensor_1", (await m.getNodesByTypesAndOrProperties(new[] { T("Sensor") }, new[] { new property { name = "protocol", value = "REST" } })).Single().id);
        // No Objective has the instance status, so the filter gives an empty array rather than
        // throwing.
        Assert.Empty(await m.getNodesByTypesAndOrProperties(new[] { T("Objective") }, null, statusType.instance));
        Assert.Equal(T("Potential"), (await m.getNodeById("potential_1")).type);
        Assert.Equal("actuality_2", (await m.getEdgeById("concerns_2")).target);
        // Removals answer with the removed edge or node as it was before removal.
        Assert.Equal("concerns_2", (await m.removeEdgeById("concerns_2")).id);
        Assert.Equal("Sandbag stock", Prop(await m.removeNodeById("sand\"bags"), "name"));
        // protects_1 had sand"bags as its source, so removing that node also removed the edge.
        await Assert.ThrowsAsync<Exception>(() => m.getEdgeById("protects_1"));
        await Assert.ThrowsAsync<Exception>(() => m.getNodeById("sand\"bags"));
        await Assert.ThrowsAsync<Exception>(() => m.removeEdgeById("concerns_2"));
    }

    [Fact]
    public async Task ModelEvents()
    {
        var d = await Open(); var m = d.modelDriver;
        var listener = new Events(15201);
        listener.start();
        try
        {
            // Subscribing to the topic answers with an address that starts with the listener's
            // callback address; a topic the server does not know throws.
            Assert.StartsWith(listener.callbackAddress, await m.subscribeOn(new XmlQualifiedName("allNodeAndEventTopic", "http://www.ixvitor.gind.fr/EventType"), listener.callbackAddress));
            await Assert.ThrowsAsync<Exception>(() => m.subscribeOn(new XmlQualifiedName("otherTopic", "http://www.ixvitor.gind.fr/EventType"), listener.callbackAddress));
            // A body that is no notification gets an error, and the listener goes on.
            Assert.Equal(System.Net.HttpStatusCode.InternalServerError, await Post(listener.callbackAddress, "no notification"));
            var good = Node("good_2", "Good", "Sandbags");
            good.geolocation = new[] { new geolocation { Item = new circle { point = new point { latitude = 43.2m, longitude = 2.4m }, radius = 50 } } };
            var protects = new edge { id = "protects_1", type = T("Protects"), source = "good_2", target = "community_1" };
            // The first pushpull adds the node and the edge; the second, with the name changed,
            // updates both. Removing the node then drops its edge before the node itself.
            await m.pushpull(new genericModel { node = new[] { good }, edge = new[] { protects } });
            good.property[0].value = "Sandbag stock";
            await m.pushpull(new genericModel { node = new[] { good }, edge = new[] { protects } });
            await m.removeNodeById("good_2");
            string[] expected = { "addNode good_2 circle", "addEdge protects_1", "updateNode Sandbag stock", "updateEdge protects_1", "removeEdge protects_1", "removeNode good_2" };
            await Until(() => listener.Got.Count >= expected.Length);
            // Waiting only for the count, then comparing the full queue, makes any extra, missing
            // or reordered event fail the test.
            Assert.Equal(expected, listener.Got);
        }
        finally { listener.stop(); }
    }

    [Fact]
    public async Task Sensors()
    {
        var d = await Open(); var e = d.eventDriver;
        var sensors = await e.findSensorsByProtocol(Protocol.REST);
        Assert.Equal("water level sensor", Assert.Single(sensors).getName());
        Assert.Empty(await e.findSensorsByProtocol(Protocol.WSN));
        // Sending on a sensor that has not been started throws.
        await Assert.ThrowsAsync<Exception>(() => e.sendEventOnJSONConnector(sensors[0], smokeEvent: new dataSmoke { value = true }));
        Assert.True(await e.startSensors(sensors));
        // Once the sensor is started, an event with a position and body, presence and smoke values
        // is accepted. The server stores it on the sensor node: eventCount goes to "1", and
        // lastEvent holds the body text.
        Assert.True(await e.sendEventOnJSONConnector(sensors[0], new position1 { latitude = 43.2m, longitude = 2.4m }, new dataBody { value = "level 3m" }, new dataPresence { value = true }, new dataSmoke { value = false }));
        var n = await d.modelDriver.getNodeById("sensor_1");
        Assert.Equal("1", Prop(n, "eventCount"));
        Assert.Contains("level 3m", Prop(n, "lastEvent"));
        await e.stopSensor(sensors[0]);
        // A stopped sensor refuses events again.
        await Assert.ThrowsAsync<Exception>(() => e.sendEventOnJSONConnector(sensors[0], bodyEvent: new dataBody { value = "x" }));
        await e.startSensor(sensors[0]);
        Assert.True(await e.stopSensors(sensors));
        d.metaModelDriver.setProjectMode(ProjectMode.Simulate);
        // isSimulation follows the project mode set on the use case context: true for Simulate,
        // false for Real.
        Assert.True(e.isSimulation());
        d.metaModelDriver.setProjectMode(ProjectMode.Real);
        Assert.False(e.isSimulation());
    }

    [Fact]
    public async Task UsersAndTodo()
    {
        var d = await Open();
        // refreshUsers lists the users in this order, and findUserById then searches that list,
        // giving null for an unknown id.
        Assert.Equal(new[] { "admin", "operator" }, (await d.appUserTaskDriver.refreshUsers()).Select(u => u.getId()));
        var admin = d.appUserTaskDriver.findUserById("admin");
        Assert.Null(d.appUserTaskDriver.findUserById("nobody"));
        var inbox = new Inbox(15301);
        // The listener is given to the user before it starts, so tasks pushed to its port reach
        // admin's list as well as the inbox.
        admin.affectTaskListener(inbox);
        inbox.start();
        try
        {
            Assert.True(await admin.login());
            Assert.Empty(await admin.refreshTodoList());
            Assert.Equal(System.Net.HttpStatusCode.InternalServerError, await Post(inbox.callbackAddress, JSONMarshaller.marshall(new toDo { userId = "operator", task = new task { taskId = "other" } })));
            using (var http = new HttpClient())
                (await http.PostAsync(inbox.callbackAddress, new StringContent(JSONMarshaller.marshall(new toDo { userId = "admin", task = new task { taskId = "direct", name = "direct" } })))).EnsureSuccessStatusCode();
            Assert.NotNull(admin.findTaskById("direct"));
            var (_, id, _) = await Run(d, null, "objective_1");
            // The inbox then holds two ids: the task posted directly and the one the started
            // process assigns.
            await Until(() => inbox.Got.Count == 2);
            var task = (await admin.refreshTodoList()).Single(t => t.getTask().processInstanceId == id);
            // updateTask is not awaited here, so the test polls the refreshed list until that task
            // shows closed.
            admin.updateTask(task, StatusType2.closed);
            await Until(async () => (await admin.refreshTodoList()).Single(t => t.getId() == task.getId()).status == StatusType2.closed);
            // Closing a task that is already closed throws, and so does updating an unknown task.
            await Assert.ThrowsAsync<Exception>(() => admin.driverTask.updateTask(task.getTask(), "admin", StatusType2.closed));
            await Assert.ThrowsAsync<Exception>(() => admin.driverTask.updateTask(new task { taskId = "nothing" }, "admin", StatusType2.ACCEPTED));
            Assert.True(await admin.logout());
        }
        finally { inbox.stop(); }
    }

    [Fact]
    public async Task Processes()
    {
        var d = await Open(); var p = d.processDriver;
        // deduce with no strategy throws.
        await Assert.ThrowsAsync<Exception>(() => p.deduce());
        var monitor = new Monitor(15401); var responses = new Responses(15402);
        monitor.start(); responses.start();
        try
        {
            Assert.Equal(System.Net.HttpStatusCode.InternalServerError, await Post(monitor.callbackAddress, "no notification"));
            Assert.Equal(System.Net.HttpStatusCode.InternalServerError, await Post(responses.callbackAddress, "no response"));
            // Objectives 1 and 3 yield two tasks in this order. The run's final response goes to
            // the responses listener.
            var (deployed, id, model) = await Run(d, responses.callbackAddress, "objective_1", "objective_3");
            var tasks = GenericModelUtil.getNodesByType(T("Task"), model);
            Assert.Equal(new[] { "Task_Evacuate the flooded road", "Task_Secure the bridge" }, tasks.Select(t => Prop(t, "name")));
            // The second task's Created_By edge has a satisfies property, a JSON array of property
            // lists; the id in its first entry is objective_3.
            string satisfies = PropertyUtil.findPropertyByName("satisfies", GenericModelUtil.getBrokenEdgesByType(T("Created_By"), tasks[1])[0].edge.property).value;
            Assert.Equal("objective_3", PropertyUtil.convertJSONArrayToTable(JArray.Parse(satisfies))[0].Single(q => q.name == "id").value);
            Assert.Equal(3, model.edge.Count(e => e.mode == RelationModeType.then));

            // Supervising and subscribing makes the first progression event arrive, with one
            // exchange recorded so far.
            Assert.True(await p.supervise(id));
            Assert.True(await p.subscribeExchangesByInstance(id, monitor.callbackAddress));
            await Until(() => monitor.Got.Count == 1);
            Assert.Single(await p.exchangesByInstance(id));
            var admin = (await d.appUserTaskDriver.refreshUsers()).Single(u => u.getId() == "admin");
            // The single task of this instance that is not closed yet, which moves from the first
            // task to the second as they close.
            async Task<task> Pending() => (await admin.driverTask.getTodoList(admin.user)).Single(t => t.task.processInstanceId == id && t.status != StatusType2.closed).task;
            var first = await Pending();
            Assert.True(await p.pause(id));
            // While the instance is paused, closing its task throws; after resume the same update
            // succeeds.
            await Assert.ThrowsAsync<Exception>(() => admin.driverTask.updateTask(first, "admin", StatusType2.closed));
            Assert.True(await p.resume(id));
            await admin.driverTask.updateTask(first, "admin", StatusType2.closed);
            var second = await Pending();
            await admin.driverTask.updateTask(second, "admin", StatusType2.ACCEPTED);
            await admin.driverTask.updateTask(second, "admin", StatusType2.closed);
            await Until(() => monitor.Got.Count == 5 && responses.Got.Count == 1);
            Assert.Equal(ProcessStatusType.processCompleted, responses.Got.Single().processStatus);
            // Five progression events arrive, with the step moving from 1 to 2 once; the last one
            // reports 2 of 2 steps and a completed process.
            Assert.Equal(new[] { 1, 1, 2, 2, 2 }, monitor.Got.Select(g => g.currentStep));
            var last = monitor.Got.Last();
            Assert.Equal((2, ProcessStatusType.processCompleted), (last.totalSteps, last.processStatus));
            // The in body of the last exchange is a human task; its out body carries the bridge
            // task, achieved and accepted.
            Assert.True(HumanTaskUtil.isHumanTask(SOAPSender.ParseSoapMsgAndGetBody(last.lastExchange.exchange.@in)));
            var done = HumanTaskUtil.getHumanTask(SOAPSender.ParseSoapMsgAndGetBody(last.lastExchange.exchange.Item));
            Assert.Equal(("Task_Secure the bridge", HumanTaskUtil.AchievedType.achieved, HumanTaskUtil.AcceptanceType.accepted), (Prop(done, "name"), HumanTaskUtil.getAchievedStatus(done), HumanTaskUtil.getAcceptanceStatus(done)));
            Assert.Equal(5, (await p.exchangesByInstance(id)).Length);
            Assert.True(await p.delete(id));
            // After delete, the instance's exchanges can no longer be read.
            await Assert.ThrowsAsync<Exception>(() => p.exchangesByInstance(id));

            var (other, cancelled, _) = await Run(d, null, "objective_2");
            Assert.True(await p.cancel(cancelled));
            Assert.DoesNotContain(await admin.driverTask.getTodoList(admin.user), t => t.task.processInstanceId == cancelled);
            await Assert.ThrowsAsync<Exception>(() => p.pause(cancelled));
            Assert.True(await p.undeploy(deployed) && await p.undeploy(other));
            // Each deployment can be undeployed once; a second undeploy throws.
            await Assert.ThrowsAsync<Exception>(() => p.undeploy(deployed));
        }
        finally { monitor.stop(); responses.stop(); }
    }

    [Fact]
    public async Task Detection()
    {
        var d = await Open();
        var (_, id, _) = await Run(d, null, "objective_1", "objective_2", "objective_3", "objective_4");
        // Detection runs an FScoreStrategy against the instance and reads the divergence index of
        // its first report.
        async Task<double> Index() => (await d.detectionDriver.detect(new FScoreStrategy(), id)).detectionReports[0].Item.divergenceIndice;
        Assert.Equal(1.0, await Index());
        d.modelDriver.push(new genericModel { node = new[] { Node("actuality_3", "Actuality", "Dike breach") } });
        // push is not awaited, so the index is polled until the extra Actuality pulls it below
        // 1.0.
        await Until(async () => await Index() < 1.0);
        // Detection on an instance id the server does not know throws.
        await Assert.ThrowsAsync<Exception>(() => d.detectionDriver.detect(new FScoreStrategy(), "no-such-instance"));
    }
}
