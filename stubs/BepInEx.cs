// Stand-in for BepInEx, the plug-in loader (no host runs here): the plug-in attribute and base class.
using UnityEngine;

namespace BepInEx {
	[System.AttributeUsage(System.AttributeTargets.Class)]
	public class BepInPlugin : System.Attribute {
		public BepInPlugin(string GUID, string Name, string Version) { }
	}

	public class BaseUnityPlugin : MonoBehaviour { }
}
