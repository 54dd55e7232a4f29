/*
 * Each test writes a map to a temporary file and starts the built Example host on it. It feeds all
 * commands through standard input at once and collects every printed line. Status keeps only the
 * per-command status lines, so status[i] belongs to the i-th command that parsed; sound and error
 * lines are checked against the full output. Agent pulls the agent's coordinates out of one status
 * line.
 */
using System.Diagnostics;
using System.Globalization;
using Xunit;

// Each test runs the example host on a map of its own and reads the lines it prints.
public class NavCheckTests {
	static string[] Run(string map, params string[] commands) {
		var file = Path.GetTempFileName();
		File.WriteAllText(file, map);
		var start = new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "Example.dll")}\" \"{file}\"") { RedirectStandardInput = true, RedirectStandardOutput = true };
		using var host = Process.Start(start);
		host.StandardInput.Write(string.Join("\n", commands) + "\n");
		// Closing input makes the host's ReadLine return null and end its loop. Without this,
		// ReadToEnd would wait forever.
		host.StandardInput.Close();
		// Output is read before WaitForExit, so a full output pipe cannot stall the child.
		var lines = host.StandardOutput.ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries);
		host.WaitForExit();
		File.Delete(file);
		return lines;
	}

	// The status lines only, one a command.
	static string[] Status(string[] lines) => lines.Where(l => l.StartsWith("nodes ")).ToArray();

	/// <summary>
	/// "nodes 5 links 4 | agent 3.0,0.0,0.0 green | ..." splits to the segment "agent 3.0,0.0,0.0
	/// green", then to "3.0,0.0,0.0", and gives {3, 0, 0}.
	/// </summary>
	static float[] Agent(string status) => status.Split(" | ")[1].Split(' ')[1].Split(',').Select(f => float.Parse(f, CultureInfo.InvariantCulture)).ToArray();

	[Fact]
	public void KeyNShowsEachNodeAndLinkOnceThenHidesThem() {
		var status = Status(Run("...\n.#.", "key N", "key N"));
		Assert.StartsWith("nodes 5 links 4 |", status[0]);
		Assert.StartsWith("nodes 0 links 0 |", status[1]);
	}

	[Fact]
	public void SingleSceneLoadResetsTheGraphAndAdditiveLeavesIt() {
		var status = Status(Run("...\n.#.", "key N", "load additive", "load single", "key N"));
		// status[1] follows "load additive", and the nodes are still shown. "load single" then
		// clears them, and a fresh "key N" rebuilds all 5 nodes and 4 links.
		Assert.StartsWith("nodes 5 links 4 |", status[1]);
		Assert.StartsWith("nodes 0 links 0 |", status[2]);
		Assert.StartsWith("nodes 5 links 4 |", status[3]);
	}

	[Fact]
	public void RightClickPlacesTheAgentThenSendsItTheShortestWayToTheNodeNearestTheTarget() {
		// The top row is the short way round the hole.
		var lines = Run("....\n.##.\n....", "aim 0 0", "click 1", "aim 3.2 0.3", "click 1", "wait 2");
		var status = Status(lines);
		Assert.Contains("agent 0.0,0.0,0.0 green | cursor off | predicted 0", status[1]);
		// Target (3.2, 0.3) is nearest node (3, 0). The path (0,0), (1,0), (2,0), (3,0) gives 4
		// predicted positions.
		Assert.Contains("agent 0.0,0.0,0.0 yellow | cursor on | predicted 4", status[3]);
		Assert.Contains(" green | cursor on | predicted 4 | trail ", status[4]);
		var at = Agent(status[4]);
		// After 100 frames, the agent has walked the top row to about x 3 without leaving z 0.
		Assert.True(Math.Abs(at[0] - 3) < 0.5f && at[2] == 0, status[4]);
		Assert.True(int.Parse(status[4].Split(' ')[^1]) > 1, status[4]);
		Assert.Equal(new[] { "sound UI/Unit Placed", "sound UI/Click" }, lines.Where(l => l.StartsWith("sound UI/")));
	}

	[Fact]
	public void RightClickOnAnotherIslandTurnsTheAgentRedAndClearsItsLines() {
		var lines = Run("..#..", "aim 0 0", "click 1", "aim 4 0", "click 1");
		// "..#.." leaves two islands that the graph does not link, so the agent stays at the
		// origin with an empty prediction.
		Assert.Contains("agent 0.0,0.0,0.0 red | cursor on | predicted 0 | trail 1", lines[^1]);
		Assert.Contains("sound UI/Wrong", lines);
		Assert.Contains("Agent cannot go to destination!", lines);
	}

	[Fact]
	public void RightClickDoesNothingOffTheGroundOrOutsideFreeLook() {
		var status = Status(Run("...", "aim 9 9", "click 1", "aim 0 0", "click 1", "freelook off", "aim 2 0", "click 1", "freelook on", "aim 9 9", "click 1"));
		Assert.Contains("agent none", status[1]);
		// From the placement on, neither a click outside free look nor one off the ground changes
		// anything.
		Assert.All(status[3..], s => Assert.Contains("agent 0.0,0.0,0.0 green | cursor off | predicted 0", s));
	}

	[Fact]
	public void LeftClickOnTheGroundMovesTheAgentAndDropsItsPath() {
		var lines = Run("....\n....", "aim 0 0", "click 1", "aim 3 0", "click 1", "wait 0.06", "aim 2 1", "click 0", "wait 1");
		var status = Status(lines);
		// status[4] follows three frames, so the agent is still walking.
		Assert.Contains("yellow", status[4]);
		Assert.Contains("agent 2.0,0.0,1.0 green | cursor off | predicted 0 | trail 1", status[6]);
		// The next second of frames moves nothing, because the path was dropped.
		Assert.Equal(status[6], status[7]);
		Assert.Contains("sound UI/Swosh", lines);
	}

	[Fact]
	public void LeftClickOnTheAgentRemovesItMidWalkAndANewAgentStartsWithNoPath() {
		var lines = Run("........\n........", "aim 0 0", "click 1", "aim 7 0", "click 1", "wait 0.1", "aim 1 0", "click 0", "aim 5 1", "click 1", "wait 2");
		var status = Status(lines);
		Assert.Contains("agent 1.2,0.0,0.0 yellow", status[4]);
		Assert.Contains("agent none | cursor off", status[6]);
		Assert.Contains("sound UI/Unit Removed", lines);
		// With the old agent removed, the right click places a new agent at (5, 1), and the
		// following two seconds leave it idle.
		Assert.Contains("agent 5.0,0.0,1.0 green | cursor off | predicted 0", status[9]);
	}
}
