// The motocross scene: the bike (frame, wheels on sprung hinges, engine, gearbox, changer), its
// rider (body held by a sprung joint, hands and feet tethered to the bars and pegs, IK limbs), the
// chase camera, the meters, the engine sound, and a terrain beside the track for the trees.
using System;
using Motocross;
using Motocross.Camera;
using Motocross.UI;
using Okay;
using Okay.Colliders;
using Okay.Colliders.Terrain;
using Okay.IK;
using Okay.Joints;
using TMPro;
using UnityEngine;
using JointType = Okay.Joints.ODEConfigurableJoint.JointType;

public static partial class Scenes
{
    const float WheelRadius = 0.35f;

    static void Motocross()
    {
        Engine();
        Ground();
        BikeUI(Bike(Vector3.zero));
        Hills(new Vector3(20, 0, -32));
    }

    /// <summary>A body of one collider and its final mass.</summary>
    static ODERigidbody BikeBody<TCollider, TODECollider>(string name, Transform parent, Vector3 position, float mass, Action<TCollider> shape)
        where TCollider : Collider where TODECollider : ODECollider
    {
        var go = BodyCollider<TCollider, TODECollider>(Point(name, parent, position).gameObject, shape);
        FinalMass(go.GetComponent<MassBehaviourBase>(), mass);
        return go.AddComponent<ODERigidbody>();
    }

    static void BikeSpring(ODEAMotor motor, float spring, float damping) =>
        (motor.springAndDamping.spring, motor.springAndDamping.damping) = (spring, damping);

    /// <summary>
    /// The bike facing +z with its wheels on the ground at position: root with the engine, the
    /// gearbox and the changer; frame; back wheel on a sprung hinge; front wheel on a sprung
    /// steering hinge; the rider; the camera; the engine sound.
    /// </summary>
    static BikeEngine Bike(Vector3 position)
    {
        var root = new GameObject("Motocross").transform;
        root.position = position;
        var engine = root.gameObject.AddComponent<BikeEngine>();
        var transmission = root.gameObject.AddComponent<BikeTransmission>();
        transmission.gearRatios = new[] { 80, 64, 51.2f, 41, 32.8f, 26.2f };
        transmission.torqueRatio = 0.18f;
        root.gameObject.AddComponent<BikeAutomaticGearChanger>();
        root.gameObject.AddComponent<BikeTransmissionReplayElement>();
        var at = (Func<float, float, float, Vector3>)((x, y, z) => position + new Vector3(x, y, z));

        var frame = BikeBody<BoxCollider, ODEBoxCollider>("Frame", root, at(0, 0.75f, 0), 80, c => c.size = new Vector3(0.3f, 0.4f, 0.9f));
        frame.damping.linear = 0.002f; // air drag
        ODERigidbody Wheel(string name, float z)
        {
            var wheel = BikeBody<SphereCollider, ODESphereCollider>(name, root, at(0, WheelRadius, z), 8, c => c.radius = WheelRadius);
            wheel.gameObject.AddComponent<ODEFiniteRotation>().axisDescription = new AxisDescription { transform_ = wheel.transform, axis = Axis.X };
            return wheel;
        }
        var backWheel = Wheel("Back Wheel", -0.72f);
        var frontWheel = Wheel("Front Wheel", 0.73f);

        // Back: turns about x, slides along y on its spring (the shock), nothing else.
        transmission.backWheel = Joint<ODEConfigurableJoint>("Back Wheel Joint", frame.transform, backWheel.transform.position, JointType.HingeX, frame, backWheel);
        BikeSpring(transmission.backWheel.posY, 30000, 2500);
        var arm = Point("Swinging Arm", frame.transform, at(0, 0.6f, -0.1f)).gameObject.AddComponent<SwingingArm>();
        arm.body = frame.transform;
        arm.wheel = backWheel.transform;

        // Front: Hinge2 on the fork's axis, 25 degrees back: steers freely about it (the wheel
        // trails behind it), turns about x, and slides along it on its spring.
        var fork = Joint<ODEConfigurableJoint>("Front Wheel Joint", frame.transform, frontWheel.transform.position, JointType.Hinge2, frame, frontWheel);
        fork.transform.rotation = Quaternion.Euler(-25, 0, 0);
        BikeSpring(fork.posY, 25000, 2000);
        engine.speedometerWheel = fork;

        var verify = root.gameObject.AddComponent<BikeVerify>();
        verify.positionsMustMatch.Add(new BikeVerify.PositionsMustMatch { a = transmission.backWheel.transform, b = backWheel.transform });
        verify.positionsMustMatch.Add(new BikeVerify.PositionsMustMatch { a = fork.transform, b = frontWheel.transform });
        verify.axisMustMatch.Add(new BikeVerify.AxisMustMatch
        {
            a = new AxisDescription { transform_ = fork.transform, axis = Axis.X },
            b = new AxisDescription { transform_ = transmission.backWheel.transform, axis = Axis.X },
        });

        Rider(frame, at);

        var camera = Point("Bike Camera", frame.transform, frame.transform.position).gameObject.AddComponent<BikeCamera>();
        camera.mainFrame = frame.transform;
        camera.target = Point("Heading", camera.transform, camera.transform.position);
        var eye = Point("Main Camera", camera.transform, at(0, 2, -5));
        eye.gameObject.tag = "MainCamera";
        eye.gameObject.AddComponent<Camera>();
        eye.LookAt(frame.transform);

        var sound = Point("Engine Sound", root, at(0, 0.75f, 0)).gameObject.AddComponent<EngineSound>();
        sound.lowRPM = sound.gameObject.AddComponent<AudioSource>();
        sound.harmonicAudioSources = new[] { Point("Harmonic 1", sound.transform, at(0, 0.75f, 0)).gameObject.AddComponent<AudioSource>(),
            Point("Harmonic 2", sound.transform, at(0, 0.75f, 0)).gameObject.AddComponent<AudioSource>() };
        // Attenuation below 115 dB over rpm: louder as the rpm rises, quieter off the throttle.
        AnimationCurve Curve(float low, float high) => new AnimationCurve(new Keyframe(2000, low), new Keyframe(15000, high));
        sound.acc.harmonics = new[] { Curve(121, 115), Curve(127, 119) };
        sound.dec.harmonics = new[] { Curve(127, 121), Curve(133, 125) };
        engine.engineSound = sound;
        return engine;
    }

