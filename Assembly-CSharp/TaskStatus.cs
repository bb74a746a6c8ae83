/*
 * Value pairing a task's id and name with its achieved and acceptance statuses from HumanTaskUtil.
 */
using Newtonsoft.Json;
using UnityEngine;

public struct TaskStatus
{
    public string id;
    public string name;
    public gind_csharp_utils.HumanTaskUtil.AchievedType achievedStatus;
    public gind_csharp_utils.HumanTaskUtil.AcceptanceType acceptanceStatus;
}
