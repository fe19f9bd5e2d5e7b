using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts from a fresh engine with the host's scenes, reading what the program prints.
public abstract class SceneTest : IDisposable {
	readonly TextWriter console = Console.Out;
	protected readonly StringWriter output = new StringWriter();

	protected SceneTest() {
		Engine.Reset();
		Console.SetOut(output);
		StaticUtils.CurrentUsers.Clear();
		StaticUtils.IsLocalGame = false;
		StaticUtils.IsMyTurn = false;
		SmartFoxConnection.Connection = null;
		Menu3D.isActive = false;
		Menu3D.activeMenu = null;
		Scenes.Register();
	}

	public void Dispose() {
		Console.SetOut(console);
	}

	protected void Load(string scene) {
		Application.LoadLevel(scene);
		Engine.Frame();
	}

	// Each line as the host runs it: the command, then one frame.
	protected void Do(params string[] lines) {
		foreach(string line in lines) {
			Host.Execute(line);
			Engine.Frame();
		}
	}

	protected T Get<T>(string name) where T : Component {
		return Host.Find(name).GetComponent<T>();
	}

	protected string Text(string name) {
		return Get<UILabel>(name).text;
	}

	protected string Screen() {
		output.GetStringBuilder().Clear();
		Host.Show();
		return output.ToString();
	}
}
