// Stand-in for UnityEngine's audio (AudioSource, AudioListener) (Unity is not on this machine): values are held, nothing plays.
namespace UnityEngine
{
    public sealed class AudioSource : Behaviour
    {
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
    }

    public sealed class AudioListener : Behaviour
    {
        public static bool pause { get; set; }
    }
}
