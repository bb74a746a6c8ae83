// The stand-in for the back-end servers: HTTP front, routing, the in-memory model store and its query subset.
using fr_ixvitor_gind_model;
using gind_csharp_utils;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Xml;

namespace stand_in
{
    public class Fail : Exception { public int Code; public Fail(int code, string message) : base(message) { Code = code; } }

    class UseCase
    {
        public string Collab, Space, Domain;
        public List<JObject> Nodes = new(), Edges = new();
        public HashSet<string> Started = new();
        public string Mid(string id) => id + "_c__" + RegExpHelper.toRegexFriendlyName(Collab) + "_k__" + RegExpHelper.toRegexFriendlyName(Space);
    }

    public partial class StubServer : IDisposable
    {
        const Newtonsoft.Json.Formatting F = Newtonsoft.Json.Formatting.None;
        static readonly HttpClient net = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
        readonly HttpListener http = new HttpListener();
        readonly BlockingCollection<(string url, string body)> outbox = new();
        readonly object gate = new();
        readonly Dictionary<int, string> svc = new();
        readonly List<UseCase> cases = new();
        readonly Dictionary<string, UseCase> current = new();
        readonly List<string> modelSubs = new();
        readonly string host;
        readonly int ioda;

        public static void Main(string[] args)
        {
            string config = args.Length > 1 ? args[1] : File.Exists("../../unified_config.properties") ? "../../unified_config.properties" : "unified_config.properties";
            using var server = Start(args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "seed.json"), config);
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            Console.WriteLine("Stand-in servers listening (" + config + "); Ctrl+C stops them.");
            stop.Wait();
        }

        /// <summary>Starts every server of the config in this process; Dispose stops them.</summary>
        public static IDisposable Start(string seedPath, string configPath) => new StubServer(seedPath, configPath);

        StubServer(string seedPath, string configPath)
        {
            var cfg = File.ReadAllLines(configPath).Where(l => l.Contains('=')).Select(l => l.Split('=')).ToDictionary(p => p[0].Trim(), p => p[1].Trim());
            host = cfg["host"];
            if (!new Uri("http://" + host).IsLoopback) throw new Exception("the stand-in serves on loopback only, not " + host);
            foreach (var kv in cfg.Where(k => k.Key.EndsWith("port")))
            {
                int port = int.Parse(kv.Value);
                svc[port] = kv.Key.StartsWith("r-io") ? "/" + kv.Key.Split('.')[0] : kv.Key.StartsWith("governance") ? "/GovCoreSubscriber" : "/-";
                http.Prefixes.Add("http://" + host + ":" + port + "/");
            }
            ioda = svc.First(s => s.Value == "/r-ioda").Key;
            Seed(JObject.Parse(File.ReadAllText(seedPath)));
            http.Start();
            new Thread(Pump) { IsBackground = true }.Start();
            new Thread(() => { while (http.IsListening) try { var c = http.GetContext(); ThreadPool.QueueUserWorkItem(_ => Serve(c)); } catch { } }) { IsBackground = true }.Start();
        }

        public void Dispose() { outbox.CompleteAdding(); http.Close(); }

        void Seed(JObject seed)
        {
            string ns = (string)seed["ns"];
            JObject Q(JToken x) { var o = (JObject)x; if (!((string)o["type"]).StartsWith("{")) o["type"] = "{" + ns + "}" + o["type"]; return o; }
            users = JSONMarshaller.unmarshall<List<user>>(seed["users"].ToString());
            foreach (var u in seed["usecases"])
            {
                var uc = new UseCase { Collab = (string)u["collaborationName"], Space = (string)u["knowledgeSpaceName"], Domain = (string)u["domain"] };
                cases.Add(uc);
                foreach (var n in u["genericModel"]["node"] ?? new JArray()) PutNode(uc, Q(n), false);
                foreach (var e in u["genericModel"]["edge"] ?? new JArray()) PutEdge(uc, Q(e), false);
            }
        }

