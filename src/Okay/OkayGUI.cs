/*
 * Singleton holding static text hooks; with [Conditional("OKAY_GUI")], callers' calls and argument
 * evaluation vanish unless OKAY_GUI is defined.
 */
using UnityEngine;

using TMPro;

using System.Diagnostics;

namespace Okay
{
	public class OkayGUI : MonoSingleton<OkayGUI>
	{

		// Text Updates
		[Conditional("OKAY_GUI")]
		public static void AddTextUpdate(string text, Color color, float duration=0)
		{

		} // AddTextUpdate

		// Text Events
		[Conditional("OKAY_GUI")]
		public static void AddTextEvent(string text,Color color, float duration=0)
		{

		} // AddTextEvent

	}  // OkayGUI

}
