/*
 * Runs one end-to-end scenario against a REST driver as the default admin: it loads a use case,
 * deduces a process from its Objective nodes, deploys and starts that process, closes a few of the
 * admin's tasks, pushes a new Actuality node, then waits, deletes the instance and stops its
 * listeners. Before deployment, each deduced Task node gets the geolocation of an Actuality or
 * Potentiality that its objective Concerns. Four HTTP callback listeners on ports 4444, 9997, 9998
 * and 9999 receive task, model, monitoring and process-response events. The model listener needs
 * the process instance id, deploy result and other listeners set after the run starts, and until
 * then it runs no detection. On an added Actuality node it runs divergence detection and cancels
 * the process when the index falls below 1.0.
 */
using Newtonsoft.Json.Linq;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;


using gind_csharp_driver_rest;
using obtaza;
using fenrato;
using brivonor;
using gind_csharp_utils;
using fr_ixvitor_gind_model;

using Thread = System.Threading.Thread;

namespace gind_csharp_driver_examples_test_examples
{
    public class Aude_Flooding_Example : IUCExample
    {
        /// <summary>
        /// Path of the configuration properties file handed to the RestDriver in run(); it is set
        /// once in the constructor.
        /// </summary>
        private string config_properties_file = null;

        public Aude_Flooding_Example(string config_properties_file)
        {
            this.config_properties_file = config_properties_file;
        }

        /// <summary>
        /// Both names are used twice: to load the use-case context, and in regex-friendly form as
        /// suffixes that rebuild a stored objective's modelNodeId.
        /// </summary>
        public string getCollaborationName()
        {
            return "R-IO Suite WorkSpace";
        }

        public string getKnowledgeSpaceName()
        {
            return "Aude Flooding";
        }

