// Stand-in for the APL workspaces aplclasses1 and aplclasses6, which hold the APL class
// APLClasses.Primitives: its functions, written in C#.
using System.Linq;

namespace Telsalin
{
    static class APLClassesWorkspace
    {
        public class Primitives
        {
            /// <summary>The first N integers from 1 (index origin 1); a negative N throws.</summary>
            public static int[] IndexGen(int N)
            {
                return Enumerable.Range(1, N).ToArray();
            }
        }
    }
}
