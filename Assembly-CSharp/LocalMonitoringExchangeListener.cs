/*
 * Receives progress events for a monitored process instance. It keeps the latest one for
 * getCurrentProcessProgression. When the last exchange follows the INOUT pattern, the SOAP bodies
 * of its input and output are parsed. The human task's id, name, achieved status and acceptance
 * status are taken from whichever of the two holds one. The output is read second, so it wins when
 * both do. The result is sent as a TaskStatus through onTaskChanged.
 */
using System;
using System.Threading.Tasks;
using System.Xml;
using brivonor;
using fr_ixvitor_gind_model;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml.Xsl;
using gind_csharp_utils;
using UnityEngine;

public class LocalMonitoringExchangeListener : MonitoringExchangeListener
{

    /// <summary>
    /// Invoked once for each INOUT exchange; when it is unset the status is built but not
    /// delivered.
    /// </summary>
    public ListenerEvent.OnTaskChanged onTaskChanged;

    /// <summary>
    /// Stays null until the first event arrives.
    /// </summary>
    private monitoringProcessInstanceProgressionEvent currentProcessProgression = null;

    public LocalMonitoringExchangeListener(int port, String serviceName) : base(port, serviceName)
    {
    }

    public override void onReceiveMonitoringProcessInstanceProgressionEvent(monitoringProcessInstanceProgressionEvent mpipe)
    {
        Debug.Log("monitoring exchange received !!!");
        // The event is stored before the pattern check, so every event replaces it, INOUT or not.
        currentProcessProgression = mpipe;
        exchange exchange = mpipe.monitoringInstanceProgression.lastExchange.exchange;
        // Only INOUT exchanges carry human-task data; other patterns are just logged.
        if (exchange != null && exchange.pattern == PatternType.INOUT)
        {
            // input list
            XmlElement humanTaskActivedXmlElement = SOAPSender.ParseSoapMsgAndGetBody(exchange.@in);
            // output list
            XmlElement humanTaskAchievedXmlElement = SOAPSender.ParseSoapMsgAndGetBody(exchange.Item);

            // These defaults, together with an empty id and a null name, are what gets reported
            // when neither message holds a human task.
            HumanTaskUtil.AchievedType achievedType = HumanTaskUtil.AchievedType.REALIZED;
            HumanTaskUtil.AcceptanceType acceptanceType = HumanTaskUtil.AcceptanceType.ACCEPTED;
            string name = null; string id = "";

            // find the human task present and active
            if (humanTaskActivedXmlElement != null && HumanTaskUtil.isHumanTask(humanTaskActivedXmlElement))
            {
                node humanTask = HumanTaskUtil.getHumanTask(humanTaskActivedXmlElement);
                name = PropertyUtil.findPropertyByName("name", humanTask.property, false).value;
                id = humanTask.id;
                achievedType = HumanTaskUtil.getAchievedStatus(humanTask);
                acceptanceType = HumanTaskUtil.getAcceptanceStatus(humanTask);
            }

            // find the human task present and completed
            if (humanTaskAchievedXmlElement != null && HumanTaskUtil.isHumanTask(humanTaskAchievedXmlElement))
            {
                // This branch runs after the input branch, so a completed task overwrites every
                // value the active task set.
                node humanTask = HumanTaskUtil.getHumanTask(humanTaskAchievedXmlElement);
                id = humanTask.id;
                name = PropertyUtil.findPropertyByName("name", humanTask.property, false).value;
                achievedType = HumanTaskUtil.getAchievedStatus(humanTask);
                acceptanceType = HumanTaskUtil.getAcceptanceStatus(humanTask);
            }

            // The status is built and sent even if no human task was found, carrying the defaults.
            TaskStatus task = new TaskStatus
            {
                id = id,
                name = name,
                achievedStatus = achievedType,
                acceptanceStatus = acceptanceType
            };

            onTaskChanged?.Invoke(task);
        }
        else
        {
            // This is also logged for exchanges that are present but whose pattern is not INOUT.
            Debug.Log("Message is null or empty");
        }


    }

    public monitoringProcessInstanceProgressionEvent getCurrentProcessProgression() {
        return currentProcessProgression;
    }
}
