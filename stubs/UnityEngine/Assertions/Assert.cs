// Stand-in for UnityEngine.Assertions: the game's code imports the namespace but calls nothing in it.
namespace UnityEngine.Assertions {
    public static class Assert { }
}