    /// <summary>
    /// The rider on the frame's seat: a body held by bikerOnBike (sprung on every axis, so the
    /// Biker's stops move it), hands and feet tethered to the bars and pegs by distance joints from
    /// the shoulders and hips, and IK limbs that reach for them.
    /// </summary>
    static void Rider(ODERigidbody frame, Func<float, float, float, Vector3> at)
    {
        var seat = Point("Seat", frame.transform, at(0, 0.95f, -0.25f)).gameObject.AddComponent<Seat>();
        seat.mainFrame = frame;
        seat.handle_L = Point("Handle L", frame.transform, at(-0.3f, 1.15f, 0.15f));
        seat.handle_R = Point("Handle R", frame.transform, at(0.3f, 1.15f, 0.15f));
        seat.footPeg_L = Point("Foot Peg L", frame.transform, at(-0.22f, 0.4f, -0.15f));
        seat.footPeg_R = Point("Foot Peg R", frame.transform, at(0.22f, 0.4f, -0.15f));

        var rider = Point("Rider", seat.transform, seat.transform.position);
        // Made before the joints, so that its OnEnable binds them to the frame before they attach.
        var attach = rider.gameObject.AddComponent<BikerAttach>();
        var biker = rider.gameObject.AddComponent<Biker>();
        var torso = BikeBody<BoxCollider, ODEBoxCollider>("Torso", rider, at(0, 1.05f, -0.3f), 65, c => c.size = new Vector3(0.36f, 0.5f, 0.22f));
        var ragdoll = torso.gameObject.AddComponent<Motocross.RagdollLimb>();
        (ragdoll.odeRigidbody, ragdoll.limb) = (torso, rider);

        biker.bikerOnBike = attach.bikerOnBike = Joint<ODEConfigurableJoint>("Biker On Bike", torso.transform, torso.transform.position, JointType.Fixed, torso, null);
        foreach (var m in new ODEAMotor[] { attach.bikerOnBike.posX, attach.bikerOnBike.posY, attach.bikerOnBike.posZ })
            BikeSpring(m, 20000, 2000);
        foreach (var m in new ODEAMotor[] { attach.bikerOnBike.limot0, attach.bikerOnBike.limot1, attach.bikerOnBike.limot2 })
            BikeSpring(m, 3000, 300);

        var ik = Point("IK", rider, rider.position).gameObject.AddComponent<IKManager>();
        ik.upperArm = Point("Upper", ik.transform, rider.position);
        ik.forearm = Point("Fore", ik.upperArm, rider.position);
        ik.hand = Point("End", ik.forearm, rider.position);

        // A limb of two bones from a joint on the torso, posed at rest with its middle bent, and
        // the distance joint tethering that joint to the limb's target.
        IKLimb Limb(string name, float x, Vector3 root, Vector3 first, Vector3 second, out ODEDistanceJoint tether)
        {
            var upper = Point(name + " Upper", torso.transform, at(x, 0, 0) + root);
            var middle = Point(name + " Middle", upper, upper.position + first);
            var end = Point(name + " End", middle, middle.position + second);
            var limb = Point(name, rider, upper.position).gameObject.AddComponent<IKLimb>();
            (limb.ik, limb.trunc, limb.upperArm2, limb.forearm2, limb.hand2) = (ik, torso.transform, upper, middle, end);
            tether = Point(name + " Tether", rider, upper.position).gameObject.AddComponent<ODEDistanceJoint>();
            tether.body1 = torso;
            tether.endPoint1 = upper;
            return limb;
        }
        var shoulder = new Vector3(0, 1.27f, -0.3f);
        var hip = new Vector3(0, 0.8f, -0.25f);
        attach.arm_L = Limb("Arm L", -0.2f, shoulder, new Vector3(0, -0.32f, 0), new Vector3(0, 0, 0.3f), out attach.hand_L);
        attach.arm_R = Limb("Arm R", 0.2f, shoulder, new Vector3(0, -0.32f, 0), new Vector3(0, 0, 0.3f), out attach.hand_R);
        attach.leg_L = Limb("Leg L", -0.12f, hip, new Vector3(0, 0, 0.42f), new Vector3(0, -0.42f, 0), out attach.foot_L);
        attach.leg_R = Limb("Leg R", 0.12f, hip, new Vector3(0, 0, 0.42f), new Vector3(0, -0.42f, 0), out attach.foot_R);
    }

