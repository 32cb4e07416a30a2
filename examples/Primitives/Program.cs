extern alias aplclasses6;
using System;

// Prints IndexGen of the number on the command line from both builds of APLClasses.Primitives.
static class Program
{
    static void Main(string[] args)
    {
        int n = int.Parse(args[0]);
        Console.WriteLine("aplclasses1: " + string.Join(" ", new APLClasses.Primitives().IndexGen(n)));
        Console.WriteLine("aplclasses6: " + string.Join(" ", new aplclasses6::APLClasses.Primitives().IndexGen(n)));
    }
}
