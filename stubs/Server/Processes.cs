// The stand-in for the back-end servers: governance subscriptions, sensors, users and to-do lists, processes and detection.
using fr_ixvitor_gind_model;
using gind_csharp_utils;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace stand_in
{
    class Deduced { public string Name, Id; public List<node> Tasks = new(); public List<string> Objectives = new(); }

    class Run
    {
        public string Id, User, Callback, Status = "running";
        public UseCase Uc; public node[] Tasks; public int Step; public bool Paused;
        public HashSet<string> Covered; public List<string> Subs = new(); public List<exchange> Exchanges = new();
        public monitoringProcessInstanceProgressionEvent Last;
    }

    class Todo { public task Task; public string Status, In; public Run Run; public node Node; }

    public partial class StubServer
    {
        List<user> users;
        readonly Dictionary<string, string> logins = new();
        readonly Dictionary<string, List<Todo>> todos = new();
        readonly Dictionary<string, Deduced> deduced = new();
        readonly Dictionary<string, DeployResult> deployed = new();
        readonly Dictionary<string, Run> runs = new();
        int count;

        string Subscribe(string xml)
        {
            var b = SOAPSender.ParseSoapMsgAndGetBody(xml);
            if (b?.LocalName != "Subscribe") throw new Fail(400, "expected a Subscribe body");
            string cb = b["ConsumerReference"]?["Address"]?.InnerText.Trim(), topic = b["Filter"]?.InnerText.Trim();
            if (topic != "{http://www.ixvitor.gind.fr/EventType}allNodeAndEventTopic") throw new Fail(400, "unsupported topic: " + topic);
            if (string.IsNullOrEmpty(cb)) throw new Fail(400, "no consumer address");
            if (!modelSubs.Contains(cb)) modelSubs.Add(cb);
            return Soap(new SubscribeResponse { SubscriptionReference = new EndpointReferenceType { Address = new AttributedURIType { Value = cb + "subscription-" + ++count } } });
        }

        static void SetProp(JObject n, string name, string value)
        {
            var a = n["property"] as JArray ?? (JArray)(n["property"] = new JArray());
            if (a.FirstOrDefault(x => (string)x["name"] == name) is JObject p) p["value"] = value; else a.Add(new JObject { ["name"] = name, ["value"] = value });
        }

        string Sensor(string r, string t, UseCase uc)
        {
            var j = JObject.Parse(t); string id = (string)j["sensorId"];
            var n = Get(uc.Nodes, id);
            if (Type(n) != Q("Sensor")) throw new Fail(404, "not a sensor: " + id);
            switch (r)
            {
                case "POST /sensors/start": uc.Started.Add(id); return "{}";
                case "POST /sensors/stop": uc.Started.Remove(id); return "{}";
                case "POST /connector/json/sendEvent":
                    if (!uc.Started.Contains(id)) throw new Fail(400, "sensor not started: " + id);
                    j.Remove("sensorId");
                    var m = (JObject)n.DeepClone();
                    SetProp(m, "lastEvent", j.ToString(F));
                    SetProp(m, "eventCount", (int.Parse(Prop(n, "eventCount") ?? "0") + 1).ToString());
                    PutNode(uc, m);
                    return "{}";
            }
            throw new Fail(404, "no route /r-iose" + r);
        }

        List<Todo> Todos(string userId) => users.Any(u => u.userId == userId) ? todos.TryGetValue(userId, out var l) ? l : todos[userId] = new() : throw new Fail(404, "unknown user: " + userId);

        string Todo(string r, string t)
        {
            var j = JObject.Parse(t);
            switch (r)
            {
                case "POST /connector/todolist/getUsers": return J(new getUsersResponse { user = users.ToArray() });
                case "POST /connector/todolist/login":
                    Todos((string)j["userId"]);
                    if (j["callbackAddress"] == null) logins.Remove((string)j["userId"]); else logins[(string)j["userId"]] = (string)j["callbackAddress"];
                    return "{}";
                case "POST /connector/todolist/logout": Todos((string)j["userId"]); logins.Remove((string)j["userId"]); return "{}";
                case "POST /connector/todolist/getTasks":
                    return new JObject { ["taskWithStatus"] = new JArray(Todos((string)j["userId"]).Select(x => { var o = new JObject { ["task"] = JObject.Parse(J(x.Task)) }; if (x.Status != null) o["status"] = x.Status; return o; })) }.ToString(F);
                case "POST /connector/todolist/updateTask": return Update(JSONMarshaller.unmarshall<updateTask>(t));
            }
            throw new Fail(404, "no route /r-ioxo" + r);
        }

        string Deduce(UseCase uc, JObject r)
        {
            JSONMarshaller.unmarshall<processGeneratorInstance>((string)r["processGeneratorInstance"] ?? throw new Fail(400, "no processGeneratorInstance"));
            var order = JObject.Parse((string)r["specificInputData"] ?? "{}")["satisfactionProperties"]?.FirstOrDefault(p => (string)p["name"] == "objectivesOrder")
                ?? throw new Fail(400, "no objectivesOrder in specificInputData");
            var objectives = JArray.Parse((string)order["value"]);
            if (objectives.Count == 0) throw new Fail(400, "objectivesOrder is empty");
            int k = ++count; var d = new Deduced { Name = "Process_" + k, Id = "process_" + k };
            node N(string id, string type, string name) => new node { id = id, type = QNameUtil.parse(Q(type)), property = new[] { P("name", name) }, status = new[] { statusType.instance } };
            var nodes = new List<node> { N(d.Id, "Process", d.Name), N("start_" + k, "Start", "start") };
            var edges = new List<edge>();
            void Then(string from, string to) => edges.Add(new edge { id = "then_" + from + "_" + to, type = QNameUtil.parse(Q("then")), source = from, target = to, mode = RelationModeType.then });
            string prev = "start_" + k;
            foreach (var o in objectives)
            {
                string oid = (string)o["id"], name = Prop(o, "name");
                if (Type(Get(uc.Nodes, oid)) != Q("Objective")) throw new Fail(400, "not an objective: " + oid);
                var task = N("task_" + k + "_" + (d.Tasks.Count + 1), "Task", "Task_" + name);
                var satisfies = new JArray(new JObject { ["id"] = oid, ["name"] = name }).ToString(F);
                task.brokenEdge = new[] { new nodeBrokenEdge { edge = new edge { id = task.id + "_created_by", type = QNameUtil.parse(Q("Created_By")), source = task.id, target = oid, property = new[] { P("satisfies", satisfies) } } } };
                d.Tasks.Add(task); d.Objectives.Add(oid); nodes.Add(task); Then(prev, task.id); prev = task.id;
            }
            nodes.Add(N("end_" + k, "End", "end")); Then(prev, "end_" + k);
            deduced[d.Name] = d;
            return J(new reports { report = new[] { new report { Item = new result { genericModel = new genericModel { node = nodes.ToArray(), edge = edges.ToArray() } } } } });
        }

        Run Inst(string id) => id != null && runs.TryGetValue(id, out var r) ? r : throw new Fail(404, "unknown process instance: " + id);

        string Process(string method, string r, string t)
        {
            var p = r.Split('/', 2); string arg = p.Length > 1 ? p[1] : "";
            switch (method + " " + p[0])
            {
                case "POST deploy":
                    {
                        var s = JSONMarshaller.unmarshall<sampledProcess>(t);
                        if (s.name == null || !deduced.ContainsKey(s.name)) throw new Fail(404, "unknown process: " + s.name);
                        var dr = new DeployResult { serviceQName = QNameUtil.parse(Q(s.name)), endpointAddress = "http://" + host + ":" + ioda + "/r-ioda/processes/" + s.name, deploymentDate = DateTime.Now };
                        deployed[s.name] = dr;
                        return J(dr);
                    }
                case "POST undeploy":
                    if (!deployed.Remove(JSONMarshaller.unmarshall<sampledProcess>(t).name ?? "")) throw new Fail(404, "process not deployed");
                    return "{}";
                case "POST runASync": JSONMarshaller.unmarshall<runASync>(t); return "{}";
                case "POST supervise": foreach (var id in JArray.Parse(t)) Inst((string)id); return "{}";
                case "POST subscribeExchangesByInstance":
                    {
                        var j = JObject.Parse(t); var run = Inst((string)j["processInstanceId"]); string cb = (string)j["callbackAddress"];
                        run.Subs.Add(cb);
                        if (run.Last != null) Send(cb, Notify(run.Last));
                        return "{}";
                    }
                case "GET exchangesByInstance": return J(new getExchangesResponse { exchange = Inst(arg).Exchanges.ToArray() });
                case "GET pauseOrchestration":
                    {
                        var run = Inst(arg);
                        if (run.Status != "running") throw new Fail(409, "instance is " + run.Status);
                        run.Paused = true; return "{}";
                    }
                case "GET resumeOrchestration": Inst(arg).Paused = false; return "{}";
                case "GET cancelOrchestration":
                    {
                        var run = Inst(arg);
                        if (run.Status == "running") run.Status = "cancelled";
                        Todos(run.User).RemoveAll(x => x.Run == run && x.Status != "closed");
                        return "{}";
                    }
                case "DELETE deleteOrchestration":
                    {
                        var run = Inst(arg);
                        runs.Remove(arg); Todos(run.User).RemoveAll(x => x.Run == run);
                        return "{}";
                    }
            }
            throw new Fail(404, "no route /r-ioda/r-ioga/process/" + r);
        }

        static string HumanTask(node n) => SOAPSender.ConstructSoapRequest(XMLMarshaller.marshall(n), null);

        string RunSoap(string name, string xml)
        {
            var b = SOAPSender.ParseSoapMsgAndGetBody(xml);
            if (b?.LocalName != "runASync") throw new Fail(400, "expected a runASync body");
            if (!deployed.ContainsKey(name)) throw new Fail(404, "process not deployed: " + name);
            var doc = new XmlDocument(); doc.LoadXml(xml);
            string current = doc.GetElementsByTagName("currentUser", "http://fr.ixvitor.evremex/").Item(0)?.InnerText ?? throw new Fail(400, "no currentUser header");
            var uc = cases.FirstOrDefault(c => c.Collab == b["collaborationName"]?.InnerText && c.Space == b["knowledgeSpaceName"]?.InnerText) ?? throw new Fail(404, "unknown use case");
            var d = deduced[name];
            var run = new Run
            {
                Id = "instance-" + ++count, Uc = uc, User = (string)JObject.Parse(current)["user"]?["id"], Callback = b["callbackAddress"]?.InnerText,
                Tasks = d.Tasks.Select(x => new node { id = x.id, type = x.type, property = new[] { x.property[0] } }).ToArray(),
                // The situation the run covers: the Actuality and Potentiality nodes its objectives concern, as they are now.
                Covered = d.Objectives.SelectMany(o => uc.Edges.Where(e => (string)e["source"] == o && Type(e) == Q("Concerns")).Select(e => (string)e["target"]))
                    .Where(id => uc.Nodes.Any(n => (string)n["id"] == id && IsSituation(n))).ToHashSet()
            };
            Todos(run.User);
            runs[run.Id] = run;
            Activate(run);
            return Soap(new runASyncResponse { instanceId = run.Id });
        }

        // The next task goes to the user's to-do list and callback, and is recorded as an exchange.
        void Activate(Run run)
        {
            var n = run.Tasks[run.Step++];
            var todo = new Todo { Task = new task { taskId = run.Id + "-" + n.id, name = n.property[0].value, processInstanceId = run.Id }, Run = run, Node = n, In = HumanTask(n) };
            Todos(run.User).Add(todo);
            if (logins.TryGetValue(run.User, out var cb)) Send(cb, J(new toDo { userId = run.User, task = todo.Task }));
            Record(run, todo.In, null);
        }

        void Record(Run run, string @in, string item)
        {
            var x = new exchange { id = run.Id + "-exchange-" + (run.Exchanges.Count + 1), pattern = PatternType.INOUT, @in = @in, Item = item };
            run.Exchanges.Add(x);
            run.Last = new monitoringProcessInstanceProgressionEvent
            {
                monitoringInstanceProgression = new monitoringInstanceProgression
                {
                    processInstanceId = run.Id, currentStep = run.Step, totalSteps = run.Tasks.Length, lastExchange = new monitoringInstanceProgressionLastExchange { exchange = x },
                    processStatus = run.Status == "completed" ? ProcessStatusType.processCompleted : ProcessStatusType.processRunning
                }
            };
            string env = Notify(run.Last);
            foreach (var s in run.Subs) Send(s, env);
        }

        string Update(updateTask u)
        {
            var todo = Todos(u.userId).FirstOrDefault(x => x.Task.taskId == u.task?.taskId) ?? throw new Fail(404, "unknown task: " + u.task?.taskId);
            var run = todo.Run;
            if (run.Paused) throw new Fail(409, "instance " + run.Id + " is paused");
            if (todo.Status == "closed") throw new Fail(409, "task already closed");
            bool closed = u.status == StatusType2.closed;
            todo.Status = u.status.ToString();
            var props = new List<property> { todo.Node.property[0], P("acceptanceStatus", "accepted") };
            if (closed) props.Add(P("achievedStatus", "achieved"));
            if (closed && run.Step == run.Tasks.Length) run.Status = "completed";
            Record(run, todo.In, HumanTask(new node { id = todo.Node.id, type = todo.Node.type, property = props.ToArray() }));
            if (run.Status == "completed") Send(run.Callback, Soap(new sendASyncResponse { instanceId = run.Id, processStatus = ProcessStatusType.processCompleted }));
            else if (closed) Activate(run);
            return "{}";
        }

        static bool IsSituation(JObject n) => Type(n) == Q("Actuality") || Type(n) == Q("Potentiality");

        // F-Score of the situation the run covers against the Actuality and Potentiality nodes held now.
        string Detect(JObject r)
        {
            var run = Inst((string)r["processInstanceId"]);
            if (((string)r["strategy"]?["class"])?.EndsWith("FScoreDetection") != true) throw new Fail(400, "unsupported detection strategy: " + r["strategy"]);
            var now = run.Uc.Nodes.Where(IsSituation).Select(n => (string)n["id"]).ToHashSet();
            double hit = now.Count(run.Covered.Contains), precision = run.Covered.Count == 0 ? 0 : hit / run.Covered.Count, recall = now.Count == 0 ? 0 : hit / now.Count;
            double f = now.Count + run.Covered.Count == 0 ? 1 : precision + recall == 0 ? 0 : 2 * precision * recall / (precision + recall);
            return J(new detectResponse { detectionReports = new[] { new detectionReport { Item = new AnalyticDetectionReportType { divergenceIndice = f } } } });
        }
    }
}
