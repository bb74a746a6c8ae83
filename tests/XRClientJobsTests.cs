// The XR client's jobs through the scene and the commands of example/, against the server stand-in.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Example;
using fenrato;
using fr_ixvitor_gind_model;
using gind_csharp_driver_rest;
using gind_csharp_utils;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class XRClientJobsTests : IDisposable
{
    const string Connect = "Canvas/PanelConnect/", Rio = "Canvas/PanelInGame/RioInterface/", List = Rio + "Objectives/List";
    const string Evacuate = "Evacuate the flooded road", Contain = "Contain the overflow", Secure = "Secure the bridge", Supply = "Supply the school";
    readonly StringWriter log = new();
    readonly IDisposable server = ExampleRunsTests.StartServer();
    readonly Scene scene;

    public XRClientJobsTests()
    {
        Engine.Clear();
        Engine.Log = TextWriter.Synchronized(log);
        PlayerPrefs.DeleteAll();
        scene = Scene.Build();
    }

    /// <summary>Exits the handler; waits for its listeners to stop (fixed ports) and for WaitForChanges (1 s polls) to see it.</summary>
    public void Dispose()
    {
        var h = RioManager.Handler;
        bool running = h?.processResponseListener != null;
        RioManager.Instance?.Disconnect();
        Until(() => h?.processResponseListener == null && h?.monitoringListener == null);
        if (running) Engine.Run(1.1f);
        Engine.Clear();
        server.Dispose();
    }

    static string ConfigFile => Path.Combine(Application.streamingAssetsPath, "unified_config.properties");
    static bool On(string path) => Commands.Find(path).activeSelf;
    static void Run(params string[] lines) { foreach (var l in lines) Assert.True(Commands.Execute(l)); }
    static T Wait<T>(Func<Task<T>> f) => Task.Run(f).GetAwaiter().GetResult();
    static void Until(Func<bool> ok, int seconds = 20)
    {
        for (var w = Stopwatch.StartNew(); !ok() && w.Elapsed.TotalSeconds < seconds;) Engine.Run(0.05f);
        Assert.True(ok());
    }
    static Transform[] Kids(Transform t) => t.GetComponentsInChildren<Transform>(true).Where(k => k.parent == t).ToArray();
    static string[] Rows() => Kids(Commands.Find(List).transform).Select(k => k.name).ToArray();
    MapEntity[] Markers() => scene.AudeMap.transform.GetComponentsInChildren<MapEntity>(true).Where(m => m != null && m.name.Contains('-')).ToArray();
    Transform[] Canvases() => Kids(scene.AudeMap.transform).Where(k => k.name == "UI_TaskCanvas(Clone)").ToArray();
    /// <summary>A column as text: "_" for each padding slot, then the task titles.</summary>
    static string Layout(Transform column) => string.Join(" ", Kids(column).Select(k => k.name == "UI_EmptyTask(Clone)" ? "_" : k.GetComponentInChildren<Text>().text));
    static Vector2 MapPos(double lat, double lon) => new((float)(-1000 + 4000 * (lon - 2.2)), (float)(-1000 + 5000 * (lat - 43)));
    static void Near(Vector2 expected, Vector2 actual) => Assert.True(Math.Abs(expected.x - actual.x) + Math.Abs(expected.y - actual.y) < 0.1f, $"expected {expected}, got {actual}");

    /// <summary>
    /// Photon connects, the user joins with the host localhost, and the use case loads: the deduce button shows once the objectives
    /// are loaded, the markers are placed.
    /// </summary>
    void Join()
    {
        Run("wait 0.2", $"type {Connect}InputHost localhost", $"click {Connect}ConnectButton");
        Engine.Step();
        Assert.True(On("Canvas/PanelInGame"));
        Assert.False(On(Rio + "DeduceButton"));
        Until(Loaded);
    }

    bool Loaded() => Rows().Length == 4 && On(Rio + "DeduceButton") && Markers().Length == 10;

    void Unloaded()
    {
        Assert.Null(RioManager.Handler);
        Assert.Empty(Rows());
        Assert.Empty(Markers());
        Assert.False(On(Rio + "DeduceButton"));
    }

    void Deduce()
    {
        Join();
        Run($"click {Rio}DeduceButton");
        Assert.False(On(Rio + "DeduceButton") || On(Rio + "DeployButton"));
        Until(() => On(Rio + "DeployButton"));
    }

    void Deploy()
    {
        Deduce();
        Run($"click {Rio}DeployButton");
        Assert.False(On(Rio + "DeployButton") || On(Rio + "DeduceButton"));
        Until(() => On(Rio + "ActualityButton"));
    }

    /// <summary>The library as the admin user, who gets the run's human tasks.</summary>
    static RestDriver Driver()
    {
        var d = new RestDriver(ConfigFile, SystemUser.DEFAULT_ADMIN);
        Wait(() => d.metaModelDriver.getUsecaseContext("Aude Flooding", "R-IO Suite WorkSpace"));
        return d;
    }

    static AppUser Admin() => Wait(() => Driver().appUserTaskDriver.refreshUsers()).Single(u => u.getId() == "admin");

    [Fact]
    public void ConnectAndLoad()
    {
        Assert.True(On("Canvas/PanelHide"));
        Run("wait 0.2");
        Assert.False(On("Canvas/PanelHide"));
        Assert.True(On(Connect));
        Assert.Equal("riosuite", Commands.Get<InputField>(Connect + "InputHost").text);

        // The typed host goes into the temp copy of the config, the room is joined and the use case reaches RioInterface and RioMap.
        Join();
        Assert.Contains("host = localhost", File.ReadAllLines(ConfigFile));
        Assert.False(On(Connect));
        Assert.Equal("aude", RioManager.Config.name);
        Assert.True(RioManager.Handler.modelListener.isReady());
        // Reloading the use case moves the model events to a new listener on the same port.
        var first = RioManager.Handler.modelListener;
        RioManager.Handler.ReloadCurrentUseCase(null);
        Until(() => RioManager.Handler.modelListener != first && RioManager.Handler.modelListener.isReady());
        Assert.False(first.isReady());

        // Unloaded, then loaded again by name.
        scene.Rio.Disconnect();
        Engine.Step();
        Unloaded();
        scene.Rio.LoadByName("AUDE");
        Until(Loaded);

        // Leaving the room unloads; the field shows the saved host.
        Run("click Canvas/PanelInGame/DisconnectButton", "wait 0.1");
        Unloaded();
        Assert.True(On(Connect));
        Assert.False(On("Canvas/PanelInGame"));
        Assert.Equal("localhost", Commands.Get<InputField>(Connect + "InputHost").text);

        // An empty field joins with the default host, which can't be reached here.
        Run($"type {Connect}InputHost", $"click {Connect}ConnectButton");
        Assert.Contains("host = riosuite", File.ReadAllLines(ConfigFile));
        Assert.Contains("host = localhost", File.ReadAllLines(Path.Combine(ExampleRunsTests.Root, "unified_config.properties")));
        Until(() => log.ToString().Contains("riosuite:"));
        Assert.True(On("Canvas/PanelInGame"));
        Assert.Empty(Rows());
    }

    [Fact]
    public void Map()
    {
        // A sensor without a location reaches RioMap and gets no marker.
        var d = Driver();
        var sensor = new node { id = "sensor_2", type = new XmlQualifiedName("Sensor", QNameUtil.COLLAB_NS), status = new[] { statusType.CREATED }, property = new[] { new property { name = "name", value = "spare sensor" }, new property { name = "protocol", value = "REST" } } };
        Wait(() => d.modelDriver.pushpull(new genericModel { node = new[] { sensor } }));

        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
        try
        {
            Join();
            Assert.Contains("Sensors: 2", log.ToString());
            // One marker per located node, from the prefab of its kind (its colour), named by MapEntity.SetType and labelled with the node's name.
            var r = scene.RioMap;
            var expected = new Dictionary<string, (MapEntity, string)>
            {
                ["Person-firemanPaul"] = (r.fireman, "fireman Paul"), ["Person-rescuerLea"] = (r.rescuer, "rescuer Lea"), ["Community-Trebesinhabitants"] = (r.community, "Trebes inhabitants"),
                ["Sensor-waterlevelsensor"] = (r.sensor, "water level sensor"), ["Actuality-FloodedroadD118"] = (r.actuality, "Flooded road D118"),
                ["Actuality-AudeoverflowatTrebes"] = (r.actuality, "Aude overflow at Trebes"), ["Potentiality-Bridgecollapse"] = (r.potentials, "Bridge collapse"),
                ["Potentiality-Isolatedschool"] = (r.potentials, "Isolated school"), ["Potential-Floodzone"] = (r.potentialsWithRange, "Flood zone"), ["Good-Pumpingstation"] = (r.good, "Pumping station")
            };
            static Color Colour(MapEntity m) => m.GetComponentInChildren<MeshRenderer>().material.color;
            Assert.Equal(expected.OrderBy(x => x.Key).Select(x => (x.Key, Colour(x.Value.Item1), x.Value.Item2)), Markers().OrderBy(m => m.name).Select(m => (m.name, Colour(m), m.GetComponentInChildren<Text>().text)));

            // Map positions (x, z) between the corners NE 43.40 N 2.70 E = (1000, 1000) and SW 43.00 N 2.20 E = (-1000, -1000).
            Vector2 At(string marker) { var p = Commands.Find("Table/Board/Maps/AudeMap/" + marker).transform.localPosition; return new(p.x, p.z); }
            Near(MapPos(43.2121, 2.3537), At("Person-firemanPaul"));
            Near(MapPos(43.201, 2.4), At("Potential-Floodzone"));
            Near(MapPos(43.2075, 2.439), At("Sensor-waterlevelsensor"));

            // The corners read right in a '.' or a ',' culture, typed with a decimal point or comma.
            var geo = scene.AudeMap.GetComponent<GeolocaliseMap>();
            foreach (var (name, point) in new[] { ("en-US", "."), ("en-US", ","), ("fr-FR", "."), ("fr-FR", ",") })
            {
                CultureInfo.CurrentCulture = new CultureInfo(name);
                geo.geoStringNorthEast = new StringGeoPosition { latitude = "43" + point + "40", longitude = "2" + point + "70" };
                geo.geoStringSouthWest = new StringGeoPosition { latitude = "43" + point + "00", longitude = "2" + point + "20" };
                geo.Initialise();
                Near(new Vector2(1000, 1000), geo.GetLocalPosition(new GeoPosition(43.40m, 2.70m)));
                Near(new Vector2(-1000, -1000), geo.GetLocalPosition(new GeoPosition(43.00m, 2.20m)));
                Near(MapPos(43.2121, 2.3537), geo.GetLocalPosition(new GeoPosition(43.2121m, 2.3537m)));
            }
        }
        finally { CultureInfo.CurrentCulture = culture; }
        // A potential located by a plain point keeps it.
        Assert.NotNull(new RIOModel.Potential(new node { id = "p", type = new XmlQualifiedName("Potential", QNameUtil.COLLAB_NS), property = new property[0], geolocation = new[] { new geolocation { Item = new point { latitude = 43.2m, longitude = 2.4m } } } }).geodata);
    }

    [Fact]
    public void Objectives()
    {
        Join();
        Assert.Equal(new[] { Evacuate, Contain, Secure, Supply }, Rows());
        // Up and Down swap a row with its neighbour; the first row can't go up, nor the last down.
        Run($"click \"{List}/{Contain}/Up\"", $"click \"{List}/{Secure}/Down\"", $"click \"{List}/{Contain}/Up\"", $"click \"{List}/{Secure}/Down\"");
        Assert.Equal(new[] { Contain, Evacuate, Supply, Secure }, Rows());
        Run($"click \"{List}/{Evacuate}/Down\"");
        Assert.Equal(new[] { Contain, Supply, Evacuate, Secure }, Rows());
    }

    [Fact]
    public void DeduceLaysOutTasks()
    {
        Deduce();
        Assert.True(On(Rio + "DeduceButton"));
        // One canvas per position, over the objective's actuality or potentiality; a column padded to the task's depth in the chain.
        var canvases = Canvases();
        Assert.Equal(new[] { "Task_" + Evacuate, "_ Task_" + Contain, "_ _ Task_" + Secure, "_ _ _ Task_" + Supply }, canvases.Select(c => Layout(Kids(c).Single())));
        var at = canvases[0].localPosition;
        Near(MapPos(43.1689, 2.3802), new Vector2(at.x, at.z));
        Assert.Equal(2500, at.y);

        // The chain shares no source; tasks that do share one are grouped side by side, widening their column and canvas.
        var map = scene.Interface.GetComponentInChildren<DeduceMapInterface>();
        var canvas = UnityEngine.Object.Instantiate(map.prefabCanvas, scene.AudeMap.transform);
        var column = canvas.CreateColumn();
        foreach (var id in new[] { "task_b", "task_c" })
        {
            var task = UnityEngine.Object.Instantiate(map.prefabTask, column.transform);
            task.SetNode(new node { id = id, type = new XmlQualifiedName("Task", QNameUtil.COLLAB_NS), property = new[] { new property { name = "name", value = id } } }, "task_a");
            column.AddTaskWithDepth(task, 1);
        }
        Assert.Equal(new[] { "UI_EmptyTask(Clone)", "UI_TaskGroup(Clone)" }, Kids(column.transform).Select(k => k.name));
        var group = Kids(column.transform)[1];
        Assert.Equal("task_b task_c", Layout(group));
        Assert.Equal(1000, ((RectTransform)group).sizeDelta.x);
        Assert.Equal(1000, ((RectTransform)canvas.transform).sizeDelta.x);

        // DeduceInterface lays the chain out as one column, in the order of the rows after a reorder.
        Run($"click \"{List}/{Supply}/Up\"");
        var columns = new GameObject("Columns", typeof(RectTransform)).AddComponent<DeduceInterface>();
        columns.root = columns.transform;
        columns.prefabColumn = map.prefabCanvas.prefabColumn;
        columns.prefabTask = map.prefabTask;
        bool done = false;
        columns.Deduce(scene.Interface.GetComponentInChildren<ObjectiveInterface>().GetObjectives(), () => done = true);
        Until(() => done);
        Assert.Equal($"Task_{Evacuate} Task_{Contain} Task_{Supply} Task_{Secure}", Layout(Kids(columns.transform).Single()));
    }

    [Fact]
    public void DeployAndRun()
    {
        Deploy();
        var canvases = Canvases();
        var panels = canvases.Select(c => c.GetComponentsInChildren<UI_Task>(true).Single(t => t.name == "UI_Task(Clone)")).ToArray();
        var admin = Admin();
        // The admin accepts and achieves each task in turn; its panel shows the accepted, then the done sprite.
        foreach (var panel in panels)
        {
            var title = panel.GetComponentInChildren<Text>().text;
            AppTask todo = null;
            Until(() => (todo = Wait(() => admin.refreshTodoList()).Find(t => t.getTask().name == title)) != null);
            admin.updateTask(todo, StatusType2.ACCEPTED);
            Until(() => panel.GetComponent<Image>().sprite.name == "TaskAccepted");
            admin.updateTask(todo, StatusType2.closed);
            Until(() => panel.GetComponent<Image>().sprite.name == "TaskDone");
        }
        // Each achieved task took one padding slot off the task that follows it, and achieved panels hide themselves.
        Until(() => canvases.Select(c => Layout(Kids(c).Single())).SequenceEqual(new[] { "", "", "_", "_ _" }));
        Assert.Contains("process response received", log.ToString());
    }

    [Fact]
    public void NewActualityStopsTheRun()
    {
        Deploy();
        var h = RioManager.Handler;
        var (models, responses, exchanges) = (h.modelListener, h.processResponseListener, h.monitoringListener);
        Run($"click {Rio}ActualityButton");
        Assert.False(On(Rio + "ActualityButton"));
        // The listener detects the divergence, cancels the run (its open task leaves the to-do list) and stops the process listeners.
        Until(() => On(Rio + "DeleteButton") && On(Rio + "PredictAlert"));
        Assert.Contains("detection achieved", log.ToString());
        Assert.False(responses.isReady() || exchanges.isReady());
        var admin = Admin();
        Assert.Empty(Wait(() => admin.refreshTodoList()));

        // Delete exits, then reloads the use case and the objectives.
        Run($"click {Rio}DeleteButton");
        Assert.False(On(Rio + "DeleteButton") || On(Rio + "PredictAlert") || On(Rio + "DeduceButton"));
        Until(() => On(Rio + "DeduceButton") && Rows().Length == 4);
        Assert.Empty(Canvases());
        Assert.False(models.isReady());
        Assert.True(h.modelListener.isReady());
        Assert.Null(h.processResponseListener);
    }
}
