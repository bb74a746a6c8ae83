/*
 * Receives asynchronous process responses on the given port and service name. It only logs that
 * one arrived and does not read its content.
 */
using System;
using brivonor;
using fr_ixvitor_gind_model;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml.Xsl;
using gind_csharp_utils;
using UnityEngine;

public class LocalProcessListener : ProcessResponseListener
{

    public LocalProcessListener(int port, String serviceName) : base(port, serviceName)
    {
    }

    public override void onReceiveProcessResponse(sendASyncResponse response)
    {
        Debug.Log("process response received !!!");
    }
}