        void Serve(HttpListenerContext c)
        {
            int code = 200; string body;
            try
            {
                string text = new StreamReader(c.Request.InputStream, Encoding.UTF8).ReadToEnd(), raw = c.Request.RawUrl, path = raw.Split('?')[0];
                string pre = svc[c.Request.LocalEndPoint.Port], r = c.Request.HttpMethod + " " + (path.StartsWith(pre) ? path[pre.Length..] : throw new Fail(404, "no route " + path));
                lock (gate) body = Route(pre, r, text, raw.Contains('?') ? raw[(raw.IndexOf('?') + 1)..] : "", c.Request.Headers["Authorization"] ?? "");
            }
            catch (Exception e) { code = e is Fail f ? f.Code : 400; body = e.Message; }
            try
            {
                var b = Encoding.UTF8.GetBytes(body);
                c.Response.StatusCode = code; c.Response.KeepAlive = false;
                c.Response.ContentType = body.StartsWith("<") ? "text/xml; charset=utf-8" : code == 200 ? "application/json" : "text/plain";
                c.Response.ContentLength64 = b.Length; c.Response.OutputStream.Write(b); c.Response.Close();
            }
            catch { }
        }

        // Callbacks leave in order, off the request threads; a dead or non-loopback receiver is skipped.
        void Send(string url, string body)
        {
            if (url != null && Uri.TryCreate(url, UriKind.Absolute, out var u) && u.IsLoopback) try { outbox.Add((url, body)); } catch (InvalidOperationException) { }
        }

        void Pump()
        {
            foreach (var (url, body) in outbox.GetConsumingEnumerable())
                try { net.Send(new HttpRequestMessage(HttpMethod.Post, url) { Content = new StringContent(body, Encoding.UTF8, body.StartsWith("<") ? "text/xml" : "application/json") }).Dispose(); } catch { }
        }

        static string J<T>(T o) => JSONMarshaller.marshall(o);
        static string Soap<T>(T o) => SOAPSender.ConstructSoapRequest(XMLMarshaller.marshall(o), null);
        static string Q(string name) => QNameUtil.collab(name);
        static property P(string name, string value) => new property { name = name, value = value };
        static string Type(JToken n) => (string)n["type"];
        static string Prop(JToken n, string name) => (string)n["property"]?.FirstOrDefault(p => (string)p["name"] == name)?["value"];
        static bool Has(JToken n, string status) => status == "Item" || (n["status"]?.Any(s => (string)s == status) ?? false);
        static JObject Get(List<JObject> list, string id) => list.FirstOrDefault(x => (string)x["id"] == id) ?? throw new Fail(404, "unknown id: " + id);
        static string After(string s, string prefix) => s.StartsWith(prefix) ? Uri.UnescapeDataString(s[prefix.Length..]) : null;
        UseCase Cur(string token) => current.TryGetValue(token, out var uc) ? uc : throw new Fail(400, "no use case loaded: call getUsecaseContext first");

        static string Notify<T>(T message)
        {
            var d = new XmlDocument(); d.LoadXml(XMLMarshaller.marshall(message));
            return Soap(new Notify { NotificationMessage = new[] { new NotificationMessageHolderType { Message = d.DocumentElement } } });
        }

        void Emit<T>(T modelEvent) { string env = Notify(modelEvent); foreach (var s in modelSubs) Send(s, env); }

        string Route(string pre, string r, string t, string q, string token)
        {
            switch (pre)
            {
                case "/GovCoreSubscriber" when r == "POST ": return Subscribe(t);
                case "/r-iose": return Sensor(r, t, Cur(token));
                case "/r-ioxo": return Todo(r, t);
                case "/r-iota" when r == "POST /detection/detect": return Detect(JObject.Parse(t));
                case "/r-ioda": return Ioda(r, t, q, token);
            }
            throw new Fail(404, "no route " + pre + r);
        }

