/*
 * Component with a language value set in the Inspector, defaulting to English.
 */
using UnityEngine;
namespace Debugging
{
	public class LanguageDebugging : MonoBehaviour 
	{
		public SystemLanguage languageOverride = SystemLanguage.English;
	}
}
