using UnityEngine;


namespace InControl
{
	/// <summary>
	/// Shape of a touch sprite; Oval is 0, the default.
	/// </summary>
	public enum TouchSpriteShape
	{
		Oval,
		Rectangle
	}
}
