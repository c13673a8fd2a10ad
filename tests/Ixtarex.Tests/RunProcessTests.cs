/*
 * Runs shell commands through the process runner and checks saved output, console echo, line
 * events, exit codes and killing a non-blocking run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Ixtarex.Util;
using Xunit;

namespace Ixtarex.Tests
{
	public class RunProcessTests
	{
		[Fact]
		public void BlockingRunForwardsEachLine()
		{
			var run = new RunProcess("sh -c \"echo a; echo b\"");
			var lines = new List<string>();
			run.OutputDataReceived += (sender, e) => lines.Add(e.Item);
			var console = Console.Out;
			var captured = new StringWriter();
			Console.SetOut(captured);
			try
			{
				Assert.True(run.Run(saveOutput: true));
			}
			finally
			{
				Console.SetOut(console);
			}
			// Saved output joins lines with \n, while the console echo uses the platform newline.
			Assert.Equal("a\nb\n", run.Output);
			Assert.Equal("a" + Environment.NewLine + "b" + Environment.NewLine, captured.ToString());
			Assert.Equal(new[] { "a", "b" }, lines);
		}

		[Fact]
		public void NonZeroExitIsFailureAndErrorLinesArrive()
		{
			var run = new RunProcess("sh", "-c \"echo alpha; echo beta 1>&2; echo gamma; exit 3\"");
			Assert.False(run.Run(outputConsole: false, saveOutput: true));
			// Standard error lines also land in Output; the two streams may interleave, so lines
			// are sorted before comparing.
			Assert.Equal(new[] { "alpha", "beta", "gamma" }, run.Output.Split('\n', StringSplitOptions.RemoveEmptyEntries).OrderBy(s => s));
		}

		[Fact]
		public void NonBlockingRunDeliversLinesUntilKilled()
		{
			// echo $$ prints the shell's process id, and exec makes sleep keep that id, so the
			// first line names the process that Kill must end.
			var run = new RunProcess("sh", "-c \"echo $$; echo two; exec sleep 30\"");
			var lines = new List<string>();
			run.OutputDataReceived += (sender, e) => { lock (lines) lines.Add(e.Item); };
			Assert.True(run.Run(outputConsole: false, saveOutput: true, blocking: false));
			// Polls for up to ten seconds, 200 waits of 50 ms, for both lines.
			for (int i = 0; i < 200 && lines.Count < 2; i++)
				Thread.Sleep(50);
			Assert.Equal(2, lines.Count);
			Assert.Equal("two", lines[1]);
			Assert.EndsWith("two\n", run.Output);

			run.Kill();
			Assert.Throws<ArgumentException>(() => Process.GetProcessById(int.Parse(lines[0])));
		}
	}
}
