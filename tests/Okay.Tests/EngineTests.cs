using System.Linq;
using Okay.Demos;
using Okay.Joints;
using UnityEngine;
using Xunit;

namespace Okay.Tests
{
    public class EngineTests
    {
        static ODERigidbody Body(GameObject prefab, Vector3 position) =>
            Object.Instantiate(prefab, position, Quaternion.identity).GetComponent<ODERigidbody>();

        [Fact]
        public void SphereFallsAndRestsOnThePlaneAtItsRadius()
        {
            ODERigidbody sphere = null;
            TestScene.Load(() =>
            {
                Scenes.Engine();
                Scenes.Ground();
                sphere = Body(Scenes.SpherePrefab(0.5f), new Vector3(0, 2, 0));
            });
            TestScene.Run(0.3f);
            Assert.InRange(sphere.transform.position.y, 0.6f, 1.8f);
            TestScene.Run(3);
            Assert.Equal(0.5f, sphere.transform.position.y, 1);
            Assert.InRange(sphere.transform.position.y, 0.47f, 0.51f);
        }

        [Fact]
        public void IdleBodyFallsAsleepAndForceWakesIt()
        {
            ODERigidbody box = null;
            TestScene.Load(() =>
            {
                Scenes.Engine();
                Scenes.Ground();
                box = Body(Scenes.BoxPrefab(Vector3.one), new Vector3(0, 0.6f, 0));
            });
            TestScene.Run(3);
            Assert.False(box.IsAwake);
            Assert.Equal(Scenes.SleepingLayer, box.gameObject.layer);
            box.AddForce(new Vector3(20000, 0, 0));
            Assert.True(box.IsAwake);
            Host.Frame();
            Assert.True(box.velocities.current.linear.x > 0.05f);
            TestScene.Run(3);
            Assert.False(box.IsAwake);
        }

        [Fact]
        public void FixedJointHoldsTwoBodiesTogether()
        {
            ODERigidbody a = null, b = null;
            TestScene.Load(() =>
            {
                Scenes.Engine();
                var prefab = Scenes.SpherePrefab(0.25f);
                a = Body(prefab, new Vector3(0, 10, 0));
                b = Body(prefab, new Vector3(1, 10, 0));
                var joint = a.gameObject.AddComponent<ODEConfigurableJoint>();
                joint.SetJointType(ODEConfigurableJoint.JointType.Fixed);
                joint.body0 = a;
                joint.body1 = b;
            });
            TestScene.Run(0.2f);
            b.AddForce(new Vector3(0, 0, 500));
            TestScene.Run(0.5f);
            Assert.True(a.transform.position.y < 9);
            Assert.Equal(1, (a.transform.position - b.transform.position).magnitude, 2);
            Assert.True(a.velocities.current.angular.magnitude > 0.05f);
        }

        [Fact]
        public void ChainBallsStayLinkedWhileTheLastOneIsPushed()
        {
            TestScene.Load(() => Scenes.Build("Chain"));
            TestScene.Run(3);
            var chain = Object.FindFirstObjectByType<ConstructChain>();
            var balls = Object.FindObjectsByType<ODERigidbody>(FindObjectsSortMode.None).OrderBy(b => b.name).ToArray();
            var joints = Object.FindObjectsByType<ODEConfigurableJoint>(FindObjectsSortMode.None);
            Assert.Equal(chain.numSpheres, balls.Length);
            Assert.Equal(chain.numSpheres - 1, joints.Length);
            Assert.All(joints, j => Assert.True(j.PositionError.magnitude < 0.05f));
            Assert.NotNull(balls.Last().GetComponent<MoveChain>());
            float radius = chain.ballDiameter / 2;
            Assert.Equal(radius, balls.First().transform.position.y, 2);
            Assert.True(balls.Last().transform.position.y > radius + 0.05f);
        }
    }
}