        public async Task<bool> run()
        {
            // Every call below goes through this driver, which runs as the default admin. That
            // admin's node id is also used to find the AppUser whose tasks are closed later.
            RestDriver driver = new RestDriver(config_properties_file, SystemUser.DEFAULT_ADMIN);

            Console.WriteLine("Rest driver version: " + driver.getVersion());
            Console.WriteLine("Rest driver creation date: " + driver.getCreationDate());
            Console.WriteLine("Rest driver unity compatiblity version: " + driver.getUnityVersion());

            Thread.Sleep(2000);


            Console.WriteLine("\n\nLoad usecase:");
            // The use-case context is loaded before real mode is set and before any model query,
            // so the queries run against this knowledge space.
            UsecaseContext usecaseContext = await driver.metaModelDriver.getUsecaseContext(getKnowledgeSpaceName(), getCollaborationName());
            Console.WriteLine("\tusecase loaded");
            driver.metaModelDriver.setProjectMode(ProjectMode.Real);
            Console.WriteLine("\treal mode set on project");
            Console.WriteLine("\tquery");
            // Only the node and edge counts of this query are printed; geo_model is not read
            // again.
            fr_ixvitor_gind_model.genericModel geo_model = await driver.modelDriver.query("match (n:instance) where n.geolocation contains 'itemView' return n");
            Console.WriteLine("\t=> nodes: " + (geo_model.node != null ? geo_model.node.Length : 0) + " -  edges: " + (geo_model.edge != null ? geo_model.edge.Length : 0));
            Console.WriteLine("\t=> query realized");
            Console.WriteLine("\tmodel api done");

            // The user list is refreshed first so that findUserById can find the admin. The task
            // listener is started before login.
            List<AppUser> app_users = await driver.appUserTaskDriver.refreshUsers();

            AppUser adminUser = driver.appUserTaskDriver.findUserById(SystemUser.DEFAULT_ADMIN.getNodeId());
            adminUser.affectTaskListener(new MyUserListener(4444)); 
            adminUser.getTaskListener().start();
            bool login = await adminUser.login(true);

            List<AppTask> adminUser_tasks = await adminUser.refreshTodoList();
            Console.WriteLine("\tnumber of tasks: " + adminUser_tasks.Count);

            if (true)
            {

                // The listener is created and started before the subscription because its
                // callbackAddress is the address given to subscribeOn.
                MyModelListener myModelListener = new MyModelListener(9997, "modelEvents", driver);
                myModelListener.start();

                string subscriptionId = await driver.modelDriver.subscribeOn(new XmlQualifiedName("allNodeAndEventTopic", "http://www.ixvitor.gind.fr/EventType"), myModelListener.callbackAddress);

                Console.WriteLine("\n\nProcess API:");
                // A null property filter combined with the single Objective type returns every
                // Objective node.
                fr_ixvitor_gind_model.node[] objectives = await driver.modelDriver.getNodesByTypesAndOrProperties(new XmlQualifiedName[] { new XmlQualifiedName("Objective", "http://fr.ixvitor.gind/collaborative-model") }, null);
                Console.WriteLine("\tobjectives: " + objectives.Length);

                if (objectives != null && objectives.Length > 0)
                {
                    Console.WriteLine("\tStart process deduction... ");
                    // The SatisfactionStrategy is built from all found objectives. Only the first
                    // report is read, and its Item is expected to be a result that holds the
                    // deduced process model.
                    report[] reports = await driver.processDriver.deduce(new SatisfactionStrategy(objectives));
                    Console.WriteLine("\tprocess deduction achieved");

                    result process_result = (result)reports[0].Item;

                    Console.WriteLine("\tDeploy process... ");
                    fr_ixvitor_gind_model.genericModel process_model = process_result.genericModel;

                    fr_ixvitor_gind_model.node[] processNodes = gind_csharp_utils.GenericModelUtil.getNodesByType(
                    new XmlQualifiedName("Process",
                    "http://fr.ixvitor.gind/collaborative-model"), process_model);
                    // The first Process node in the deduced model is the one that is deployed and
                    // run.
                    fr_ixvitor_gind_model.node processNode = processNodes[0];


                    fr_ixvitor_gind_model.node[] tasks = gind_csharp_utils.GenericModelUtil.getNodesByType(
                    new XmlQualifiedName("Task", "http://fr.ixvitor.gind/collaborative-model"), process_model);


                    foreach (var task in tasks)
                    {
                        // Created_By edges on a task hold a "satisfies" property. Its value is a
                        // JSON array that is turned into rows of properties, and only the "id" of
                        // the first row is used.
                        var createdBys = gind_csharp_utils.GenericModelUtil.getBrokenEdgesByType(new XmlQualifiedName("Created_By",
                        "http://fr.ixvitor.gind/collaborative-model"), task);
                        if (createdBys.Length > 0)
                        {
                            var createdBy = createdBys[0];
                            var satisfies = gind_csharp_utils.PropertyUtil.findPropertyByName("satisfies", createdBy.edge.property, false);
                            if (satisfies != null)
                            {
                                var satisfiesValue = satisfies.value;
                                List<List<fr_ixvitor_gind_model.property>> properties = PropertyUtil.convertJSONArrayToTable(JArray.Parse(satisfiesValue));

                                var objectiveId = PropertyUtil.findPropertyByName("id", properties[0].ToArray(), false).value;

                                // The objective id stored in the graph carries collaboration and
                                // knowledge-space suffixes, so the raw id from "satisfies" is
                                // extended as "<id>_c__<collab>_k__<space>" to match modelNodeId.
                                objectiveId = objectiveId + "_c__" + RegExpHelper.toRegexFriendlyName(getCollaborationName()) + "_k__" + RegExpHelper.toRegexFriendlyName(getKnowledgeSpaceName());

                                // Backslashes are doubled first and quotes escaped second. The
                                // reverse order would double the backslashes added in front of
                                // quotes. Together the two steps let the id sit inside the
                                // double-quoted string literal of the query.
                                string escapedObjectiveId = objectiveId.Replace("\\", "\\\\").Replace("\"", "\\\"");
                                string query = "match (o:`" + QNameUtil.collab("Objective") + "` { modelNodeId: \"" + escapedObjectiveId + "\"} )-[c:`" + QNameUtil.collab("Concerns") + "`]->(ap) where ap:`" + QNameUtil.collab("Actuality") + "` or ap:`" + QNameUtil.collab("Potentiality") + "` return ap";
                                fr_ixvitor_gind_model.genericModel ap_model = await driver.modelDriver.query(query);
                                // Takes the first returned node, whichever of the two labels it
                                // has. An objective with no Concerns target gives an empty result
                                // here, and its task keeps no geolocation.
                                if (ap_model.node != null && ap_model.node.Length > 0)
                                {
                                    fr_ixvitor_gind_model.node potentiality = ap_model.node[0];

                                    // The geolocation is written onto the Task node of the deduced
                                    // model, and this loop ends before deploy is called.
                                    task.geolocation = potentiality.geolocation;
                                }
                            }
                        }
                    }

                    // The endpointAddress returned by deploy is where the run request below is
                    // sent. The deploy result is also handed to the model listener.
                    DeployResult deployResult = await driver.processDriver.deploy(processNode);
                    
                    // The sampled process reuses the process node's id and its "name" property.
                    // onlyCurrentUser is set on the request header context.
                    RunProcessRequest request = new RunProcessRequest()
                    {
                        sampledProcess = new fr_ixvitor_gind_model.sampledProcess()
                        {
                            id = processNode.id,
                            name = PropertyUtil.findPropertyByName("name", processNode.property, false).value
                        },
                        endpointAddress = deployResult.endpointAddress,
                        requestHeaderContext = new RequestHeaderContext()
                        {
                            onlyCurrentUser = true
                        }
                    };

                    Console.WriteLine("\tprocess surpervised");

                    // Monitoring events arrive on port 9998 and process responses on 9999. Both
                    // listeners are started before runASync so their callback addresses are live
                    // when the run begins.
                    MyMonitoringExchangeListener myMonitoringListener = new MyMonitoringExchangeListener(9998, "exchangesCallbackServer");
                    myMonitoringListener.start();

                    MyProcessResponseListener myProcessResponseListener = new MyProcessResponseListener(9999, "myRespProcess");
                    myProcessResponseListener.start();

                    // The instance id is set on the model listener only after the run starts.
                    // Add-node events that arrive earlier find processInstanceId null and skip
                    // detection.
                    string processInstanceId = await driver.processDriver.runASync(request, myProcessResponseListener.callbackAddress);
                    myModelListener.setProcessInstanceId(processInstanceId);
                    myModelListener.setDeployResult(deployResult);
                    myModelListener.setMonitoringExchangeListener(myMonitoringListener);
                    myModelListener.setProcessResponseListener(myProcessResponseListener);
                    Console.WriteLine("\tprocess started");

                    // Supervision and the exchange subscription both use the new instance id.
                    // Exchanges that already exist are then fetched once, and only their number is
                    // printed.
                    bool superviseResp = await driver.processDriver.supervise(processInstanceId);
                    bool subscribeResp = await driver.processDriver.subscribeExchangesByInstance(processInstanceId, myMonitoringListener.callbackAddress);
                    Console.WriteLine("\tsubscription achieved");

                    exchange[] existingExchanges = await driver.processDriver.exchangesByInstance(processInstanceId);
                    Console.WriteLine("\texisting exchanges: " + existingExchanges.Length);


                    adminUser_tasks = await adminUser.refreshTodoList();
                    Console.WriteLine("\tnumber of tasks: " + adminUser_tasks.Count);

                    // Reads the latest progression event and can mark it completed as a side
                    // effect; see processIsRunning.
                    Console.WriteLine("\tprocessIsRunning: " + processIsRunning(myMonitoringListener));
                
                    
                    // Closes at most three tasks that are not already closed. The counter grows
                    // only when updateTask returns without throwing, so failed updates are logged
                    // and skipped. Example: three successful updates bring tasksDone from 0 to 3
                    // and the loop breaks. The printed comparison shows the value from before the
                    // increment.
                    int maxNbTasksDone = 3;
                    int tasksDone = 0;
                    foreach (var task in adminUser_tasks)
                    {
                        if (task.status != StatusType2.closed)
                        {
                            try
                            {
                                adminUser.updateTask(task, StatusType2.closed);
                                Console.WriteLine("update task: " + task.getTask().name);
                                Console.WriteLine(tasksDone + " >=  " + maxNbTasksDone);
                                tasksDone = tasksDone + 1;
                                if (tasksDone >= maxNbTasksDone) { break; }
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine("Warning!!!: " + e.Message);
                            }
                        }
                    }
               

                    Console.WriteLine("\tpush model");

                    // Pushes one new Actuality node with a fresh UUID-based id and name
                    // "Actuality_1". Add-node events for Actuality nodes are the case that
                    // MyModelListener passes on to divergence detection.
                    await driver.modelDriver.push(new fr_ixvitor_gind_model.genericModel()
                    {
                        node = new fr_ixvitor_gind_model.node[] {
                        new fr_ixvitor_gind_model.node()
                        {
                            id = "node-" + gind_csharp_utils.Util.generateUUID(),
                        status = new fr_ixvitor_gind_model.statusType[1],
                        type = new XmlQualifiedName("Actuality",
                        "http://fr.ixvitor.gind/collaborative-model"),
                        property = new fr_ixvitor_gind_model.property[] {
                            new fr_ixvitor_gind_model.property() {
                                name = "name",
                            value = "Actuality_1"
                            }
                        }
                        }
                        } });



                    // Blocks the calling thread in 500 ms steps for as long as isReady() returns
                    // true. The instance is deleted only after this loop exits.
                    while (myProcessResponseListener.isReady()) {

                        Console.WriteLine("Wait detection achieved !!!");
                        Thread.Sleep(500);
                    }



                    Console.WriteLine("\tprocess ended");

                    // The instance is deleted before the three listeners are stopped, in the order
                    // response, monitoring, model. The user task listener is stopped after this
                    // block.
                    bool resDelete = await driver.processDriver.delete(processInstanceId);

                    myProcessResponseListener.stop();
                    myMonitoringListener.stop(); 
                    myModelListener.stop();

                } 
                else
                {
                     // When no objectives are found, the exception leaves run() before the admin's
                     // task listener is stopped.
                     throw new Exception("No objectives found !!!");
                }
            }

            adminUser.getTaskListener().stop();
            Console.WriteLine("Usecase successfull !!!");
   
            return true;
        }

