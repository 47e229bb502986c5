// Stand-in for UnityEngine.Object, GameObject, Component, Behaviour, MonoBehaviour, Transform (Unity is not on this machine). Skeleton: owned by the core part.
namespace UnityEngine
{
    public class Object { public string name { get; set; } }
    public class Component : Object { }
    public class Behaviour : Component { }
    public class MonoBehaviour : Behaviour { }
    public class Transform : Component { }
    public sealed class GameObject : Object { }
}
