using System;
using System.Xml;
using System.Xml.Serialization;

namespace fr_ixvitor_gind_model
{
    /// <summary>
    /// XmlSerializer writes enum values by name, and ModelsDriverClient sends statusType by
    /// ToString(). Renaming a member therefore changes what goes on the wire.
    /// </summary>
    public enum statusType { Item, CREATED, instance }
    public enum StatusType2 { ACCEPTED, closed }
    public enum ProcessStatusType { notStarted, processStarted, processRunning, processCompleted, finished, failed }
    public enum PatternType { INOUT, NOTIFICATION }
    public enum RelationModeType { then }
    public enum ExecType { SYNCHRONOUS }
    public enum ConnexionModeType { SAME_PROCESS }

    /// <summary>
    /// XmlSerializer uses public field names as element names, so renaming a field changes the XML
    /// format.
    /// </summary>
    public class property
    {
        public string name;
        public string value;
    }

    public class point
    {
        public decimal latitude;
        public decimal longitude;
    }

    public class circle
    {
        public point point;
        public double radius;
    }

    public class geolocation
    {
        /// <summary>
        /// The element name selects the type: &lt;point&gt; gives a point, &lt;circle&gt; gives a
        /// circle. Other object types cannot be serialised here.
        /// </summary>
        [XmlElement("point", typeof(point))]
        [XmlElement("circle", typeof(circle))]
        public object Item;
    }

    public class nodeBrokenEdge
    {
        public edge edge;
    }

    public class node
    {
        public string id;
        public XmlQualifiedName type;
        /// <summary>
        /// [XmlElement] on an array writes each item as a repeated element directly under the
        /// parent, with no wrapping element.
        /// </summary>
        [XmlElement("property")] public property[] property;
        [XmlElement("status")] public statusType[] status;
        [XmlElement("geolocation")] public geolocation[] geolocation;
        [XmlElement("brokenEdge")] public nodeBrokenEdge[] brokenEdge;
    }

    public class edge
    {
        public string id;
        public XmlQualifiedName type;
        public string source;
        public string target;
        public RelationModeType? mode;
        [XmlElement("property")] public property[] property;
        [XmlElement("status")] public statusType[] status;
    }

    public class genericModel
    {
        [XmlElement("node")] public node[] node;
        [XmlElement("edge")] public edge[] edge;
    }

    public class publishOptions
    {
        public bool desactivateNotification;
        public bool desactivatePreAndPostTreament;
    }

    public class optionalParametersPublication
    {
        public ConnexionModeType mode;
        public publishOptions publishOptions;
    }

    public class optionalParameters
    {
        public optionalParametersPublication publication;
    }

    public class synchronizeRequest
    {
        public statusType extractionStatus;
        public bool publish;
        public bool extract;
        public string domain;
        public XmlQualifiedName effectivePackage;
        public optionalParameters optionalParameters;
        public string[] label;
        public string jsonModel;
    }

    public class getNode { public string id; }
    public class getEdge { public string id; }

    // WS-Notification
    public class AttributedURIType { public string Value; }
    public class EndpointReferenceType { public AttributedURIType Address; }
    public class TopicExpressionType
    {
        /// <summary>
        /// Dialect is written as an attribute and Any as text content. ModelsDriverClient puts a
        /// single text node "{namespace}name" here.
        /// </summary>
        [XmlAttribute] public string Dialect;
        [XmlText] public XmlNode[] Any;
    }
    /// <summary>
    /// Arbitrary elements are kept as they are, without mapping to a type.
    /// </summary>
    public class FilterType { [XmlAnyElement] public XmlElement[] Any; }
    public class Subscribe
    {
        public EndpointReferenceType ConsumerReference;
        public FilterType Filter;
    }
    public class SubscribeResponse { public EndpointReferenceType SubscriptionReference; }
    public class NotificationMessageHolderType
    {
        /// <summary>
        /// Only this field is serialised, as element "Message".
        /// </summary>
        [XmlElement("Message")] public NotificationMessageHolderTypeMessage message;
        /// <summary>
        /// A convenience view of the wrapped element that is never serialised itself. Get returns
        /// null without a wrapper, and set replaces the wrapper.
        /// </summary>
        [XmlIgnore] public XmlElement Message { get => message?.Any; set => message = new NotificationMessageHolderTypeMessage { Any = value }; }
    }
    public class NotificationMessageHolderTypeMessage { [XmlAnyElement] public XmlElement Any; }
    public class Notify { [XmlElement("NotificationMessage")] public NotificationMessageHolderType[] NotificationMessage; }

