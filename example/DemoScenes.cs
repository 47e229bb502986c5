// The demo scenes: Drop Ball, Drop Stuff, Hand, Buggy and Motorized Wheel. Each holds its ODE actors
// and its PhysX actors, which PhysicsEngineRequirements switches as the menu's engine asks, and the
// frame every demo scene has: the input modifiers, a camera and a SceneResetter.
using System;
using Okay;
using Okay.Colliders;
using Okay.Colliders.Trimesh;
using Okay.Demos;
using Okay.Joints;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>What a demo scene holds around its demo: Utils (input modifiers), OkayGUI, a camera
    /// looking at the target, and a SceneResetter on the root of the bodies that back puts back.</summary>
    public static void DemoFrame(GameObject root, Vector3 camera, Vector3 target)
    {
        new GameObject("Utils").AddComponent<Utils>().gameObject.AddComponent<OkayGUI>();
        var go = new GameObject("Main Camera") { tag = "MainCamera" };
        go.AddComponent<Camera>();
        go.AddComponent<CameraController>();
        go.transform.position = camera;
        go.transform.LookAt(target);
        root.AddComponent<SceneResetter>();
    }

    /// <summary>The scene's ODE and PhysX actors under the parent; PhysicsEngineRequirements, made first,
    /// switches them before their components wake.</summary>
    static (Transform ode, Transform physX) Actors(Transform parent)
    {
        var requirements = new GameObject("PhysicsEngineRequirements").AddComponent<PhysicsEngineRequirements>();
        var ode = new GameObject("ODE").transform;
        var physX = new GameObject("PhysX").transform;
        ode.SetParent(parent, false);
        physX.SetParent(parent, false);
        requirements.odeActors.Add(ode.gameObject);
        requirements.physxActors.Add(physX.gameObject);
        return (ode, physX);
    }

    /// <summary>A renderer with a material of its own, which ShowSleeping tints.</summary>
    static void Paint(GameObject go) => go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));

    static GameObject OdeBody<TCollider, TODECollider>(string name, Action<TCollider> shape, float mass = 0)
        where TCollider : Collider where TODECollider : ODECollider
    {
        var go = BodyPrefab<TCollider, TODECollider>(name, shape);
        if (mass > 0) FinalMass(go.GetComponent<MassBehaviourBase>(), mass);
        Paint(go);
        go.AddComponent<ShowSleepingODE>();
        return go;
    }

    /// <summary>A PhysX body prefab: its scale reset, its mass from its collider summed on the Rigidbody.</summary>
    static GameObject PhysXBody<TCollider>(string name, Action<TCollider> shape, float mass = 0) where TCollider : Collider
    {
        var go = Host.NewPrefab(name);
        shape(go.AddComponent<TCollider>());
        go.AddComponent<Rigidbody>();
        go.AddComponent<ODEResetScale>();
        var massBehaviour = go.AddComponent<MassBehaviourPhysX>();
        if (mass > 0) FinalMass(massBehaviour, mass);
        go.AddComponent<SumPhysXMassBehaviours>();
        Paint(go);
        go.AddComponent<ShowSleepingPhysX>();
        return go;
    }

    static void FinalMass(MassBehaviourBase massBehaviour, float mass)
    {
        massBehaviour.computeMode = MassBehaviourBase.ComputeMode.ValueIsFinalMass;
        massBehaviour.value = mass;
    }

    static GameObject Place(GameObject prefab, Transform parent, Vector3 position, string name = null)
    {
        var go = UnityEngine.Object.Instantiate(prefab, position, Quaternion.identity, parent);
        go.name = name ?? prefab.name;
        return go;
    }

    /// <summary>A canvas with one button per action, as the scene's UI calls its proxy.</summary>
    static GameObject Canvas(params (string name, UnityAction action)[] buttons)
    {
        var canvas = UIObject("Canvas", null);
        foreach (var (name, action) in buttons)
            AddButton(UIObject(name, canvas), name).onClick.AddListener(action);
        return canvas;
    }

    static GameObject SpawnPoint(Transform parent, Vector3 position)
    {
        var spawn = Point("Spawn Point", parent, position).gameObject;
        spawn.AddComponent<OkayDrawPosition>();
        return spawn;
    }

    // The drop scenes' SceneResetter, on the ground, has no body to put back: back clears the dropped ones.
    static void DropBall()
    {
        Engine();
        DemoFrame(Ground(), new Vector3(0, 1.5f, -3), new Vector3(0, 0.5f, 0));
        var proxy = new GameObject("Drop Ball").AddComponent<DropBallProxy>();
        var spawn = SpawnPoint(proxy.transform, new Vector3(0, 2, 0));
        var (ode, physX) = Actors(proxy.transform);
        var c = ode.gameObject.AddComponent<DropBallController>();
        (c.spawnPoint, c.boxPrefab, c.spherePrefab) = (spawn, OdeBody<BoxCollider, ODEBoxCollider>("Box", _ => { }),
            OdeBody<SphereCollider, ODESphereCollider>("Sphere", _ => { }));
        c = physX.gameObject.AddComponent<DropBallController>();
        (c.spawnPoint, c.boxPrefab, c.spherePrefab) = (spawn, PhysXBody<BoxCollider>("Box", _ => { }), PhysXBody<SphereCollider>("Sphere", _ => { }));
        Canvas(("Box", proxy.DropBox_), ("Sphere", proxy.DropSphere_), ("Clear", proxy.DropClear_));
    }

    static void DropStuff()
    {
        Engine();
        DemoFrame(Ground(), new Vector3(0, 2, -5), new Vector3(0, 0.5f, 0));
        var proxy = new GameObject("Drop Stuff").AddComponent<DropStuffProxy>();
        var spawn = SpawnPoint(proxy.transform, new Vector3(0, 3, 0));
        var (ode, physX) = Actors(proxy.transform);
        var c = ode.gameObject.AddComponent<DropStuffController>();
        c.spawnPoint = spawn;
        c.boxPrefab = OdeBody<BoxCollider, ODEBoxCollider>("Box", _ => { });
        c.spherePrefab = OdeBody<SphereCollider, ODESphereCollider>("Sphere", _ => { });
        // ODE has no capsule shape: a capsule mesh, which CapsuleODE scales to (diameter, diameter, length).
        c.capsulePrefab = OdeBody<BoxCollider, ODEMeshCollider>("Capsule", b => b.size = new Vector3(1, 1, 2));
        c.capsulePrefab.AddComponent<MeshFilter>().sharedMesh = CapsuleMesh();
        c.capsulePrefab.AddComponent<CapsuleODE>();
        // The ring lies on a child turned flat, as DropTorus drops the body unturned.
        c.torusPrefab = Host.NewPrefab("Torus");
        c.torusPrefab.AddComponent<ODERigidbody>();
        c.torusPrefab.AddComponent<ShowSleepingODE>();
        var ring = BodyPart<SphereCollider, ODETorusCollider>("Ring", c.torusPrefab);
        ring.transform.localRotation = Quaternion.Euler(90, 0, 0);
        c.compoundPrefab = Host.NewPrefab("Compound");
        c.compoundPrefab.AddComponent<ODERigidbody>();
        c.compoundPrefab.AddComponent<CompoundODE>();

        c = physX.gameObject.AddComponent<DropStuffController>();
        c.spawnPoint = spawn;
        c.boxPrefab = PhysXBody<BoxCollider>("Box", _ => { });
        c.spherePrefab = PhysXBody<SphereCollider>("Sphere", _ => { });
        c.capsulePrefab = PhysXBody<CapsuleCollider>("Capsule", _ => { });
        c.capsulePrefab.AddComponent<CapsulePhysX>();
        c.torusPrefab = PhysXBody<MeshCollider>("Torus", m => ODETorusCollider.GenerateMesh(m.sharedMesh = new Mesh(), 0.5f, 0.1f, 40, 20));
        c.compoundPrefab = Host.NewPrefab("Compound");
        c.compoundPrefab.AddComponent<SumPhysXMassBehaviours>();
        c.compoundPrefab.AddComponent<CompoundPhysX>();
        Canvas(("Box", proxy.DropBox_), ("Sphere", proxy.DropSphere_), ("Capsule", proxy.DropCapsule_),
            ("Torus", proxy.DropTorus_), ("Compound", proxy.DropCompound_), ("Clear", proxy.DropClear_));
    }

    static void Hand()
    {
        Engine();
        Ground();
        var demo = new GameObject("Hand");
        // The camera looks at the sphere: the middle of the screen (960, 540) points at it.
        var camera = new Vector3(0, 1.5f, -3);
        DemoFrame(demo, camera, new Vector3(0, 0.2f, 0));
        var (ode, physX) = Actors(demo.transform);
        var pivot = new Vector3(1, 2, 0.5f);
        // Light bodies, which the hand's spring (250 N/m) can lift.
        Place(OdeBody<BoxCollider, ODEBoxCollider>("Box", b => b.size = new Vector3(0.4f, 0.4f, 0.4f), 2), ode, new Vector3(-0.8f, 0.2f, 0));
        Place(OdeBody<SphereCollider, ODESphereCollider>("Sphere", b => b.radius = 0.2f, 2), ode, new Vector3(0, 0.2f, 0));
        var bob = Place(OdeBody<SphereCollider, ODESphereCollider>("Pendulum", b => b.radius = 0.15f, 2), ode, pivot + new Vector3(0.6f, -0.8f, 0));
        var rope = new GameObject("Rope").AddComponent<ODEDistanceJoint>();
        rope.transform.SetParent(ode, false);
        rope.transform.position = pivot;
        (rope.body1, rope.endPoint1) = (bob.GetComponent<ODERigidbody>(), bob.transform);
        rope.posZ.clearance = 2; // a rope 1 m long: the length stays in [0, 1]
        Push(Place(OdeBody<SphereCollider, ODESphereCollider>("Balloon", b => b.radius = 0.25f, 1), ode, new Vector3(-0.8f, 1.5f, 1)));

        Place(PhysXBody<BoxCollider>("Box", b => b.size = new Vector3(0.4f, 0.4f, 0.4f), 2), physX, new Vector3(-0.8f, 0.2f, 0));
        Place(PhysXBody<SphereCollider>("Sphere", b => b.radius = 0.2f, 2), physX, new Vector3(0, 0.2f, 0));
        var anchor = new GameObject("Pivot").AddComponent<Rigidbody>();
        anchor.isKinematic = true;
        anchor.transform.SetParent(physX, false);
        anchor.transform.position = pivot;
        bob = Place(PhysXBody<SphereCollider>("Pendulum", b => b.radius = 0.15f, 2), physX, pivot + new Vector3(0.6f, -0.8f, 0));
        var joint = bob.AddComponent<ConfigurableJoint>();
        (joint.connectedBody, joint.zMotion) = (anchor, ConfigurableJointMotion.Limited);
        bob.AddComponent<PhysXDistanceJoint>();
        bob.AddComponent<DrawPhysXDistance>();
        Push(Place(PhysXBody<SphereCollider>("Balloon", b => b.radius = 0.25f, 1), physX, new Vector3(-0.8f, 1.5f, 1)));

        // The hand: its ray from the camera through the pointer, and the line it draws while holding.
        // Its box, at the camera and of no size, keeps the ray out of the engine's contacts: the
        // ray only tests bodies when the hand grabs.
        var hand = new GameObject("Hand Controller");
        hand.transform.position = camera;
        hand.AddComponent<BoxCollider>().size = Vector3.zero;
        hand.AddComponent<ODERayCollider>();
        var line = hand.AddComponent<LineRenderer>();
        (line.enabled, line.sharedMaterial) = (false, new Material(Shader.Find("Standard")));
        hand.AddComponent<HandController>();
    }

    /// <summary>A child pushing the balloon up by a little less than its weight, off its centre.</summary>
    static void Push(GameObject balloon)
    {
        var push = new GameObject("Push").AddComponent<AddForceAndTorque>();
        push.transform.SetParent(balloon.transform, false);
        push.transform.localPosition = new Vector3(0.1f, 0, 0);
        push.force = new Vector3(0, 9, 0);
    }

    static void Buggy()
    {
        Engine();
        Ground();
        var demo = new GameObject("Buggy");
        DemoFrame(demo, new Vector3(-3, 2, -3), new Vector3(0, 0, 1));
        var (ode, physX) = Actors(demo.transform);
        // The UI both buggies share: the speed text, and the on-screen buttons of handheld devices.
        var canvas = UIObject("Canvas", null);
        var speed = UIObject("Speed", canvas).AddComponent<TextMeshProUGUI>();
        var touch = UIObject("Touch Buttons", canvas);
        touch.AddComponent<HandheldOnly>();
        OkayButton Touch(string name) { var b = UIObject(name, touch); b.AddComponent<Image>(); return b.AddComponent<OkayButton>(); }
        var (forward, backward, left, right) = (Touch("Forward"), Touch("Backward"), Touch("Left"), Touch("Right"));
        var parameters = ScriptableObject.CreateInstance<BuggyParameters>();

        // Wheels at the corners of the parameters' wheelbase and track, their motor joints on the chassis.
        Buggy NewBuggy(Transform parent)
        {
            var buggy = new GameObject("Buggy").AddComponent<Buggy>();
            buggy.transform.SetParent(parent, false);
            (buggy.AccelerateAxis, buggy.TurnAxis) = (new GameObject("Accelerate").AddComponent<OkayAxis>(), new GameObject("Turn").AddComponent<OkayAxis>());
            (buggy.AccelerateAxis.positiveButton, buggy.AccelerateAxis.negativeButton) = (forward, backward);
            (buggy.TurnAxis.positiveButton, buggy.TurnAxis.negativeButton) = (right, left);
            buggy.AccelerateAxis.transform.SetParent(buggy.transform, false);
            buggy.TurnAxis.transform.SetParent(buggy.transform, false);
            buggy.parameters = parameters;
            buggy.wheels = new BuggyWheel[4];
            return buggy;
        }
        static Vector3 Corner(int i, BuggyParameters p) =>
            new Vector3((i % 2 == 0 ? -0.5f : 0.5f) * p.distLeftToRight, 0.1f, (i < 2 ? 0.5f : -0.5f) * p.distFrontToBack);
        var chassisSize = new Vector3(0.3f, 0.1f, parameters.distFrontToBack + 0.1f);

        var odeBuggy = NewBuggy(ode);
        var chassis = Place(OdeBody<BoxCollider, ODEBoxCollider>("Chassis", b => b.size = chassisSize), odeBuggy.transform, new Vector3(0, 0.15f, 0));
        (odeBuggy.chassis = chassis.AddComponent<ChassisODE>()).speed = speed;
        var wheelPrefab = OdeBody<SphereCollider, ODESphereCollider>("Wheel", b => b.radius = 0.1f);
        for (int i = 0; i < 4; i++)
        {
            var wheel = Place(wheelPrefab, odeBuggy.transform, Corner(i, parameters), "Wheel " + (BuggyWheel.BuggyWheelType)(i + 1));
            var joint = Joint(chassis.transform, wheel.transform.position, ODEConfigurableJoint.JointType.Hinge2, chassis, wheel);
            wheel.AddComponent<MotorizedWheelODE>().configurableJoint = joint;
            // The wheel spins about its right axis: its finite rotation and friction direction 2.
            var axle = new AxisDescription { transform_ = wheel.transform, axis = Axis.X };
            wheel.AddComponent<ODEFiniteRotation>().axisDescription = axle;
            wheel.GetComponent<ODECollider>().frictionDirection2 = axle;
            (odeBuggy.wheels[i] = wheel.AddComponent<BuggyWheel>()).wheelType = (BuggyWheel.BuggyWheelType)(i + 1);
        }

        // PhysX: each wheel turns on a hub (motor12), which steers on the chassis (angle01).
        var physXBuggy = NewBuggy(physX);
        chassis = Place(PhysXBody<BoxCollider>("Chassis", b => b.size = chassisSize), physXBuggy.transform, new Vector3(0, 0.15f, 0));
        chassis.AddComponent<PhysXSleep>();
        (physXBuggy.chassis = chassis.AddComponent<ChassisPhysX>()).speed = speed;
        wheelPrefab = PhysXBody<SphereCollider>("Wheel", b => b.radius = 0.1f);
        var hubPrefab = PhysXBody<SphereCollider>("Hub", b => b.radius = 0.02f);
        for (int i = 0; i < 4; i++)
        {
            var wheel = Place(wheelPrefab, physXBuggy.transform, Corner(i, parameters), "Wheel " + (BuggyWheel.BuggyWheelType)(i + 1));
            var hub = Place(hubPrefab, physXBuggy.transform, wheel.transform.position, "Hub " + (BuggyWheel.BuggyWheelType)(i + 1));
            var motor = wheel.AddComponent<MotorizedWheelPhysX>();
            (motor.angle01, motor.motor12) = (Hinge(hub, chassis), Hinge(wheel, hub));
            wheel.AddComponent<PhysXSleep>();
            (physXBuggy.wheels[i] = wheel.AddComponent<BuggyWheel>()).wheelType = (BuggyWheel.BuggyWheelType)(i + 1);
        }
    }

    /// <summary>An ODE joint on a child of the parent at that position; a Hinge2's steering is held at its
    /// stop, which SetSteering moves.</summary>
    static ODEConfigurableJoint Joint(Transform parent, Vector3 position, ODEConfigurableJoint.JointType type, GameObject body0, GameObject body1)
    {
        var joint = Joint<ODEConfigurableJoint>("Joint " + body1.name, parent, position, type, body0 ? body0.GetComponent<ODERigidbody>() : null, body1.GetComponent<ODERigidbody>());
        joint.limot0.clearance = 0;
        return joint;
    }

    /// <summary>A PhysX joint turning only about its x axis, driven there.</summary>
    static ConfigurableJoint Hinge(GameObject body, GameObject connected)
    {
        var joint = body.AddComponent<ConfigurableJoint>();
        joint.connectedBody = connected ? connected.GetComponent<Rigidbody>() : null;
        (joint.xMotion, joint.yMotion, joint.zMotion) = (ConfigurableJointMotion.Locked, ConfigurableJointMotion.Locked, ConfigurableJointMotion.Locked);
        (joint.angularYMotion, joint.angularZMotion) = (ConfigurableJointMotion.Locked, ConfigurableJointMotion.Locked);
        return joint;
    }

    static void MotorizedWheel()
    {
        Engine();
        Ground();
        var proxy = new GameObject("Motorized Wheel").AddComponent<MotorizedWheelProxy>();
        DemoFrame(proxy.gameObject, new Vector3(-2, 1.5f, -2), new Vector3(0, 0.3f, 1));
        var (ode, physX) = Actors(proxy.transform);
        // The wheel rolls on the ground under a carriage that slides unturned (a body jointed to
        // the world meets no static collider); its joint to the carriage steers and drives it.
        var carriage = Place(OdeBody<BoxCollider, ODEBoxCollider>("Carriage", b => b.size = new Vector3(0.1f, 0.1f, 0.1f), 1), ode, new Vector3(0, 0.3f, 0));
        var slide = Joint(ode, carriage.transform.position, ODEConfigurableJoint.JointType.Fixed, null, carriage);
        slide.posX.clearance = slide.posY.clearance = slide.posZ.clearance = float.PositiveInfinity;
        var wheel = Place(OdeBody<SphereCollider, ODESphereCollider>("Wheel", b => b.radius = 0.3f, 5), ode, new Vector3(0, 0.3f, 0));
        var joint = Joint(carriage.transform, wheel.transform.position, ODEConfigurableJoint.JointType.Hinge2, carriage, wheel);
        joint.limot1.tmax = 10;
        wheel.AddComponent<MotorizedWheelODE>().configurableJoint = joint;
        wheel.AddComponent<MotorizedWheelController>();

        var hub = Place(PhysXBody<SphereCollider>("Hub", b => b.radius = 0.02f), physX, new Vector3(0, 0.3f, 0));
        wheel = Place(PhysXBody<SphereCollider>("Wheel", b => b.radius = 0.3f, 5), physX, new Vector3(0, 0.3f, 0));
        var motor = wheel.AddComponent<MotorizedWheelPhysX>();
        (motor.angle01, motor.motor12) = (Hinge(hub, null), Hinge(wheel, hub));
        motor.motor12.SetTorqueX(10);
        wheel.AddComponent<PhysXSleep>();
        wheel.AddComponent<MotorizedWheelController>();

        // The UI: an on/off button bound to the proxy's IsON, a slider bound to its Angle.
        var canvas = UIObject("Canvas", null);
        OnOffButton(UIObject("Motor", canvas), proxy, nameof(MotorizedWheelProxy.IsON), "Motor");
        var angle = UIObject("Angle", canvas);
        UIObject("Slider", angle).AddComponent<Slider>();
        UIObject("Name", angle).AddComponent<TextMeshProUGUI>();
        UIObject("Value", angle).AddComponent<TextMeshProUGUI>();
        var slider = angle.AddComponent<SliderWithBind>();
        (slider.targetComponent, slider.targetName, slider.minValue, slider.maxValue, slider.format) = (proxy, nameof(MotorizedWheelProxy.Angle), -85, 85, "f0");
    }

    /// <summary>A collider of an ODE body on a child: its own kinematic Rigidbody, scale reset and mass.</summary>
    static GameObject BodyPart<TCollider, TODECollider>(string name, GameObject body) where TCollider : Collider where TODECollider : ODECollider
    {
        var go = new GameObject(name);
        go.transform.SetParent(body.transform, false);
        Paint(go);
        return BodyCollider<TCollider, TODECollider>(go, _ => { });
    }

    /// <summary>A capsule along z: radius 0.5, its cylinder from z = -0.5 to 0.5, its caps to ±1.</summary>
    static Mesh CapsuleMesh()
    {
        const int n = 8;
        var rings = new[] { (-0.854f, 0.354f), (-0.5f, 0.5f), (0.5f, 0.5f), (0.854f, 0.354f) };
        var v = new Vector3[rings.Length * n + 2];
        var t = new System.Collections.Generic.List<int>();
        v[^2] = new Vector3(0, 0, -1);
        v[^1] = new Vector3(0, 0, 1);
        for (int r = 0; r < rings.Length; r++)
            for (int i = 0; i < n; i++)
            {
                float a = i * 2 * Mathf.PI / n;
                v[r * n + i] = new Vector3(rings[r].Item2 * Mathf.Cos(a), rings[r].Item2 * Mathf.Sin(a), rings[r].Item1);
                int j = (i + 1) % n, last = (rings.Length - 1) * n;
                if (r == 0) t.AddRange(new[] { v.Length - 2, j, i });
                if (r == rings.Length - 1) t.AddRange(new[] { v.Length - 1, last + i, last + j });
                else t.AddRange(new[] { r * n + i, r * n + j, r * n + n + j, r * n + i, r * n + n + j, r * n + n + i });
            }
        return new Mesh { vertices = v, triangles = t.ToArray() };
    }
}
