namespace APLClasses
{
    using Telsalin;
    
    public partial class Primitives
    {
        /// <summary>
        /// Shared by all instances and assigned once in the static constructor, so every instance
        /// calls through this one object.
        /// </summary>
        private static Telsalin.ToTelsalin telsalinBridge;
        
        static Primitives()
        {
            // Built from the executing assembly, this class's full name and its Type.
            telsalinBridge = new Telsalin.ToTelsalin(System.Reflection.Assembly.GetExecutingAssembly(), "aplclasses1", "APLClasses.Primitives", 1, typeof(Primitives), null, null);
            __nf();
        }
        
        /// <summary>
        /// Sent with each bridged call along with the arguments.
        /// </summary>
        private int handle;
        
        private int __nb4e08a37812e71d5a920cacb()
        {
            return this.handle;
        }
        
        /// <summary>
        /// Passes N and the handle to the bridge under the name "IndexGen" and asks for an int[]
        /// result.
        /// </summary>
        public int[] IndexGen(int N)
        {
            // A result of any type other than int[] throws InvalidCastException here.
            return (int[])Primitives.telsalinBridge.Call("IndexGen", null, this.handle, N, typeof(int[]));
        }
    }
}