    public class addNodeEvent { public node node; }
    public class updateNodeEvent { public node node; }
    public class removeNodeEvent { public node node; }
    public class addEdgeEvent { public edge edge; }
    public class updateEdgeEvent { public edge edge; }
    public class removeEdgeEvent { public edge edge; }

    // Processes
    public class processGeneratorInstance
    {
        public string name;
        /// <summary>
        /// @ allows a keyword as a field name; the element is written as "class".
        /// </summary>
        public string @class;
        public string favorite_domains;
    }
    public class result { public genericModel genericModel; }
    public class report { public result Item; }
    public class reports { public report[] report; }
    public class property2 { public property property; }
    public class sampledProcessInputDataData { public property2[] property; }
    public class sampledProcessInputData { public sampledProcessInputDataData[] data; }
    public class sampledProcess
    {
        public string id;
        public string name;
        public sampledProcessInputData[] inputData;
    }
    public class DeployResult
    {
        public XmlQualifiedName serviceQName;
        public string endpointAddress;
        public DateTime deploymentDate;
    }
    public class undeployResponse { }
    public class runSyncInputData { [XmlAnyElement] public XmlElement[] Any; }
    public class runSync
    {
        public ExecType executionType;
        public string collaborationName;
        public string knowledgeSpaceName;
        public runSyncInputData inputData;
    }
    public class runASync
    {
        public runSync runSync;
        public string collaborationName;
        public string knowledgeSpaceName;
        public string callbackAddress;
    }
    public class runASyncResponse { public string instanceId; }
    public class cloneASyncModelFromStatusResponse { }
    public class subscribeOnExchangesOfInstanceResponse { }
    public class exchange
    {
        public string id;
        public PatternType pattern;
        /// <summary>
        /// The element is written as "in".
        /// </summary>
        public string @in;
        public string Item;
    }
    public class getExchangesResponse { public exchange[] exchange; }
    public class pauseResponse { }
    public class resumeResponse { }
    public class deleteResponse { }
    public class cancelResponse { }
    public class monitoringInstanceProgressionLastExchange { public exchange exchange; }
    public class monitoringInstanceProgression
    {
        public string processInstanceId;
        public int currentStep;
        public int totalSteps;
        public ProcessStatusType processStatus;
        public monitoringInstanceProgressionLastExchange lastExchange;
    }
    public class monitoringProcessInstanceProgressionEvent { public monitoringInstanceProgression monitoringInstanceProgression; }
    public class sendASyncResponse
    {
        public string instanceId;
        public ProcessStatusType processStatus;
    }
    /// <summary>
    /// Empty body type; ProcessResponseListener marshals it as its SOAP reply.
    /// </summary>
    public class sendASyncResponseResponse { }

    // Users and tasks
    public class userManagedOrganisation { public string name; }
    public class user
    {
        public string userId;
        public string userName;
        public userManagedOrganisation[] managedOrganisation;
    }
    public class getUsers { }
    public class getUsersResponse { public user[] user; }
    public class login
    {
        public string userId;
        public string callbackAddress;
    }
    public class loginResponse { }
    public class logout { public string userId; }
    public class logoutResponse { }
    public class task
    {
        public string taskId;
        public string name;
        public string processInstanceId;
    }
    public class getTasksResponseTaskWithStatus
    {
        public task task;
        public StatusType2 status;
    }
    public class getTasks { public string userId; }
    public class getTasksResponse { public getTasksResponseTaskWithStatus[] taskWithStatus; }
    public class updateTask
    {
        public task task;
        public string userId;
        public StatusType2 status;
    }
    public class toDo
    {
        public string userId;
        public task task;
    }
    public class toDoResponse { public bool received; }

    // Events
    public class agentHandler { }
    public class position1
    {
        public decimal latitude;
        public decimal longitude;
    }
    public class dataBody { public string value; }
    public class dataPresence { public bool value; }
    public class dataSmoke { public bool value; }

    // Detection
    public class data2 { }
    public class AnalyticDetectionReportType { public double divergenceIndice; }
    public class detectionReport { public AnalyticDetectionReportType Item; }
    public class detectResponse { public detectionReport[] detectionReports; }
}
