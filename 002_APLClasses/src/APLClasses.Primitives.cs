/*
 * Forwards IndexGen by name through one static bridge, built in the static constructor before any
 * member runs.
 */
using System.Reflection;
using Telsalin;

namespace APLClasses {
  public class Primitives
  {
    private static ToTelsalin telsalinBridge;
    private int instanceId;

    private static void Initialize()
    {
    }

    public int[] IndexGen(int number)
    {
      // The cast to int[] matches the return type passed last.
      return (int[])telsalinBridge.Call("IndexGen", null, instanceId, number, typeof(int[]));
    }

    static Primitives()
    {
      telsalinBridge = new ToTelsalin(Assembly.GetExecutingAssembly(), "aplclasses6", "APLClasses.Primitives", 1, typeof(Primitives), null, null);
      Initialize();
    }
  }
}
