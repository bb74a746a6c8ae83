/*
 * Wraps gind model nodes as serializable Unity objects, copying the node id, a fixed set of named
 * properties and the node type's name into plain string fields. Coordinates come from the first
 * geolocation entry, read dynamically as latitude and longitude, and Potential reads them again
 * from a nested point. Sensor also keeps the RealSensor it was built from; the other subclasses
 * add nothing to the base constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using gind_csharp_utils;
using fr_ixvitor_gind_model;
using UnityEngine;
using gind_csharp_driver_rest;

namespace RIOModel
{
    [System.Serializable]
    public class UnityNode {

        public node rioNode;
        
        public string id;
        public string name;
        public string description;
        public string duration;
        public string labels;
        public string type;
        public string time;
        public string operation;

        public string NodeType;
        public GeoPosition geodata;

        public bool IsLocalised
        {
            // Geodata stays null when coordinates are absent or fail to cast, so such nodes report
            // false here.
            get => geodata!=null && !geodata.IsEmpty();
        }

        public UnityNode(node node) {

            // On a null node every field keeps its default, so the object still exists with null
            // id and strings.
            if (node == null)
            {
                Debug.LogError("Passed node is null...");
                return;
            }

            rioNode = node;
            
            id = node.id;
            name = GetProperty(node,"name");
            duration = GetProperty(node,"duration");
            description = GetProperty(node,"description");
            labels = GetProperty(node,"labels");
            type = GetProperty(node,"type");
            time = GetProperty(node,"time");
            operation = GetProperty(node,"operation");
            NodeType = node.type.Name;

            if (node.geolocation != null && node.geolocation.Length > 0)
            {
                dynamic geoloc = node.geolocation[0].Item;

                // A missing latitude or longitude member, or a value that will not cast to
                // decimal, throws; the catch drops it and leaves geodata null.
                try
                {
                    geodata = new GeoPosition{
                        latitude = (decimal)geoloc.latitude,
                        longitude = (decimal)geoloc.longitude,
                    };
                }catch(Exception){
                }
            }
        }

        private string GetProperty(node node,String name) {
            // Names match case-insensitively, so "Name" finds "name". With duplicates the first
            // one wins, and a missing property gives an empty string rather than null.
            IEnumerable<property> props = node.property.Where(x=>x.name.ToLower()==name.ToLower());
            if(props.Count() > 0){
                return props.First().value;
            }else{
                return "";
            }
        }
    }
    
    public class Potential : UnityNode{

        public float diameter;
        
        public Potential(node n) : base(n) {
            
            // The null-conditional check covers a null node, which the base constructor has
            // already logged and skipped.
            if(n?.geolocation != null && n.geolocation.Length > 0){    
                dynamic geoloc = n.geolocation[0].Item;
                
                try {
                    // An item without a nested point throws here and keeps the base geodata.
                    dynamic pt = geoloc.point;
                    geodata = new GeoPosition
                    {
                        latitude = (decimal)pt.latitude,
                        longitude = (decimal)pt.longitude,
                    };
                    this.diameter = 0;

                }
                catch (Exception)
                {
                }
            }
        }
    }

    public class Sensor : UnityNode{
        public RealSensor real;

        /// <summary>
        /// s.getNode() runs before the base constructor, so a null s throws at this point.
        /// </summary>
        public Sensor(RealSensor s): base(s.getNode()) {
            this.real = s;
        }
    }
    
    public class Actor : UnityNode {
        public Actor(node n): base(n) {
        }
    }

    public class Actuality : UnityNode {
        public Actuality(node n) : base(n) {
        }
    }
    
    public class Community : UnityNode {
        public Community(node n) : base(n) {
        }
    }

    public class Objective : UnityNode {
        public Objective(node n) : base(n) {
        }
    }

    public class Potentiality : UnityNode {
        public Potentiality(node n) : base(n) {
        }
    }

    public class Good : UnityNode {
        public Good(node n) : base(n) {
        }
    }
}
