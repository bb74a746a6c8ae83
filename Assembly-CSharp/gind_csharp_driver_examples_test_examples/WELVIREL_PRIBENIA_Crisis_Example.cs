/*
 * Runs an end-to-end scenario against a REST driver. It loads a use case in real mode, pushes and
 * queries model nodes, sends a smoke event through REST sensors, and logs the admin user in. When
 * Objective nodes exist, it also deduces, deploys, runs and supervises a process, and it finishes
 * by sending a test to-do. HTTP listeners on fixed ports receive the callbacks for model changes,
 * monitoring progression, process responses and user tasks. A polling loop reads the monitoring
 * listener's latest progression through processIsRunning and accepts the admin's pending tasks
 * until the process stops. The model listener is given the running process's id, deployment and
 * listeners through setters, so an added or removed Objective node can trigger a detection and
 * tear the process down by itself.
 */
using gind_csharp_driver_examples_test_examples;
using gind_csharp_driver_rest;
using obtaza;
using fenrato;
using brivonor;
using gind_csharp_utils;
using fr_ixvitor_gind_model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using System.Xml;
using static Newtonsoft.Json.JsonConvert;
using System.Linq;

namespace  gind_csharp_driver_examples_test_examples {

/// <summary>
/// The listeners are nested here so run can wire them to one another; the only public members are
/// run and the two name getters.
/// </summary>
public class WELVIREL_PRIBENIA_Crisis_Example {


    /// <summary>
    /// Static, so run can pass it directly to getUsecaseContext, where it is the second argument
    /// after the knowledge space name.
    /// </summary>
    public static String getCollaborationName()
    {
        return "R-IO Suite WorkSpace";
    }

    public static String getKnowledgeSpaceName()
    {
        return "WELVIREL PRIBENIA Crisis";
    }