        /// <summary>
        /// Returns true while no progression event has been received, or while the latest status is
        /// processStarted or processRunning. If currentStep equals totalSteps, the status on the
        /// stored event is first overwritten with processCompleted. Example: step 5 of 5 sets
        /// processCompleted, so the method returns false.
        /// </summary>
        private bool processIsRunning(MyMonitoringExchangeListener myMonitoringListener)
        {
            if(myMonitoringListener.getCurrentProcessProgression() != null && myMonitoringListener.getCurrentProcessProgression().monitoringInstanceProgression.currentStep == myMonitoringListener.getCurrentProcessProgression().monitoringInstanceProgression.totalSteps)
            {
                myMonitoringListener.getCurrentProcessProgression().monitoringInstanceProgression.processStatus = ProcessStatusType.processCompleted;
            }

            if ((myMonitoringListener.getCurrentProcessProgression() == null) || (myMonitoringListener.getCurrentProcessProgression().monitoringInstanceProgression.processStatus == ProcessStatusType.processRunning) || (myMonitoringListener.getCurrentProcessProgression().monitoringInstanceProgression.processStatus == ProcessStatusType.processStarted))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Receives model events. Node add, update and remove events all call the detection method,
        /// but only ADD does any work there; edge events are only logged. The setters supply state
        /// that exists only after the process has started.
        /// </summary>
        public class MyModelListener : ModelListener
        {
            private RestDriver driver;
            private string processInstanceId;
            private fr_ixvitor_gind_model.DeployResult deployResult;
            private ProcessResponseListener myProcessResponseListener;
            private MonitoringExchangeListener myMonitoringListener;
            public MyModelListener(int port, string serviceName, RestDriver driver) : base(port, serviceName)
            {
                this.driver = driver;
            }

            private enum Action { ADD, UPDATE, REMOVE };
            public override void onAddEdgeEvent(addEdgeEvent response)
            {
                Console.WriteLine("onAddEdgeEvent received !!!");
            }
            public override void onAddNodeEvent(addNodeEvent response)
            {
                Console.WriteLine("onAddNodeEvent received !!!");

                // The task is discarded, so the callback returns at once, and any exception from
                // the detection is not seen by this caller.
                _ = detectCriticalDivergenceOnNodeAsync(response.node, Action.ADD);
            }
            public override void onRemoveEdgeEvent(removeEdgeEvent response)
            {
                Console.WriteLine("onRemoveEdgeEvent received !!!");
            }
            public override void onRemoveNodeEvent(removeNodeEvent response)
            {
                Console.WriteLine("onRemoveNodeEvent received !!!");

                _ = detectCriticalDivergenceOnNodeAsync(response.node, Action.REMOVE);
            }
            public override void onUpdateEdgeEvent(updateEdgeEvent response)
            {
                Console.WriteLine("onUpdateEdgeEvent received !!!");
            }

            public override void onUpdateNodeEvent(updateNodeEvent response)
            {
                Console.WriteLine("onUpdateNodeEvent received !!!");

                _ = detectCriticalDivergenceOnNodeAsync(response.node, Action.UPDATE);
            }

            public void setProcessInstanceId(string processInstanceId)
            {
                this.processInstanceId = processInstanceId;
            }

            public void setDeployResult(fr_ixvitor_gind_model.DeployResult deployResult)
            {
                this.deployResult = deployResult;
            }

            public void setProcessResponseListener(ProcessResponseListener processResponseListener)
            {
                this.myProcessResponseListener = processResponseListener;
            }
            public void setMonitoringExchangeListener(MonitoringExchangeListener monitoringListener)
            {
                this.myMonitoringListener = monitoringListener;
            }

            /// <summary>
            /// Acts only on ADD and only when the stored node is an Actuality and a process
            /// instance id is set. It then runs F-score detection on that instance and reads the
            /// first report as an analytic report. A divergenceIndice below 1.0 cancels the process
            /// and stops the response and monitoring listeners. Example: 0.8 cancels, while 1.0
            /// lets the process continue.
            /// </summary>
            private async Task detectCriticalDivergenceOnNodeAsync(fr_ixvitor_gind_model.node added_node, Action action)
            {
                if (action == Action.ADD)
                {
                    string id = added_node.id;

                    // An event id may carry a prefix ending in "##". For example, "abc##node-1"
                    // gives index 3, and the substring from 5 is "node-1". A "##" at index 0 is
                    // not stripped, because the test is > 0.
                    if (added_node.id.LastIndexOf("##") > 0)
                    {
                        id = added_node.id.Substring(added_node.id.LastIndexOf("##") + "##".Length);
                    }

                    fr_ixvitor_gind_model.node existingNode = await driver.modelDriver.getNodeById(id);
                    // XmlQualifiedName's == operator compares both the local name and the
                    // namespace.
                    if (existingNode.type == new XmlQualifiedName("Actuality",
                        "http://fr.ixvitor.gind/collaborative-model"))
                    {

                        if (this.processInstanceId != null)
                        {
                            detectResponse detectResp = await driver.detectionDriver.detect(new FScoreStrategy(), this.processInstanceId);
                            Console.WriteLine("detection achieved !!!");

                            if (detectResp.detectionReports != null && detectResp.detectionReports.Length > 0)
                            {

                                detectionReport detectionReport = detectResp.detectionReports[0];
                                AnalyticDetectionReportType analyticDetectionReport = (AnalyticDetectionReportType)detectionReport.Item;

                                Console.WriteLine("divergenceIndice = " + analyticDetectionReport.divergenceIndice);

                                if (analyticDetectionReport.divergenceIndice < 1.0)
                                {
                                    bool cancelRes = await driver.processDriver.cancel(this.processInstanceId);
                                    myProcessResponseListener.stop();
                                    myMonitoringListener.stop();
                                }
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the latest progression event for processIsRunning and logs the name and statuses
        /// of human tasks found in request/response exchanges.
        /// </summary>
        public class MyMonitoringExchangeListener : MonitoringExchangeListener
        {

            private fr_ixvitor_gind_model.monitoringProcessInstanceProgressionEvent currentProcessProgression = null;

            public MyMonitoringExchangeListener(int port, string serviceName) : base(port, serviceName) { }

            public override void onReceiveMonitoringProcessInstanceProgressionEvent(fr_ixvitor_gind_model.monitoringProcessInstanceProgressionEvent mpipe)
            {
                Console.WriteLine("monitoring exchange received !!!");
                // The event is stored before the exchange is inspected, so progress is tracked
                // even for exchanges that are not INOUT or have no exchange.
                currentProcessProgression = mpipe;

                fr_ixvitor_gind_model.exchange exchange = mpipe.monitoringInstanceProgression.lastExchange.exchange;
                if (exchange != null)
                {
                   
                    // Only INOUT exchanges are parsed. `in` holds the request SOAP message and
                    // Item holds the response.
                    if(exchange.pattern == fr_ixvitor_gind_model.PatternType.INOUT)
                    {

                        XmlElement inBody = SOAPSender.ParseSoapMsgAndGetBody(exchange.@in);
                        XmlElement outBody = SOAPSender.ParseSoapMsgAndGetBody(exchange.Item);

                        // Default values are printed when neither body holds a human task. When
                        // both bodies do, the response values replace the request values.
                        HumanTaskUtil.AchievedType achievedStatus = new HumanTaskUtil.AchievedType();
                        HumanTaskUtil.AcceptanceType acceptanceStatus = new HumanTaskUtil.AcceptanceType();
                        String name = null;
                        if ((inBody != null) && HumanTaskUtil.isHumanTask(inBody))
                        {
                            fr_ixvitor_gind_model.node humanTaskNode = HumanTaskUtil.getHumanTask(inBody);

                            name = PropertyUtil.findPropertyByName("name", humanTaskNode.property, false).value;
                            achievedStatus = HumanTaskUtil.getAchievedStatus(humanTaskNode);
                            acceptanceStatus = HumanTaskUtil.getAcceptanceStatus(humanTaskNode);


                        }
                        if ((outBody != null) && HumanTaskUtil.isHumanTask(outBody))
                        {
                            fr_ixvitor_gind_model.node humanTaskNode = HumanTaskUtil.getHumanTask(outBody);

                            name = PropertyUtil.findPropertyByName("name", humanTaskNode.property, false).value;
                            achievedStatus = HumanTaskUtil.getAchievedStatus(humanTaskNode);
                            acceptanceStatus = HumanTaskUtil.getAcceptanceStatus(humanTaskNode);

                        }
                        Console.WriteLine("################### task name             = " + name);
                        Console.WriteLine("################### task achievedStatus   = " + achievedStatus);
                        Console.WriteLine("################### task acceptanceStatus = " + acceptanceStatus);

                    }
                }
            }

            

            public fr_ixvitor_gind_model.monitoringProcessInstanceProgressionEvent getCurrentProcessProgression()
            {
                return currentProcessProgression;
            }
        }

        /// <summary>
        /// Logs each asynchronous process response. The isReady() that run() polls comes from the
        /// base class.
        /// </summary>
        public class MyProcessResponseListener : ProcessResponseListener
        {
            public MyProcessResponseListener(int port, string serviceName) : base(port, serviceName) { }

            public override void onReceiveProcessResponse(fr_ixvitor_gind_model.sendASyncResponse response)
            {
                Console.WriteLine("process response received !!!");
            }

        }

        /// <summary>
        /// Logs each task pushed to the user this listener is attached to. The user field comes
        /// from the base class.
        /// </summary>
        public class MyUserListener : AppTaskListener
        {
            public MyUserListener(int port) : base(port) { }

            public override void onReceiveTask(AppTask newTask)
            {
                Console.WriteLine("receive new task: " + newTask.getId() + " for user: " + user.getId());
            }
        }
    }
}
