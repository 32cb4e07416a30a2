namespace APLClasses
{
    public partial class Primitives
    {
        // The class initializer that the static constructor runs; the class has nothing to set up.
        private static void __nf()
        {
        }
    }
}