        string Ioda(string r, string t, string q, string token)
        {
            string id;
            if (r == "POST /generic-application/usecases/getUsecaseContext") return Load(JObject.Parse(t), token);
            if ((id = After(r, "POST /processes/")) != null) return RunSoap(id, t);
            if ((id = After(r, r.Split(' ')[0] + " /r-ioga/process/")) != null) return Process(r.Split(' ')[0], id, t);
            var uc = Cur(token);
            switch (r)
            {
                case "POST /r-ioga/processDeduction/deduceProcess": return Deduce(uc, JObject.Parse(t));
                case "POST /generic-application/models/synchronize": return Sync(uc, JObject.Parse(t));
                case "GET /generic-application/models/query": return Query(uc, q.StartsWith("query=") ? WebUtility.UrlDecode(q[6..]) : throw new Fail(400, "no query"));
                case "POST /generic-application/core/nodes/findNodesByTypesAndOrProperties": return Find(uc, JObject.Parse(t));
                case "POST /generic-application/core/nodes/getNode": return new JObject { ["node"] = Get(uc.Nodes, (string)JObject.Parse(t)["id"]) }.ToString(F);
                case "POST /generic-application/core/edges/getEdge": return Get(uc.Edges, (string)JObject.Parse(t)["id"]).ToString(F);
            }
            if ((id = After(r, "DELETE /generic-application/core/nodes/")) != null) return RemoveNode(uc, id).ToString(F);
            if ((id = After(r, "DELETE /generic-application/core/edges/")) != null) return RemoveEdge(uc, id).ToString(F);
            throw new Fail(404, "no route /r-ioda" + r);
        }

        string Load(JObject r, string token)
        {
            var uc = cases.FirstOrDefault(c => c.Collab == (string)r["collaborationName"] && c.Space == (string)r["knowledgeSpaceName"])
                ?? throw new Fail(404, "unknown use case: " + r["knowledgeSpaceName"] + " in " + r["collaborationName"]);
            current[token] = uc;
            return new JObject { ["collaborationName"] = uc.Collab, ["knowledgeSpaceName"] = uc.Space, ["effectiveDomain"] = new JObject { ["name"] = uc.Domain } }.ToString(F);
        }

        // A node travels in XML with its geolocation item typed as a point or a circle.
        static node ToNode(JObject j)
        {
            var c = (JObject)j.DeepClone(); var g = c["geolocation"]; c.Remove("geolocation");
            var n = JSONMarshaller.unmarshall<node>(c.ToString());
            n.geolocation = g?.Select(x => new geolocation { Item = x["Item"] is JObject i ? i["point"] != null ? i.ToObject<circle>() : i.ToObject<point>() : null }).ToArray();
            return n;
        }

        void PutNode(UseCase uc, JObject n, bool notify = true)
        {
            string id = (string)n["id"] ?? throw new Fail(400, "node without id");
            var typed = ToNode(n);
            n["modelNodeId"] = uc.Mid(id);
            int i = uc.Nodes.FindIndex(x => (string)x["id"] == id);
            if (i < 0) uc.Nodes.Add(n); else uc.Nodes[i] = n;
            if (!notify) return;
            if (i < 0) Emit(new addNodeEvent { node = typed }); else Emit(new updateNodeEvent { node = typed });
        }

        void PutEdge(UseCase uc, JObject e, bool notify = true)
        {
            string id = (string)e["id"] ?? throw new Fail(400, "edge without id");
            var typed = JSONMarshaller.unmarshall<edge>(e.ToString());
            int i = uc.Edges.FindIndex(x => (string)x["id"] == id);
            if (i < 0) uc.Edges.Add(e); else uc.Edges[i] = e;
            if (!notify) return;
            if (i < 0) Emit(new addEdgeEvent { edge = typed }); else Emit(new updateEdgeEvent { edge = typed });
        }

