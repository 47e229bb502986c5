/*
 * Checks ODERigidbody.Sleeping on its own. Update takes a body's velocities and returns true only
 * once the body has stayed idle for idle_steps updates in a row, and any motion restarts that
 * count. Reset is called first to start counting.
 */
using UnityEngine;
using Xunit;

namespace Okay.Tests
{
    public class SleepingTests
    {
        static ODERigidbody.Velocities Moving(float speed) =>
            new ODERigidbody.Velocities { current = new ODERigidbody.Velocity { linear = new Vector3(speed, 0, 0) } };

        [Fact]
        public void IdleCountdownEndsAfterIdleStepsAndRestartsOnMotion()
        {
            var sleeping = new ODERigidbody.Sleeping { idle_steps = 3 };
            sleeping.Reset();
            Assert.False(sleeping.Update(Moving(0)));
            Assert.False(sleeping.Update(Moving(0)));
            Assert.False(sleeping.Update(Moving(1)));
            Assert.False(sleeping.Update(Moving(0)));
            // A speed of 0.001 still counts as idle, so this is the second idle step after the
            // motion and the next one is the third.
            Assert.False(sleeping.Update(Moving(0.001f)));
            Assert.True(sleeping.Update(Moving(0)));
        }

        [Fact]
        public void DisabledSleepingNeverEnds()
        {
            // With sleeping disabled, Update keeps returning false even though idle_steps is 1.
            var sleeping = new ODERigidbody.Sleeping { enabled = false, idle_steps = 1 };
            sleeping.Reset();
            Assert.False(sleeping.Update(Moving(0)));
            Assert.False(sleeping.Update(Moving(0)));
        }
    }
}
