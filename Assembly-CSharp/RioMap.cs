/*
 * Shows the map of the currently loaded config and places one prefab instance on it for each
 * geolocated model entity. OnConfigLoaded reads RioManager.Handler and Config, so it must run
 * after a config has loaded. It hides the previous map, destroys earlier spawned instances and
 * requests every entity kind from the handler. Each result with geodata is converted to a local
 * map position and spawned through SpawnEntity, which records the instance for the next clear.
 */
using gind_csharp_utils;
using RIOModel;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RioMap : MonoBehaviour
{
    GeolocaliseMap map;
    public ActorMap fireman;
    public ActorMap rescuer;
    public CommunityMap community;
    public SensorMap sensor;
    public ActualityMap actuality;
    public PotentialMap potentials;
    public PotentialMap potentialsWithRange;
    public GoodMap good;
    public Vector3 globalOffset;

    private RioHandler handler;
    public void OnConfigLoaded()
    {
        handler = RioManager.Handler;
        if (map != null) map.gameObject.SetActive(false);
        // The config must assign a map, since it is activated and used for every position.
        map = RioManager.Config.map;

        map.gameObject.SetActive(true);
        ClearMapEntity();

        LoadMapEntity();
    }
    public void ClearMapEntity()
    {
        if (spawnedEntities == null)
            return;
        foreach (var entity in spawnedEntities)
        {
            Destroy(entity);
        }
        spawnedEntities.Clear();
    }

    /// <summary>
    /// Holds every instance made by SpawnEntity; all of them are destroyed on the next config load.
    /// </summary>
    List<GameObject> spawnedEntities = new List<GameObject>();
    void LoadMapEntity()
    {
        // Every query here except GetAllSensors calls back synchronously. GetAllSensors awaits the
        // server, so sensors appear after the other entities.
        handler.GetCommunity(commu =>
        {
            for (int i = 0; i < commu.Length; i++)
            {
                var geopos = commu[i].geodata;
                // Entities with null or empty geodata are not placed.
                if (geopos == null || geopos.IsEmpty())
                    continue;
                var localPos = map.GetLocalPosition(geopos);
                SpawnEntity(localPos, community, commu[i]); 
            }
        });
        handler.GetActors(actors =>
        {
            for (int i = 0; i < actors.Length; i++)
            {
                var geopos = actors[i].geodata;
                if (geopos == null|| geopos.IsEmpty())
                    continue;

                var localPos = map.GetLocalPosition(geopos);
                // Actors whose name contains "fireman" in any letter case use the fireman prefab;
                // all other actors use the rescuer prefab.
                if (actors[i].name.ToLower().Contains("fireman"))
                {
                    SpawnEntity(localPos, fireman, actors[i]);
                    continue;
                }
                SpawnEntity(localPos, rescuer, actors[i]);

            }
        });
        // The sensor, actuality, potential and good prefabs are optional, and an unassigned one
        // skips its query. The bare checks below rely on Unity's object-to-bool conversion, which
        // is false for null or destroyed objects.
        if (sensor != null)
        {
            handler.GetAllSensors(sensors =>
            {
                for (int i = 0; i < sensors.Length; i++)
                {
                    var geopos = sensors[i].geodata; 
                    if (geopos == null || geopos.IsEmpty())
                        continue;

                    var localPos = map.GetLocalPosition(geopos);
                    SpawnEntity(localPos, sensor, sensors[i]);

                }
            });
        }
        if (actuality != null)
        { 
            handler.GetActuality(actu =>
            {
                for (int i = 0; i < actu.Length; i++)
                {
                    var geopos = actu[i].geodata;
                    if (geopos == null || geopos.IsEmpty())
                        continue;

                    var localPos = map.GetLocalPosition(geopos);
                    SpawnEntity(localPos, actuality, actu[i]);

                }
            });
        }
        if (potentials)
        {
            handler.GetPotentialities(pots =>
            {
                for (int i = 0; i < pots.Length; i++)
                {
                    var geopos = pots[i].geodata;
                    if (geopos == null || geopos.IsEmpty())
                        continue;

                    var localPos = map.GetLocalPosition(geopos);
                    SpawnEntity(localPos, potentials, pots[i]);

                }
            });
        }
        if (potentialsWithRange)
        { 
            handler.GetPotentialsWithRange(pots =>
            {
                for (int i = 0; i < pots.Length; i++)
                {
                    var geopos = pots[i].geodata;
                    if (geopos == null || geopos.IsEmpty())
                        continue;

                    var localPos = map.GetLocalPosition(geopos);
                    SpawnEntity(localPos, potentialsWithRange, pots[i]);

                }
            });
        }
        if (good)
        {
            
            handler.GetGood(goods =>
            {
                for (int i = 0; i < goods.Length; i++)
                {
                    var geopos = goods[i].geodata;
                    if (geopos == null || geopos.IsEmpty())
                        continue;

                    var localPos = map.GetLocalPosition(geopos);
                    SpawnEntity(localPos, good, goods[i]);

                }
            });
        }
    }
    /// <summary>
    /// Instantiates the prefab under the map so positions are local to it, and initialises its
    /// component from the node.
    /// </summary>
    T SpawnEntity<T>(Vector2 position, T entity, UnityNode node) where T : MapEntity
    {
        var instance = Instantiate(entity.gameObject, map.transform);
        var instanceComp = instance.GetComponent<T>();
        instanceComp.SetType(node);
        spawnedEntities.Add(instance);
        // Map coordinates lie on the X-Z plane: position (10, 20) with offset (0, 1, 0) gives (10,
        // 1, 20).
        instance.transform.localPosition = new Vector3(position.x, 0, position.y) + globalOffset;
        // Integer Random.Range excludes its upper bound, so the height shifts by a whole number
        // from -6 to 5. In the example above, y of 1 ends between -5 and 6.
        instance.transform.localPosition += new Vector3(0, UnityEngine.Random.Range(-6, 6), 0);
        return instanceComp;

    }
}
