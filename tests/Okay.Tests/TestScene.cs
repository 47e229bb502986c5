using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Okay.Tests
{
    /// <summary>Loads a scene built by the given code in a fresh player loop.</summary>
    static class TestScene
    {
        public static void Load(Action build)
        {
            Host.Reset();
            UnityEngine.Random.InitState(0);
            Scenes.Register();
            Host.RegisterScene("test", build);
            SceneManager.LoadScene("test");
        }

        /// <summary>Runs the player loop for that many seconds of game time.</summary>
        public static void Run(float seconds) => Host.Run((int)Math.Ceiling(seconds / Host.frameTime));
    }
}
