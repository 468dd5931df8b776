// Part of a stand-in for the Unity engine (UnityEngine.Assertions). Two scripts import the
// namespace without using anything from it; C# needs one type in it for the using to compile.
namespace UnityEngine.Assertions
{
    public static class Assert
    {
    }
}
