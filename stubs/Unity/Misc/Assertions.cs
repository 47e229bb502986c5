// Stand-in for UnityEngine.Assertions (Unity is not on this machine): src imports the namespace but calls none of Assert's members.
namespace UnityEngine.Assertions
{
    public static class Assert { }
}
