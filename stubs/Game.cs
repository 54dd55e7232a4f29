// Stand-in for the game's own types (the game is not rebuilt here): its services are objects in the scene.
using UnityEngine;

namespace Landfall.TABS.GameMode {
	public class GameModeService : MonoBehaviour {
		public GameModeState CurrentGameMode;
	}

	public class GameModeState {
		public bool IsInFreeLook;
	}
}

namespace TFBGames {
	public static class ServiceLocator {
		public static T GetService<T>() where T : Object => Object.FindObjectOfType<T>();
	}

	public class SoundPlayer : MonoBehaviour {
		public void PlaySoundEffect(string soundRef, float volume, Vector3 position, float pitch = 1f) => System.Console.WriteLine("sound " + soundRef);
	}

	public enum Player { First }

	public class MainCam : MonoBehaviour { }

	public class PlayerCamerasManager : MonoBehaviour {
		public MainCam GetMainCam(Player player) => Object.FindObjectOfType<MainCam>();
	}
}