    /// <summary>
    /// Returns only true: the boolean results of the driver calls are not checked, so a failure
    /// shows up only as an exception, such as a non-200 reply in sendTestTODOAt.
    /// </summary>
    public async Task<bool> run()
    {
        // Instantiate the rest driver
        var driver = new RestDriver("./unified_config.properties",
            SystemUser.DEFAULT_ADMIN );
        Console.WriteLine("Rest driver version: "+driver.getVersion());
        Console.WriteLine("Rest driver creation date: "+driver.getCreationDate());
        Console.WriteLine("Rest driver unity compatiblity version: "+driver.getUnityVersion());

        //Waits 2 seconds for the driver instantiation
        Thread.Sleep(2000);
        
        // Prepare rest driver context by loading usecase in general model fields with the old model manager

        Console.WriteLine("\n\nLoad usecase:");
        UsecaseContext usecaseContext = await driver.metaModelDriver.getUsecaseContext(getKnowledgeSpaceName(),
            getCollaborationName() );
        Console.WriteLine("\tusecase loaded");

        // set project on RealMode or TestMode or SimulationMode
        driver.metaModelDriver.setProjectMode(ProjectMode.Real);
        Console.WriteLine("\treal mode set on project");

        // model manipulation
        Console.WriteLine("\n\nModel API:");

        Console.WriteLine("\tpush model");
        // Pushes one instance node of type Potentiality in the collaborative-model namespace,
        // named Risk_1; the UUID suffix on its id gives each run a distinct node.
        await driver.modelDriver.push(new genericModel()
        {
            node = new node[] {
                    new node()
                    {
                        id = "node-"+Util.generateUUID(),
                        status = new statusType[] { statusType.instance },
                        type = new XmlQualifiedName("Potentiality", "http://fr.ixvitor.gind/collaborative-model"),
                        property = new property[] {  new property(){name= "name", value="Risk_1"} }
                    }
                           }
        });
        Console.WriteLine("\tmodel pushed");

        Console.WriteLine("\ttest query");
        // Matches only nodes labelled instance whose type label is the qualified
        // collaborative-model Function name, so the Potentiality node pushed above is not among
        // the results.
        genericModel all_model = await driver.modelDriver.query("match (n:instance:`{http://fr.ixvitor.gind/collaborative-model}Function`) return n");    // query model

        // Either array may come back null, and a null array is reported as 0 instead of being
        // dereferenced.
        Console.WriteLine("\t=> nodes: "+(all_model.node !=null ? all_model.node.Length : 0)+" -  edges: "+(all_model.edge!=null ? all_model.edge.Length : 0));
        Console.WriteLine("\t=> query realized");

        Console.WriteLine("\tmodel api done");

        // My model listener
        MyModelListener myModelListener = new MyModelListener(9997, "modelEvents", driver.processDriver, driver.detectionDriver);
        // Started before its callbackAddress is given to subscribeOn, so the endpoint is already
        // served when the model service is told to use it.
        myModelListener.start();

        // Connect the model listener with the model service
        String subscriptionId = await driver.modelDriver.subscribeOn(
            new XmlQualifiedName("allNodeAndEventTopic", "http://www.ixvitor.gind.fr/EventType"), myModelListener.callbackAddress);


        //Sensors mangement and events sending
        Console.WriteLine("\n\nEvent API:");

        // Find sensors by protocol
        RealSensor[] sensors = await driver.eventDriver.findSensorsByProtocol(Protocol.REST);
        bool resStart = await driver.eventDriver.startSensors(sensors);

        // Assumes the REST lookup found at least one sensor; with an empty array this index throws
        // before any event is sent.
        RealSensor firstSmokeSensor = sensors[0];
        // Only this first sensor receives the event, a dataSmoke payload with value true sent
        // through its JSON connector, while all found sensors are started before it and stopped
        // after it.
        Console.WriteLine("\tSend smoke event to: " + firstSmokeSensor.getName() );
        // send event on sensors using JSON documents
        bool resEvent = await driver.eventDriver.sendEventOnJSONConnector(firstSmokeSensor,
            null, null, null, new dataSmoke() { value = true });

        bool resStop = await driver.eventDriver.stopSensors(sensors);

        Console.WriteLine("\tevent api done");


        Console.WriteLine("\n\nUserTask API:");

        // refresh all users in order to known id second exists
        List<AppUser> app_users = await driver.appUserTaskDriver.refreshUsers();

        // retrieve admin app user
        AppUser adminUser = driver.appUserTaskDriver.findUserById(SystemUser.DEFAULT_ADMIN.getNodeId());

        // Port 4444 hosts the admin's task listener. It is attached before
        // getTaskListener().start(), and sendTestTODOAt later posts the test to-do to its
        // callbackAddress.
        var myUserListener = new MyUserListener(4444);
        adminUser.affectTaskListener(myUserListener);

        adminUser.getTaskListener().start();

        bool login = await adminUser.login(true);

        List<AppTask> adminUser_tasks = await adminUser.refreshTodoList();
        Console.WriteLine("\tnumber of tasks: " + adminUser_tasks.Count);

        // process manager
        Console.WriteLine("\n\nProcess API:");

        // get all objectives
        node[] objectives = await driver.modelDriver.getNodesByTypesAndOrProperties(
            new XmlQualifiedName[] { new XmlQualifiedName("Objective", "http://fr.ixvitor.gind/collaborative-model") }, null, statusType.instance);
        // Objectives are fetched as instance nodes of the Objective type, with no property filter
        // (the null argument).
        Console.WriteLine("\tobjectives: " + objectives.Length);

        // test process manager if there is objectives
        if (objectives != null && objectives.Length != 0)
        {
            // Deduction builds a SatisfactionStrategy from all found objectives, but only the
            // first report and the first Process node of its model are used afterwards.
            Console.WriteLine("\tStart process deduction... ");
            // deduce processes
            report[] reports = await driver.processDriver.deduce(new SatisfactionStrategy(objectives));
            Console.WriteLine("\tprocess deduction achieved");

            // retrieve process model deduced
            result process_result = (result)reports[0].Item;

            Console.WriteLine("\tDeploy process... ");
            // The cast assumes the first report's Item is a result; any other type throws
            // InvalidCastException here.
            genericModel process_model = process_result.genericModel;
            // retrieve process model refinement
            node[] processNodes = GenericModelUtil.getNodesByType(new XmlQualifiedName("Process", "http://fr.ixvitor.gind/collaborative-model"), process_model);
            // processNodes[0] throws if the deduced model has no Process node. This node's id and
            // name property also identify the process in the run request built below, together
            // with the endpoint returned by deploy.
            node processNode = processNodes[0];

            // deploy the first process model found
            DeployResult deployResult = await driver.processDriver.deploy(processNode);

            //Prepare the process request
            RunProcessRequest request = new RunProcessRequest() {
                sampledProcess = new sampledProcess()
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

            // Create monitoring exchange listener
            MyMonitoringExchangeListener myMonitoringListener = new MyMonitoringExchangeListener(9998, "exchangesCallbackServer");
            // Port 9998; started before its callbackAddress is passed to
            // subscribeExchangesByInstance.
            myMonitoringListener.start();

            //Create a process response listener
            MyProcessResponseListener myProcessResponseListener = new MyProcessResponseListener(9999, "myRespProcess");
            // Port 9999; started before its callbackAddress is passed to runASync, which delivers
            // the asynchronous process response there.
            myProcessResponseListener.start();

            //Run the process
            String processInstanceId = await driver.processDriver.runASync(request, myProcessResponseListener.callbackAddress);
            // Until these four setters run, the model listener's processInstanceId is null and an
            // Objective change is only logged. After them, it can cancel this instance, undeploy
            // deployResult and stop both listeners.
            myModelListener.setProcessInstanceId(processInstanceId);
            myModelListener.setDeployResult(deployResult);
            myModelListener.setMonitoringExchangeListener(myMonitoringListener);
            myModelListener.setProcessResponseListener(myProcessResponseListener);
            Console.WriteLine("\tprocess started");
            //supervise
            bool superviseResp = await driver.processDriver.supervise(processInstanceId);

            //Subscribe to monitoring exchange listener
            bool subscribeResp = await driver.processDriver.subscribeExchangesByInstance(processInstanceId, myMonitoringListener.callbackAddress);
            // From here on, progression events for this instance reach myMonitoringListener, whose
            // latest event drives the polling loop below.
            Console.WriteLine("\tsubscription achieved");

            // search exchanges for a given instance
            exchange[] existingExchanges = await driver.processDriver.exchangesByInstance(processInstanceId);
            Console.WriteLine("\texisting exchanges: "+existingExchanges.Length);
            // Wait a monitoringProcessInstanceProgressionEvent to know WE CAN stop to validate test

            //Process (until done, or until the model listener stopped it on an objective change)
            while (myMonitoringListener.isReady() && processIsRunning(myMonitoringListener))
            {
                //AppUser refresh and answer to his todo
                adminUser_tasks = await adminUser.refreshTodoList();
                // Each pass refreshes the admin's to-do list and accepts every task not yet
                // ACCEPTED. The loop continues while processIsRunning sees no progression, or a
                // notStarted, processStarted or processRunning status.
                Console.WriteLine("\tnumber of tasks: " + adminUser_tasks.Count);

                foreach (var task in adminUser_tasks)
                {
                    if (task.status != StatusType2.ACCEPTED)
                    {
                        // Accept the task
                        adminUser.updateTask(task, StatusType2.ACCEPTED);
                    }
                }
                // Thread.Sleep blocks the thread instead of yielding; the 500 ms pause paces both
                // the refresh and the progression check.
                Thread.Sleep(500);
            }

            //Final, whatever the status, unless the model listener has already torn the process down
            if (myMonitoringListener.isReady())
            {
                // Deletes the instance, then undeploys with the same deployResult, then stops the
                // two process listeners; unlike the teardown in MyModelListener, no cancel comes
                // before the delete.
                Console.WriteLine("\tprocess ended");
                // delete process
                bool resDelete = await driver.processDriver.delete(processInstanceId);

                // undeploy process
                bool resUndeploy = await driver.processDriver.undeploy(deployResult);

                myProcessResponseListener.stop();
                myMonitoringListener.stop();
            }


        }
        // Reached whether or not any objectives existed.
        Console.WriteLine("\tprocess api done");

        // Posts task_2 directly to the admin's own task-listener callback address. A non-200 reply
        // throws out of run.
        toDoResponse resp = await sendTestTODOAt(adminUser, new toDo() { task = new task() {
            name ="task_2",
            taskId = "task_2"
        } });

        //Wait MyUserListener receive a task
        while (adminUser_tasks.Count == 0)
        {
            // Entered only if the last refresh returned an empty list. Otherwise the list from the
            // first refresh or from the polling loop already ends the wait. It polls every 2
            // seconds with no upper bound.
            Console.WriteLine("\tnumber of tasks after send: " + adminUser_tasks.Count);
            Console.WriteLine("Sleep for 2 seconds.");

            Thread.Sleep(2000);
            adminUser_tasks = await adminUser.refreshTodoList();
        }
        
        Console.WriteLine("\tnumber of tasks after send: " + adminUser_tasks.Count);

        // Logout comes before the task listener and model listener are stopped. The monitoring and
        // response listeners were either stopped in one of the two teardowns or never created.
        bool logout = await adminUser.logout();

        adminUser.getTaskListener().stop();
        myModelListener.stop();

        Console.WriteLine("\tuserTask api done");

        return true;
    }

    /// <summary>
    /// Side effect: when currentStep equals totalSteps the stored status is forced to finished,
    /// which stops the loop.
    /// </summary>
    private bool processIsRunning(MyMonitoringExchangeListener myMonitoringListener)
    {
        // Example: with currentStep 5 of totalSteps 5, the status is rewritten to finished and the
        // check below returns false; at step 3 of 5 with processRunning it returns true. The
        // rewrite lands on the listener's stored event, so later calls also see finished until a
        // newer event replaces it.
        if (myMonitoringListener.getCurrentProcessProgression() != null)
        {
            if( myMonitoringListener.getCurrentProcessProgression().monitoringInstanceProgression.currentStep == myMonitoringListener.getCurrentProcessProgression().monitoringInstanceProgression.totalSteps)
            {
                myMonitoringListener.getCurrentProcessProgression().monitoringInstanceProgression.processStatus = ProcessStatusType.finished;
            }
        }
        // Running while no progression has arrived, or while it is not started, started or running.
        if( myMonitoringListener.getCurrentProcessProgression() == null
            || myMonitoringListener.getCurrentProcessProgression().monitoringInstanceProgression.processStatus == ProcessStatusType.notStarted
            || myMonitoringListener.getCurrentProcessProgression().monitoringInstanceProgression.processStatus == ProcessStatusType.processStarted
            || myMonitoringListener.getCurrentProcessProgression().monitoringInstanceProgression.processStatus == ProcessStatusType.processRunning )
        {
            return true;
        }else
        return false;
    }

    /// <summary>
    /// Uses a new HttpClient per call, disposed with its response; any status other than 200
    /// throws with the response body as the message.
    /// </summary>
    private async Task<toDoResponse> sendTestTODOAt(AppUser user, toDo req)
    {
        using var client = new HttpClient();
        req.userId = user.getId();
        Console.WriteLine("send task: " + req.task.taskId + " for user: " + user.getId());
        // Serialized with JSONMarshaller and sent as a UTF-8 application/json body.
        var content = new StringContent(JSONMarshaller.marshall(req), Encoding.UTF8, "application/json");
        using var httpResponseMessage = await client.PostAsync(user.getTaskListener().callbackAddress, content);
        // The body is read before the status check so that the exception message can include it.
        var buffer = await httpResponseMessage.Content.ReadAsStringAsync();
        if (httpResponseMessage.StatusCode != System.Net.HttpStatusCode.OK)
        {
            throw new Exception(httpResponseMessage.StatusCode.ToString() + ": " + buffer);
        }
        // Parsed with the same JSONMarshaller that built the request, and only for a 200 reply.
        var resp = JSONMarshaller.unmarshall<toDoResponse>(buffer);

        return resp;

    }

    /// <summary>
    /// Only logs each received task; user is an inherited member of AppTaskListener.
    /// </summary>
    public class MyUserListener : AppTaskListener
    {
        public MyUserListener(int port)
            : base(port)
        {
        }
        
        public override void onReceiveTask(AppTask newTask)
        {
            Console.WriteLine("receive new task: " + newTask.getId() + " for user: " + user.getId());
        }
    }

    /// <summary>
    /// Keeps only the latest progression event. Each callback replaces it, and it stays null until
    /// the first one arrives, which processIsRunning treats as still running.
    /// </summary>
    public class MyMonitoringExchangeListener : MonitoringExchangeListener
    {
        private monitoringProcessInstanceProgressionEvent currentProcessProgression = null;

        public MyMonitoringExchangeListener(int port, string serviceName)
            : base(port, serviceName)
        {

        }

        public override void onReceiveMonitoringProcessInstanceProgressionEvent(monitoringProcessInstanceProgressionEvent mpipe)
        {
            Console.WriteLine("monitoring exchange received !!!");
            currentProcessProgression = mpipe;
        }
        /// <summary>
        /// Returns the stored event object itself, so the status rewrite in processIsRunning
        /// changes this listener's copy.
        /// </summary>
        public monitoringProcessInstanceProgressionEvent getCurrentProcessProgression()
        {
            return currentProcessProgression;
        }
    }

    /// <summary>
    /// Only logs the asynchronous process response sent to the callback address given to runASync.
    /// </summary>
    public class MyProcessResponseListener : ProcessResponseListener
    {
        public MyProcessResponseListener(int port, string serviceName)
            : base(port, serviceName)
        {

        }

        public override void onReceiveProcessResponse(sendASyncResponse response)
        {
            Console.WriteLine("process response received !!!");
        }
    }

    /// <summary>
    /// Model-service callbacks: edge events are only logged, while node add, update and remove
    /// events are passed on with their Action, and only ADD and REMOVE can lead to any action.
    /// </summary>
    public class MyModelListener : ModelListener
    {
        /// <summary>
        /// Set at construction; the four fields below stay null until run calls the setters after
        /// starting the process.
        /// </summary>
        private IProcess processDriver;
        private IDetect detectionDriver;

        private String processInstanceId;
        private DeployResult deployResult;

        private ProcessResponseListener myProcessResponseListener;
        private MonitoringExchangeListener myMonitoringListener;

        public MyModelListener(int port, string serviceName, IProcess processDriver, IDetect detectionDriver)
            : base(port, serviceName)
        {
            this.processDriver = processDriver;
            this.detectionDriver = detectionDriver;
        }

        public override void onAddEdgeEvent(addEdgeEvent response)
        {
            Console.WriteLine("onAddEdgeEvent received !!!");
        }

        public override void onAddNodeEvent(addNodeEvent response)
        {
            Console.WriteLine("onAddNodeEvent received !!!");
            // Called without await, so detection and teardown continue after this handler returns,
            // and any exception stays in the returned task.
            detectCriticalDivergenceOnNodeAsync(response.node, Action.ADD);
        }

        public override void onRemoveEdgeEvent(removeEdgeEvent response)
        {
            Console.WriteLine("onRemoveEdgeEvent received !!!");
        }

        public override void onRemoveNodeEvent(removeNodeEvent response)
        {
            Console.WriteLine("onRemoveNodeEvent received !!!");
            detectCriticalDivergenceOnNodeAsync(response.node, Action.REMOVE);
        }

        public override void onUpdateEdgeEvent(updateEdgeEvent response)
        {
            Console.WriteLine("onUpdateEdgeEvent received !!!");
        }

        public override void onUpdateNodeEvent(updateNodeEvent response)
        {
            Console.WriteLine("onUpdateNodeEvent received !!!");
            detectCriticalDivergenceOnNodeAsync(response.node, Action.UPDATE);
        }

        public void setProcessInstanceId(String processInstanceId)
        {
            this.processInstanceId = processInstanceId;
        }

        public void setDeployResult(DeployResult deployResult)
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
        /// Acts only when an Objective node is added or removed and a process instance id is known;
        /// XmlQualifiedName's == operator compares local name and namespace. It then runs an
        /// FScoreStrategy detection on the instance and tears the process down in this order:
        /// cancel, delete, undeploy, then stop both listeners.
        /// </summary>
        private async Task detectCriticalDivergenceOnNodeAsync(node node, Action action)
        {
            if (action == Action.ADD || action == Action.REMOVE)
            {
                if (node.type == new XmlQualifiedName("Objective", "http://fr.ixvitor.gind/collaborative-model"))
                {
                    //Detect on process
                    if (processInstanceId != null)
                    {
                        detectResponse detection = await detectionDriver.detect(new FScoreStrategy(), processInstanceId);
                        Console.WriteLine("detection achieved !!!");
                        
                        // cancel process
                        bool resCancel = await processDriver.cancel(processInstanceId);
                        
                        // delete process
                        bool resDelete = await processDriver.delete(processInstanceId);
                        
                        // undeploy process
                        bool resUndeploy = await processDriver.undeploy(deployResult);

                        myProcessResponseListener.stop();
                        myMonitoringListener.stop();
                    }
                }
            }
        }

        /// <summary>
        /// Tags which node event triggered the check; UPDATE is passed on but matches neither
        /// condition in detectCriticalDivergenceOnNodeAsync.
        /// </summary>
        private enum Action
        {
            ADD,
            UPDATE,
            REMOVE
        };

    }

    
}

}