    /// <summary>The meters: speed from the front wheel, rpm and gear from the engine and gearbox.</summary>
    static void BikeUI(BikeEngine engine)
    {
        var ui = new GameObject("BikeUI");
        ui.AddComponent<BikeUI>();
        var attach = ui.AddComponent<BikeUIAttach>();
        TMP_Text Text(string name, Transform parent) => Point(name, parent, Vector3.zero).gameObject.AddComponent<TextMeshProUGUI>();
        T Meter<T>(string name, int max, int step) where T : Meter
        {
            var meter = Point(name, ui.transform, Vector3.zero).gameObject.AddComponent<T>();
            (meter.maxSpeed, meter.step) = (max, step);
            meter.center = Point("Center", meter.transform, Vector3.zero);
            meter.needle = Point("Needle", meter.center, Vector3.zero);
            return meter;
        }
        attach.speedometer = Meter<Speedometer>("Speedometer", 140, 20);
        attach.speedometer.wheelRadius = WheelRadius;
        attach.speedometer.digital = Text("Speed", attach.speedometer.transform);
        attach.rpmMeter = Meter<RPMMeter>("RPMMeter", 15000, 1000);
        attach.rpmMeter.digital = Text("RPM", attach.rpmMeter.transform);
        attach.rpmMeter.gear = Text("Gear", attach.rpmMeter.transform);
        engine.bikeUIAttach = attach;
    }

    /// <summary>
    /// A terrain beside the track (its data and heights load from Resources), and the Vegetation
    /// whose "Spawn Trees" menu puts trees on it.
    /// </summary>
    static void Hills(Vector3 position)
    {
        var hills = Point("Hills", null, position).gameObject;
        var data = Resources.Load<ODETerrainData>("Motocross_Data");
        var box = hills.AddComponent<BoxCollider>();
        (box.center, box.size) = (data.GetBBCenter(), data.GetBBSize());
        hills.AddComponent<FixTerrain>().terrainData = data;
        hills.AddComponent<ODETerrainCollider>().terrainData = data;

        var vegetation = new GameObject("Vegetation").AddComponent<Vegetation>();
        vegetation.terrain = hills.GetComponent<ODETerrainCollider>();
        vegetation.numTrees = 20;
        vegetation.prefabs = new System.Collections.Generic.List<GameObject> { Host.NewPrefab("Tree"), Host.NewPrefab("Bush") };
        (vegetation.min, vegetation.max) = (position, position + new Vector3(data.length, 0, data.length));
    }
}
