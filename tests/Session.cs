using System;
using System.Diagnostics;
using System.IO;

/// <summary>
/// A player at the program: a folder of their own for PlayerPrefs and the Facebook graph file,
/// and runs of the host with typed commands.
/// </summary>
public sealed class Session : IDisposable
{
	public readonly string Folder = Directory.CreateTempSubdirectory("rummy").FullName;

	public string PrefsPath { get { return Path.Combine(Folder, "prefs.json"); } }

	public string GraphPath { get { return Path.Combine(Folder, "graph.json"); } }

	/// <summary>
	/// What the last run wrote to standard error: the engine's log, sounds, analytics.
	/// </summary>
	public string Log { get; private set; }

	/// <summary>
	/// The screen of each show in a run.
	/// </summary>
	public static string[] Shows(string output)
	{
		return output.Split("Scene: ", StringSplitOptions.RemoveEmptyEntries);
	}

	public void Graph(string json)
	{
		File.WriteAllText(GraphPath, json);
	}

	/// <summary>
	/// Starts the program with --seed, types the commands, then quit; returns the screen text.
	/// </summary>
	public string Play(int seed, params string[] commands)
	{
		var start = new ProcessStartInfo("dotnet") {
			WorkingDirectory = Folder,
			RedirectStandardInput = true,
			RedirectStandardOutput = true,
			RedirectStandardError = true,
		};
		start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Host.dll"));
		start.ArgumentList.Add("--seed");
		start.ArgumentList.Add(seed.ToString());
		start.Environment["PLAYERPREFS_PATH"] = PrefsPath;
		start.Environment["FACEBOOK_GRAPH"] = GraphPath;
		using (var host = Process.Start(start)) {
			var error = host.StandardError.ReadToEndAsync();
			var output = host.StandardOutput.ReadToEndAsync();
			foreach (var command in commands) {
				host.StandardInput.WriteLine(command);
			}
			host.StandardInput.WriteLine("quit");
			host.StandardInput.Close();
			if (!host.WaitForExit(300000)) {
				host.Kill();
			}
			Log = error.Result;
			return output.Result;
		}
	}

	public void Dispose()
	{
		Directory.Delete(Folder, true);
	}
}
