// The scenes, built in code as Unity would load them: each builder creates the objects and sets
// the serialized fields that the scene's components read.
using System;
using System.Collections.Generic;
using System.Linq;
using Okay;
using Okay.Colliders;
using Okay.Demos;
using Okay.Joints;
using UnityEngine;

public static partial class Scenes
{
    public const int SleepingLayer = 8;

    static readonly Dictionary<string, Action> s_builders = new Dictionary<string, Action>
    {
        ["Profile"] = Profile,
        ["Friction"] = Friction,
        ["Chain"] = Chain,
        ["Menu"] = Menu,
        ["Drop Ball"] = DropBall, ["Drop Stuff"] = DropStuff, ["Hand"] = Hand, ["Buggy"] = Buggy, ["Motorized Wheel"] = MotorizedWheel,
        ["Motocross"] = Motocross,
        ["Colliders"] = Colliders,
    };

    public static IEnumerable<string> Names => s_builders.Keys;

    public static void Register()
    {
        // The project's layer and collision settings.
        LayerMask.SetLayerName(SleepingLayer, "Sleeping");
        Physics.IgnoreLayerCollision(SleepingLayer, SleepingLayer);
        foreach (var (name, build) in s_builders)
            Host.RegisterScene(name, build);
    }

    /// <summary>Builds the named scene's objects (its builder, as SceneManager.LoadScene runs it).</summary>
    public static void Build(string name) => s_builders[name]();

    /// <summary>Presses the on-screen button of that name, as a player's click would.</summary>
    public static void Click(string button)
    {
        var b = UnityEngine.Object.FindObjectsByType<UnityEngine.UI.Button>(FindObjectsSortMode.None).FirstOrDefault(x => x.name == button);
        if (b == null)
            Console.WriteLine($"   no button {button}");
        else
            b.onClick.Invoke();
    }

    /// <summary>The engine with its contact pool, default surface parameters, layers and time settings.</summary>
    public static ODEEngine Engine()
    {
        var go = new GameObject("ODEEngine");
        var engine = go.AddComponent<ODEEngine>();
        engine.surfaceParameters = ScriptableObject.CreateInstance<ODESurfaceParameters>();
        engine.surfaceParameters.OnValidate();
        go.AddComponent<ODELayerManager>();
        go.AddComponent<ODETimeSceneSettings>();
        return engine;
    }

    /// <summary>A plane at y = 0: a BoxCollider under it for the trigger pass, and ODEPlaneCollider.</summary>
    public static GameObject Ground()
    {
        return StaticCollider<BoxCollider, ODEPlaneCollider>("Ground", Vector3.zero, b => (b.center, b.size) = (new Vector3(0, -0.5f, 0), new Vector3(1000, 1, 1000))).gameObject;
    }

    /// <summary>An object with a transform under parent, at a world position.</summary>
    public static Transform Point(string name, Transform parent, Vector3 position)
    {
        var t = new GameObject(name).transform;
        t.SetParent(parent, false);
        t.position = position;
        return t;
    }

    /// <summary>A joint of that type at a world position under parent, between the two bodies.</summary>
    public static T Joint<T>(string name, Transform parent, Vector3 position, ODEConfigurableJoint.JointType type, ODERigidbody body0, ODERigidbody body1)
        where T : ODEConfigurableJoint
    {
        var joint = Point(name, parent, position).gameObject.AddComponent<T>();
        joint.SetJointType(type);
        joint.body0 = body0;
        joint.body1 = body1;
        return joint;
    }

    /// <summary>A collider of an ODE body on the object: collider, kinematic Rigidbody for the trigger pass,
    /// scale reset, ODE collider and mass.</summary>
    public static GameObject BodyCollider<TCollider, TODECollider>(GameObject go, Action<TCollider> shape)
        where TCollider : Collider where TODECollider : ODECollider
    {
        shape(go.AddComponent<TCollider>());
        go.AddComponent<Rigidbody>();
        go.AddComponent<ODEResetScale>();
        go.AddComponent<TODECollider>();
        go.AddComponent<MassBehaviourODE>();
        return go;
    }

    /// <summary>A body prefab of one collider.</summary>
    public static GameObject BodyPrefab<TCollider, TODECollider>(string name, Action<TCollider> shape)
        where TCollider : Collider where TODECollider : ODECollider
    {
        var go = BodyCollider<TCollider, TODECollider>(Host.NewPrefab(name), shape);
        go.AddComponent<ODERigidbody>();
        return go;
    }

    public static GameObject BoxPrefab(Vector3 size) => BodyPrefab<BoxCollider, ODEBoxCollider>("Box", c => c.size = size);

    public static GameObject SpherePrefab(float radius) => BodyPrefab<SphereCollider, ODESphereCollider>("Sphere", c => c.radius = radius);

    static void Profile()
    {
        Engine();
        Ground();
        var profile = new GameObject("Profile").AddComponent<Profile>();
        profile.boxPrefab = BoxPrefab(Vector3.one);
        DemoFrame(profile.gameObject, new Vector3(5, 8, -10), new Vector3(5, 2, 4));
    }

    static void Friction()
    {
        // A slippery default material, so that the pushes overcome friction on the lighter rows.
        var material = Engine().surfaceParameters;
        material.friction.mu = 0.5f;
        material.OnValidate();
        Ground();
        var root = new GameObject("Friction");
        root.AddComponent<FrictionProxy>();
        var demo = new GameObject("Demo_Friction").AddComponent<Demo_Friction>();
        demo.transform.SetParent(root.transform, false);
        demo.boxFrictionPrefab = BoxPrefab(new Vector3(0.2f, 0.05f, 0.2f));
        DemoFrame(root, new Vector3(1.8f, 3, -3), new Vector3(1.8f, 0, 1.8f));
    }

    static void Chain()
    {
        Engine();
        Ground();
        var chain = new GameObject("Chain").AddComponent<ConstructChain>();
        chain.spherePrefab = SpherePrefab(0.5f);
        DemoFrame(chain.gameObject, new Vector3(1, 2, -3), new Vector3(1, 1, 1));
    }
}
