/*
 * Console entry point that prints one fixed line and exits.
 */
using System;

namespace AssemblyCSharp
{
		public class TestMain
		{
		public TestMain ()
		{
		}


		public static void Main(string[] args){

				Console.WriteLine ("Test");
			}
	}

}
