// The host's part: starts the import wizard as the host application would. SKELETON, to be filled.
using System;

namespace ExampleHost
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
		}
	}
}
