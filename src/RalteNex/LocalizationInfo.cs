using System;
using UnityEngine;

namespace RalteNex
{
	/// <summary>
	/// A language: its system language, code (strings file, flag sprite) and name in that language.
	/// </summary>
	[Serializable]
	public class LocalizationInfo
	{
		public SystemLanguage language;
		public string code;
		public string title;
	}
}