        JObject RemoveEdge(UseCase uc, string id)
        {
            var e = Get(uc.Edges, id);
            uc.Edges.Remove(e);
            Emit(new removeEdgeEvent { edge = JSONMarshaller.unmarshall<edge>(e.ToString()) });
            return e;
        }

        JObject RemoveNode(UseCase uc, string id)
        {
            var n = Get(uc.Nodes, id);
            foreach (var e in uc.Edges.Where(e => (string)e["source"] == id || (string)e["target"] == id).ToList()) RemoveEdge(uc, (string)e["id"]);
            uc.Nodes.Remove(n);
            Emit(new removeNodeEvent { node = ToNode(n) });
            return n;
        }

        string Sync(UseCase uc, JObject r)
        {
            if ((string)r["domain"] != uc.Domain) throw new Fail(400, "domain " + r["domain"] + " is not the use case's " + uc.Domain);
            if ((bool?)r["publish"] == true)
            {
                var m = JObject.Parse((string)r["jsonModel"] ?? throw new Fail(400, "publish without jsonModel"));
                if (m["genericModel"] is JObject g) m = g;
                bool notify = (bool?)r.SelectToken("optionalParameters.publication.publishOptions.desactivateNotification") != true;
                foreach (JObject n in m["node"] ?? new JArray()) PutNode(uc, n, notify);
                foreach (JObject e in m["edge"] ?? new JArray()) PutEdge(uc, e, notify);
            }
            if ((bool?)r["extract"] != true) return "{}";
            string st = (string)r["extractionStatus"] ?? "Item";
            var nodes = uc.Nodes.Where(n => Has(n, st)).ToList();
            var ids = nodes.Select(n => (string)n["id"]).ToHashSet();
            var model = new JObject { ["node"] = new JArray(nodes), ["edge"] = new JArray(uc.Edges.Where(e => ids.Contains((string)e["source"]) && ids.Contains((string)e["target"]))) };
            return new JObject { ["syncResponse"] = new JObject { ["extractSyncModelResponse"] = new JObject { ["genericModel"] = model } } }.ToString(F);
        }

        string Find(UseCase uc, JObject r)
        {
            var types = r["types"]?.Select(t => (string)t).ToList() ?? new List<string>();
            var props = r["properties"]?.Select(p => ((string)p["name"], (string)p["value"])).ToList() ?? new();
            string st = (string)r["status"] ?? "Item";
            return new JArray(uc.Nodes.Where(n => (types.Count == 0 || types.Contains(Type(n))) && Has(n, st) && props.All(p => Prop(n, p.Item1) == p.Item2))).ToString(F);
        }

        // The query subset the project sends: match (a:labels {k: "v"})[-[r:label]->(b:labels)] [where cond] return x,
        // cond = x:label | x.field contains 'text' | x.field = 'text', joined by and/or. Labels: instance (any node), a type QName or a status.
        static string Field(JObject n, string f) => n[f] is JToken x ? x.Type == JTokenType.String ? (string)x : x.ToString(F) : Prop(n, f);
        static bool Label(JObject n, string l) => l == "instance" || Type(n) == l || Has(n, l) && l != "Item";

        static List<string> Lex(string q)
        {
            var t = new List<string>();
            for (int i = 0; i < q.Length;)
            {
                char c = q[i];
                if (char.IsWhiteSpace(c)) i++;
                else if (c == '`') { int e = q.IndexOf('`', i + 1); if (e < 0) throw new Fail(400, "unterminated name in query: " + q); t.Add(q[i..e]); i = e + 1; }
                else if (c == '\'' || c == '"')
                {
                    var s = new StringBuilder("'");
                    for (i++; i < q.Length && q[i] != c; i++) s.Append(q[i] == '\\' && i + 1 < q.Length ? q[++i] : q[i]);
                    if (i++ >= q.Length) throw new Fail(400, "unterminated text in query: " + q);
                    t.Add(s.ToString());
                }
                else if (char.IsLetterOrDigit(c) || c == '_') { int s = i; while (i < q.Length && (char.IsLetterOrDigit(q[i]) || q[i] == '_')) i++; t.Add(q[s..i]); }
                else { t.Add(c.ToString()); i++; }
            }
            return t;
        }

