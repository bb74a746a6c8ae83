// Navigation, view helpers and multi-user, through the scene and the commands of example/.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Example;
using UnityEngine;
using Xunit;

public class NavigationViewMultiUserTests
{
    readonly StringWriter log = new();
    readonly Scene scene;

    public NavigationViewMultiUserTests()
    {
        Engine.Clear();
        Engine.Log = TextWriter.Synchronized(log);
        Cursor.lockState = CursorLockMode.None;
        scene = Scene.Build();
    }

    class Probe : NetworkedUser
    {
        public int connected;
        public override void OnConnected() { base.OnConnected(); connected++; }
    }

    static void Frames(int n) { for (int i = 0; i < n; i++) Engine.Step(); }
    static void Run(params string[] lines) { foreach (var l in lines) Assert.True(Commands.Execute(l)); }
    static Transform T(string path) => Commands.Find(path).transform;
    static Vector3 Flat(Vector3 v) => new(v.x, 0, v.z);
    static void Near(float expected, float actual, float tolerance = 0.02f) => Assert.InRange(actual, expected - tolerance, expected + tolerance);
    static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.02f) => Assert.True(Vector3.Distance(expected, actual) <= tolerance, $"expected {expected}, got {actual}");

    /// <summary>Connects (Photon after 0.1 s), joins the room from the connect panel and returns the spawned player.</summary>
    static Transform Join()
    {
        Frames(10);
        Run("type Canvas/PanelConnect/InputHost localhost", "click Canvas/PanelConnect/ConnectButton");
        Frames(2);
        return T("XRPlayer(Clone)");
    }

    [Fact]
    public void KeyboardNavigation()
    {
        Frames(1);
        // Manip: V grows and B shrinks the maps by 0.01 a frame within 1..10; arrows move them (0.5 m/s), R/T turn them (45°/s).
        var maps = T("Table/Board/Maps");
        Run("key V down"); Frames(99);
        Near(2, maps.localScale.x);
        Frames(900);
        Assert.InRange(maps.localScale.x, 9.99f, 10.011f);
        Run("key V up", "key B down"); Frames(1000);
        Assert.InRange(maps.localScale.x, 0.985f, 1.001f);
        Run("key B up", "key UpArrow down"); Frames(49);
        Run("key UpArrow up", "key R down"); Frames(49);
        Run("key R up");
        Near(new Vector3(0, 1, 0.5f), maps.position);
        Near(45, maps.localEulerAngles.y, 0.5f);
        Run("key T down"); Frames(49); Run("key T up");
        Near(Vector3.forward, maps.forward, 0.01f);
        // Space swaps the two maps.
        Run("key Space down", "key Space up");
        Assert.False(scene.AudeMap.activeSelf);
        Assert.True(scene.SecondMap.activeSelf);

        // PlayerMovement: the axes move the CharacterController along the body (2 m/s).
        var body = scene.Desktop.transform;
        Run("axis Vertical 1"); Frames(49);
        Run("axis Vertical 0", "axis Horizontal -1"); Frames(24);
        Run("axis Horizontal 0");
        Near(new Vector3(-1, 0, 0), body.position);
        // MouseLook: Mouse X turns the body (10 × 100 × 0.02 = 20°), Mouse Y tilts the camera, clamped to ±90°.
        Run("axis \"Mouse X\" 10", "axis \"Mouse X\" 0");
        Near(20, body.eulerAngles.y, 0.1f);
        var eye = T("DesktopPlayer/Camera");
        Run("axis \"Mouse Y\" 100");
        Near(270, eye.localEulerAngles.x, 0.1f);
        Run("axis \"Mouse Y\" -100", "axis \"Mouse Y\" 0");
        Near(90, eye.localEulerAngles.x, 0.1f);
        // XRKeyboardMode (and MouseLook) lock the cursor at start.
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
    }

    [Fact]
    public void XrNavigation()
    {
        Join();
        var rig = T("XRPlayer(Clone)/Rig");
        var map = scene.AudeMap.transform;
        // MoveXR: the stick moves the rig on the floor (1 m/s).
        Run("action Move 1 0"); Frames(49); Run("action Move 0 0");
        Near(new Vector3(1, 0, -1.5f), rig.position);
        // RotateXR: up lifts the rig (1 m/s), right orbits it around the table (45°/s).
        Run("action Rotate 0 1"); Frames(49); Run("action Rotate 0 0");
        Near(1, rig.position.y);
        var radius = Flat(rig.position).magnitude;
        Run("action Rotate 1 0"); Frames(49); Run("action Rotate 0 0");
        Near(radius, Flat(rig.position).magnitude);
        Near(45, rig.eulerAngles.y, 0.5f);
        // ScaleXR: up and down scale the rig (2/s) between 1 and 10, right turns it (45°/s).
        Run("action Scale 0 1"); Frames(300); Run("action Scale 0 0");
        Assert.InRange(rig.localScale.x, 10, 10.05f);
        Run("action Scale 0 -1"); Frames(300); Run("action Scale 0 0");
        Assert.InRange(rig.localScale.x, 0.95f, 1);
        Run("action Scale 1 0"); Frames(49); Run("action Scale 0 0");
        Near(90, rig.localEulerAngles.y, 0.5f);
        // Reset: the menu action puts the rig and the map back.
        map.localPosition = new Vector3(100, 0, 0);
        map.localScale = Vector3.one * 2;
        Run("action Menu 1", "action Menu 0");
        Near(Vector3.zero, rig.localPosition);
        Near(Vector3.one, rig.localScale);
        Near(Vector3.forward, rig.forward, 0.001f);
        Near(Vector3.zero, map.localPosition);
        Near(Vector3.one, map.localScale);

        // ManipXR, both triggers: the hands 0.5 m further apart in one frame scale the map by 0.5 × 50 × 0.02 around their midpoint.
        Run("action LeftTrigger 1", "action RightTrigger 1", "move XRPlayer(Clone)/Rig/RightHand 0.7 1.2 -1.2");
        Near(1.5f, map.localScale.x, 0.001f);
        Near(new Vector3(-0.125f, 1, 0.6f), map.position, 0.001f);
        // Left alone pans the map by the hand's horizontal motion.
        Run("action LeftTrigger 0", "action LeftTrigger 1", "move XRPlayer(Clone)/Rig/LeftHand 0.1 1.5 -1", "action LeftTrigger 0");
        Near(new Vector3(0.175f, 1, 0.8f), map.position, 0.001f);
        // Right alone turns it around the left hand (0.5 m sideways: 0.5 × 2000 × 0.02 = 20°).
        var hand = T("XRPlayer(Clone)/Rig/LeftHand").position;
        var reach = Flat(map.position - hand).magnitude;
        Run("action RightTrigger 1", "move XRPlayer(Clone)/Rig/RightHand 1.2 1.2 -1.2", "action RightTrigger 0");
        Near(20, map.eulerAngles.y, 0.01f);
        Near(reach, Flat(map.position - hand).magnitude, 0.001f);

        // Ray: the teleport ray shows only while its grip is pressed past 0.1.
        var ray = Commands.Find("XRPlayer(Clone)/Rig/LeftTeleportRay");
        Assert.False(ray.activeSelf);
        Run("press XRPlayer(Clone)/Rig/LeftTeleportRay Grip 0.5");
        Assert.True(ray.activeSelf);
        Assert.False(Commands.Find("XRPlayer(Clone)/Rig/RightTeleportRay").activeSelf);
        Run("press XRPlayer(Clone)/Rig/LeftTeleportRay Grip 0.05");
        Assert.False(ray.activeSelf);
    }

    [Fact]
    public void ViewHelpers()
    {
        Frames(1);
        // CameraProximityScale: 0.5 × the distance to the main (desktop) camera, within 0.5..3.
        var label = T("Landmarks/Info/Label");
        Near(1.3f, label.localScale.x);
        Run("move DesktopPlayer 0 0 -20");
        Near(3, label.localScale.x);
        Run("move DesktopPlayer 0 0 0.5");
        Near(0.5f, label.localScale.x);

        // LevitationTween bobs the beacon 0.1 m up and back (1 s each way); RotationTween turns the halo 180°/s; both loop.
        var beacon = T("Landmarks/Beacon");
        var halo = T("Landmarks/Beacon/Halo");
        var ys = new List<float>();
        var turn = halo.localEulerAngles.y;
        for (int i = 0; i < 150; i++)
        {
            Engine.Step();
            ys.Add(beacon.position.y);
            Near(3.6f, (halo.localEulerAngles.y - turn + 360) % 360, 0.05f);
            turn = halo.localEulerAngles.y;
        }
        Near(1.4f, ys.Max(), 0.005f);
        Near(1.3f, ys.Min(), 0.005f);
        Assert.NotEqual(ys[^2], ys[^1]);
        // It bobs around its place under its parent, and follows the parent when it moves.
        Run("move Landmarks 1 0 0");
        Frames(1);
        Near(1.6f, beacon.position.x);
        Run("move Landmarks 0 0 0");

        // Mask sets the global _MaskPosition to its position.
        Near(new Vector3(0, 1, 0), Shader.GetGlobalVector("_MaskPosition"));
        Run("move Table/Mask 1 2 3");
        Near(new Vector3(1, 2, 3), Shader.GetGlobalVector("_MaskPosition"));

        // Display: select opens a popup 0.5 m above, facing the camera; exit closes it.
        var camera = Camera.main.transform;
        Run("select Landmarks/Info");
        var popup = GameObject.Find("Popup(Clone)").transform;
        Near(new Vector3(0, 1.8f, 0.6f), popup.position);
        Near((camera.position - popup.position).normalized, popup.forward, 0.001f);
        Run("deselect Landmarks/Info");
        Assert.Null(GameObject.Find("Popup(Clone)"));
        // DisplayPopup: hover opens a cube, select a sphere, 1 m above and facing the camera; exits close them.
        // Another popup already open elsewhere stays as it is.
        var pin = T("Landmarks/Pin").GetComponent<DisplayPopup>();
        Object.Instantiate(pin.popupCubePrefab).name = "Other cube";
        Object.Instantiate(pin.popupSpherePrefab).name = "Other sphere";
        Run("hover Landmarks/Pin");
        Near(new Vector3(-0.6f, 2.3f, 0), GameObject.Find("PopupCube(Clone)").transform.position);
        Run("unhover Landmarks/Pin", "select Landmarks/Pin");
        Assert.Null(GameObject.Find("PopupCube(Clone)"));
        var sphere = GameObject.Find("PopupSphere(Clone)").transform;
        Near(new Vector3(-0.6f, 2.3f, 0), sphere.position);
        Near((camera.position - sphere.position).normalized, sphere.forward, 0.001f);
        Run("deselect Landmarks/Pin");
        Assert.Null(GameObject.Find("PopupSphere(Clone)"));

        // CompassAlignment (on the XR player's left hand): follows the map's world rotation, then the map it is switched to, also when their parent turns.
        var compass = T(Join().name + "/Rig/LeftHand/Compass");
        scene.AudeMap.transform.localEulerAngles = new Vector3(0, 30, 0);
        Frames(1);
        Near(30, compass.eulerAngles.y, 0.1f);
        compass.GetComponent<CompassAlignment>().SwitchMapReference(scene.SecondMap.transform);
        scene.SecondMap.transform.localEulerAngles = new Vector3(0, 70, 0);
        Frames(1);
        Near(70, compass.eulerAngles.y, 0.1f);
        T("Table/Board/Maps").localEulerAngles = new Vector3(0, 45, 0);
        Frames(1);
        Near(115, compass.eulerAngles.y, 0.1f);
    }

    [Fact]
    public void MultiUser()
    {
        var probe = scene.Network.gameObject.AddComponent<Probe>();
        var player = Join();
        Assert.Equal(1, probe.connected);
        Assert.False(Commands.Find("Canvas/PanelHide").activeSelf);
        Assert.True(Commands.Find("Canvas/PanelInGame").activeSelf);
        Assert.False(Commands.Find("Canvas/PanelConnect").activeSelf);

        // PlayerSpawn instantiated the player at its spot, with the scene references handed on to its scripts.
        Near(new Vector3(0, 0, -1.5f), player.position);
        var net = player.GetComponent<NetworkXRPlayer>();
        Assert.Same(scene.Table.transform, net.table);
        Assert.Same(scene.AudeMap.transform, net.defaultMap);
        Assert.Same(scene.Table.transform, player.GetComponent<RotateXR>().table);
        Assert.Same(scene.AudeMap.transform, player.GetComponent<ManipXR>().map);
        Assert.Same(scene.AudeMap.transform, player.GetComponent<Reset>().map);
        foreach (var type in new[] { typeof(MoveXR), typeof(RotateXR), typeof(ScaleXR), typeof(ManipXR), typeof(Reset), typeof(Ray), typeof(CompassAlignment) })
            Assert.Contains(net.behaviours, b => b.GetType() == type);

        // The local player keeps its scripts, camera and ears on and its activateOnCopy objects off; a copy is the reverse.
        var camera = player.GetComponentInChildren<Camera>();
        var ears = player.GetComponentInChildren<AudioListener>();
        var avatar = Commands.Find("XRPlayer(Clone)/Rig/Avatar");
        void Check(bool mine)
        {
            Assert.All(net.behaviours, b => Assert.Equal(mine, b.enabled));
            Assert.Equal(mine, camera.enabled);
            Assert.Equal(mine, ears.enabled);
            Assert.Equal(!mine, avatar.activeSelf);
        }
        Check(true);
        net.SetScriptsActive(false);
        Check(false);
        net.SetScriptsActive(true);
        Check(true);

        // MapSync sends its test RPC 6 s after start and receives it.
        Assert.DoesNotContain("Receive RPC", log.ToString());
        while (Time.time < 6.1f) Engine.Step();
        Assert.Contains("Receive RPC jup and jup.", log.ToString());

        // Leaving the room removes the player and shows the connect panel again.
        Run("click Canvas/PanelInGame/DisconnectButton");
        Frames(2);
        Assert.True(net == null);
        Assert.Null(GameObject.Find("XRPlayer(Clone)"));
        Assert.True(Commands.Find("Canvas/PanelConnect").activeSelf);
        Assert.DoesNotContain("NullReferenceException", log.ToString());
    }
}
