/*
 * Stand-in for the self-decrypting viewer, a separate program of the product that is not rebuilt
 * here. EXE output starts with this program's bytes; when run, it only says what it is and exits.
 */
using System;

namespace SelfDecryptViewer
{
	internal static class Program
	{
		private static int Main()
		{
			Console.WriteLine("This is a stand-in for the self-decrypting viewer; it does not decrypt.");
			return 1;
		}
	}
}