        string Query(UseCase uc, string q)
        {
            var t = Lex(q); int i = 0;
            Fail Bad() => new Fail(400, "unsupported query: " + q);
            bool Is(string s) { if (i < t.Count && string.Equals(t[i], s, StringComparison.OrdinalIgnoreCase)) { i++; return true; } return false; }
            void Need(string s) { if (!Is(s)) throw Bad(); }
            string Name() { var s = i < t.Count ? t[i++] : throw Bad(); return s[0] == '`' ? s[1..] : char.IsLetter(s[0]) || s[0] == '_' ? s : throw Bad(); }
            string Text() { var s = i < t.Count ? t[i++] : throw Bad(); return s[0] == '\'' ? s[1..] : throw Bad(); }
            (string v, List<string> l, List<(string k, string v)> p) Pat(string open, string close, string dflt)
            {
                Need(open); var r = (v: dflt, l: new List<string>(), p: new List<(string k, string v)>());
                if (i < t.Count && t[i] != ":" && t[i] != "{" && t[i] != close) r.v = Name();
                while (Is(":")) r.l.Add(Name());
                if (Is("{")) { do { var k = Name(); Need(":"); r.p.Add((k, Text())); } while (Is(",")); Need("}"); }
                Need(close); return r;
            }
            JObject Var(Dictionary<string, JObject> m, string v) => m.TryGetValue(v, out var x) ? x : throw new Fail(400, "unknown variable " + v + " in query: " + q);
            Func<Dictionary<string, JObject>, bool> Atom()
            {
                var v = Name();
                if (Is(":")) { var l = Name(); return m => Label(Var(m, v), l); }
                Need("."); var f = Name();
                if (Is("contains")) { var s = Text(); return m => Field(Var(m, v), f)?.Contains(s) == true; }
                Need("="); var s2 = Text(); return m => Field(Var(m, v), f) == s2;
            }
            Func<Dictionary<string, JObject>, bool> And() { var f = Atom(); while (Is("and")) { var g = Atom(); var h = f; f = m => h(m) && g(m); } return f; }
            Func<Dictionary<string, JObject>, bool> Or() { var f = And(); while (Is("or")) { var g = And(); var h = f; f = m => h(m) || g(m); } return f; }

            Need("match");
            var a = Pat("(", ")", " a"); var rel = a; var b = a; bool hop = Is("-");
            if (hop) { rel = Pat("[", "]", " r"); Need("-"); Need(">"); b = Pat("(", ")", " b"); }
            var cond = Is("where") ? Or() : _ => true;
            Need("return"); var ret = Name();
            if (i != t.Count) throw Bad();
            bool Ok(JObject n, (string v, List<string> l, List<(string k, string v)> p) pat) => pat.l.All(l => Label(n, l)) && pat.p.All(kv => Field(n, kv.k) == kv.v);
            var rows = new List<Dictionary<string, JObject>>();
            foreach (var n in uc.Nodes.Where(n => Ok(n, a)))
                if (!hop) rows.Add(new() { [a.v] = n });
                else foreach (var e in uc.Edges.Where(e => (string)e["source"] == (string)n["id"] && rel.l.All(l => Type(e) == l)))
                        if (uc.Nodes.FirstOrDefault(x => (string)x["id"] == (string)e["target"]) is JObject m && Ok(m, b)) rows.Add(new() { [a.v] = n, [rel.v] = e, [b.v] = m });
            var res = rows.Where(cond).Select(r => Var(r, ret)).Distinct().ToList();
            return new JObject { [hop && ret == rel.v ? "edge" : "node"] = new JArray(res) }.ToString(F);
        }
    }
}
