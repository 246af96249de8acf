using System.Collections.Generic;
using System.Diagnostics;

namespace Priralin
{
	// Nested timed sections; a section that runs longer than slowSectionMilliseconds is reported.
	public static class Profiler
	{
		const long slowSectionMilliseconds = 250;
		static Stopwatch clock = Stopwatch.StartNew();
		static Stack<string> names = new Stack<string>();
		static Stack<long> starts = new Stack<long>();

		public static void StartSection(string name)
		{
			names.Push(name);
			starts.Push(clock.ElapsedMilliseconds);
		}

		public static void EndSection()
		{
			if (names.Count == 0) {
				DEDebug.LogError("Profiler.EndSection() without StartSection()");
				return;
			}
			long elapsed = clock.ElapsedMilliseconds - starts.Pop();
			string name = names.Pop();
			if (elapsed > slowSectionMilliseconds)
				DEDebug.LogWarning("Profiler: section '" + name + "' took " + elapsed + " ms");
		}
	}
}
