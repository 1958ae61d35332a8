/*
 * Asset holding a list of named color profiles, each with two filter colors plus a flag and a pair
 * of additional colors, creatable from the Resource/StageColor menu.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace app {
[ CreateAssetMenu( menuName = "Resource/StageColor" , fileName = "StageColor" ) ]
public class StageColor : ScriptableObject
{
	[SerializeField]
	public List<ColorProfile> Profiles = new List<ColorProfile>();

	[Serializable]
	public class ColorProfile
	{
		[SerializeField]
		public string Name = string.Empty;
		[SerializeField]
		public Vector4 FilterColorA = Vector4.zero;
		[SerializeField]
		public Vector4 FilterColorB = Vector4.zero;

		[SerializeField]
		public bool UseAdditionalColor = false;
		[SerializeField]
		public Color AdditionalColorA = Color.white;
		[SerializeField]
		public Color AdditionalColorB = Color.white;
	}

}
}
