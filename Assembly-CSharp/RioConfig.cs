/*
 * Serializable value bundling a name, a map, and the collaboration and knowledge-space names.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;

[Serializable]
public struct RioConfig
{
    public string name;
    public GeolocaliseMap map;
    public string collaborationName;
    public string knowledgeSpaceName;
}
